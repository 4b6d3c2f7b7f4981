/*
 * Borderless progress dialog tied to a MainWindow. It reports to that window when it is first
 * rendered, and each progress update closes the dialog and returns false once the main window's
 * done, usbOut or overtime flag is set or the user has cancelled. RelatedWin must be set before
 * the window is shown or updated, because both paths read that parent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CaltaRix
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        private MainWindow parent;

        private bool canceled = false;

        public ProgressWindow()
        {
            InitializeComponent();
        }

        public ProgressWindow(int maxProgressValue)
        {
            InitializeComponent();
            pgBar.Maximum = maxProgressValue;
        }

        public bool Canceled
        {
            get { return canceled; }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The flag stays readable through Canceled after the window has closed.
            canceled = true;
            this.Close();
        }

        public MainWindow RelatedWin
        {
            set { parent = value; }
        }

        public void UpdateTitle(string displayInfo)
        {
            tbDisplayInfo.Text = displayInfo;
        }

        public void SetMaxValue(int value)
        {
            pgBar.Maximum = value;
        }

        public bool UpdateProgressValue(int value)
        {
            // A false return means the window has just been closed and the value was not applied.
            if ((parent.done || parent.usbOut || parent.overtime) || canceled)
            {
                Close();
                return false;
            }
            if (value > pgBar.Maximum)
            {
                pgBar.Value = pgBar.Maximum;
            }
            pgBar.Value = value;
            return true;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            parent.progressWinShowed = true;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With WindowStyle None there is no title bar, so pressing on the grid drags the
            // window instead.
            this.DragMove();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
