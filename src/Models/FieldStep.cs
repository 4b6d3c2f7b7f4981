/*
 * Snapshots the defined distances and points after one edit, for the undo history.
 */
using System;
using System.Windows;

namespace CaltaRix.Models
{
    /// <summary>
    /// 区域编辑的一步：编辑后的定义点快照
    /// </summary>
    public class FieldStep
    {
        private int[] definedDistances;
        private Point[] definedPoints;

        public int[] DefinedDistances { get => definedDistances; }
        public Point[] DefinedPoints { get => definedPoints; }

        /// <summary>
        /// 每次生成step时拷贝保存点到step中
        /// </summary>
        public FieldStep(int[] definedDistances, Point[] definedPoints)
        {
            this.definedDistances = (int[])definedDistances.Clone();
            // Clone is shallow, which suffices since int and Point are value types; later edits to
            // the caller's arrays do not change the step.
            this.definedPoints = (Point[])definedPoints.Clone();
        }
    }
}
