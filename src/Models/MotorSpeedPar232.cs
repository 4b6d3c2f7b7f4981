/*
 * Wraps a 232 motor speed whose id is the frequency itself, so all three properties return the
 * same number and GetIdFromValue returns its input unchanged.
 */
namespace CaltaRix.Models
{
    /// <summary>
    /// 232口的电机转速：编号即频率（Hz），设备的扫描参数应答直接给出频率
    /// </summary>
    class MotorSpeedPar232
    {
        private int id;

        public int Id { get => id; }
        public int Value { get => id; }
        /// <summary>
        /// 组合框显示的频率（Hz）
        /// </summary>
        public int MotorSpeed { get => id; }

        public MotorSpeedPar232(int id)
        {
            this.id = id;
        }

        public static int GetIdFromValue(int value)
        {
            return value;
        }
    }
}
