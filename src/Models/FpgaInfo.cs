/*
 * Holds the FPGA information reply as raw bytes. The array properties have no setter, so their
 * lengths stay as allocated and they are filled in place, while the single-byte fields are
 * assigned directly.
 */
namespace CaltaRix.Models
{
    /// <summary>
    /// FPGA信息（01/A0 应答），多字节值按大端保存原始字节
    /// </summary>
    class FpgaInfo
    {
        public byte[] HardVersion { get; } = new byte[4];
        public byte[] SoftVersion { get; } = new byte[4];
        public byte[] TimeStamp { get; } = new byte[4];
        public byte ContainIntensity { get; set; }
        public byte[] MotorSpeed { get; } = new byte[2];
        public byte[] MeasurePointCount { get; } = new byte[2];
        public byte[] MergedPointCount { get; } = new byte[2];
        public byte[] MergedPointCount1 { get; } = new byte[2];
        public byte DistancePricision { get; set; }
        public byte[] FaultCodes { get; } = new byte[4];
        public byte[] MeasureMotorSpeed { get; } = new byte[2];
        public byte ContainSample { get; set; }
        /// <summary>
        /// 39个脉宽，每个2字节
        /// </summary>
        public byte[] PulseWidths { get; } = new byte[78];
    }
}
