/*
 * Holds the MainWindow partial class's no-argument delegate type and the static distance and
 * address limits that its other parts share.
 */
using System.Windows;


namespace CaltaRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 委托

        private delegate void MyDelegate();    //无参数委托

        #endregion

        #region field
        private static int invalidDistance = 60000; //无效距离60000mm

        private static int startAddress = 1458176;           //Ql400起始地址
        /// <summary>
        /// Counted inclusively from the start address, this range covers 1048576 addresses.
        /// </summary>
        private static int endAddress = 2506751;            //Ql400终止地址

        #endregion
    }
}
