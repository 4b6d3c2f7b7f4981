/*
 * Draws laser scan data on a WPF canvas, either as one small coloured ellipse per point or as one
 * filled outline, over a ruler grid of lines and number labels. Scale, Origin and RotateAngle set
 * how physical points map to the screen; changing any of them calls UpdateView, which rebuilds the
 * grid through MathHelper and then moves the scan points or rebuilds the outline. The ellipse pool
 * and the point data list are sized together by InitializeScanPoints and stay index-aligned.
 * UpdateScanPointInfos turns new distance and intensity arrays into Cartesian points, and the
 * mouse handlers change Scale and Origin to zoom and pan.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CaltaRix.Models;
using CaltaRix.Utility;
using System.Diagnostics;

namespace CaltaRix
{
    /// <summary>
    /// MainCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class MainCanvas : UserControl
    {
        #region 标尺刻度属性
        /// <summary>
        /// 均匀刻度间距
        /// </summary>
        private double interval = 50;

        /// <summary>
        /// 水平底边长度
        /// </summary>
        private double hTBDistance = 0;

        /// <summary>
        /// 垂直底边长度
        /// </summary>
        private double vTBDistance = 0;

        /// <summary>
        /// 均匀刻度间距
        /// </summary>
        public double Interval { get => interval; set => interval = value; }

        /// <summary>
        /// 水平底边长度
        /// </summary>
        public double HTBDistance { get => hTBDistance; set => hTBDistance = value; }

        /// <summary>
        /// 垂直底边长度
        /// </summary>
        public double VTBDistance { get => vTBDistance; set => vTBDistance = value; }
        #endregion

        /// <summary>
        /// Pool of ellipses used in point-cloud mode; ellipse i shows scanPointInfos[i], and
        /// InitializeScanPoints keeps both lists at pointCount entries.
        /// </summary>
        private List<Ellipse> scanPoints = new List<Ellipse>();
        /// <summary>
        /// Only UpdatePointPolygon uses it, writing into existing Points slots by index, so it
        /// needs pointCount + 1 entries before that call.
        /// </summary>
        private Polygon pointPolygon = new Polygon();
        /// <summary>
        /// The single shape shown in outline mode; its Data is replaced with a new clipped geometry
        /// on every UpdatePointPath.
        /// </summary>
        private Path pointPath = new Path();
        /// <summary>
        /// Reused for each outline redraw; calling Open on it again replaces its previous figure.
        /// </summary>
        private StreamGeometry streamGeometry = new StreamGeometry();
        private StreamGeometryContext streamGeometryContext;
        /// <summary>
        /// Intersection of the outline with rectangleGeometry, so the filled shape never reaches
        /// past the control's area.
        /// </summary>
        private CombinedGeometry combinedGeometry;
        /// <summary>
        /// Clip rectangle covering the control from (0,0) to RenderSize, rebuilt on every size
        /// change.
        /// </summary>
        private RectangleGeometry rectangleGeometry = new RectangleGeometry();
        /// <summary>
        /// Grid lines from MathHelper.CalcMarkLines, keyed "X" and "Y"; each entry carries Index,
        /// two end points, a label point and a mark value.
        /// </summary>
        private Dictionary<string, List<MarkLine>> markLines;

        #region 激光点属性
        //激光线数据
        private List<ScanPointInfoNpc> scanPointInfos = new List<ScanPointInfoNpc>();

        /// <summary>
        /// Angles are in degrees; point i lies at startAngle + i * angularResolution, so the
        /// defaults cover 270 degrees from -45 to 225.
        /// </summary>
        private double startAngle = -45;      //起始角度
        private double endAngle = 225;        //结束角度
        private double angularResolution = 0.15;   //角度分辨率
        private double pointRadius = 3;    //半径
        /// <summary>
        /// Number of scan points in use; every drawing loop runs to this count and expects both
        /// lists to hold at least that many entries.
        /// </summary>
        private int pointCount;
        /// <summary>
        /// Copy of DrawMode that UpdateView reads; it only changes inside ChangeView, so the redraw
        /// follows the last mode ChangeView applied.
        /// </summary>
        private int drawMode = 0;
        /// <summary>
        /// Set while scan points or the outline are being redrawn, so a nested redraw call returns
        /// at once instead of running twice.
        /// </summary>
        private bool bUpdateScanPoint = false;

        public double StartAngle { get => startAngle; set => startAngle = value; }
        public double EndAngle { get => endAngle; set => endAngle = value; }
        public double AngularResolution { get => angularResolution; set => angularResolution = value; }
        /// <summary>
        /// Setting this directly does not resize the point lists; only InitializeScanPoints does
        /// both together.
        /// </summary>
        public int PointCount
        {
            get => pointCount;
            set
            {
                pointCount = value;
            }
        }

        public double PointRadius { get => pointRadius; set => pointRadius = value; }
        /// <summary>
        /// Replacing the list must keep its length at or above PointCount, because the update and
        /// draw loops index it up to that count.
        /// </summary>
        public List<ScanPointInfoNpc> ScanPointInfos
        {
            get => scanPointInfos;
            set
            {
                scanPointInfos = value;
            }
        }
        #endregion

        #region Canvas视图行为属性
        /// <summary>
        /// True from mouse down to mouse up; panning in MouseMove also needs the left button held.
        /// </summary>
        private bool beMoveing = false;
        /// <summary>
        /// Last mouse position during a drag; each move shifts Origin by the distance from this
        /// point and then stores the new position.
        /// </summary>
        private Point srnStartPoint = new Point();        //屏幕坐标起始点
        private Point phyStartPoint = new Point();        //物理坐标起始点

        /// <summary>
        /// 缩放比例
        /// </summary>
        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        /// <summary>
        /// Default 0.1; the wheel handler keeps it between 0.005 and 10, but a value set in code is
        /// not clamped.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("Scale", typeof(double), typeof(MainCanvas), new FrameworkPropertyMetadata(0.1, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, ScaleChangeCallback));

        /// <summary>
        /// Any Scale change redraws the grid and points at once, so setting several view properties
        /// in a row redraws once per property.
        /// </summary>
        private static void ScaleChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = d as MainCanvas;
            canvas.UpdateView();
        }

        /// <summary>
        /// 偏移原点位置
        /// </summary>
        public Point Origin
        {
            get { return (Point)GetValue(OriginProperty); }
            set { SetValue(OriginProperty, value); }
        }

        /// <summary>
        /// Screen position of the physical origin; the default (300,300) is replaced in Loaded once
        /// the control has a size.
        /// </summary>
        public static readonly DependencyProperty OriginProperty =
            DependencyProperty.Register("Origin", typeof(Point), typeof(MainCanvas), new FrameworkPropertyMetadata(new Point(300, 300), FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OriginChangeCallback));

        private static void OriginChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = d as MainCanvas;
            canvas.UpdateView();
        }

        /// <summary>
        /// 视野旋转角度（绕原点旋转）
        /// </summary>
        public double RotateAngle
        {
            get { return (double)GetValue(RotateAngleProperty); }
            set { SetValue(RotateAngleProperty, value); }
        }

        /// <summary>
        /// Uses the Origin callback, so a rotation change also runs a full UpdateView.
        /// </summary>
        public static readonly DependencyProperty RotateAngleProperty =
            DependencyProperty.Register("RotateAngle", typeof(double), typeof(MainCanvas), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OriginChangeCallback));

        /// <summary>
        /// 绘制模式（0：点云，1：点多多边形）
        /// </summary>
        public int DrawMode
        {
            get
            {
                return (int)GetValue(DrawModeProperty);
            }
            set
            {
                SetValue(DrawModeProperty, value);
            }
        }

        /// <summary>
        /// 0 draws the point cloud; any other value draws the filled outline.
        /// </summary>
        public static readonly DependencyProperty DrawModeProperty =
            DependencyProperty.Register("DrawMode", typeof(int), typeof(MainCanvas), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, DrawModeChangeCallback));

        /// <summary>
        /// ChangeView must run first, because it copies the mode into drawMode, which UpdateView
        /// then reads to choose what to redraw.
        /// </summary>
        private static void DrawModeChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = d as MainCanvas;
            canvas.ChangeView();
            canvas.UpdateView();
        }
        #endregion

        public MainCanvas()
        {
            InitializeComponent();
        }

        /// <summary> 用于判定Canvas是否已初始化，若初始化则不再执行初始化</summary>
        private bool initialized = false;
        /// <summary>
        /// Runs its setup once and only after layout has given the control a non-zero size; if the
        /// size is still zero, a later Loaded can do it.
        /// </summary>
        private void MainCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // Creates the points before setting Origin, because the Origin setter triggers
            // UpdateView, which walks the point lists.
            if (!initialized && RenderSize.Width != 0 && RenderSize.Height != 0)
            {
                InitializeScanPoints(startAngle, endAngle, angularResolution);

                // Puts the origin centred across and two thirds down; for a 900 by 600 control
                // that is (450, 400).
                Origin = new Point()
                {
                    X = (RenderSize.Width) / 2,
                    Y = (RenderSize.Height) * 2 / 3
                };

                pointPath.Stroke = Brushes.Blue;
                pointPath.StrokeThickness = 2;
                pointPath.Fill = Brushes.LightBlue;

                initialized = true;
            }
        }

        /// <summary>
        /// The clip rectangle must follow the new size, or the outline would be cut at the old
        /// bounds; the grid also depends on RenderSize, so the view is redrawn.
        /// </summary>
        private void MainCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            rectangleGeometry = new RectangleGeometry(new Rect(new Point(0, 0), new Size(RenderSize.Width, RenderSize.Height)));
            UpdateView();
        }

        /// <summary>
        /// Removes every Line and TextBlock, which are the grid lines and labels, and leaves
        /// ellipses and the outline path in place.
        /// </summary>
        public void ClearMarkLines()
        {
            UIElement element;
            int i = 0;
            while (i < canvas.Children.Count)
            {
                element = canvas.Children[i];
                if (element is Line || element is TextBlock)
                {
                    // Removing shifts the later children down one slot, so i stays where it is and
                    // the next child is checked at the same index.
                    canvas.Children.Remove(element);
                    continue;
                }
                else
                {
                    ++i;
                }
            }
        }

        //增加点云
        public void AddPointCloud()
        {
            // Adds the first pointCount pooled ellipses back to the canvas when switching to
            // point-cloud mode; ClearPointCloud has removed them when the outline mode was chosen.
            for (int i = 0; i < pointCount; i++)
            {
                canvas.Children.Add(scanPoints[i]);
            }
        }

        /// <summary>
        /// Same remove-in-place loop as ClearMarkLines, here for every Ellipse child.
        /// </summary>
        public void ClearPointCloud()
        {
            UIElement element;
            int i = 0;
            while (i < canvas.Children.Count)
            {
                element = canvas.Children[i];
                if (element is Ellipse)
                {
                    // The index does not advance after a removal, because the next child has moved
                    // into slot i.
                    canvas.Children.Remove(element);
                }
                else
                {
                    ++i;
                }
            }
        }

        public void AddPointPolygon()
        {
            canvas.Children.Add(pointPath);
        }

        public void ClearPointPolygon()
        {
            canvas.Children.Remove(pointPath);
        }

        /// <summary>
        /// Swaps the child elements between the two drawing modes; it only changes which shapes are
        /// on the canvas, and positions are set later by UpdateView.
        /// </summary>
        public void ChangeView()
        {
            drawMode = DrawMode;
            if (drawMode == 0)
            {
                ClearPointPolygon();
                AddPointCloud();
            }

            else
            {
                ClearPointCloud();
                AddPointPolygon();
            }
        }

        /// <summary>更新视图</summary>
        public void UpdateView()
        {
            // Any exception in the redraw is caught, and the rest of that redraw is skipped.
            try
            {
                // Before layout the size is zero, and the grid and clip calculations need a real
                // area, so nothing is drawn yet.
                if (RenderSize.Width == 0 || RenderSize.Height == 0)
                {
                    return;
                }

                // Old grid lines and labels are removed first; without this, each redraw would
                // stack another full grid on the canvas.
                ClearMarkLines();
                CalcMarkLines();
                GenerateMarkLineShapesAndLabel();
                // Scan point shapes keep their identity across redraws; only their positions or
                // geometry change, unlike the grid, which is rebuilt.
                if (drawMode == 0)
                {
                    UpdateScanPoints();
                }

                else
                {
                    UpdatePointPath();
                }
            }

            catch (System.Exception e)
            {
                // UpdatePointPath has no catch of its own, so its redraw flag is released here.
                bUpdateScanPoint = false;
            }
        }

        /// <summary>
        /// 计算标尺标线列表
        /// </summary>
        public void CalcMarkLines()
        {
            // Passes the full view state to MathHelper; Interval, HTBDistance and VTBDistance are
            // plain fields, so changing them takes effect only at the next UpdateView.
            this.markLines = MathHelper.CalcMarkLines(Origin, RotateAngle, Interval, HTBDistance, VTBDistance, Scale, RenderSize.Width, RenderSize.Height);
        }

        /// <summary>
        /// 生成标尺标线字典
        /// </summary>
        public void GenerateMarkLineShapesAndLabel()
        {
            // Before the first CalcMarkLines the dictionary is null, and nothing is drawn.
            if (markLines != null)
            {
                List<MarkLine> XMarkLines = markLines["X"];
                double thickness;
                Brush brush;
                // Dash pattern of 5 units drawn and 5 units blank, shared by every grid line
                // except the axes.
                DoubleCollection stripes = new DoubleCollection();
                stripes.Add(5);
                stripes.Add(5);
                Line line;
                for (int i = 0; i < XMarkLines.Count; i++)
                {
                    //原点
                    if (XMarkLines[i].Index == 0)
                    {
                        // Index 0 is the axis line through the origin, drawn solid, black and
                        // thicker than the dashed red grid lines.
                        thickness = 2;
                        brush = Brushes.Black;
                        line = new Line()
                        {
                            X1 = XMarkLines[i].Pt1.X,
                            X2 = XMarkLines[i].Pt2.X,
                            Y1 = XMarkLines[i].Pt1.Y,
                            Y2 = XMarkLines[i].Pt2.Y,
                            Stroke = brush,
                            StrokeThickness = thickness,
                            Focusable = false,
                            IsEnabled = false
                        };
                    }
                    //均匀刻度线
                    else
                    {
                        // Non-zero indices are the evenly spaced grid lines.
                        thickness = 0.5;
                        brush = Brushes.Red;
                        line = new Line()
                        {
                            X1 = XMarkLines[i].Pt1.X,
                            X2 = XMarkLines[i].Pt2.X,
                            Y1 = XMarkLines[i].Pt1.Y,
                            Y2 = XMarkLines[i].Pt2.Y,
                            Stroke = brush,
                            StrokeThickness = thickness,
                            StrokeDashArray = stripes,
                            Focusable = false,
                            IsEnabled = false
                        };
                    }
                    // Every line is added even when it lies off screen, but a label is added only
                    // when its point is inside the control; X labels also skip index 0.
                    canvas.Children.Add(line);
                    //文本标签
                    if (MathHelper.IsPointInBound(XMarkLines[i].LbPoint, this.RenderSize.Width, this.RenderSize.Height) && XMarkLines[i].Index != 0)
                    {
                        // Labels are rotated by RotateAngle so they turn with the rotated view;
                        // because Y labels include index 0, the origin gets one label from the Y
                        // set.
                        TextBlock txtMarkValue = new TextBlock();
                        txtMarkValue.FontFamily = new FontFamily("Times New Roman");
                        txtMarkValue.FontStyle = FontStyles.Italic;
                        txtMarkValue.FontWeight = FontWeights.ExtraBold;
                        txtMarkValue.FontStretch = FontStretches.Condensed;
                        txtMarkValue.FontSize = 16;

                        txtMarkValue.Text = XMarkLines[i].MarkValue.ToString();
                        txtMarkValue.RenderTransform = new RotateTransform(RotateAngle);
                        txtMarkValue.Focusable = false;
                        txtMarkValue.IsEnabled = false;
                        Canvas.SetLeft(txtMarkValue, XMarkLines[i].LbPoint.X);
                        Canvas.SetTop(txtMarkValue, XMarkLines[i].LbPoint.Y);
                        canvas.Children.Add(txtMarkValue);
                    }
                }

                // Same drawing as for X, but the label test does not exclude index 0.
                List<MarkLine> YMarkLines = markLines["Y"];
                for (int i = 0; i < YMarkLines.Count; i++)
                {
                    //原点
                    if (YMarkLines[i].Index == 0)
                    {
                        thickness = 2;
                        brush = Brushes.Black;
                        line = new Line()
                        {
                            X1 = YMarkLines[i].Pt1.X,
                            X2 = YMarkLines[i].Pt2.X,
                            Y1 = YMarkLines[i].Pt1.Y,
                            Y2 = YMarkLines[i].Pt2.Y,
                            Stroke = brush,
                            StrokeThickness = thickness,
                            Focusable = false,
                            IsEnabled = false
                        };
                    }
                    //Y轴均匀刻度
                    else
                    {
                        thickness = 0.5;
                        brush = Brushes.Red;
                        line = new Line()
                        {
                            X1 = YMarkLines[i].Pt1.X,
                            X2 = YMarkLines[i].Pt2.X,
                            Y1 = YMarkLines[i].Pt1.Y,
                            Y2 = YMarkLines[i].Pt2.Y,
                            Stroke = brush,
                            StrokeThickness = thickness,
                            StrokeDashArray = stripes,
                            Focusable = false,
                            IsEnabled = false
                        };
                    }
                    // Each Y line is added whether or not its label point is inside the control.
                    canvas.Children.Add(line);
                    //文本标签
                    if (MathHelper.IsPointInBound(YMarkLines[i].LbPoint, this.RenderSize.Width, this.RenderSize.Height))
                    {
                        TextBlock txtMarkValue = new TextBlock();
                        txtMarkValue.FontFamily = new FontFamily("Times New Roman");
                        txtMarkValue.FontStyle = FontStyles.Italic;
                        txtMarkValue.FontWeight = FontWeights.ExtraBold;
                        txtMarkValue.FontStretch = FontStretches.Condensed;
                        txtMarkValue.FontSize = 16;

                        txtMarkValue.Text = YMarkLines[i].MarkValue.ToString();
                        txtMarkValue.RenderTransform = new RotateTransform(RotateAngle);
                        txtMarkValue.Focusable = false;
                        txtMarkValue.IsEnabled = false;
                        Canvas.SetLeft(txtMarkValue, YMarkLines[i].LbPoint.X);
                        Canvas.SetTop(txtMarkValue, YMarkLines[i].LbPoint.Y);
                        canvas.Children.Add(txtMarkValue);
                    }
                }
            }
        }

        #region Canvas视图行为事件

        /// <summary>
        /// 滚动缩放
        /// </summary>
        private void canvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Before the scale changes, the cursor position is turned into a physical point so
            // that point can be kept under the cursor after the zoom.
            Point pnt = e.GetPosition(canvas);
            Point phyPnt = MathHelper.ScreenPointToPhysicPoint(pnt, Origin, RotateAngle, Scale);
            // Wheel forward halves Scale and wheel back doubles it; from the default 0.1, forward
            // steps give 0.05, 0.025, 0.0125, 0.00625, then 0.005.
            if (e.Delta > 0)
            {
                // The next halving would reach 0.005 or less, so Scale is set to exactly 0.005
                // (1/200); for example, 0.00625 would give 0.003125.
                if (Scale / 2 <= 0.005)
                {
                    Scale = 1.0 / 200;
                }
                else
                {
                    Scale = Scale / 2;
                }
            }
            else
            {
                // Doubling is capped at 10; for example, 6.4 would give 12.8, which becomes 10.
                if (Scale * 2 >= 10)
                {
                    Scale = 10;
                }
                else
                {
                    Scale = Scale * 2;
                }
            }

            // Finds where the same physical point now appears at the new scale; shifting Origin by
            // the difference puts it back under the cursor.
            Point pnt1 = MathHelper.PhysicPointToScreenPoint(phyPnt, Origin, RotateAngle, Scale);
            // For example, if the point moved from (200, 150) to (260, 180), Origin moves by (-60,
            // -30).
            Origin = new Point()
            {
                X = Origin.X - pnt1.X + pnt.X,
                Y = Origin.Y - pnt1.Y + pnt.Y
            };
        }

        private void canvas_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Mouse movement since the previous MouseMove during a drag.
        /// </summary>
        private Vector offset;
        private void canvas_MouseMove(object sender, MouseEventArgs e)
        {
            Point screenCoor = e.GetPosition(canvas);
            Point physicCoor = MathHelper.ScreenPointToPhysicPoint(screenCoor, Origin, RotateAngle, Scale);
            // Panning needs both the drag flag and the left button, so a drag started with another
            // button does not pan.
            if (e.LeftButton == MouseButtonState.Pressed && beMoveing)
            {
                // Moving Origin by the raw screen delta moves the whole view with the cursor,
                // since every drawn point is placed relative to Origin.
                offset = Point.Subtract(screenCoor, srnStartPoint);
                Origin = Point.Add(Origin, offset);
                // The start point is reset each move, so the next offset is only the movement
                // since this event and earlier movement is not added again.
                srnStartPoint = screenCoor;
                phyStartPoint = MathHelper.ScreenPointToPhysicPoint(screenCoor, Origin, RotateAngle, Scale);
            }
        }

        private void canvas_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        private void canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button starts a drag state, but MouseMove pans only while the left button
            // is pressed.
            beMoveing = true;
            // The pan reference point is the press position in canvas coordinates.
            srnStartPoint = e.GetPosition(canvas);
            phyStartPoint = MathHelper.ScreenPointToPhysicPoint(srnStartPoint, Origin, RotateAngle, Scale);
            canvas.Cursor = Cursors.Hand;
        }

        private void canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            beMoveing = false;
            canvas.Cursor = Cursors.Arrow;
        }
        #endregion
        //初始化激光雷达
        public void InitializeScanPoints(double startAngle, double endAngle, double angularResolution)
        {
            // A range that wraps past 360 is unwrapped; start 300 and end 60 become 300 to 420, a
            // range of 120 degrees.
            if (endAngle < startAngle)
            {
                // Only the local copy is changed before it is stored in EndAngle, so EndAngle can
                // end up above 360.
                endAngle += 360;
            }
            // Ranges above 360 are reduced by 360 until they are at most 360.
            double angularRange = endAngle - startAngle;
            while (angularRange > 360)
            {
                angularRange -= 360;
            }
            this.StartAngle = startAngle;
            this.EndAngle = endAngle;
            this.AngularResolution = angularResolution;

            // The count is truncated to whole steps; the default 270 degrees at 0.15 degrees per
            // step gives 1800 steps.
            int count = (int)(angularRange / angularResolution);
            // A partial range includes both end angles, so one more point is added, giving 1801 by
            // default; a full 360 degree range would repeat the start angle, so it gets no extra
            // point.
            if (angularRange < 360)
            {
                count++;
            }

            // The pools only grow or shrink by the difference, so existing ellipses and point data
            // are reused when the count changes.
            if (count > pointCount)
            {
                // Each new ellipse is sized from pointRadius and, in point-cloud mode, added to the
                // canvas right away; in outline mode AddPointCloud adds it when the mode switches
                // back. It has no fill or position until UpdateScanPoints runs.
                for (int i = 0; i < count - pointCount; i++)
                {
                    scanPointInfos.Add(new ScanPointInfoNpc());
                    Ellipse ellipse = new Ellipse()
                    {
                        Width = pointRadius * 2,
                        Height = pointRadius * 2
                    };
                    scanPoints.Add(ellipse);
                    if (drawMode == 0)
                    {
                        canvas.Children.Add(ellipse);
                    }
                }
            }

            else if (count < pointCount)
            {
                // Point data is trimmed from the end, while the loop below removes ellipses from
                // the front of the pool; both lists end with count entries.
                scanPointInfos.RemoveRange(count, pointCount - count);
                // The Count check stops removal when the ellipse pool runs out.
                for (int i = 0; i < pointCount - count; i++)
                {
                    if (scanPoints.Count > 0)
                    {
                        Ellipse ellipse = scanPoints[0];
                        scanPoints.RemoveAt(0);
                        canvas.Children.Remove(ellipse);
                    }
                }
            }

            // Updated last because the code above uses the old pointCount to work out how many
            // entries to add or remove.
            pointCount = count;
        }

        //更新激光雷达
        public void UpdateScanPointInfos(int[] distances, int[] intensitys, int count)
        {
            // The caller must give arrays and a count that do not exceed pointCount entries;
            // otherwise the exception is caught, and entries before the failing index keep their
            // new values.
            try
            {
                // Without intensity data, every point gets intensity 0 and colour index 0.
                if (intensitys != null)
                {
                    for (int i = 0; i < count; i++)
                    {
                        scanPointInfos[i].Index = i;
                        scanPointInfos[i].Distance = distances[i];
                        scanPointInfos[i].Intensity = intensitys[i];
                        // Maps raw intensity into a colour index from 0 to 242: 3000 gives 3000/25
                        // = 120, 30000 gives 200 + 25000/1200 = 220 with integer division, and
                        // anything above 55000 gives 242.
                        scanPointInfos[i].RevisedIntensity = intensitys[i] > 5000 ?
                            intensitys[i] > 55000 ? 242 : (200 + (intensitys[i] - 5000) / 1200) : intensitys[i] / 25;
                        // Polar to Cartesian: with default settings, point 0 is at -45 degrees, so
                        // distance 1000 gives about (707.1, -707.1), and point 300 is at 0
                        // degrees, giving (1000, 0).
                        Point point = new Point()
                        {
                            X = distances[i] * Math.Cos((i * angularResolution + startAngle) / 180 * Math.PI),
                            Y = distances[i] * Math.Sin((i * angularResolution + startAngle) / 180 * Math.PI)
                        };
                        scanPointInfos[i].Point = point;
                    }
                }

                else
                {
                    // Same position calculation as above; only the intensity fields are zeroed.
                    for (int i = 0; i < count; i++)
                    {
                        scanPointInfos[i].Index = i;
                        scanPointInfos[i].Distance = distances[i];
                        scanPointInfos[i].Intensity = 0;
                        scanPointInfos[i].RevisedIntensity = 0;
                        Point point = new Point()
                        {
                            X = distances[i] * Math.Cos((i * angularResolution + startAngle) / 180 * Math.PI),
                            Y = distances[i] * Math.Sin((i * angularResolution + startAngle) / 180 * Math.PI)
                        };
                        scanPointInfos[i].Point = point;
                    }
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Same as the other overload, except that when intensityRevised is true the incoming
        /// intensities are taken as colour indices and copied unchanged.
        /// </summary>
        public void UpdateScanPointInfos(int[] distances, int[] intensitys, int count, bool intensityRevised)
        {
            try
            {
                if (intensitys != null)
                {
                    for (int i = 0; i < count; i++)
                    {
                        scanPointInfos[i].Index = i;
                        scanPointInfos[i].Distance = distances[i];
                        scanPointInfos[i].Intensity = intensitys[i];
                        // Only when intensityRevised is false is the 0 to 242 mapping applied.
                        if (intensityRevised)
                        {
                            scanPointInfos[i].RevisedIntensity = intensitys[i];
                        }
                        else
                        {
                            scanPointInfos[i].RevisedIntensity = intensitys[i] > 5000 ?
                            intensitys[i] > 55000 ? 242 : (200 + (intensitys[i] - 5000) / 1200) : intensitys[i] / 25;
                        }
                        Point point = new Point()
                        {
                            X = distances[i] * Math.Cos((i * angularResolution + startAngle) / 180 * Math.PI),
                            Y = distances[i] * Math.Sin((i * angularResolution + startAngle) / 180 * Math.PI)
                        };
                        scanPointInfos[i].Point = point;
                    }
                }

                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        scanPointInfos[i].Index = i;
                        scanPointInfos[i].Distance = distances[i];
                        scanPointInfos[i].Intensity = 0;
                        scanPointInfos[i].RevisedIntensity = 0;
                        Point point = new Point()
                        {
                            X = distances[i] * Math.Cos((i * angularResolution + startAngle) / 180 * Math.PI),
                            Y = distances[i] * Math.Sin((i * angularResolution + startAngle) / 180 * Math.PI)
                        };
                        scanPointInfos[i].Point = point;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
    
        public void UpdateScanPoints()
        {
            try
            {
                // Skips this redraw if another point redraw has set the flag.
                if (bUpdateScanPoint)
                {
                    return;
                }

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Restart();
                bUpdateScanPoint = true;
                // Dependency properties are read once into locals, instead of calling GetValue
                // three times for each of thousands of points.
                Point origin = this.Origin;
                var rotateAngle = this.RotateAngle;
                var scale = this.Scale;
                Ellipse ellipse;
                Point point;
                for (int i = 0; i < pointCount; i++)
                {
                    ellipse = scanPoints[i];
                    point = MathHelper.PhysicPointToScreenPoint(scanPointInfos[i].Point, origin, rotateAngle, scale);
                    // Canvas.SetLeft and SetTop place the ellipse's top-left corner, so
                    // subtracting the radius centres the ellipse on the point.
                    point.X -= this.pointRadius;
                    point.Y -= this.pointRadius;
                    // RevisedIntensity is used directly as an index into DrawTools.Brushes, which
                    // gives each point its colour.
                    ellipse.Fill = DrawTools.Brushes[scanPointInfos[i].RevisedIntensity];
                    Canvas.SetLeft(ellipse, point.X);
                    Canvas.SetTop(ellipse, point.Y);
                }
                bUpdateScanPoint = false;
                stopwatch.Stop();
                var time = stopwatch.ElapsedMilliseconds;
            }
            catch (System.Exception ex)
            {
                bUpdateScanPoint = false;
            }
        }

        /// <summary>
        /// Writes each screen point into the polygon's existing Points slots, then puts the origin
        /// in the slot after the last scan point, closing the shape at the scanner position.
        /// </summary>
        public void UpdatePointPolygon()
        {
            if (bUpdateScanPoint)
            {
                return;
            }

            bUpdateScanPoint = true;

            Point origin = this.Origin;
            var rotateAngle = this.RotateAngle;
            var scale = this.Scale;

            Point point;
            for (int i = 0; i < pointCount; i++)
            {
                point = MathHelper.PhysicPointToScreenPoint(scanPointInfos[i].Point, origin, rotateAngle, scale);
                // Assigns by index rather than adding, so Points must already hold pointCount + 1
                // entries.
                pointPolygon.Points[i] = point;
            }
            // Slot pointCount holds the origin, so the polygon runs from the last scan point back
            // through the scanner position.
            pointPolygon.Points[pointCount] = origin;
            bUpdateScanPoint = false;
        }

        /// <summary>
        /// Builds one filled fan-shaped outline: it starts at the origin, runs through every scan
        /// point in angle order, and closes back at the origin.
        /// </summary>
        public void UpdatePointPath()
        {
            if (bUpdateScanPoint)
            {
                return;
            }

            bUpdateScanPoint = true;
            Point origin = this.Origin;
            var rotateAngle = this.RotateAngle;
            var scale = this.Scale;

            // Opening the reused StreamGeometry replaces its previous figure, so each call draws
            // only the current scan.
            streamGeometryContext = streamGeometry.Open();

            // The figure is filled and closed, so the last scan point is joined back to the origin
            // and the area inside is filled.
            streamGeometryContext.BeginFigure(origin, true, true);

            Point point;
            for (int i = 0; i < pointCount; i++)
            {
                point = MathHelper.PhysicPointToScreenPoint(scanPointInfos[i].Point, origin, rotateAngle, scale);
                // Each segment is stroked, which draws the outline between neighbouring scan
                // points in Blue.
                streamGeometryContext.LineTo(point, true, true);
            }

            streamGeometryContext.Close();

            // Intersecting with the control-sized rectangle keeps the filled area inside the
            // control even when points lie far off screen.
            combinedGeometry = new CombinedGeometry(GeometryCombineMode.Intersect, streamGeometry, rectangleGeometry);

            // Assigning the new geometry to the path already on the canvas is what makes the
            // updated outline appear.
            pointPath.Data = combinedGeometry;

            bUpdateScanPoint = false;
        }
    }
}
