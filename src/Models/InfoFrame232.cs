/*
 * Assembles one 232 frame from bytes that may arrive in pieces, in the same way as InfoFrame:
 * Parse until RecvAll, check IsDataCheckSumCorrect, read CmdType and Data, then Initialize before
 * the next frame.
 */
using System;

namespace CaltaRix.Models
{
    /// <summary>
    /// 232帧的接收与解析：02，长度L（大端，帧长L+3），和校验（第4字节至结束符之和的低字节），
    /// 控制码，数据，03。一帧可分多次Parse收齐，连续到达的下一帧留在buffer中。
    /// </summary>
    class InfoFrame232
    {
        // 长度为16位，帧最长 0xFFFF + 3 字节
        private byte[] frame = new byte[0xFFFF + 3];
        private int frameCount = 0;
        private int frameLength = 0;
        private bool recvAll = false;
        private byte[] data = new byte[0];

        public bool RecvAll { get => recvAll; }
        public int CmdType { get => frame[4]; }
        public byte[] Data { get => data; }

        public bool IsDataCheckSumCorrect
        {
            get
            {
                byte sum = 0;
                // Sums from the control code through the last byte, end byte included, and byte
                // overflow wraps so only the low byte remains.
                for (int i = 4; i < frameLength; i++)
                    sum += frame[i];
                return sum == frame[3];
            }
        }

        /// <summary>
        /// 取buffer前count个字节拼帧；收齐一帧后停止，未用的字节移到buffer开头，count为其个数
        /// </summary>
        public void Parse(byte[] buffer, ref int count)
        {
            int i = 0;
            while (i < count && !recvAll)
            {
                byte b = buffer[i++];
                // 寻找起始符02，前面的字节丢弃
                if (frameCount == 0 && b != 0x02)
                    continue;
                frame[frameCount++] = b;
                if (frameCount == 3)
                {
                    frameLength = ((frame[1] << 8) | frame[2]) + 3;
                    // 至少要有校验、控制码和结束符
                    if (frameLength < 6)
                        frameCount = 0;
                }
                else if (frameCount > 3 && frameCount == frameLength)
                {
                    // Six bytes are framing: start, two length bytes, checksum, control code and
                    // end byte. Example: length 00 04 gives a 7-byte frame with 1 data byte.
                    data = new byte[frameLength - 6];
                    Array.Copy(frame, 5, data, 0, data.Length);
                    recvAll = true;
                }
            }
            Array.Copy(buffer, i, buffer, 0, count - i);
            count -= i;
        }

        public void Initialize()
        {
            frameCount = 0;
            frameLength = 0;
            recvAll = false;
            data = new byte[0];
            Array.Clear(frame, 0, 5);
        }
    }
}
