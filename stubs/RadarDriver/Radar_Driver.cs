/*
 * Stand-in for the vendor's scanner driver (TCP measurement stream, port 2112), which is not part
 * of this repository. It speaks the program's own FE 5A A5 55 frames: StartMeasureData sends
 * command 06/02, and the device answers with one 06/03 frame per scan whose payload is the scan
 * number (4 bytes), the time stamp in ms (4), the resolution x 100000 (4), the point count (2) and
 * then distance and intensity per point (2 bytes each), all big-endian.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace CaltaRix.Common
{
    public class Radar_Driver
    {
        private readonly object locker = new object();
        private TcpClient client;
        private bool connected = false;
        // 收到的扫描数，GetDistanceIntensity 等它增加
        private int scanCount = 0;
        private int[] distances = new int[0];
        private int[] intensities = new int[0];

        /// <summary>
        /// 角分辨率（度）
        /// </summary>
        public double AngResolution { get; private set; }
        public int PointsCount { get; private set; }
        /// <summary>
        /// 扫描序号
        /// </summary>
        public int CurTotalNum { get; private set; }
        /// <summary>
        /// 设备时间戳（ms）
        /// </summary>
        public int SampleTime { get; private set; }

        /// <summary>
        /// 连接设备并在后台接收扫描；再次调用时换用新连接
        /// </summary>
        public bool Open(string ip, int port)
        {
            try
            {
                TcpClient c = new TcpClient();
                c.Connect(ip, port);
                lock (locker)
                {
                    if (client != null)
                        client.Close();
                    client = c;
                    connected = true;
                }
                Thread thread = new Thread(() => ReceiveScans(c));
                thread.IsBackground = true;
                thread.Start();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool StartMeasureData()
        {
            byte[] frame = { 0xFE, 0x5A, 0xA5, 0x55, 0x00, 0x03, 0x00, 0x06, 0x02 };
            frame[6] = XorCheckSum(frame, 7, 2);
            try
            {
                client.GetStream().Write(frame, 0, frame.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 等待下一个完整扫描并复制到数组（数组不够大时换成新数组）；1秒内没有扫描或连接已断开时返回false
        /// </summary>
        public bool GetDistanceIntensity(ref int[] distances, ref int[] intensities)
        {
            lock (locker)
            {
                int seen = scanCount;
                while (scanCount == seen)
                {
                    if (!connected || !Monitor.Wait(locker, 1000))
                        return false;
                }
                if (distances.Length < PointsCount)
                    distances = new int[PointsCount];
                if (intensities.Length < PointsCount)
                    intensities = new int[PointsCount];
                Array.Copy(this.distances, distances, PointsCount);
                Array.Copy(this.intensities, intensities, PointsCount);
                return true;
            }
        }

        private void ReceiveScans(TcpClient c)
        {
            try
            {
                NetworkStream stream = c.GetStream();
                byte[] length = new byte[2];
                while (true)
                {
                    // 寻找帧头
                    uint head = 0;
                    while (head != 0xFE5AA555)
                    {
                        int b = stream.ReadByte();
                        if (b < 0)
                            return;
                        head = (head << 8) | (uint)b;
                    }
                    stream.ReadExactly(length, 0, 2);
                    // body[0] 校验，[1] 命令，[2] 子命令，[3..] 数据
                    byte[] body = new byte[(length[0] << 8) | length[1]];
                    stream.ReadExactly(body, 0, body.Length);
                    if (body.Length < 17 || body[1] != 0x06 || body[2] != 0x03 || XorCheckSum(body, 1, body.Length - 1) != body[0])
                        continue;

                    int count = (body[15] << 8) | body[16];
                    int[] d = new int[count];
                    int[] s = new int[count];
                    for (int i = 0; i < count; i++)
                    {
                        d[i] = (body[17 + 4 * i] << 8) | body[18 + 4 * i];
                        s[i] = (body[19 + 4 * i] << 8) | body[20 + 4 * i];
                    }
                    lock (locker)
                    {
                        CurTotalNum = ReadInt32(body, 3);
                        SampleTime = ReadInt32(body, 7);
                        AngResolution = ReadInt32(body, 11) / 100000.0;
                        PointsCount = count;
                        distances = d;
                        intensities = s;
                        scanCount++;
                        Monitor.PulseAll(locker);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (locker)
                {
                    if (client == c)
                        connected = false;
                    Monitor.PulseAll(locker);
                }
            }
        }

        private static int ReadInt32(byte[] buffer, int offset)
        {
            return (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
        }

        // 与程序中 DataCheck.XorCheckSum 相同
        private static byte XorCheckSum(byte[] buffer, int offset, int count)
        {
            byte sum = 0;
            for (int i = offset; i < offset + count; i++)
                sum ^= buffer[i];
            return sum;
        }
    }
}
