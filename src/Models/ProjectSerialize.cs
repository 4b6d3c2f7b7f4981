/*
 * Holds one device configuration project in a binary-serializable form: fixed-size byte arrays for
 * identity and network data, scan parameters, and 16 field sets with 16 matching input options.
 * Identity bytes are exposed as strings through properties that stop at the first zero byte, and
 * the model number string drives the family checks, which read characters 5, 7 and 8. The
 * constructors allocate the arrays and choose motor speed and angle resolution from the model
 * family. Network fields are NonSerialized, so after binary deserialization they stay null until
 * InitNonSerializedFields allocates them again.
 */
using System;

namespace CaltaRix.Models
{
    /// <summary>
    /// 雷达配置工程
    /// </summary>
    [Serializable]
    public class ProjectSerialize
    {
        /// <summary>
        /// 型号
        /// </summary>
        public byte[] MN;
        /// <summary>
        /// 序列号
        /// </summary>
        public byte[] SN;
        /// <summary>
        /// MAC地址
        /// </summary>
        public byte[] Mac;
        /// <summary>
        /// 固件版本
        /// </summary>
        public byte[] FirmVersion;
        /// <summary>
        /// 硬件版本
        /// </summary>
        public byte[] HardVersion;

        /// <summary>
        /// IP地址
        /// </summary>
        [NonSerialized]
        public byte[] IP;
        /// <summary>
        /// 子网掩码
        /// </summary>
        [NonSerialized]
        public byte[] SubNetMask;
        /// <summary>
        /// 网络网关地址
        /// </summary>
        [NonSerialized]
        public byte[] NetGate;
        /// <summary>
        /// 端口
        /// </summary>
        [NonSerialized]
        public byte[] Port;

        /// <summary>
        /// 波特率
        /// </summary>
        public int BaudRate;
        /// <summary>
        /// 电机速度
        /// </summary>
        public int MotorSpeed;
        /// <summary>
        /// 角度分辨率
        /// </summary>
        public double AngleResolution;
        /// <summary>
        /// 角度分辨率(波特率232)
        /// </summary>
        public double AngleResolution232;
        /// <summary>
        /// 工作模式
        /// </summary>
        public int WorkMode;
        /// <summary>
        /// 扫描次数
        /// </summary>
        public int ScanTimes;
        /// <summary>
        /// 拖尾滤除等级
        /// </summary>
        public int TrailOptimizeLevel = 12;

        /// <summary>
        /// OptionalField lets serialized data that lacks this member still deserialize; because
        /// constructors and initializers do not run during binary deserialization, the field is
        /// then 0, not 3.
        /// </summary>
        [System.Runtime.Serialization.OptionalField]
        public int FrontJumpOptimizeLevel = 3;

        /// <summary>
        /// 高低字节分别代表连续禁止输出点与后面禁止输出点
        /// </summary>
        public FieldSet[] FieldSets = new FieldSet[16];
        /// <summary>
        /// 定义了一个16组的两个输入状态下场景
        /// </summary>
        public FieldSetOption[] FieldSetOptions = new FieldSetOption[16];
        /// <summary>
        /// Builds a project with no model number: all identity bytes are zero, motor speed is 25
        /// and angle resolution 0.2, and each of the 16 slots gets a fresh field set, built with
        /// its own index, and a fresh option. AngleResolution232 keeps its default of 0.
        /// </summary>
        public ProjectSerialize()
        {
            MN = new Byte[40];
            SN = new Byte[32];
            FirmVersion = new Byte[4];
            HardVersion = new Byte[4];
            IP = new Byte[4];
            SubNetMask = new Byte[4];
            NetGate = new Byte[4];
            Port = new Byte[2];

            BaudRate = 12;
            MotorSpeed = 25;
            AngleResolution = 0.2;

            TrailOptimizeLevel = 12;

            FrontJumpOptimizeLevel = 3;

            WorkMode = 1;
            ScanTimes = 2;

            for (int i = 0; i < 16; i++)
            {
                FieldSets[i] = new FieldSet(i);
                FieldSetOptions[i] = new FieldSetOption();
            }
        }

        /// <summary>
        /// MN is allocated before ModelNumber is assigned because the setter writes into that
        /// array; the family checks below then read the stored string.
        /// </summary>
        public ProjectSerialize(string modelNumber)
        {
            MN = new Byte[40];
            this.ModelNumber = modelNumber;
            SN = new Byte[32];
            FirmVersion = new Byte[4];
            HardVersion = new Byte[4];
            IP = new Byte[4];
            SubNetMask = new Byte[4];
            NetGate = new Byte[4];
            Port = new Byte[2];

            BaudRate = 12;

            for (int i = 0; i < 16; i++)
            {
                FieldSets[i] = new FieldSet(i);
                FieldSetOptions[i] = new FieldSetOption();
            }

            // Characters 7 and 8 pick the defaults: e.g. CE gets 20 and 0.15, HE gets 25 and 0.1,
            // CS, CD, HS and HD get 30 and 0.3, and anything else gets 30 and 0.25. A model number
            // shorter than 9 characters makes these checks throw IndexOutOfRangeException.
            if (IsCSModel || IsCDModel)
            {
                MotorSpeed = 30;
                AngleResolution = 0.3;
            }
            else if (IsHSModel || IsHDModel)
            {
                MotorSpeed = 30;
                AngleResolution = 0.3;
            }
            else if (IsCEModel)
            {
                MotorSpeed = 20;
                AngleResolution = 0.15;
            }
            else if (IsHEModel)
            {
                MotorSpeed = 25;
                AngleResolution = 0.1;
            }
            else
            {
                MotorSpeed = 30;
                AngleResolution = 0.25;
            }

            AngleResolution232 = 0.5;

            TrailOptimizeLevel = 12;

            FrontJumpOptimizeLevel = 3;

            WorkMode = 1;
            ScanTimes = 2;
        }

        /// <summary>
        /// Copies exactly 40 bytes, so the source must hold at least 40; a shorter array makes
        /// Array.Copy throw ArgumentException.
        /// </summary>
        public ProjectSerialize(byte[] modelNumber)
        {
            MN = new Byte[40];
            Array.Copy(modelNumber, MN, 40);
            SN = new Byte[32];
            FirmVersion = new Byte[4];
            HardVersion = new Byte[4];
            IP = new Byte[4];
            SubNetMask = new Byte[4];
            NetGate = new Byte[4];
            Port = new Byte[2];

            BaudRate = 12;
            for (int i = 0; i < 16; i++)
            {
                FieldSets[i] = new FieldSet(i);
                FieldSetOptions[i] = new FieldSetOption();
            }

            // Same defaults table as the string constructor, read from the copied bytes up to
            // their first zero.
            if (IsCSModel || IsCDModel)
            {
                MotorSpeed = 30;
                AngleResolution = 0.3;
            }
            else if (IsHSModel || IsHDModel)
            {
                MotorSpeed = 30;
                AngleResolution = 0.3;
            }
            else if (IsCEModel)
            {
                MotorSpeed = 20;
                AngleResolution = 0.15;
            }
            else if (IsHEModel)
            {
                MotorSpeed = 25;
                AngleResolution = 0.1;
            }
            else
            {
                MotorSpeed = 30;
                AngleResolution = 0.25;
            }
            AngleResolution232 = 0.5;

            TrailOptimizeLevel = 12;

            FrontJumpOptimizeLevel = 3;

            WorkMode = 1;
            ScanTimes = 2;
        }

        /// <summary>
        /// Zeroes every identity and network byte array and resets each field set; scan parameters,
        /// baud rate and input options keep their values.
        /// </summary>
        public void Initialize()
        {
            Array.Clear(MN, 0, MN.Length);
            Array.Clear(SN, 0, SN.Length);
            Array.Clear(FirmVersion, 0, FirmVersion.Length);
            Array.Clear(HardVersion, 0, HardVersion.Length);
            Array.Clear(IP, 0, IP.Length);
            Array.Clear(SubNetMask, 0, SubNetMask.Length);
            Array.Clear(NetGate, 0, NetGate.Length);
            Array.Clear(Port, 0, Port.Length);
            for (int i = 0; i < 16; i++)
            {
                FieldSets[i].Initialize();
            }
        }

        public String ModelNumber
        {
            get
            {
                // Each byte becomes the char with the same code, stopping at the first zero or
                // after 40 bytes, so a fully used array gives a 40 character string.
                String mn = "";
                for (int i = 0; i < 40; i++)
                {
                    if (MN[i] == 0)
                    {
                        break;
                    }
                    mn += ((Char)MN[i]).ToString();
                }
                return mn;
            }
            set
            {
                // Clearing first means a shorter new value leaves no tail of the old one.
                // Characters beyond 40 are dropped, each char keeps only its low byte, and a null
                // value throws.
                Array.Clear(MN, 0, MN.Length);
                for (int i = 0; (i < value.Length) && (i < 40); i++)
                {
                    MN[i] = ((byte)value[i]);
                }
            }
        }

        public String SerialNumber
        {
            get
            {
                String sn = "";
                for (int i = 0; i < 32; i++)
                {
                    if (SN[i] == 0)
                    {
                        break;
                    }
                    sn += ((Char)SN[i]).ToString();
                }
                return sn;
            }
            set
            {
                // Same scheme as ModelNumber, with a 32 byte limit.
                Array.Clear(SN, 0, SN.Length);
                for (int i = 0; (i < value.Length) && (i < 32); i++)
                {
                    SN[i] = ((byte)value[i]);
                }
            }
        }
        public String FirmWareVersion
        {
            get
            {
                String fv = "";
                for (int i = 0; i < 4; i++)
                {
                    fv += ((Char)FirmVersion[i]).ToString();
                    if (i != 3)
                    {
                        fv += ".";
                    }
                }
                return fv;
            }
            set
            {
                Array.Clear(FirmVersion, 0, FirmVersion.Length);
                for (int i = 0; (i < value.Length) && (i < 4); i++)
                {
                    FirmVersion[i] = ((byte)value[i]);
                }
            }
        }
        public String HardWareVersion
        {
            get
            {
                // Formatted the same way as FirmWareVersion.
                String hv = "";
                for (int i = 0; i < 4; i++)
                {
                    hv += ((Char)HardVersion[i]).ToString();
                    if (i != 3)
                    {
                        hv += ".";
                    }
                }
                return hv;
            }
            set
            {
                Array.Clear(HardVersion, 0, HardVersion.Length);
                for (int i = 0; (i < value.Length) && (i < 4); i++)
                {
                    HardVersion[i] = ((byte)value[i]);
                }
            }
        }

        /// <summary>
        /// Not serialized, so it reads 0 after binary deserialization.
        /// </summary>
        [NonSerialized]
        private byte categoryId;
        public byte CategoryId
        {
            get { return categoryId; }
            set { categoryId = value; }
        }

        /// <summary>
        /// 设置IP信息
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="value">值</param>
        public Boolean SetIP(int index, string value)
        {
            Boolean isOk;
            int temp;
            // Returns true for any text that parses as an integer; a value outside 0 to 255, such
            // as "300", still returns true but leaves the byte unchanged. index must be 0 to 3 or
            // the array access throws.
            isOk = int.TryParse(value, out temp);
            if (isOk)
            {
                if (((temp >= 0) && (temp <= 255)))
                {
                    IP[index] = (byte)temp;
                }
            }
            return isOk;

        }

        /// <summary>
        /// 设置子网掩码信息
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="value">值</param>
        public Boolean SetSubNetMask(int index, string value)
        {
            Boolean isOk;
            int temp;
            // Same rules as SetIP, applied to the mask bytes.
            isOk = int.TryParse(value, out temp);
            if (isOk)
            {
                if (((temp >= 0) && (temp <= 255)))
                {
                    SubNetMask[index] = (byte)temp;
                }
            }
            return isOk;
        }

        /// <summary>
        /// 设置网关信息
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="value">值</param>
        public Boolean SetNetGate(int index, string value)
        {
            Boolean isOk;
            int temp;
            // Same rules as SetIP, applied to the gateway bytes.
            isOk = int.TryParse(value, out temp);
            if (isOk)
            {
                if (((temp >= 0) && (temp <= 255)))
                {
                    NetGate[index] = (byte)temp;
                }
            }
            return isOk;
        }

        /// <summary>
        /// 设置端口信息 
        /// </summary>
        /// <param name="value">值</param>
        public Boolean SetPort(string value)
        {
            Boolean isOk;
            int temp;
            isOk = int.TryParse(value, out temp);
            if (isOk)
            {
                // Only 1 to 65534 is stored, and anything else returns false. The port is kept
                // high byte first, e.g. 8080 = 0x1F90 gives Port[0] = 0x1F and Port[1] = 0x90.
                if (temp > 0 && temp < 65535)
                {
                    Port[0] = (byte)((temp >> 8) & 0xFF);
                    Port[1] = (byte)((temp >> 0) & 0xFF);
                }
                else
                {
                    isOk = false;
                }
            }
            return isOk;
        }

        public void SetMotorSpeed(int value)
        {
        }

        /// <summary>
        /// XS 型号
        /// </summary>
        public bool IsXSModel
        {
            get
            {
                string mnString = ModelNumber;
                // Looks only at character 8, so any model with S there counts, whatever character
                // 7 is.
                if (mnString[8] == 'S')
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// CS 型号
        /// </summary>
        public bool IsCSModel
        {
            get
            {
                string mnString = ModelNumber;
                // Character 7 gives the C or H line and character 8 the S, E, D or R variant; both
                // must match here.
                if (mnString[7] == 'C' && mnString[8] == 'S')
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// HS 型号
        /// </summary>
        public bool IsHSModel
        {
            get
            {
                string mnString = ModelNumber;
                if (mnString[7] == 'H' && mnString[8] == 'S')
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// XE 型号
        /// </summary>
        public bool IsXEModel
        {
            get
            {
                string mnString = ModelNumber;
                if (mnString[8] == 'E')
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// CE 型号
        /// </summary>
        public bool IsCEModel
        {
            get
            {
                string mnString = ModelNumber;
                if (mnString[7] == 'C' && mnString[8] == 'E')
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// HE 型号
        /// </summary>
        public bool IsHEModel
        {
            get
            {
                string mnString = ModelNumber;
                if (mnString[7] == 'H' && mnString[8] == 'E')
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// XD 型号
        /// </summary>
        public bool IsXDModel
        {
            get
            {
                string mnString = ModelNumber;
                if (mnString[8] == 'D')
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// CD 型号
        /// </summary>
        public bool IsCDModel
        {
            get
            {
                string mnString = ModelNumber;
                if (mnString[7] == 'C' && mnString[8] == 'D')
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// HD 型号
        /// </summary>
        public bool IsHDModel
        {
            get
            {
                string mnString = ModelNumber;
                if (mnString[7] == 'H' && mnString[8] == 'D')
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// XR 型号
        /// </summary>
        public bool IsXRModel
        {
            get
            {
                string mnString = ModelNumber;
                if (mnString[8] == 'R')
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// CR 型号
        /// </summary>
        public bool IsCRModel
        {
            get
            {
                string mnString = ModelNumber;
                if (mnString[7] == 'C' && mnString[8] == 'R')
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// CX 型号 CS CD CR
        /// </summary>
        public bool IsCXModel
        {
            get
            {
                string mnString = ModelNumber;
                // True for every variant of the C line, including CE and CR.
                if (mnString[7] == 'C')
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// HX 型号 HE HS HD
        /// </summary>
        public bool IsHXModel
        {
            get
            {
                string mnString = ModelNumber;
                if (mnString[7] == 'H')
                {
                    return true;
                }
                return false;
            }
        }

        public bool Is15
        {
            get
            {
                // Character 5 is compared with a single digit; like the other checks, this throws
                // if the model number is too short.
                return (ModelNumber[5] == '1');
            }
        }
        public bool Is25
        {
            get
            {
                return (ModelNumber[5] == '2');
            }
        }
        public bool Is35
        {
            get
            {
                return (ModelNumber[5] == '3');
            }
        }
        public bool Is40
        {
            get
            {
                return (ModelNumber[5] == '4');
            }
        }

        /// <summary>
        /// 生成/更新扇区定义点
        /// </summary>
        public void GenerateFieldSetsPoints()
        {
            for (int i = 0; i < 16; i++)
            {
                // Hands the work to each of the 16 field sets in turn.
                FieldSets[i].GenerateFieldPoints();
            }
        }

        /// <summary>
        /// 初始化非序列化字段
        /// </summary>
        public void InitNonSerializedFields()
        {
            // Binary deserialization leaves NonSerialized fields null, so this restores zeroed
            // arrays of the sizes the constructors use.
            IP = new Byte[4];
            SubNetMask = new Byte[4];
            NetGate = new Byte[4];
            Port = new Byte[2];
        }

        /// <summary>
        /// 复制工程参数
        /// </summary>
        /// <param name="other"></param>
        public void Copy(ProjectSerialize other)
        {
            // Identity bytes are copied first, so the family checks below see the other project's
            // model number.
            Array.Copy(other.MN, MN, 40);
            Array.Copy(other.SN, SN, 32);
            Array.Copy(other.FirmVersion, FirmVersion, 4);
            Array.Copy(other.HardVersion, HardVersion, 4);
            BaudRate = other.BaudRate;

            // Field sets and input options are copied only for the CS, CD, HS and HD families; for
            // other models they keep their current content.
            if (IsCSModel || IsCDModel)
            {
                for (int i = 0; i < 16; i++)
                {
                    FieldSetOptions[i].Copy(other.FieldSetOptions[i]);
                    FieldSets[i].Copy(other.FieldSets[i]);
                }
            }
            else if (IsHSModel || IsHDModel)
            {
                for (int i = 0; i < 16; i++)
                {
                    FieldSetOptions[i].Copy(other.FieldSetOptions[i]);
                    FieldSets[i].Copy(other.FieldSets[i]);
                }
            }

            MotorSpeed = other.MotorSpeed;
            AngleResolution = other.AngleResolution;

            TrailOptimizeLevel = other.TrailOptimizeLevel;

            WorkMode = other.WorkMode;
            ScanTimes = other.ScanTimes;
        }

        /// <summary>
        /// 复制定义点信息
        /// </summary>
        /// <param name="other"></param>
        public void CopyDefinePoints(ProjectSerialize other)
        {
            for (int i = 0; i < 16; i++)
            {
                // Copies only the defined points of each field set and leaves every other setting
                // as it was.
                FieldSets[i].CopyDefinedPoints(other.FieldSets[i]);
            }
        }

        /// <summary>
        /// 是否与指定型号兼容,确切的说是用自己的参数是否能配置给指定型号,CE/HE/CR型号可兼容操作,其他是全匹配
        /// </summary>
        /// <param name="mnToCompare"></param>
        /// <returns></returns>
        public bool IsCompatibleTo(byte[] mnToCompare)
        {
            bool isCompatible = true;

            // CE, HE and CR projects accept any model of their own family, e.g. two CE models that
            // differ only in the range digit; every other case needs the whole model strings to be
            // equal.
            if (IsCEModel && IsCE(mnToCompare))
            {
                isCompatible = true;
            }
            else if (IsHEModel && IsHE(mnToCompare))
            {
                isCompatible = true;
            }
            else if (IsCRModel && IsCR(mnToCompare))
            {
                isCompatible = true;
            }
            else
            {
                isCompatible = (this.ModelNumber == ToModelNumber(mnToCompare));
            }

            return isCompatible;
        }

        public static bool IsCE(byte[] MN)
        {
            // Reads the raw bytes at positions 7 and 8, so the array must hold at least 9 bytes;
            // each char literal is compared by its code.
            if (MN[7] == 'C' && MN[8] == 'E')
            {
                return true;
            }
            return false;
        }

        public static bool IsCS(byte[] MN)
        {
            if (MN[7] == 'C' && MN[8] == 'S')
            {
                return true;
            }
            return false;
        }

        public static bool IsCD(byte[] MN)
        {
            if (MN[7] == 'C' && MN[8] == 'D')
            {
                return true;
            }
            return false;
        }

        public static bool IsCR(byte[] MN)
        {
            if (MN[7] == 'C' && MN[8] == 'R')
            {
                return true;
            }
            return false;
        }

        public static bool IsCX(byte[] MN)
        {
            if (MN[7] == 'C')
            {
                return true;
            }
            return false;
        }

        public static bool IsHE(byte[] MN)
        {
            if (MN[7] == 'H' && MN[8] == 'E')
            {
                return true;
            }
            return false;
        }

        public static bool IsHS(byte[] MN)
        {
            if (MN[7] == 'H' && MN[8] == 'S')
            {
                return true;
            }
            return false;
        }

        public static bool IsHD(byte[] MN)
        {
            if (MN[7] == 'H' && MN[8] == 'D')
            {
                return true;
            }
            return false;
        }

        public static bool IsHX(byte[] MN)
        {
            if (MN[7] == 'H')
            {
                return true;
            }
            return false;
        }

        public static bool IsXE(byte[] MN)
        {
            // The X checks ignore position 7 and test only the variant byte at position 8.
            if (MN[8] == 'E')
            {
                return true;
            }
            return false;
        }

        public static bool IsXS(byte[] MN)
        {
            if (MN[8] == 'S')
            {
                return true;
            }
            return false;
        }

        public static bool IsXD(byte[] MN)
        {
            if (MN[8] == 'D')
            {
                return true;
            }
            return false;
        }

        public static bool IsXR(byte[] MN)
        {
            if (MN[8] == 'R')
            {
                return true;
            }
            return false;
        }

        public static String ToModelNumber(byte[] MN)
        {
            String mn = "";
            // Unlike the ModelNumber property, this also stops at the array's length, so arrays
            // shorter than 40 do not throw.
            for (int i = 0; (i < 40) && (i < MN.Length); i++)
            {
                if (MN[i] == 0)
                {
                    break;
                }
                mn += ((Char)MN[i]).ToString();
            }
            return mn;
        }

        public String DeviceDescription
        {
            get
            {
                // Only the 15 and 25 range digits get their own text; every other digit, including
                // 3, falls through to the 40 metre text.
                if (Is15)
                {
                    return "实现半径15米@70 % 反射率270度二维扫描";
                }
                else if (Is25)
                {
                    return "实现半径25米@70 % 反射率270度二维扫描";
                }
                return "实现半径40米@70 % 反射率270度二维扫描";
            }
        }

        /// <summary>
        /// 允许的输入通道
        /// </summary>
        /// <param name="enables"></param>
        public void EnableInputs(bool[] enables)
        {
            // Only the first four entries are counted, but the loop below reads enables[0] to
            // enables[3], so the array needs at least four elements.
            int counts = 0;
            for (int i = 0; (i < enables.Length) && (i < 4); i++)
            {
                if (enables[i])
                {
                    counts++;
                }
            }

            // With n enabled inputs there are 2^n on/off combinations, one per option slot; e.g.
            // two enabled inputs enable options 0 to 3 and disable options 4 to 15.
            int total = (int)Math.Pow(2, counts);
            for (int i = 0; i < 16; i++)
            {
                if (i < total)
                {
                    FieldSetOptions[i].IsEnabled = true;
                    int[] sts = GeneratePermutations(i, counts);

                    int p = 0;
                    for (int j = 0; j < 4; j++)
                    {
                        if (enables[j] == false)
                        {
                            FieldSetOptions[i][j] = 0;
                        }
                        else
                        {
                            // Enabled inputs take the next bit of i plus one, so 1 and 2 are the
                            // two states and 0 marks an unused input; e.g. enables of true, false,
                            // true, false with i = 2 give bits 1, 0 and states 2, 0, 1, 0.
                            FieldSetOptions[i][j] = (byte)(sts[p] + 1);
                            p++;
                        }
                    }
                }
                else
                {
                    // Options past the combination count are disabled and all four of their input
                    // states are zeroed.
                    FieldSetOptions[i].IsEnabled = false;
                    for (int j = 0; j < 4; j++)
                    {
                        FieldSetOptions[i][j] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// 生成组输入组合顺序,默认为最低位开始0,1,2,3 用四组输入0-15
        /// </summary>
        /// <param name="number"></param>
        /// <param name="bitLenth"></param>
        /// <returns></returns>
        public int[] GeneratePermutations(int number, int bitLenth)
        {
            int[] sts = new int[bitLenth];
            int bt;
            for (int i = 0; i < bitLenth; i++)
            {
                // Bits are written most significant first, so number 5 with length 3 gives 1, 0,
                // 1.
                bt = ((1) << (bitLenth - i - 1));
                if ((bt & number) != 0)
                {
                    sts[i] = 1;
                }
                else
                {
                    sts[i] = 0;
                }
            }
            return sts;
        }

        public bool IsInputEnabled(int index)
        {
            bool enabled = false;
            for (int i = 0; i < 16; i++)
            {
                // EnableInputs writes 0 only for disabled inputs, so a non-zero state in any of
                // the 16 options means the input is in use.
                if (FieldSetOptions[i][index] != 0)
                {
                    enabled = true;
                    break;
                }
            }
            return enabled;
        }

        public static bool IsValidModelNumber(byte[] MN)
        {
            // Exact string comparison against each entry of App.ModelNumbers; a model not in the
            // list returns false.
            string mn = ToModelNumber(MN);
            for (int i = 0; i < App.ModelNumbers.Count; i++)
            {
                if (mn == App.ModelNumbers[i])
                {
                    return true;
                }
            }
            return false;
        }
    }
}
