/*
 * Shows a help window that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaltaRix
{
    /// <summary>
    /// HelpWin.xaml 的交互逻辑
    /// </summary>
    public partial class HelpWin : Window
    {
        public HelpWin()
        {
            InitializeComponent();
        }
    }
}
