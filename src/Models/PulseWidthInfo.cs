/*
 * Holds an id and a value for data binding, and raises PropertyChanged with the property's name
 * whenever either one actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CaltaRix.Models
{
    class PulseWidthInfo:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private int id;
        public int Id
        {
            get { return id; }
            set 
            {
                // Setting the same value again raises no event.
                if (this.id != value)
                {
                    id = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        private int value;
        public int Value
        {
            get { return this.value; }
            set 
            {
                if (this.value != value)
                {
                    this.value = value;
                    this.NotifyPropertyChanged();
                }
            }
        }
    }
}
