/*
 * Represents one editable field point with its grid index, physical X and Y, integer radial
 * distance and angle. The Cartesian constructor and the polar factory snap the angle to the grid
 * and cap the radius through MathHelper before storing, while the other constructor stores saved
 * values as given. Values change afterwards only through CopyFrom, whose private setters raise
 * PropertyChanged for each property that actually differs, so a bound list row refreshes in place.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using CaltaRix.Utility;

namespace CaltaRix.Models
{
    /// <summary>
    /// 区域编辑窗口列表的一行：角度网格上的一个定义点
    /// </summary>
    public class FieldEditPoint : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter raises the event
        /// for itself without a string literal.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private int index;
        public int Index
        {
            get { return index; }
            private set
            {
                // The equality check keeps the event silent when CopyFrom writes an unchanged
                // value.
                if (index != value)
                {
                    index = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private double x;
        public double X
        {
            get { return x; }
            private set
            {
                if (x != value)
                {
                    x = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private double y;
        public double Y
        {
            get { return y; }
            private set
            {
                if (y != value)
                {
                    y = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private int radialDistance;
        public int RadialDistance
        {
            get { return radialDistance; }
            private set
            {
                if (radialDistance != value)
                {
                    radialDistance = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private double angle;
        public double Angle
        {
            get { return angle; }
            private set
            {
                if (angle != value)
                {
                    angle = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 直角坐标输入：角度落到网格上并限制在开始、结束角度内，半径不超过maxRadialDistance
        /// </summary>
        public FieldEditPoint(double x, double y, double angularResolution, double startAngle, double endAngle, double maxRadialDistance)
        {
            // MathHelper does the snapping and clamping; the fields are then set directly, so
            // construction raises no PropertyChanged.
            AidPoint aidPoint = MathHelper.PhysicPointToAmendedAidPoint(new Point(x, y), angularResolution, startAngle, endAngle, maxRadialDistance);
            index = aidPoint.Index;
            this.x = aidPoint.Point.X;
            this.y = aidPoint.Point.Y;
            radialDistance = aidPoint.RadialDistance;
            angle = aidPoint.Angle;
        }

        /// <summary>
        /// 已保存的定义点
        /// </summary>
        public FieldEditPoint(int index, double x, double y, int radialDistance, double angle)
        {
            this.index = index;
            this.x = x;
            this.y = y;
            this.radialDistance = radialDistance;
            this.angle = angle;
        }

        /// <summary>
        /// 极坐标输入：同直角坐标输入的网格和限制
        /// </summary>
        public static FieldEditPoint FromRadialDistanceAndAngle(int radialDistance, double angle, double angularResolution, double startAngle, double endAngle, double maxRadialDistance)
        {
            AidPoint aidPoint = new AidPoint();
            // The index comes from the requested angle, and the angle is rebuilt from that index
            // so it lands exactly on the grid. Example: resolution 0.5, start -45 and index 10
            // give -40.
            aidPoint.Index = MathHelper.GetValidIndexOfAngle(angle, angularResolution, startAngle, endAngle);
            aidPoint.Angle = aidPoint.Index * angularResolution + startAngle;
            // Only the upper bound is applied, and casting maxRadialDistance to int drops any
            // fraction, so 4000.7 becomes 4000.
            aidPoint.RadialDistance = radialDistance > maxRadialDistance ? (int)maxRadialDistance : radialDistance;
            aidPoint.UpdatePoint();

            return new FieldEditPoint(aidPoint.Index, aidPoint.Point.X, aidPoint.Point.Y, aidPoint.RadialDistance, aidPoint.Angle);
        }

        public bool EqualsTo(FieldEditPoint other)
        {
            // Angle is not compared; index, distance and the exact X and Y decide equality.
            return other != null && index == other.index && radialDistance == other.radialDistance && x == other.x && y == other.y;
        }

        public void CopyFrom(FieldEditPoint other)
        {
            // Copies through the property setters rather than the fields, so listeners hear about
            // each changed value.
            Index = other.Index;
            X = other.X;
            Y = other.Y;
            RadialDistance = other.RadialDistance;
            Angle = other.Angle;
        }
    }
}
