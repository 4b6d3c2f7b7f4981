/*
 * Stores the four input conditions of one field group plus an enabled flag, marked serializable so
 * it can be serialized with the project configuration.
 */
using System;

namespace CaltaRix.Models
{
    /// <summary>
    /// 区域组的输入条件：每个输入 0 不使用，1 或 2 为启用该区域组所需的输入状态
    /// </summary>
    [Serializable]
    public class FieldSetOption
    {
        private byte[] inputs = new byte[4];

        public byte Input1 { get => inputs[0]; set => inputs[0] = value; }
        public byte Input2 { get => inputs[1]; set => inputs[1] = value; }
        public byte Input3 { get => inputs[2]; set => inputs[2] = value; }
        public byte Input4 { get => inputs[3]; set => inputs[3] = value; }

        /// <summary>
        /// 输入 0-3
        /// </summary>
        public byte this[int input]
        {
            // Valid indexes are 0-3; any other throws IndexOutOfRangeException.
            get => inputs[input];
            set => inputs[input] = value;
        }

        /// <summary>
        /// 使用的输入能否选中该区域组
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 从设备读取后由输入推断：区域组 0 始终启用（不使用输入时全部为0），其余全部为0表示该区域组不启用
        /// </summary>
        public void InferEnabled(int index)
        {
            // Example: group 0 with all inputs 0 stays enabled, group 5 with all inputs 0 ends
            // disabled, and one non-zero input enables either.
            IsEnabled = index == 0;
            for (int i = 0; i < 4; i++)
            {
                if (inputs[i] != 0)
                    IsEnabled = true;
            }
        }

        public void Copy(FieldSetOption other)
        {
            // Copies the bytes into this object's own array, so later changes to other do not
            // reach it.
            Array.Copy(other.inputs, inputs, 4);
            IsEnabled = other.IsEnabled;
        }
    }
}
