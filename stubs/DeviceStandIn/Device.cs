// State of the YB27 stand-in and its answers to the command frames (see Program.cs).
using System.Buffers.Binary;
using System.Net;
using System.Text;

namespace DeviceStandIn
{
    sealed class Device
    {
        public static readonly string[] Models = { "YB27-15CE", "YB27-25CE", "YB27-40HE", "YB27-15CS", "YB27-25CS", "YB27-40HS" };
        // 电机转速 id 1-8 (Hz)，角分辨率 id 3-9 (度)
        static readonly int[] SpeedHzById = { 0, 10, 15, 20, 25, 28, 30, 40, 50 };
        static readonly double[] ResolutionById = { 0, 0, 0, 0.1, 0.15, 0.2, 0.25, 0.3, 0.5, 1.0 };
        const int FlashBase = 0x164000, FitBase = 0x40000, FieldPoints = 901, FieldResolution = 30000, PackagePoints = 500;
        static readonly int[] FactoryCalibration = { 0, 0, 100 };   // distance mm, angle 0.01°, intensity

        readonly Scene scene;
        readonly byte[] inputs;
        readonly DateTime started = DateTime.Now;
        string model, serial = "20240601-000001";
        int limitDistance;
        readonly byte[] mac = { 0x02, 0x59, 0x42, 0x27, 0x00, 0x01 };
        byte[] ip, mask = { 255, 255, 255, 0 }, gateway;
        int port = 2002;
        readonly string firmVersion = "1203", hardVersion = "1001";
        int speedId, resolutionId;
        byte baudId = 12, resolution232Id = 8, trailLevel = 12, frontJumpLevel = 3;
        byte workMode = 1, scanTimes = 2, cfgState;
        readonly byte[] options = new byte[64];
        readonly int[][] fields = Enumerable.Range(0, 48).Select(_ => new int[FieldPoints]).ToArray();
        readonly byte[] flash = Enumerable.Repeat((byte)0xFF, 1 << 20).ToArray();
        readonly int[] calibration = (int[])FactoryCalibration.Clone();
        readonly byte[] fitTable = FitTable(64);
        readonly Dictionary<byte, (int[] Distances, int Resolution)> profiles = new();

        public Device(string model, IPAddress address, byte[] inputs, Scene scene)
        {
            this.model = model;
            this.inputs = inputs;
            this.scene = scene;
            ip = address.GetAddressBytes();
            gateway = new byte[] { ip[0], ip[1], ip[2], 1 };
            limitDistance = int.Parse(model.Substring(5, 2)) * 1000;
            // 出厂参数：CE 20 Hz 0.15°，HE 25 Hz 0.1°，CS/HS 30 Hz 0.3°
            (speedId, resolutionId) = model.Substring(7, 2) switch { "CE" => (3, 4), "HE" => (4, 3), _ => (6, 7) };
        }

        public string IpText => new IPAddress(ip).ToString();
        public int SpeedHz => SpeedHzById[speedId];
        double Resolution => ResolutionById[resolutionId];
        int PointCount => (int)Math.Round(270 / Resolution) + 1;

        /// <summary>
        /// The reply payload to one request, or null for no reply. Write requests are echoed.
        /// </summary>
        public byte[] Handle(byte cmd, byte sub, byte[] data)
        {
            switch (cmd << 8 | sub)
            {
                case 0xB001:
                    return Identity();
                case 0xB002:
                    if (!data.AsSpan(0, 6).SequenceEqual(mac))
                        return null;
                    ip = data[6..10];
                    mask = data[10..14];
                    gateway = data[14..18];
                    port = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(18));
                    return data;
                case 0x0001:
                case 0x0002:
                    return Array.Empty<byte>();
                case 0x0101:
                    {
                        var p = new byte[92];
                        Ascii(p, 0, model, 40);
                        Ascii(p, 40, serial, 32);
                        Ascii(p, 72, firmVersion, 4);
                        Ascii(p, 76, hardVersion, 4);
                        BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(80), (ushort)limitDistance);
                        return p;
                    }
                case 0x0102:
                    model = Text(data, 0, 40);
                    serial = Text(data, 40, 32);
                    limitDistance = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(72));
                    return data;
                case 0x01A0:
                    return Fpga();
                case 0x0701:
                    {
                        var p = new byte[24];
                        BinaryPrimitives.WriteInt32BigEndian(p, speedId);
                        BinaryPrimitives.WriteInt32BigEndian(p.AsSpan(4), resolutionId);
                        p[8] = baudId;
                        p[9] = resolution232Id;
                        p[10] = trailLevel;
                        p[11] = frontJumpLevel;
                        return p;
                    }
                case 0x0702:
                    {
                        int speed = BinaryPrimitives.ReadInt32BigEndian(data), res = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(4));
                        // 不认识的 id 保留原值
                        if (speed >= 1 && speed < SpeedHzById.Length)
                            speedId = speed;
                        if (res >= 3 && res < ResolutionById.Length)
                            resolutionId = res;
                        (baudId, resolution232Id, trailLevel, frontJumpLevel) = (data[8], data[9], data[10], data[11]);
                        return data;
                    }
                case 0x0901:
                    return new byte[] { (byte)(cfgState == 2 ? 2 : 1) };   // 1 = 设备没有配置
                case 0x0902:
                    cfgState = data[0];
                    return data;
                case 0x0903:
                    {
                        var p = new byte[32];
                        (p[0], p[1]) = (workMode, scanTimes);
                        return p;
                    }
                case 0x0904:
                    (workMode, scanTimes) = (data[0], data[1]);
                    return data;
                case 0x0920:
                    return (byte[])options.Clone();
                case 0x0921:
                    Array.Copy(data, options, 64);
                    return data;
                case 0x0922:
                case 0x0923:
                case 0x0924:
                    return Package(data[0], data[1], fields[(data[0] - 1) * 3 + sub - 0x22], FieldResolution);
                case 0x0925:
                case 0x0926:
                case 0x0927:
                    {
                        var field = fields[(data[0] - 1) * 3 + sub - 0x25];
                        int first = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(7)), n = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(11));
                        for (int i = 0; i < n && first + i < FieldPoints; i++)
                            field[first + i] = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(17 + 2 * i));
                        return data;
                    }
                case 0x090A:
                    return ReadMemory(data, flash, FlashBase);
                case 0x090B:
                    {
                        int address = BinaryPrimitives.ReadInt32BigEndian(data), n = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(4));
                        Array.Copy(data, 8, flash, address - FlashBase, n);
                        return data;
                    }
                case 0x091A:
                    return DiagState();
                case 0x0910:
                case 0x0601:
                    {
                        if (data[0] == 0 || !profiles.ContainsKey(cmd))
                            profiles[cmd] = (Scan(Resolution, PointCount).Distances, (int)Math.Round(Resolution * 100000));
                        var (distances, res) = profiles[cmd];
                        return Package(0, data[0], distances, res);
                    }
                case 0x0402:
                    {
                        var p = new byte[12];
                        for (int i = 0; i < 3; i++)
                            BinaryPrimitives.WriteInt32BigEndian(p.AsSpan(4 * i), calibration[i]);
                        return p;
                    }
                case 0x0403:
                    FactoryCalibration.CopyTo(calibration, 0);
                    return Array.Empty<byte>();
                case 0x0408:
                    for (int i = 0; i < 3; i++)
                        calibration[i] = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(4 * i));
                    return data;
                case 0x0201:
                    return ReadMemory(data, fitTable, FitBase);
                case 0x0E01:
                    return BaseTable();
                default:
                    return data;   // 04/01 and anything else: echo
            }
        }

        /// <summary>
        /// One 06/03 frame of the TCP stream: scan number, time stamp ms, resolution x 100000,
        /// point count, then distance and intensity per point, all big-endian.
        /// </summary>
        public byte[] ScanFrame(uint scanNumber)
        {
            var (distances, intensities) = Scan(Resolution, PointCount);
            var p = new byte[14 + 4 * distances.Length];
            BinaryPrimitives.WriteUInt32BigEndian(p, scanNumber);
            BinaryPrimitives.WriteUInt32BigEndian(p.AsSpan(4), (uint)(DateTime.Now - started).TotalMilliseconds);
            BinaryPrimitives.WriteUInt32BigEndian(p.AsSpan(8), (uint)Math.Round(Resolution * 100000));
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(12), (ushort)distances.Length);
            for (int i = 0; i < distances.Length; i++)
            {
                BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(14 + 4 * i), (ushort)distances[i]);
                BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(16 + 4 * i), (ushort)intensities[i]);
            }
            return Frame.Build(0x06, 0x03, p);
        }

        /// <summary>
        /// One scan from -45° on. The calibration parameters act on it relative to their factory
        /// values: the angle one (0.01°) turns the scene, the distance one (mm) adds to every
        /// distance.
        /// </summary>
        (int[] Distances, int[] Intensities) Scan(double resolution, int count)
        {
            var distances = new int[count];
            var intensities = new int[count];
            double turn = (calibration[1] - FactoryCalibration[1]) * 0.01;
            for (int i = 0; i < count; i++)
            {
                var (d, intensity) = scene.At(-45 + i * resolution + turn);
                distances[i] = Math.Clamp(d + calibration[0] - FactoryCalibration[0] + Scene.Noise(3), 0, 65535);
                intensities[i] = Math.Clamp(intensity + Scene.Noise(intensity * 0.01), 0, 65535);
            }
            return (distances, intensities);
        }

        // 区域/轮廓分包：0 区域组 1 包序号 2 包数 3-6 总点数 7-10 起始点 11-12 本包点数 13-16 分辨率x100000
        static byte[] Package(int fsIndex, int pkgIndex, int[] points, int resolution)
        {
            int first = Math.Min(pkgIndex * PackagePoints, points.Length), n = Math.Min(PackagePoints, points.Length - first);
            var p = new byte[17 + 2 * n];
            p[0] = (byte)fsIndex;
            p[1] = (byte)pkgIndex;
            p[2] = (byte)((points.Length + PackagePoints - 1) / PackagePoints);
            BinaryPrimitives.WriteInt32BigEndian(p.AsSpan(3), points.Length);
            BinaryPrimitives.WriteInt32BigEndian(p.AsSpan(7), first);
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(11), (ushort)n);
            BinaryPrimitives.WriteInt32BigEndian(p.AsSpan(13), resolution);
            for (int i = 0; i < n; i++)
                BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(17 + 2 * i), (ushort)points[first + i]);
            return p;
        }

        // 读存储：回显地址和长度，然后是数据（范围外为 FF）
        static byte[] ReadMemory(byte[] request, byte[] memory, int baseAddress)
        {
            int address = BinaryPrimitives.ReadInt32BigEndian(request), n = BinaryPrimitives.ReadInt32BigEndian(request.AsSpan(4));
            var p = new byte[8 + n];
            Array.Copy(request, p, 8);
            for (int i = 0; i < n; i++)
            {
                long o = (long)address - baseAddress + i;
                p[8 + i] = o >= 0 && o < memory.Length ? memory[o] : (byte)0xFF;
            }
            return p;
        }

        byte[] Identity()
        {
            var p = new byte[100];
            Ascii(p, 0, model, 40);
            Ascii(p, 40, serial, 32);
            mac.CopyTo(p, 72);
            ip.CopyTo(p, 78);
            mask.CopyTo(p, 82);
            gateway.CopyTo(p, 86);
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(90), (ushort)port);
            Ascii(p, 92, firmVersion, 4);
            Ascii(p, 96, hardVersion, 4);
            return p;
        }

        byte[] Fpga()
        {
            var p = new byte[107];
            Ascii(p, 0, hardVersion, 4);
            Ascii(p, 4, "3002", 4);
            BinaryPrimitives.WriteUInt32BigEndian(p.AsSpan(8), (uint)(DateTime.Now - started).TotalMilliseconds);
            p[12] = 1;                                                   // 含强度
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(13), (ushort)SpeedHz);
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(15), (ushort)PointCount);
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(17), (ushort)PointCount);
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(19), (ushort)PointCount);
            p[21] = 3;                                                   // 距离精度 mm
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(26), (ushort)SpeedHz);
            for (int i = 0; i < 39; i++)
                BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(29 + 2 * i), (ushort)(800 + 25 * i + Scene.Noise(2)));
            return p;
        }

        /// <summary>
        /// 0 active field set (first option whose non-zero inputs equal the inputs, an all-zero option
        /// included, 1-based, 0 if none), 1-4 inputs, 5-7 outputs (1 ON: the field is free), 8 fault output, 10 fault state.
        /// </summary>
        byte[] DiagState()
        {
            var p = new byte[16];
            for (int s = 0; s < 16 && p[0] == 0; s++)
            {
                var option = options.AsSpan(4 * s, 4).ToArray();
                if (option.Select((o, k) => o == 0 || o == inputs[k]).All(m => m))
                    p[0] = (byte)(s + 1);
            }
            inputs.CopyTo(p, 1);
            var profile = Scan(FieldResolution / 100000.0, FieldPoints).Distances;
            for (int f = 0; f < 3; f++)
            {
                bool free = p[0] != 0 && !fields[(p[0] - 1) * 3 + f].Where((d, i) => d > 0 && profile[i] < d).Any();
                p[5 + f] = (byte)(free ? 1 : 2);
            }
            p[8] = 2;
            return p;
        }

        // 基准表：个数，基准值，距离，强度
        static byte[] BaseTable()
        {
            const int n = 40;
            var p = new byte[3 + 4 * n];
            p[0] = n;
            BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(1), 1000);
            for (int i = 0; i < n; i++)
            {
                int d = 250 * (i + 1);
                BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(3 + 2 * i), (ushort)d);
                BinaryPrimitives.WriteUInt16BigEndian(p.AsSpan(3 + 2 * n + 2 * i), (ushort)(60000000 / (d + 2000)));
            }
            return p;
        }

        // 拟合时间表（小端）：N，55 AA，最大脉宽，结束脉宽，N 个拟合时间，DoCheckSum 字
        static byte[] FitTable(int n)
        {
            var t = new byte[8 + 2 * n + 2];
            BinaryPrimitives.WriteUInt16LittleEndian(t, (ushort)n);
            (t[2], t[3]) = (0x55, 0xAA);
            BinaryPrimitives.WriteUInt16LittleEndian(t.AsSpan(4), 1200);
            BinaryPrimitives.WriteUInt16LittleEndian(t.AsSpan(6), 800);
            for (int i = 0; i < n; i++)
                BinaryPrimitives.WriteUInt16LittleEndian(t.AsSpan(8 + 2 * i), (ushort)(100 + 37 * i));
            int sum = t.Take(8 + 2 * n).Sum(b => b);
            BinaryPrimitives.WriteUInt16LittleEndian(t.AsSpan(8 + 2 * n), (ushort)sum);
            return t;
        }

        static void Ascii(byte[] p, int offset, string text, int size) =>
            Encoding.ASCII.GetBytes(text, 0, Math.Min(text.Length, size), p, offset);

        static string Text(byte[] p, int offset, int size) =>
            Encoding.ASCII.GetString(p, offset, size).Split('\0')[0];
    }
}
