/*
 * Assembles one framed reply from incoming bytes that may arrive in pieces: Parse is fed until
 * RecvAll, the caller then checks IsDataCheckSumCorrect and reads CmdType, SubType and Data, and
 * Initialize must run before the next frame, since Parse consumes nothing more once a frame is
 * complete.
 */
using System;
using CaltaRix.Utility;

namespace CaltaRix.Models
{
    /// <summary>
    /// FE 5A A5 55 帧的接收与解析：第4-5字节长度L（大端，帧长L+6），第6字节为第7字节起的异或校验，
    /// 第7字节命令，第8字节子命令，第9字节起为数据。一帧可分多次Parse收齐。
    /// </summary>
    class InfoFrame
    {
        private static readonly byte[] header = { 0xFE, 0x5A, 0xA5, 0x55 };
        // 长度为16位，帧最长 0xFFFF + 6 字节
        private byte[] frame = new byte[0xFFFF + 6];
        private int frameCount = 0;
        private int frameLength = 0;
        private bool recvAll = false;
        private byte[] data = new byte[0];

        public bool RecvAll { get => recvAll; }
        public int CmdType { get => frame[7]; }
        public int SubType { get => frame[8]; }
        public byte[] Data { get => data; }

        public bool IsDataCheckSumCorrect
        {
            // Only the bytes from the command to the frame's end are checked; the header, length
            // bytes and the checksum byte itself are excluded.
            get { return DataCheck.XorCheckSum(frame, 7, frameLength - 7) == frame[6]; }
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
                if (frameCount < 4)
                {
                    // 寻找帧头，前面的字节丢弃
                    if (b == header[frameCount])
                        frame[frameCount++] = b;
                    else
                        frameCount = (b == header[0]) ? 1 : 0;
                    continue;
                }
                frame[frameCount++] = b;
                if (frameCount == 6)
                {
                    // Example: length bytes 00 10 give 22 bytes in all, leaving 22 - 9 = 13 data
                    // bytes.
                    frameLength = ((frame[4] << 8) | frame[5]) + 6;
                    // 至少要有校验、命令和子命令
                    if (frameLength < 9)
                        frameCount = 0;
                }
                else if (frameCount > 6 && frameCount == frameLength)
                {
                    data = new byte[frameLength - 9];
                    Array.Copy(frame, 9, data, 0, data.Length);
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
            Array.Clear(frame, 0, 9);
        }
    }
}
