/*
 * Pairs a work mode id with the name shown in a combo box; both are set once at construction and
 * are read-only afterwards.
 */
namespace CaltaRix.Models
{
    /// <summary>
    /// 工作模式（输出类型）：1 PNP，2 NPN
    /// </summary>
    class WorkModePar
    {
        private int id;
        private string workMode;

        public int Id { get => id; }
        /// <summary>
        /// 组合框显示的名称
        /// </summary>
        public string WorkMode { get => workMode; }

        public WorkModePar(int id, string name)
        {
            this.id = id;
            this.workMode = name;
        }
    }
}
