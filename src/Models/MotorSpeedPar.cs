/*
 * Maps motor speed ids to frequencies for a combo box through a fixed table whose slot 0 is a
 * placeholder.
 */
namespace CaltaRix.Models
{
    /// <summary>
    /// 电机转速：编号 1-8 对应 10、15、20、25、28、30、40、50 Hz，线上传编号
    /// </summary>
    class MotorSpeedPar
    {
        private static readonly int[] speeds = { 0, 10, 15, 20, 25, 28, 30, 40, 50 };
        private int id;
        private int value;

        public int Id { get => id; }
        /// <summary>
        /// 频率（Hz）
        /// </summary>
        public int Value { get => value; }
        /// <summary>
        /// 组合框显示的频率（Hz）
        /// </summary>
        public int MotorSpeed { get => value; }

        public MotorSpeedPar(int id)
        {
            this.id = id;
            // An id outside 0-8 throws IndexOutOfRangeException.
            this.value = speeds[id];
        }

        /// <returns>频率对应的编号，表中没有时为 -1</returns>
        public static int GetIdFromValue(int value)
        {
            // Starts at 1 so the placeholder is never matched; for example 28 returns 5 and 0
            // returns -1.
            for (int i = 1; i < speeds.Length; i++)
            {
                if (speeds[i] == value)
                    return i;
            }
            return -1;
        }
    }
}
