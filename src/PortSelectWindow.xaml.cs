/*
 * Lets the user pick a serial port and, when asked for, a baud rate parameter, closing with a true
 * dialog result when confirmed. Both lists are filled when the window loads, and the choices stay
 * in the combo boxes.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CaltaRix;
using CaltaRix.Models;

namespace CaltaRix
{
    public partial class PortSelectWindow : Window
    {
        private ObservableCollection<string> portNames;
        private ObservableCollection<BaudRatePar232> baudRatePars232;

        public PortSelectWindow(bool isShowBaudrate)
        {
            this.InitializeComponent();

            // A collapsed panel takes no space, so the window, sized to its content, becomes
            // smaller.
            if (isShowBaudrate)
            {
                spBaudrate.Visibility = Visibility.Visible;
            }
            else
            {
                spBaudrate.Visibility = Visibility.Collapsed;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window that was shown with ShowDialog.
            this.DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.portNames = new ObservableCollection<string>();
            string[] names = System.IO.Ports.SerialPort.GetPortNames();
            for (int i = 0; i < names.Length; i++)
            {
                this.portNames.Add(names[i]);
            }
            this.cmbPortNames.ItemsSource = this.portNames;
            // Selects the last port listed; with no ports the index is -1, leaving nothing
            // selected.
            this.cmbPortNames.SelectedIndex = this.portNames.Count - 1;


            this.baudRatePars232 = new ObservableCollection<BaudRatePar232>();
            for (int i = 0x01; i <= 0x10; i++)
            {
                this.baudRatePars232.Add(new BaudRatePar232(i));
            }
            this.cmbBaudrate.ItemsSource = this.baudRatePars232;
            // Matched against each item's Id through SelectedValuePath, choosing among the
            // sixteen parameters built above.
            this.cmbBaudrate.SelectedValue = 0x0C;
        }
    }
}
