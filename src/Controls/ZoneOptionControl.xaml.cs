/*
 * Shows, for one field-set option, the required state of each enabled input beside a paired small
 * view, and hides the inputs not in use. UpdateView reads FieldSetOption and RlmView, so both must
 * be set before it is called, and its inputEnables array needs at least four entries.
 */
using System.Windows;
using System.Windows.Controls;
using CaltaRix.Models;

namespace CaltaRix.Controls
{
    /// <summary>
    /// 区域组的输入条件：与同一区域组的小视图配对显示
    /// </summary>
    public partial class ZoneOptionControl : UserControl
    {
        private SmallViewControl rlmView;
        private FieldSetOption fieldSetOption;
        /// <summary>
        /// Holds the four input text blocks so UpdateView can loop over them by input number.
        /// </summary>
        private TextBlock[] tbInputs = new TextBlock[4];

        public ZoneOptionControl()
        {
            InitializeComponent();

            // Filled after InitializeComponent, which creates the named blocks.
            tbInputs[0] = tbInput1;
            tbInputs[1] = tbInput2;
            tbInputs[2] = tbInput3;
            tbInputs[3] = tbInput4;
        }

        /// <summary>
        /// 同一区域组的小视图
        /// </summary>
        public SmallViewControl RlmView { get => rlmView; set => rlmView = value; }

        /// <summary>
        /// 该区域组的输入条件(与 ps.FieldSetOptions 中的对象相同)
        /// </summary>
        public FieldSetOption FieldSetOption { get => fieldSetOption; set => fieldSetOption = value; }

        /// <summary>
        /// 对每个使能的输入显示该区域组所需的状态(1 ON，2 OFF)；区域组不能激活时显示未启用，并淡化配对的小视图
        /// </summary>
        public void UpdateView(bool[] inputEnables)
        {
            bool enabled = fieldSetOption.IsEnabled;
            for (int i = 0; i < 4; i++)
            {
                if (enabled && inputEnables[i])
                {
                    // Any value other than 1 or 2 shows "-".
                    string state = fieldSetOption[i] == 1 ? "ON" : (fieldSetOption[i] == 2 ? "OFF" : "-");
                    tbInputs[i].Text = "输入" + (i + 1) + ":" + state;
                    tbInputs[i].Visibility = Visibility.Visible;
                }
                else
                {
                    tbInputs[i].Visibility = Visibility.Collapsed;
                }
            }
            tbDisabled.Visibility = enabled ? Visibility.Collapsed : Visibility.Visible;

            // A disabled set dims both this control and its paired view to 0.4.
            double opacity = enabled ? 1.0 : 0.4;
            this.Opacity = opacity;
            rlmView.Opacity = opacity;
        }
    }
}
