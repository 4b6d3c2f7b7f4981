/*
 * Maps an id to degrees and back, like the main port table, but with a smaller table whose id 0 is
 * unused.
 */
using System;

namespace CaltaRix.Models
{
    /// <summary>
    /// 232口的角分辨率：编号 1-3 对应 0.25、0.5、1.0 度
    /// </summary>
    class AngleResolutionPar232
    {
        private static readonly double[] resolutions = { 0, 0.25, 0.5, 1.0 };
        private int id;
        private double value;

        public int Id { get => id; }
        /// <summary>
        /// 分辨率（度）
        /// </summary>
        public double Value { get => value; }
        /// <summary>
        /// 组合框显示的分辨率（度）
        /// </summary>
        public double AngleResolution { get => value; }

        public AngleResolutionPar232(int id)
        {
            this.id = id;
            // An id outside 0-3 throws IndexOutOfRangeException.
            this.value = resolutions[id];
        }

        /// <returns>分辨率对应的编号，表中没有时为 -1</returns>
        public static int GetIdFromValue(double value)
        {
            // Starting at 1 skips the zero entry, so 0.5 returns 2, and any value not in the table
            // returns -1.
            for (int i = 1; i < resolutions.Length; i++)
            {
                if (Math.Abs(resolutions[i] - value) < 1e-6)
                    return i;
            }
            return -1;
        }
    }
}
