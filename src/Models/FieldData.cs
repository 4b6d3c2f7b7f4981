/*
 * Assembles a field's distance points from several reply packets into one fixed array, placing
 * each packet's points at the first index it carries. The caller moves to the next group with
 * FsIndexPlusOne and clears the packet state with Initilize between groups.
 */
using System;

namespace CaltaRix.Models
{
    /// <summary>
    /// 区域读取应答（09/22-24）的拼包。数据布局同写区域请求：0 区域组，1 包序号，2 包数，
    /// 3-6 总点数，7-10 首点序号，11-12 本包点数n，13-16 分辨率×100000，之后n个距离，均为大端
    /// </summary>
    class FieldData
    {
        private int[] data = new int[3000];
        private int dataCount = 0;
        private bool recvAll = false;
        private int fsIndex = 1;

        public int[] Data { get => data; }
        public int DataCount { get => dataCount; }
        public bool RecvAll { get => recvAll; }
        /// <summary>
        /// 当前区域组，从1开始，由本对象计数，不取自帧
        /// </summary>
        public int FsIndex { get => fsIndex; }

        public void Parse(InfoFrame infoFrame)
        {
            byte[] d = infoFrame.Data;
            // Index of the packet's first point, big-endian over bytes 7-10; dataCount adds up the
            // points received and does not track the highest index written.
            int first = (d[7] << 24) | (d[8] << 16) | (d[9] << 8) | d[10];
            int n = (d[11] << 8) | d[12];
            for (int i = 0; i < n; i++)
                data[first + i] = (d[17 + 2 * i] << 8) | d[18 + 2 * i];
            dataCount += n;
            // 最后一包收到即完成
            recvAll = d[1] + 1 >= d[2];
        }

        /// <param name="resetFieldSet">true 时区域组回到1</param>
        public void Initilize(bool resetFieldSet)
        {
            if (resetFieldSet)
                fsIndex = 1;
            dataCount = 0;
            recvAll = false;
        }

        public void FsIndexPlusOne()
        {
            fsIndex++;
        }
    }
}
