/*
 * Holds one device's sampling data: up to 1024 raw time/width samples, 3652 fitted points whose
 * widths the constructor fixes, and a second set of fitted times read back from the device with a
 * two-byte checksum. A read-back runs in a set order: Initialize resets the counters, then each
 * incoming word goes through SetRechoFitTimesAt until IsFinishReadFitTimes turns true, then one
 * more call supplies the checksum, and finally IsRechoFitTimesCorrect rebuilds the frame and
 * compares checksums. DisplayWidth and DisplayTime round the stored maxima up to axis limits.
 * SamplePoint is a width/time pair with vector arithmetic, ordered by width.
 */
using System;
using CaltaRix.Utility;


namespace RadarSampling
{
    /// <summary>
    /// 采样点数据
    /// 包括原始采样点1024个数据
    /// 也包括拟合采样点3652个数据
    /// 和控制多边形 四个点
    /// </summary>
    public class SamplePointsModel
    {
        // 记录采样点的数目
        private int sampleCount = -1;

        // 原始采样点1024
        private int[] sampleTimes = new int[1024];
        private int[] sampleWidths = new int[1024];
        private int[] sampleTimesIntial = new int[1024];

        // 拟合点3652
        private int[] fitWidths = new int[3652];
        private int[] fitTimes = new int[3652];
        /// <summary>
        /// All of these start at -1, and Initialize restores that value. DisplayWidth treats a
        /// maxWidth of -1 like any other value under 15000.
        /// </summary>
        private int minFitIndex = -1;
        private int maxFitIndex = -1;
        private int maxWidth = -1;
        private int minWidth =-1;
        private int maxTime =-1;
        
        // 控制多边形节点
        private SamplePoint[] samplePoints;
        /// <summary>
        /// Both arrays hold four references that stay null until assigned. samplePoints has no
        /// array until one is set.
        /// </summary>
        private SamplePoint[] joints = new SamplePoint[4];
        private SamplePoint[] controlPoints = new SamplePoint[4];

        // 曲线方程
        private int currentWidthOrder = 0;
        private double a; private double b; private double c; private double d;
        private double d12; private double d23; private double d34;
        private double d13; private double d24;
        private double[] roots = new double[3];

        // 拟合显示范围
        public int SampleCount { get => sampleCount; set => sampleCount = value; }
        public int[] SampleTimes { get => sampleTimes; set => sampleTimes = value; }
        public int[] SampleWidths { get => sampleWidths; set => sampleWidths = value; }
        public int[] SampleTimesIntial { get => sampleTimesIntial; set => sampleTimesIntial = value; }
        public int[] FitWidths { get => fitWidths; set => fitWidths = value; }
        public int[] FitTimes { get => fitTimes; set => fitTimes = value; }
        public int MinFitIndex { get => minFitIndex; set => minFitIndex = value; }
        public int MaxFitIndex { get => maxFitIndex; set => maxFitIndex = value; }
        public int MaxWidth { get => maxWidth; set => maxWidth = value; }
        public int MinWidth { get => minWidth; set => minWidth = value; }
        internal SamplePoint[] Joints { get => joints; set => joints = value; }
        internal SamplePoint[] ControlPoints { get => controlPoints; set => controlPoints = value; }
        internal SamplePoint[] SamplePoints { get => samplePoints; set => samplePoints = value; }

        // 原始采样显示范围
        private int minDisplayWidth = 15000;
        public int MinDisplayWidth { get => minDisplayWidth; set => minDisplayWidth = value; }
        private int minDisplayTime = 1000;
        public int MinDisplayTime { get => minDisplayTime; set => minDisplayTime = value; }

        /// <summary>
        /// 增加到5的倍数
        /// </summary>
        public int DisplayWidth
        {
            // Rounds maxWidth up to 15000 plus a whole number of 5000 steps. For example, 21000
            // gives n = 1 with remainder 1000, so n becomes 2 and the result is 25000. Exactly
            // 20000 has no remainder and stays 20000. Anything under 15000, including the initial
            // -1, gives 15000.
            get
            {
                if (maxWidth < 15000)
                {
                    return 15000;
                }
                else
                {
                    int n = (maxWidth - 15000) / 5000;
                    int remain = (maxWidth - 15000) % 5000;
                    if (remain != 0)
                    {
                        n++;
                    }
                    return 15000 + n * 5000;
                }

            }
        }
        public int DisplayTime
        {
            // Uses the same rounding as DisplayWidth on maxTime, with a floor of 1000 and steps of
            // 500: 1800 gives n = 1 with remainder 300, so the result is 2000. maxTime has no
            // public setter, so the 1000 floor applies while it still holds its initial -1.
            get
            {
                if (maxTime < 1000)
                {
                    return 1000;
                }
                else
                {
                    int  n = (maxTime - 1000) / 500;
                    int remain = (maxTime - 1000) % 500;
                    if (remain != 0)
                    {
                        n++;
                    }
                    return 1000 + n * 500;
                }

            }
        }

        // 采样校验 -- 读取原始采样数据时使用
        private byte[] checkSum = new byte[2];
        public byte[] CheckSum { get => checkSum; set => checkSum = value; }

        /// <summary>
        /// 初始化拟合点宽度
        /// </summary>
        public SamplePointsModel()
        {
            // Widths rise by 2 from 200 at index 0 to 6002 at index 2901. From index 2902 (6034)
            // they rise by 32 up to 30002 at index 3651. The table is strictly increasing and
            // fills all 3652 slots.
            for (int i = 0; i < 2902; i++)
                fitWidths[i] = 200 + i * 2;
            for (int i = 2902; i < 3652; i++)
                fitWidths[i] = 6002 + (i - 2901) * 32;
        }

        /// <summary>
        /// This is the index of the last read-back fitted time, so the number of values expected is
        /// this plus one; -1 means none.
        /// </summary>
        private int rechoMaxFitIndex = -1;
        private int rechoMaxWidth = -1;
        public int RechoMaxFitIndex { get => rechoMaxFitIndex; set => rechoMaxFitIndex = value; }
        public int RechoMaxWidth { get => rechoMaxWidth; set => rechoMaxWidth = value; }

        // 每Widset对应的时间
        private int[] rechoFitTimes = new int[3652];
        public int[] RechoFitTimes { get => rechoFitTimes; set => rechoFitTimes = value; }

        // 采样校验 -- 读取原始采样数据时使用
        private byte[] rechoChechSum = new byte[2];
        public byte[] RechoChechSum { get => rechoChechSum; set => rechoChechSum = value; }

        /// <summary>
        /// 判断采样数据是否正确
        /// </summary>
        public bool IsRechoFitTimesCorrect
        {
            get
            {
                // Rebuilds the frame that the checksum covers: an 8-byte head followed by two
                // bytes per fitted time. With rechoMaxFitIndex = 2 the buffer is 8 + 3 * 2 = 14
                // bytes. At -1 it is the 8-byte head only, and the loop adds nothing.
                byte[] buff = new byte[8 + (rechoMaxFitIndex + 1) * 2];
                // 包头
                buff[0] = (byte)(rechoMaxFitIndex + 1);
                buff[1] = (byte)((rechoMaxFitIndex + 1) >> 8);
                // Two fixed marker bytes sit between the count and the sampling parameters.
                buff[2] = (byte)0x55;
                buff[3] = (byte)0xaa;

                // 采样参数
                buff[4] = (byte)(rechoMaxWidth);
                buff[5] = (byte)(rechoMaxWidth >> 8);
                // This field is the read-back end width, not EndSamplingWidth.
                buff[6] = (byte)(rechoEndSamplingWidth);
                buff[7] = (byte)(rechoEndSamplingWidth >> 8);

                // 数据
                for (int i=0;i<= rechoMaxFitIndex;i++)
                {
                    // Values are cut to 16 bits, so any higher bits are not part of the frame.
                    buff[8 + i * 2] = (byte)rechoFitTimes[i];
                    buff[9 + i * 2] = (byte)(rechoFitTimes[i]>>8);
                }

                // 校验码
                byte[] check = DataCheck.DoCheckSum(buff);
                // Only the first two bytes of the DoCheckSum result are compared, against the
                // bytes stored by SetRechoFitTimesAt. The first mismatch returns false.
                for (int i = 0; i < 2; i++)
                {
                    if (check[i] != rechoChechSum[i])
                        return false;
                }
                return true;
            }
        }
        private int curIndex = 0;
        public int CurIndex { get => curIndex; set => curIndex = value; }
        /// <summary>
        /// Called once per received word. The branch is chosen by the internal counter curIndex,
        /// not by index. While curIndex is at most rechoMaxFitIndex, the value goes to
        /// rechoFitTimes[index]. The first call after that splits the value into the checksum, low
        /// byte first. With rechoMaxFitIndex = 2, calls 0 to 2 store times and call 3 stores the
        /// checksum; any later calls overwrite the checksum again.
        /// </summary>
        public void SetRechoFitTimesAt(int index, int value)
        {
            if (curIndex <= rechoMaxFitIndex) 
                rechoFitTimes[index] = value;
            else
            {
                rechoChechSum[0] = (byte)value;
                rechoChechSum[1] = (byte)(value >> 8);
            }
            curIndex++;

        }
        /// <summary>
        /// Must run before a new read-back so that curIndex restarts at 0; otherwise incoming
        /// values would fall into the checksum branch. The recho maxima, the end widths and the
        /// checksum bytes keep their values.
        /// </summary>
        public void Initialize()
        {
            // 记录采样点的数目
            sampleCount = -1;
            minFitIndex = -1;
            maxFitIndex = -1;
            maxWidth = -1;
            minWidth = -1;
            curIndex = 0;
            if (fitTimes != null)
            {
                Array.Clear(fitTimes, 0, fitTimes.Length);
            }
            if(rechoFitTimes!=null)
            {
                Array.Clear(rechoFitTimes, 0, rechoFitTimes.Length);
            }
        }
        public bool IsFinishReadFitTimes
        {
            get
            {
                // Becomes true once rechoMaxFitIndex + 1 calls have been counted. While
                // rechoMaxFitIndex is still -1 it is true at once. The checksum call comes after
                // this turns true.
                return curIndex > RechoMaxFitIndex;
            }
        }

        private int endSamplingWidth = 1000;
        public int EndSamplingWidth { get => endSamplingWidth; set => endSamplingWidth = value; }
        private int rechoEndSamplingWidth = -1;
        public int RechoEndSamplingWidth { get => rechoEndSamplingWidth; set => rechoEndSamplingWidth = value; }
    }
     /// <summary>
     /// A width/time pair used as a 2D vector. Every operator returns a new instance and leaves its
     /// operands unchanged.
     /// </summary>
     class SamplePoint : IComparable
    {
        private double width;
        public double Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }
        private double time;
        public double Time
        {
            get
            {
                return time;
            }
            set
            {
                time = value;
            }
        }
        public SamplePoint(double width, double time)
        {
            Width = width; Time = time;
        }
        public SamplePoint() : this(0, 0) { }
        /// <summary>
        /// Copies both coordinates into a new point, so later changes to other do not reach the
        /// copy.
        /// </summary>
        public SamplePoint(SamplePoint other)
        {
            Width = other.width;
            Time = other.Time;
        }
        /// <summary>
        /// 重载运算符
        /// </summary>


        public static SamplePoint operator +(SamplePoint A, SamplePoint B)
        {
            SamplePoint Result = new SamplePoint();
            Result.Width = A.Width + B.Width;
            Result.Time = A.Time + B.Time;
            return Result;
        }
        public static SamplePoint operator -(SamplePoint A, SamplePoint B)
        {
            SamplePoint Result = new SamplePoint();
            Result.Width = A.Width - B.Width;
            Result.Time = A.Time - B.Time;
            return Result;
        }

        public static SamplePoint operator *(SamplePoint A, double f)
        {
            SamplePoint Result = new SamplePoint();
            Result.Width = A.Width * f;
            Result.Time = A.Time * f;
            return Result;
        }
        public static SamplePoint operator *(double f, SamplePoint A)
        {
            SamplePoint Result = new SamplePoint();
            Result.Width = f * A.Width;
            Result.Time = f * A.Time;
            return Result;
        }
        public double Distance()  // 与原点的距离
        {
            return Math.Sqrt(Width * Width + Time * Time);

        }
        /// <summary>
        /// Euclidean distance, taken as the length of the difference vector from the origin.
        /// </summary>
        public static double DistaneAToB(SamplePoint A, SamplePoint B)  //A到B的距离
        {
            return (A - B).Distance();
        }
        /// <summary>
        /// Dividing by exactly zero throws a plain Exception rather than producing infinities.
        /// </summary>
        public static SamplePoint operator /(SamplePoint vc, double f)
        {
            if (f != 0)
            {
                SamplePoint result = new SamplePoint();
                result.Width = vc.Width / f;
                result.Time = vc.Time / f;
                return result;
            }
            else
                throw new Exception();
        }

        // 接口的实现：
        public int CompareTo(object obj)
        {
            // Orders by Width only, so points with equal widths compare as 0 whatever their Time,
            // and sorting gives ascending width. A non-SamplePoint argument fails the cast with
            // InvalidCastException, and null fails when other.Width is read.
            SamplePoint other = (SamplePoint)obj;
            if (Width - other.Width < 0)
                return -1;
            else if (Width - other.Width == 0)
                return 0;
            else
                return 1;
        }
    }
}
