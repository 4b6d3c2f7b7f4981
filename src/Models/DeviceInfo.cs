/*
 * Holds the raw fields of one discovered device as fixed-size byte arrays filled by the caller,
 * and turns them into text on request. The text properties are recomputed only in GenerateInfos,
 * so it must run after the arrays change. The network checks compare the device with LocalIP,
 * which must be set first or they throw.
 */
using System.Net;

namespace CaltaRix.Models
{
    /// <summary>
    /// 搜索到的一台设备（B0/01 应答）及应答所经的本机地址。数组改变后调用 GenerateInfos 更新文本
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// The array sizes are the widths of the reply's fields, and a text field may end before
        /// its full width at a zero byte.
        /// </summary>
        public byte[] MN = new byte[40];
        public byte[] SN = new byte[32];
        public byte[] Mac = new byte[6];
        public byte[] IP = new byte[4];
        public byte[] SubNetMask = new byte[4];
        public byte[] NetGate = new byte[4];
        /// <summary>
        /// 端口，大端
        /// </summary>
        public byte[] Port = new byte[2];
        public byte[] FirmVersion = new byte[4];
        public byte[] HardVersion = new byte[4];

        private IPAddress localIP;
        private string modelNumber;
        private string displayModelNumber;
        private string serialNumber;
        private string macKey;
        private string portInfo;
        private string ipInfo;

        public IPAddress LocalIP { get => localIP; set => localIP = value; }
        public string ModelNumber { get => modelNumber; }
        public string DisplayModelNumber { get => displayModelNumber; set => displayModelNumber = value; }
        public string SerialNumber { get => serialNumber; }
        /// <summary>
        /// MAC文本，用作设备的标识
        /// </summary>
        public string MacKey { get => macKey; }
        public string PortInfo { get => portInfo; }
        public string IpInfo { get => ipInfo; }

        public void GenerateInfos()
        {
            modelNumber = ToText(MN);
            serialNumber = ToText(SN);
            // Each MAC byte becomes two uppercase hex digits, and the six pairs are joined by
            // hyphens, for example 00-1A-2B-3C-4D-5E.
            macKey = string.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}", Mac[0], Mac[1], Mac[2], Mac[3], Mac[4], Mac[5]);
            // The high byte comes first, so 0x1F, 0x90 gives 8080.
            portInfo = ((Port[0] << 8) + Port[1]).ToString();
            ipInfo = string.Format("{0}.{1}.{2}.{3}", IP[0], IP[1], IP[2], IP[3]);
        }

        /// <summary>
        /// 按设备的子网掩码，设备IP与本机IP是否在同一网段
        /// </summary>
        public bool IsInSameNetSegment()
        {
            byte[] local = localIP.GetAddressBytes();
            for (int i = 0; i < 4; i++)
            {
                if ((IP[i] & SubNetMask[i]) != (local[i] & SubNetMask[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 本机IP的类别：0 A类（/8），1 B类（/16），2 C类（/24），其他 -1
        /// </summary>
        public int GetLocalIPRank()
        {
            byte first = localIP.GetAddressBytes()[0];
            // The class is read from the first octet: 10.x gives 0, 172.x gives 1, 192.x gives 2,
            // and 224 or above gives -1.
            if (first < 128)
                return 0;
            if (first < 192)
                return 1;
            if (first < 224)
                return 2;
            return -1;
        }

        // 取到第一个0为止的ASCII文本
        private static string ToText(byte[] bytes)
        {
            string s = "";
            for (int i = 0; i < bytes.Length && bytes[i] != 0; i++)
                s += (char)bytes[i];
            return s;
        }
    }
}
