/*
 * Stores one scan point as plain mutable fields with no change notification, unlike
 * ScanPointInfoNpc, so an instance can be reused after Initilize resets it.
 */
using System.Windows;

namespace CaltaRix.Models
{
    /// <summary>
    /// 扫描点：序号、距离、强度、颜色索引及物理坐标
    /// </summary>
    public class ScanPointInfo
    {
        private int index;
        private int distance;
        private int intensity;
        private int revisedIntensity;
        /// <summary>
        /// Point is a struct, so the getter returns a copy; changing X or Y on it does not alter
        /// the stored point, and a whole new Point must be assigned.
        /// </summary>
        private Point point;

        public int Index { get => index; set => index = value; }
        public int Distance { get => distance; set => distance = value; }
        public int Intensity { get => intensity; set => intensity = value; }

        /// <summary>
        /// DrawTools.Brushes 的索引
        /// </summary>
        public int RevisedIntensity { get => revisedIntensity; set => revisedIntensity = value; }

        /// <summary>
        /// 物理坐标(mm)
        /// </summary>
        public Point Point { get => point; set => point = value; }

        /// <summary>
        /// 清零
        /// </summary>
        public void Initilize()
        {
            index = 0;
            distance = 0;
            intensity = 0;
            revisedIntensity = 0;
            // new Point() is (0, 0), so after a reset every field, coordinates included, reads
            // zero.
            point = new Point();
        }
    }
}
