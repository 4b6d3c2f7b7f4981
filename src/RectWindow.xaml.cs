/*
 * Shows a dialog that draws a two-part rectangle on rectCanvas from a length and two side widths
 * typed into three text boxes, and highlights the part being edited. Each canvas resize stores
 * half the canvas size and sets Origin to the canvas centre. The Origin callback and the resize
 * handler both call UpdateRect, which places the seven Line elements and colours them from
 * selectPart. The key-up handlers parse a box, clamp the value so the diagonal of length and width
 * stays within App.FieldMaxRadialDistance, then redraw, while the focus handlers set selectPart
 * and redraw.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CaltaRix
{
    /// <summary>
    /// RectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RectWindow : Window
    {
        /// <summary>
        /// Half the rendered canvas width and height, set in RectWindow_SizeChanged. The sketch is
        /// this wide whenever the widths have a nonzero sum, and this tall whenever Length is not
        /// zero, so typed values only move the split point or flatten the sketch; they never
        /// rescale it.
        /// </summary>
        double srnRectWidth;
        double srnRectHeight;

        /// <summary>
        /// Model values behind the text boxes, starting at 4000 by 1000 plus 1000. The key-up
        /// handlers overwrite them after parsing and clamping.
        /// </summary>
        double length = 4000;
        double leftWidth = 1000;
        double rightWidth = 1000;


        public static readonly DependencyProperty OriginProperty;
        public System.Windows.Point Origin
        {
            get { return (System.Windows.Point)GetValue(OriginProperty); }
            set { SetValue(OriginProperty, value); }
        }

        /// <summary>
        /// Setting Length, LeftWidth or RightWidth stores the field only, with no redraw and no
        /// text box update, so the sketch shows the new value at the next UpdateRect.
        /// </summary>
        public double Length
        {
            get
            {
                return length;
            }

            set
            {
                length = value;
            }
        }

        public double LeftWidth
        {
            get
            {
                return leftWidth;
            }

            set
            {
                leftWidth = value;
            }
        }

        public double RightWidth
        {
            get
            {
                return rightWidth;
            }

            set
            {
                rightWidth = value;
            }
        }

        /// <summary>
        /// Red at thickness 2 marks the lines of the part being edited, and black at thickness 1
        /// draws the rest.
        /// </summary>
        Brush redBrush = new SolidColorBrush(Colors.Red);
        Brush blackBrush = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// Selects the highlighted part: 0 is none, 1 the three vertical lines, 2 the left top and
        /// bottom lines, 3 the right ones. UpdateRect treats any other value like 3.
        /// </summary>
        int selectPart = 0;

        static RectWindow()
        {
            // The default (300, 300) stands until the first resize. The callback runs only when
            // the value actually changes, so a canvas whose centre lands on the default is not
            // redrawn by it; RectWindow_SizeChanged draws the sketch in that case.
            OriginProperty=DependencyProperty.Register("Origin", typeof(System.Windows.Point),typeof(RectWindow),
            new FrameworkPropertyMetadata(new System.Windows.Point(300, 300),
              FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OriginChangeCallback));
        }
        private static void OriginChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RectWindow rectWindow = d as RectWindow;
            rectWindow.UpdateRect();
        }
        public RectWindow()
        {
            InitializeComponent();
            // Listens to the canvas rather than the window, so the half sizes and Origin follow
            // the canvas's own rendered size.
            this.rectCanvas.SizeChanged+=new SizeChangedEventHandler(RectWindow_SizeChanged);
        }

        /// <summary>
        /// The half sizes are stored before Origin is set because setting Origin can run UpdateRect
        /// at once through the callback, and UpdateRect reads them. In the other order, the first
        /// draw after a resize would use the old half sizes.
        /// </summary>
        private void RectWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.srnRectWidth = rectCanvas.RenderSize.Width / 2;
            this.srnRectHeight = rectCanvas.RenderSize.Height / 2;

            this.Origin = new Point(this.rectCanvas.RenderSize.Width/ 2, this.rectCanvas.RenderSize.Height / 2);
            // An unchanged Origin runs no callback, as when a 600x600 canvas first lays out at the
            // default centre, so the sketch is drawn here as well.
            this.UpdateRect();
        }
        /// <summary>
        /// Places the seven lines from Origin, the half sizes and the three model values, then
        /// styles them. Example: an 800x600 canvas gives half sizes 400 and 300 and Origin (400,
        /// 300). With widths 1000 and 3000, the left lines run from X 200 to 200 + 1000*400/4000 =
        /// 300 and the right lines from 300 to 600. The top lines sit at Y 150 and the bottom ones
        /// at 450.
        /// </summary>
        private void UpdateRect()
        {
            // The sum is zero for 0 and 0 and also for opposites such as -500 and 500. The split
            // below divides by this sum, so in that case every line is drawn on the vertical
            // through Origin.X instead.
            if ((LeftWidth+rightWidth) == 0)
            {
                leftUpLine.X1 = Origin.X;
                // A zero Length puts top and bottom on Origin.Y, so the vertical lines shrink to
                // points.
                leftUpLine.Y1 = this.Length != 0 ? Origin.Y - srnRectHeight / 2 : Origin.Y;
                leftUpLine.X2 = Origin.X;
                leftUpLine.Y2 = leftUpLine.Y1;

                leftDownLine.X1 = Origin.X;
                leftDownLine.Y1 = this.Length != 0 ? Origin.Y + srnRectHeight / 2 : Origin.Y;
                leftDownLine.X2 = Origin.X;
                leftDownLine.Y2 = leftDownLine.Y1;

                rightUpLine.X1 = Origin.X;
                rightUpLine.Y1 = leftUpLine.Y2;
                rightUpLine.X2 = Origin.X;
                rightUpLine.Y2 = rightUpLine.Y1;

                rightDownLine.X1 = Origin.X;
                rightDownLine.Y1 = leftDownLine.Y2;
                rightDownLine.X2 = Origin.X;
                rightDownLine.Y2 = rightDownLine.Y1;

                leftHeightLine.X1 = Origin.X;
                leftHeightLine.Y1 = leftUpLine.Y1;
                leftHeightLine.X2 = Origin.X;
                leftHeightLine.Y2 = leftDownLine.Y1;

                rightHeightLine.X1 = Origin.X;
                rightHeightLine.Y1 = rightUpLine.Y2;
                rightHeightLine.X2 = Origin.X;
                rightHeightLine.Y2 = rightDownLine.Y2;

                centerHeight.X1 = Origin.X;
                centerHeight.Y1 = leftUpLine.Y2;
                centerHeight.X2 = Origin.X;
                centerHeight.Y2 = leftDownLine.Y2;

            }
            else
            {
                // The left part starts half the drawn width left of centre and takes the share
                // leftWidth/(leftWidth+rightWidth) of srnRectWidth. The two shares add up to
                // srnRectWidth, so the right part ends half of it right of centre.
                leftUpLine.X1 = Origin.X - srnRectWidth / 2;
                leftUpLine.Y1 = length != 0 ? Origin.Y - srnRectHeight / 2 : Origin.Y;
                leftUpLine.X2 = leftUpLine.X1 + leftWidth * srnRectWidth / (leftWidth + rightWidth);
                leftUpLine.Y2 = leftUpLine.Y1;

                leftDownLine.X1 = Origin.X - srnRectWidth / 2;
                leftDownLine.Y1 = length != 0 ? Origin.Y + srnRectHeight / 2 : Origin.Y;
                leftDownLine.X2 = leftDownLine.X1 + leftWidth * srnRectWidth / (leftWidth + rightWidth);
                leftDownLine.Y2 = leftDownLine.Y1;

                rightUpLine.X1 = leftUpLine.X2;
                rightUpLine.Y1 = leftUpLine.Y2;
                rightUpLine.X2 = rightUpLine.X1 + rightWidth * srnRectWidth / (leftWidth + rightWidth); 
                rightUpLine.Y2 = rightUpLine.Y1;

                rightDownLine.X1 = leftDownLine.X2;
                rightDownLine.Y1 = leftDownLine.Y2;
                rightDownLine.X2 = rightDownLine.X1 + rightWidth * srnRectWidth / (leftWidth + rightWidth);
                rightDownLine.Y2 = rightDownLine.Y1;

                // The vertical lines join the left ends, the right ends and the split point of the
                // top and bottom lines.
                leftHeightLine.X1 = leftUpLine.X1;
                leftHeightLine.Y1 = leftUpLine.Y1;
                leftHeightLine.X2 = leftDownLine.X1;
                leftHeightLine.Y2 = leftDownLine.Y1;

                rightHeightLine.X1 = rightUpLine.X2;
                rightHeightLine.Y1 = rightUpLine.Y2;
                rightHeightLine.X2 = rightDownLine.X2;
                rightHeightLine.Y2 = rightDownLine.Y2;

                centerHeight.X1 = leftUpLine.X2;
                centerHeight.Y1 = leftUpLine.Y2;
                centerHeight.X2 = leftDownLine.X2;
                centerHeight.Y2 = leftDownLine.Y2;
            }

            // Every branch sets all seven lines, so whatever part was highlighted before is
            // cleared.
            if (selectPart == 0)
            {
                leftUpLine.Stroke = blackBrush;
                leftUpLine.StrokeThickness = 1;
                leftDownLine.Stroke = blackBrush;
                leftDownLine.StrokeThickness = 1;
                rightUpLine.Stroke = blackBrush;
                rightUpLine.StrokeThickness = 1;
                rightDownLine.Stroke = blackBrush;
                rightDownLine.StrokeThickness = 1;

                leftHeightLine.Stroke = blackBrush;
                leftHeightLine.StrokeThickness = 1;
                rightHeightLine.Stroke = blackBrush;
                rightHeightLine.StrokeThickness = 1;
                centerHeight.Stroke = blackBrush;
                centerHeight.StrokeThickness = 1;
            }
            else if (selectPart == 1)
            {
                leftUpLine.Stroke = blackBrush;
                leftUpLine.StrokeThickness = 1;
                leftDownLine.Stroke = blackBrush;
                leftDownLine.StrokeThickness = 1;
                rightUpLine.Stroke = blackBrush;
                rightUpLine.StrokeThickness = 1;
                rightDownLine.Stroke = blackBrush;
                rightDownLine.StrokeThickness = 1;

                leftHeightLine.Stroke = redBrush;
                leftHeightLine.StrokeThickness = 2;
                rightHeightLine.Stroke = redBrush;
                rightHeightLine.StrokeThickness = 2;
                centerHeight.Stroke = redBrush;
                centerHeight.StrokeThickness = 2;
            }
            else if (selectPart == 2)
            {
                leftUpLine.Stroke = redBrush;
                leftUpLine.StrokeThickness = 2;
                leftDownLine.Stroke = redBrush;
                leftDownLine.StrokeThickness = 2;
                rightUpLine.Stroke = blackBrush;
                rightUpLine.StrokeThickness = 1;
                rightDownLine.Stroke = blackBrush;
                rightDownLine.StrokeThickness = 1;

                leftHeightLine.Stroke = blackBrush;
                leftHeightLine.StrokeThickness = 1;
                rightHeightLine.Stroke = blackBrush;
                rightHeightLine.StrokeThickness = 1;
                centerHeight.Stroke = blackBrush;
                centerHeight.StrokeThickness = 1;
            }
            else
            {
                leftUpLine.Stroke = blackBrush;
                leftUpLine.StrokeThickness = 1;
                leftDownLine.Stroke = blackBrush;
                leftDownLine.StrokeThickness = 1;
                rightUpLine.Stroke = redBrush;
                rightUpLine.StrokeThickness = 2;
                rightDownLine.Stroke = redBrush;
                rightDownLine.StrokeThickness = 2;

                leftHeightLine.Stroke = blackBrush;
                leftHeightLine.StrokeThickness = 1;
                rightHeightLine.Stroke = blackBrush;
                rightHeightLine.StrokeThickness = 1;
                centerHeight.Stroke = blackBrush;
                centerHeight.StrokeThickness = 1;
            }
        }

        /// <summary>
        /// A click on a box that already has keyboard focus raises no GotFocus, so mouse-down sets
        /// the length highlight as well.
        /// </summary>
        private void tbLenth_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            selectPart = 1;
            this.UpdateRect();
        }

        private void tbLenth_GotFocus(object sender, RoutedEventArgs e)
        {
            selectPart = 1;
            this.UpdateRect();
        }

        private void tbLeftLenth_GotFocus(object sender, RoutedEventArgs e)
        {
            selectPart = 2;
            this.UpdateRect();
        }

        private void tbRightLenth_GotFocus(object sender, RoutedEventArgs e)
        {
            selectPart = 3;
            this.UpdateRect();
        }

        /// <summary>
        /// Runs on every key release, so the value is applied while typing. The clamp keeps
        /// sqrt(length*length + larger width squared) within App.FieldMaxRadialDistance. With a
        /// limit of 5000 and widths 1000 and 3000, typing 4500 gives about 5408, so length becomes
        /// sqrt(5000*5000 - 3000*3000) = 4000 and the box shows 4000.00.
        /// </summary>
        private void tbLenth_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                double value;
                bool res = double.TryParse(tbLenth.Text, out value);
                if (res)
                {
                    this.length = value;
                    double maxWidth = Math.Max(this.leftWidth, this.rightWidth);

                    double radialLenth = Math.Sqrt(this.length * this.length + maxWidth * maxWidth);
                    if (radialLenth > App.FieldMaxRadialDistance)
                    {
                        this.length = Math.Sqrt(App.FieldMaxRadialDistance * App.FieldMaxRadialDistance - maxWidth * maxWidth);
                        // The clamped value is written back with two decimals.
                        this.tbLenth.Text = this.length.ToString("F2");
                    }
                    this.UpdateRect();
                }
                else
                {
                    // Text that does not parse, such as an empty box or a lone minus sign, is
                    // replaced at once by the last accepted length.
                    tbLenth.Text = this.length.ToString();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Checks only this width against the length, whereas the length handler uses the larger of
        /// both widths. The other width is not rechecked here.
        /// </summary>
        private void tbLeftLenth_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                double value;
                bool res = double.TryParse(tbLeftLenth.Text, out value);
                if (res)
                {
                    this.leftWidth = value;
                    double radialLenth = Math.Sqrt(this.length * this.length + leftWidth * leftWidth);
                    if (radialLenth > App.FieldMaxRadialDistance)
                    {
                        this.leftWidth = Math.Sqrt(App.FieldMaxRadialDistance * App.FieldMaxRadialDistance - this.length * this.length);
                        this.tbLeftLenth.Text = this.leftWidth.ToString("F2");
                    }
                    this.UpdateRect();
                }
                else
                {
                    tbLeftLenth.Text = this.leftWidth.ToString();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Follows the same steps as the left width: parse, clamp against the length, write back
        /// with two decimals and redraw.
        /// </summary>
        private void tbRightLenth_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                double value;
                bool res = double.TryParse(tbRightLenth.Text, out value);
                if (res)
                {
                    this.rightWidth = value;
                    double radialLenth = Math.Sqrt(this.length * this.length + rightWidth * rightWidth);
                    if (radialLenth > App.FieldMaxRadialDistance)
                    {
                        this.rightWidth = Math.Sqrt(App.FieldMaxRadialDistance * App.FieldMaxRadialDistance - this.length * this.length);
                        this.tbRightLenth.Text = this.rightWidth.ToString("F2");
                    }
                    this.UpdateRect();
                }
                else
                {
                    tbRightLenth.Text = this.rightWidth.ToString();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog and makes it return true.
        /// Length, LeftWidth and RightWidth then hold the last accepted values.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// The model fields are not rolled back on cancel.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult=false;
        }
    }
}
