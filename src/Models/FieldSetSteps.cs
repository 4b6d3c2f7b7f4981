/*
 * Keeps undo/redo histories for the three fields of one field group, each a list plus a cursor
 * starting at -1. AddStep trims the redo tail and appends, GoBack and GoForward move the cursor,
 * and GetStep reads the step under it.
 */
using System.Collections.Generic;

namespace CaltaRix.Models
{
    /// <summary>
    /// 一个区域组的撤销/重做记录：三个区域各有一组步骤和当前位置。
    /// 每一步保存编辑后的状态；当前位置在第一步之前(-1)时 GetStep 返回 null。
    /// </summary>
    public class FieldSetSteps
    {
        private List<FieldStep>[] steps = new List<FieldStep>[3];
        private int[] curIndexs = new int[3];

        public FieldSetSteps()
        {
            for (int i = 0; i < 3; i++)
            {
                steps[i] = new List<FieldStep>();
                curIndexs[i] = -1;
            }
        }

        /// <summary>
        /// 编辑后记录一步，丢弃当前位置之后的可重做步骤
        /// </summary>
        public void AddStep(int fieldIndex, FieldStep step)
        {
            List<FieldStep> list = steps[fieldIndex];
            int next = curIndexs[fieldIndex] + 1;
            // Example: five steps with the cursor at 2 give next 3, so steps 3 and 4 are dropped
            // and the new one becomes index 3. With the cursor at -1 the whole list is cleared.
            list.RemoveRange(next, list.Count - next);
            list.Add(step);
            curIndexs[fieldIndex] = list.Count - 1;
        }

        /// <summary>
        /// 当前位置的步骤；位于第一步之前时为 null
        /// </summary>
        public FieldStep GetStep(int fieldIndex)
        {
            int cur = curIndexs[fieldIndex];
            return cur >= 0 ? steps[fieldIndex][cur] : null;
        }

        public bool CanGoBack(int fieldIndex)
        {
            // True even at index 0, so undo can step back to -1, where GetStep returns null.
            return curIndexs[fieldIndex] >= 0;
        }

        public bool CanGoForward(int fieldIndex)
        {
            return curIndexs[fieldIndex] < steps[fieldIndex].Count - 1;
        }

        public void GoBack(int fieldIndex)
        {
            if (CanGoBack(fieldIndex))
            {
                curIndexs[fieldIndex]--;
            }
        }

        public void GoForward(int fieldIndex)
        {
            if (CanGoForward(fieldIndex))
            {
                curIndexs[fieldIndex]++;
            }
        }

        /// <summary>
        /// 该区域是否记录过步骤
        /// </summary>
        public bool IsExistSteps(int fieldIndex)
        {
            return steps[fieldIndex].Count > 0;
        }
    }
}
