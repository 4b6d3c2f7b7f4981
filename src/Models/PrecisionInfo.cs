/*
 * Computes repeat precision over the hundred distances the caller writes into Distances, which
 * must be filled before CalcRepeatPrecision; Location is only stored.
 */
using System;

namespace CaltaRix.Models
{
    /// <summary>
    /// 重复精度：100个90°方向的距离，求平均值、±1σ（68%）区间及区间内的平均值
    /// </summary>
    class PrecisionInfo
    {
        private int[] distances = new int[100];
        private double location;

        public int[] Distances { get => distances; }
        public double AvDistance { get; private set; }
        public double AvDistance68 { get; private set; }
        public double DownDistance68 { get; private set; }
        public double UpDistance68 { get; private set; }
        /// <summary>
        /// 参考距离（mm）
        /// </summary>
        public double Location { get => location; }

        /// <param name="location">参考距离</param>
        /// <param name="second">调用方传0，未使用</param>
        public PrecisionInfo(int location, int second)
        {
            this.location = location;
        }

        public void CalcRepeatPrecision()
        {
            double sum = 0;
            for (int i = 0; i < distances.Length; i++)
                sum += distances[i];
            AvDistance = sum / distances.Length;

            double sq = 0;
            for (int i = 0; i < distances.Length; i++)
                sq += (distances[i] - AvDistance) * (distances[i] - AvDistance);
            // Population standard deviation, dividing by 100 rather than 99. Example: fifty
            // readings of 1000 and fifty of 1002 give mean 1001 and sigma 1, so the band is 1000
            // to 1002.
            double sigma = Math.Sqrt(sq / distances.Length);
            DownDistance68 = AvDistance - sigma;
            UpDistance68 = AvDistance + sigma;

            // ±1σ 内的平均值
            sum = 0;
            int n = 0;
            for (int i = 0; i < distances.Length; i++)
            {
                // Both band ends are inclusive.
                if (distances[i] >= DownDistance68 && distances[i] <= UpDistance68)
                {
                    sum += distances[i];
                    n++;
                }
            }
            // In that example every reading lies in the band, so AvDistance68 is also 1001.
            AvDistance68 = sum / n;
        }
    }
}
