/*
 * Wraps a scan count for a combo box; Id and ScanTimes both return the number passed to the
 * constructor.
 */
namespace CaltaRix.Models
{
    /// <summary>
    /// 扫描次数，编号即次数
    /// </summary>
    class ScanTimesPar
    {
        private int times;

        public int Id { get => times; }
        /// <summary>
        /// 组合框显示的次数
        /// </summary>
        public int ScanTimes { get => times; }

        public ScanTimesPar(int times)
        {
            this.times = times;
        }
    }
}
