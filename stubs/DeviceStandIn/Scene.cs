// What the YB27 stand-in sees, and its frame format (see Program.cs).
using System.Globalization;

namespace DeviceStandIn
{
    /// <summary>
    /// A room around the scanner (walls 4000 mm at 0° and 180°, 5000 mm at 90°, 3000 mm behind)
    /// with targets over it, each an arc "fromDegree toDegree distanceMm intensity"; later
    /// targets win.
    /// </summary>
    sealed class Scene
    {
        readonly List<(double From, double To, int Distance, int Intensity)> targets = new();

        /// <summary>
        /// The measurement and precision target at 90°, 1000 mm, intensity 15000, and the angle
        /// calibration plates at 70° and 110°, 975 mm, dull. The walls at 0° and 180° serve the line test.
        /// </summary>
        public static Scene Default()
        {
            var scene = new Scene();
            scene.targets.Add((88, 92, 1000, 15000));
            scene.targets.Add((68, 72, 975, 4000));
            scene.targets.Add((108, 112, 975, 4000));
            return scene;
        }

        public static Scene Load(string path)
        {
            var scene = new Scene();
            foreach (var line in File.ReadLines(path))
            {
                var parts = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                var v = parts.Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                scene.targets.Add((v[0], v[1], (int)v[2], (int)v[3]));
            }
            return scene;
        }

        public (int Distance, int Intensity) At(double degree)
        {
            for (int k = targets.Count - 1; k >= 0; k--)
                if (degree >= targets[k].From && degree <= targets[k].To)
                    return (targets[k].Distance, targets[k].Intensity);
            double a = degree * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a), t = double.MaxValue;
            if (Math.Abs(c) > 1e-9)
                t = 4000 / Math.Abs(c);
            if (Math.Abs(s) > 1e-9)
                t = Math.Min(t, (s > 0 ? 5000 : 3000) / Math.Abs(s));
            return ((int)Math.Round(t), 3000);
        }

        /// <summary>
        /// Gaussian noise with the given standard deviation, rounded.
        /// </summary>
        public static int Noise(double sigma) =>
            (int)Math.Round(sigma * Math.Sqrt(-2 * Math.Log(1 - Random.Shared.NextDouble())) * Math.Cos(2 * Math.PI * Random.Shared.NextDouble()));
    }

    /// <summary>
    /// FE 5A A5 55, length BE16 (bytes from 6 to the end), XOR of bytes 7..end, command,
    /// subcommand, data.
    /// </summary>
    static class Frame
    {
        public static byte[] Build(byte cmd, byte sub, byte[] data)
        {
            int length = data.Length + 3;
            if (length > 0xFFFF)
                throw new ArgumentException("frame too long");
            var f = new byte[length + 6];
            (f[0], f[1], f[2], f[3], f[4], f[5], f[7], f[8]) = (0xFE, 0x5A, 0xA5, 0x55, (byte)(length >> 8), (byte)length, cmd, sub);
            data.CopyTo(f, 9);
            f[6] = Xor(f);
            return f;
        }

        public static byte Xor(byte[] f)
        {
            byte x = 0;
            for (int i = 7; i < f.Length; i++)
                x ^= f[i];
            return x;
        }
    }

    /// <summary>
    /// Cuts whole frames out of a byte stream; skips bytes before a header and frames whose XOR
    /// is wrong.
    /// </summary>
    sealed class FrameReader
    {
        readonly List<byte> buffer = new();

        public List<byte[]> Feed(byte[] data, int count)
        {
            var frames = new List<byte[]>();
            buffer.AddRange(data.Take(count));
            while (true)
            {
                int h = 0;
                while (h + 3 < buffer.Count && !(buffer[h] == 0xFE && buffer[h + 1] == 0x5A && buffer[h + 2] == 0xA5 && buffer[h + 3] == 0x55))
                    h++;
                buffer.RemoveRange(0, h);
                if (buffer.Count < 6)
                    return frames;
                int total = (buffer[4] << 8 | buffer[5]) + 6;
                if (total < 9)
                {
                    buffer.RemoveAt(0);
                    continue;
                }
                if (buffer.Count < total)
                    return frames;
                var frame = buffer.GetRange(0, total).ToArray();
                if (Frame.Xor(frame) == frame[6])
                {
                    buffer.RemoveRange(0, total);
                    frames.Add(frame);
                }
                else
                {
                    Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} dropped a frame with a wrong checksum");
                    buffer.RemoveAt(0);
                }
            }
        }
    }
}
