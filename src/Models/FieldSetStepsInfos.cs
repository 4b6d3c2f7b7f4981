/*
 * Preallocates one FieldSetSteps per field group, sixteen in all, and forwards undo and redo by
 * group index; indexes outside 0-15 throw IndexOutOfRangeException.
 */
namespace CaltaRix.Models
{
    /// <summary>
    /// 16个区域组各自的撤销/重做记录
    /// </summary>
    public class FieldSetStepsInfos
    {
        private FieldSetSteps[] fieldSetSteps = new FieldSetSteps[16];

        public FieldSetStepsInfos()
        {
            for (int i = 0; i < 16; i++)
            {
                fieldSetSteps[i] = new FieldSetSteps();
            }
        }

        public FieldSetSteps this[int fieldSetIndex]
        {
            get => fieldSetSteps[fieldSetIndex];
        }

        public void GoBack(int fieldSetIndex, int fieldIndex)
        {
            // Does nothing when there is no earlier step, since FieldSetSteps.GoBack checks
            // CanGoBack first.
            fieldSetSteps[fieldSetIndex].GoBack(fieldIndex);
        }

        public void GoForward(int fieldSetIndex, int fieldIndex)
        {
            fieldSetSteps[fieldSetIndex].GoForward(fieldIndex);
        }
    }
}
