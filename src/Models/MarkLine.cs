/*
 * Holds one grid line from MathHelper.CalcMarkLines; the canvas draws Pt1 to Pt2, puts the
 * MarkValue label at LbPoint and emphasises the line whose Index is 0.
 */
using System.Windows;

namespace CaltaRix.Models
{
    /// <summary>
    /// 坐标网格线：与界限框的两个交点、斜率、过原点垂线上的点、标注位置、刻度值和序号
    /// </summary>
    class MarkLine
    {
        public Point Pt1 { get; set; }
        public Point Pt2 { get; set; }
        public double K { get; set; }
        public Point AxisPoint { get; set; }
        public Point LbPoint { get; set; }
        public double MarkValue { get; set; }
        public int Index { get; set; }
        public Vector UnitVector { get; set; }
        public Vector VerticalUnitVector { get; set; }
    }
}
