/*
 * Shows a model-number choice bound to App.ModelNumberPars, optionally preselected, and, when
 * opened as the start window, a checkbox and an info text. Clicking the checkbox stores the
 * inverse of its state in DisplayWin, and the button closes the dialog with DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaltaRix
{
    /// <summary>
    /// StartWindow.xaml 的交互逻辑
    /// </summary>
    public partial class StartWindow : Window
    {
        private bool displayWin=true;

        public StartWindow(bool isForStart)
        {
            InitializeComponent();
            this.IsStartWin = isForStart;
            // Hidden rather than Collapsed keeps the space of the checkbox and text in the layout.
            if (this.IsStartWin)
            {
                ckNoDisplayWin.Visibility = Visibility.Visible;
                tbInfo.Visibility = Visibility.Visible;
            }
            else
            {
                ckNoDisplayWin.Visibility = Visibility.Hidden;
                tbInfo.Visibility = Visibility.Hidden;
            }
            this.cmbModelNumbers.DataContext = App.ModelNumberPars;
        }
        public StartWindow(bool isForStart, string modelNumber)
        {
            InitializeComponent();
            this.IsStartWin = isForStart;
            if (this.IsStartWin)
            {
                ckNoDisplayWin.Visibility = Visibility.Visible;
                tbInfo.Visibility = Visibility.Visible;
            }
            else
            {
                ckNoDisplayWin.Visibility = Visibility.Hidden;
                tbInfo.Visibility = Visibility.Hidden;
            }
            this.cmbModelNumbers.DataContext = App.ModelNumberPars;
            // Preselects the entry matching modelNumber through the combo box's selected value.
            // Otherwise this constructor repeats the first.
            this.cmbModelNumbers.SelectedValue = modelNumber;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        public bool DisplayWin
        {
            get
            {
                return displayWin;
            }

            set
            {
                displayWin = value;
            }
        }

        private bool isStartWin=true;

        public bool IsStartWin
        {
            get
            {
                return isStartWin;
            }

            set
            {
                isStartWin = value;
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // A checked box means do not display, so DisplayWin becomes false when it is checked.
            // It stays true until the box is clicked.
            displayWin = !ckNoDisplayWin.IsChecked.Value;
        }
    }
}
