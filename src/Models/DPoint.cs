/*
 * A row of the diagnostics list that raises PropertyChanged so bound views can refresh. Each
 * setter stores the new value and notifies only when it differs from the old one, and
 * CallerMemberName supplies the property name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CaltaRix.Models
{
    /// <summary>
    /// 诊断列表的一行：测量距离与当前区域组三个区域的边界距离
    /// </summary>
    public class DPoint : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When called without arguments from a setter, this receives that setter's property name
        /// from the compiler.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private int index;
        /// <summary>
        /// 序号，从1开始
        /// </summary>
        public int Index
        {
            get { return index; }
            set
            {
                // Assigning the same value raises no event, so repeated refreshes with unchanged
                // data stay silent.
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
                // The comparison is exact on double, so a value that differs only by rounding
                // still counts as a change and notifies.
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

        /// <summary>
        /// Field1Distance, Field2Distance and Field3Distance repeat the Distance pattern, one
        /// property per area.
        /// </summary>
        private int field1Distance;
        public int Field1Distance
        {
            get { return field1Distance; }
            set
            {
                if (field1Distance != value)
                {
                    field1Distance = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private int field2Distance;
        public int Field2Distance
        {
            get { return field2Distance; }
            set
            {
                if (field2Distance != value)
                {
                    field2Distance = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private int field3Distance;
        public int Field3Distance
        {
            get { return field3Distance; }
            set
            {
                if (field3Distance != value)
                {
                    field3Distance = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }
}
