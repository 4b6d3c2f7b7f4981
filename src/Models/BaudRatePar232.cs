/*
 * Turns a baud-rate id into bits per second by a table lookup; there is no lookup from a rate back
 * to an id.
 */
namespace CaltaRix.Models
{
    /// <summary>
    /// 232口波特率：编号 1-16 由低到高，12 为 460800
    /// </summary>
    class BaudRatePar232
    {
        private static readonly int[] baudRates = { 0, 600, 1200, 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200, 230400, 460800, 921600, 1000000, 1500000, 2000000 };
        private int id;
        private int value;

        public int Id { get => id; }
        /// <summary>
        /// 波特率（bit/s）
        /// </summary>
        public int Value { get => value; }
        /// <summary>
        /// 组合框显示的波特率
        /// </summary>
        public int BaudRate { get => value; }

        public BaudRatePar232(int id)
        {
            this.id = id;
            // Id 12 gives 460800; an id outside 0-16 throws IndexOutOfRangeException.
            this.value = baudRates[id];
        }
    }
}
