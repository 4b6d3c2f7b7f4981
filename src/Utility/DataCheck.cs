/*
 * Computes checksums over bytes: a one-byte XOR over a slice, and a 16-bit additive sum over a
 * whole buffer, split low byte first.
 */
namespace CaltaRix.Utility
{
    /// <summary>
    /// 数据校验：请求帧的异或校验，拟合时间表的16位和校验
    /// </summary>
    static class DataCheck
    {
        /// <summary>
        /// 从offset开始count个字节的异或值（帧第6字节）
        /// </summary>
        public static byte XorCheckSum(byte[] buffer, int offset, int count)
        {
            byte sum = 0;
            for (int i = offset; i < offset + count; i++)
                sum ^= buffer[i];
            return sum;
        }

        /// <summary>
        /// 全部字节的16位累加和，低字节在前
        /// </summary>
        public static byte[] DoCheckSum(byte[] buffer)
        {
            int sum = 0;
            for (int i = 0; i < buffer.Length; i++)
                sum += buffer[i];
            // Only the low 16 bits survive: bytes 0xFF and 0x02 sum to 0x101, giving {0x01, 0x01}.
            return new byte[] { (byte)sum, (byte)(sum >> 8) };
        }
    }
}
