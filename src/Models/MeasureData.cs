/*
 * Assembles a profile from several reply packets like FieldData, but tracks the next packet to
 * request instead of a point count; Initilize resets only the packet index and flag, leaving
 * earlier points in data.
 */
namespace CaltaRix.Models
{
    /// <summary>
    /// 剖面数据（06/01、09/10 应答）的拼包，包布局同 FieldData（区域组字节为0）。
    /// 0.1° 时一个剖面有2701点。
    /// </summary>
    class MeasureData
    {
        private int[] data = new int[3000];
        private int pkgIndex = 0;
        private bool recvAll = false;

        public int[] Data { get => data; }
        public bool RecvAll { get => recvAll; }
        /// <summary>
        /// 下一个要请求的包序号
        /// </summary>
        public int PkgIndex { get => pkgIndex; }

        public void Parse(InfoFrame infoFrame)
        {
            byte[] d = infoFrame.Data;
            int first = (d[7] << 24) | (d[8] << 16) | (d[9] << 8) | d[10];
            int n = (d[11] << 8) | d[12];
            for (int i = 0; i < n; i++)
                data[first + i] = (d[17 + 2 * i] << 8) | d[18 + 2 * i];
            // Example: d[1] = 2 and d[2] = 3 set PkgIndex to 3, which completes the profile.
            pkgIndex = d[1] + 1;
            // 最后一包收到即完成
            recvAll = pkgIndex >= d[2];
        }

        public void Initilize()
        {
            pkgIndex = 0;
            recvAll = false;
        }
    }
}
