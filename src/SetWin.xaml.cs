/*
 * Lets the user set the rotation angle of the ZoneCanvas passed to the constructor. The angle is
 * parsed with double.Parse, passed through MathHelper.NormolizeAngle and written to
 * zoneCanvas.RotateAngle on Enter, on the button click and when the window closes. Text that fails
 * to parse is replaced by the canvas's current angle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CaltaRix.Utility;

namespace CaltaRix
{
    /// <summary>
    /// SetWin.xaml 的交互逻辑
    /// </summary>
    public partial class SetWin : Window
    {
        ZoneCanvas zoneCanvas;
        public SetWin(ZoneCanvas zoneCanvas)
        {
            InitializeComponent();
            this.tbRotateAngle.Text = zoneCanvas.RotateAngle.ToString();
            this.zoneCanvas = zoneCanvas;
        }

        private void tbRotateAngle_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {

            }
            catch
            {
            }
        }

        private void tbRotateAngle_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    double angle = double.Parse(tbRotateAngle.Text);
                    angle=MathHelper.NormolizeAngle(angle);
                    zoneCanvas.RotateAngle = angle;
                }
            }
            catch
            {
                tbRotateAngle.Text = zoneCanvas.RotateAngle.ToString();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double angle = double.Parse(tbRotateAngle.Text);
                angle = MathHelper.NormolizeAngle(angle);
                // The assignment is skipped when the normalized angle already equals the current
                // one, so an unchanged angle writes nothing to the canvas.
                if (angle!= zoneCanvas.RotateAngle)
                {
                    zoneCanvas.RotateAngle = angle;
                }
                this.DialogResult = true;
            }
            catch
            {
                tbRotateAngle.Text = zoneCanvas.RotateAngle.ToString();
            }
        }

        /// <summary>
        /// Closing applies a parsable angle as the button does. An unparsable one leaves the canvas
        /// unchanged, and the window still closes because e.Cancel is never set.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                double angle = double.Parse(tbRotateAngle.Text);
                angle = MathHelper.NormolizeAngle(angle);
                if (angle != zoneCanvas.RotateAngle)
                {
                    zoneCanvas.RotateAngle = angle;
                }
                this.DialogResult = true;
            }
            catch
            {
                tbRotateAngle.Text = zoneCanvas.RotateAngle.ToString();
            }
        }
    }
}
