/*
 * Stand-in for MainWindow while MainWindow*.cs and its XAML are not in the build: only the two
 * methods ZoneCanvas calls on its ParentWin, doing nothing. Delete this file when the real
 * MainWindow joins the build (MainWindow.11.xaml.cs defines both methods).
 */
using System.Windows;

namespace CaltaRix
{
    public class MainWindow : Window
    {
        public void SetDeleteButtonState(bool enabled)
        {
        }

        public void SetGoBackAndGoForwardButtonStates()
        {
        }
    }
}
