/*
 * Builds a 256-entry table of frozen solid brushes once, when the class is first used, mapping an
 * intensity index to a four-segment colour ramp.
 */
using System.Windows.Media;

namespace CaltaRix.Utility
{
    /// <summary>
    /// 绘图工具：回波强度调色板
    /// </summary>
    static class DrawTools
    {
        private static Brush[] brushes = CreateBrushes();

        /// <summary>
        /// 按 RevisedIntensity 索引(0-242，232原始强度字节时0-255)，由弱到强：蓝、青、绿、黄、红。
        /// 画刷已冻结，可在任何线程使用。
        /// </summary>
        public static Brush[] Brushes { get => brushes; }

        private static Brush[] CreateBrushes()
        {
            Brush[] result = new Brush[256];
            for (int i = 0; i < 256; i++)
            {
                // 四段各64级线性渐变
                byte t = (byte)((i % 64) * 4);
                Color color;
                // i / 64 picks the segment, and within it t rises from 0 to 252 in steps of 4;
                // e.g. i = 130 is segment 2 with t = 8, giving RGB(8, 255, 0).
                switch (i / 64)
                {
                    case 0:
                        color = Color.FromRgb(0, t, 255);
                        break;
                    case 1:
                        color = Color.FromRgb(0, 255, (byte)(255 - t));
                        break;
                    case 2:
                        color = Color.FromRgb(t, 255, 0);
                        break;
                    default:
                        // Green fades only to 3 at i = 255, so the top entry is not pure red.
                        color = Color.FromRgb(255, (byte)(255 - t), 0);
                        break;
                }
                SolidColorBrush brush = new SolidColorBrush(color);
                brush.Freeze();
                result[i] = brush;
            }
            return result;
        }
    }
}
