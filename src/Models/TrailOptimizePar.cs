/*
 * Wraps an optimization level for a combo box; Id and Level both return the constructor's value
 * unchanged.
 */
namespace CaltaRix.Models
{
    /// <summary>
    /// 拖尾（及前跳）优化等级，编号即等级
    /// </summary>
    class TrailOptimizePar
    {
        private int level;

        public int Id { get => level; }
        /// <summary>
        /// 组合框显示的等级
        /// </summary>
        public int Level { get => level; }

        public TrailOptimizePar(int level)
        {
            this.level = level;
        }
    }
}
