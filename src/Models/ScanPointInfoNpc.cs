/*
 * Mirrors ScanPointInfo, adding an angle, with public setters that raise PropertyChanged only when
 * a value actually changes, so a bound row updates without replacing the object.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace CaltaRix.Models
{
    /// <summary>
    /// 扫描点列表的一行：就地修改时通知绑定的列表
    /// </summary>
    public class ScanPointInfoNpc : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the setter's property name, so each setter calls this with no
        /// argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private int index;
        /// <summary>
        /// 列表中的序号，从1开始
        /// </summary>
        public int Index
        {
            get { return index; }
            set
            {
                // Assigning an equal value raises nothing, so only real changes refresh the row.
                if (index != value)
                {
                    index = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private double angle;
        public double Angle
        {
            get { return angle; }
            set
            {
                // Exact double comparison: any tiny difference in the angle counts as a change.
                if (angle != value)
                {
                    angle = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private int distance;
        public int Distance
        {
            get { return distance; }
            set
            {
                if (distance != value)
                {
                    distance = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private int intensity;
        public int Intensity
        {
            get { return intensity; }
            set
            {
                if (intensity != value)
                {
                    intensity = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private int revisedIntensity;
        /// <summary>
        /// DrawTools.Brushes 的索引
        /// </summary>
        public int RevisedIntensity
        {
            get { return revisedIntensity; }
            set
            {
                if (revisedIntensity != value)
                {
                    revisedIntensity = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private Point point;
        /// <summary>
        /// 物理坐标(mm)
        /// </summary>
        public Point Point
        {
            get { return point; }
            set
            {
                // Point's != compares X and Y, so assigning a new Point with the same coordinates
                // raises nothing.
                if (point != value)
                {
                    point = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }
}
