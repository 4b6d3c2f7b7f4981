/*
 * Holds one diagnosis reply as plain integers: the active field group, four input states, three
 * output states, and the fault output and fault state, with no checking of their ranges.
 */
namespace CaltaRix.Models
{
    /// <summary>
    /// 诊断状态（09/1A 应答）：输入 1 为ON、2 为OFF；输出和故障 1 为ON
    /// </summary>
    class DiagState
    {
        /// <summary>
        /// 当前区域组 1-16，0 为无
        /// </summary>
        public int FsIndex { get; set; }
        public int Input1 { get; set; }
        public int Input2 { get; set; }
        public int Input3 { get; set; }
        public int Input4 { get; set; }
        public int Out1 { get; set; }
        public int Out2 { get; set; }
        public int Out3 { get; set; }
        public int FaultOut { get; set; }
        public int FaultState { get; set; }
    }
}
