/*
 * Draws a scanner view in a WPF control: up to three translucent field polygons are drawn in
 * OnRender, and the live scan is shown either as positioned Ellipse children or as one clipped,
 * filled Path on the template's canvas. Readings arrive as polar distances and are stored as
 * Cartesian points in scanPointInfos. They are mapped to the screen through Origin, RotateAngle
 * and Scale, and any change to those three dependency properties rebuilds all geometry. The
 * Initialized handler must run before SizeChanged, which sets the Path's clip. OnApplyTemplate
 * must run before scan data arrives, because InitScanPoints adds ellipses to backCanvas.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.Timers;
using System.Windows.Shapes;
using CaltaRix.Utility;
using CaltaRix.Models;

namespace CaltaRix
{
    public class DiagCanvas : Control
    {
        /// <summary>
        /// Template part "backCanvas"; it hosts scanPath and the ellipses for dot mode, so it must
        /// be resolved before InitScanPoints adds or removes ellipses.
        /// </summary>
        private Canvas backCanvas;
        private Border border;
        private double startAngle;
        private double endAngle;
        private double angularResolution;
        /// <summary>
        /// Number of scan slots; scanPoints, scanPointInfos and the aid point arrays are all sized
        /// to it by InitScanPoints, and every drawing loop runs to it.
        /// </summary>
        private int pointCount;
        /// <summary>
        /// 0 draws one Ellipse per reading; any other value draws the filled Path.
        /// </summary>
        private int drawMode;
        private Path scanPath = null;
        private StreamGeometryContext polyLineContext = null;
        private RectangleGeometry boundGeometry = null;
        /// <summary>
        /// The intersection of polyLineGeometry with boundGeometry, so the filled scan outline is
        /// clipped to the control's rectangle.
        /// </summary>
        private CombinedGeometry boundPolyLineGeometry = null;
        /// <summary>
        /// Parallel to scanPointInfos: ellipse i shows reading i in dot mode.
        /// </summary>
        private List<Ellipse> scanPoints = new List<Ellipse>();
        private StreamGeometry polyLineGeometry = new StreamGeometry();
        /// <summary>
        /// Cartesian scan readings, one per slot; a point of (0,0) counts as no reading and is
        /// hidden in dot mode.
        /// </summary>
        private List<ScanPointInfo> scanPointInfos = new List<ScanPointInfo>();
        private double hTBDistance;
        private double vTBDistance;
        private double interval = 50;
        private Point moveStart = new Point();
        private bool isMove;
        private string display = "";
        private Typeface typeface = new Typeface(new FontFamily("Times New Roman"), FontStyles.Italic, FontWeights.ExtraBold, FontStretches.Condensed);
        private Timer timer = null;
        private double srnPointRadius = 3;
        private bool initialized = false;
        private int fieldIndex = 0;
        /// <summary>
        /// The alpha of 128 makes the field polygons half transparent, so overlapping fields and
        /// the scan beneath stay visible.
        /// </summary>
        SolidColorBrush darkRedBrush = new SolidColorBrush(Color.FromArgb(128, 139, 0, 0));
        SolidColorBrush darkOrangeBrush = new SolidColorBrush(Color.FromArgb(128, 255, 140, 0));
        SolidColorBrush yellowBrush = new SolidColorBrush(Color.FromArgb(128, 255, 255, 0));
        SolidColorBrush grayBrush = new SolidColorBrush(Color.FromArgb(128, 128, 128, 128));
        Pen pen = new Pen(Brushes.Blue, 0.5);
        /// <summary>
        /// Polygons for fields 0, 1 and 2; each is rebuilt in place by UpdateGeometry and drawn in
        /// OnRender.
        /// </summary>
        private StreamGeometry[] fieldPolygons = new StreamGeometry[3];
        private Pen bluePen;
        private Brush blueBrush;

        public DiagCanvas()
        {
            this.Initialized += new EventHandler(DiagCanvas_Initialized);
            this.Loaded += new RoutedEventHandler(DiagCanvas_Loaded);
            this.MouseDown += DiagCanvas_MouseDown;
            this.MouseMove += DiagCanvas_MouseMove;
            this.MouseUp += DiagCanvas_MouseUp;
            this.MouseWheel += DiagCanvas_MouseWheel;
            this.Background = new SolidColorBrush(Colors.Transparent);
            // A System.Timers.Timer fires on a worker thread, so its handler has to marshal
            // redraws to the dispatcher.
            timer = new Timer(10);
            this.timer.Elapsed += new ElapsedEventHandler(this.Timer_Elapsed);
            this.MouseDoubleClick += new MouseButtonEventHandler(this.DiagCanvas_MouseDoubleClick);
            this.ClipToBounds = true;
            this.SizeChanged += DiagCanvas_SizeChanged;
            for (int i = 0; i < 3; i++)
            {
                fieldPolygons[i] = new StreamGeometry();
            }
            // Freezing makes these shared brushes and pens immutable, which lets WPF skip change
            // tracking when it draws them each frame.
            this.darkRedBrush.Freeze();
            this.darkOrangeBrush.Freeze();
            this.yellowBrush.Freeze();
            this.grayBrush.Freeze();
            this.pen.Freeze();
            // Dashes and gaps of 5 pen widths each.
            double[] dots = { 5, 5 };
            DashStyle dashStyle = new DashStyle(dots, 0);
            this.dotLinePen = new Pen(Brushes.Black, 0.5);
            this.dotLinePen.DashStyle = dashStyle;
            this.dotLinePen.Freeze();
        }

        #region 坐标

        /// <summary>
        /// 起始角
        /// </summary>
        public double StartAngle
        {
            get { return startAngle; }
            set { this.startAngle = value; }
        }

        /// <summary>
        /// 终止角
        /// </summary>
        public double EndAngle
        {
            get { return endAngle; }
            set { this.endAngle = value; }
        }

        /// <summary>
        /// 角分辨率
        /// </summary>
        public double AngularResolution
        {
            get { return angularResolution; }
            set { this.angularResolution = value; }
        }

        /// <summary>
        /// 绘制方式，1：线段方式；0：顶点方式。
        /// </summary>
        public int DrawMode
        {
            get { return drawMode; }
            set
            {
                // Only a real change calls ChangeDrawMode, so setting the same mode twice does not
                // rebuild the scan display.
                if (drawMode != value)
                {
                    this.drawMode = value;
                    ChangeDrawMode();
                }
            }
        }
        /// <summary>
        /// 格网距离
        /// </summary>
        public double Interval
        {
            get { return interval; }
            set { this.interval = value; }
        }

        /// <summary>
        /// Hard to be的水平距离
        /// </summary>
        public double HTBDistance
        {
            get { return hTBDistance; }
            set { this.hTBDistance = value; }
        }

        /// <summary>
        /// Hard to be的垂直距离
        /// </summary>
        public double VTBDistance
        {
            get { return vTBDistance; }
            set { this.vTBDistance = value; }
        }

        #region 依赖属性

        /// <summary>
        /// 缩放比例
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale",
            typeof(double), typeof(DiagCanvas), new FrameworkPropertyMetadata(0.1, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(DiagCanvas.ScaleChangeCallback)));
        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }
        /// <summary>
        /// Scale, Origin and RotateAngle all feed the physical-to-screen mapping, so a change to
        /// any of them rebuilds the field polygons and scan positions; AffectsRender then redraws
        /// the fields in OnRender.
        /// </summary>
        private static void ScaleChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DiagCanvas uc = d as DiagCanvas;
            if (uc != null)
            {
                uc.UpdateGeometrys();
            }
        }


        /// <summary>
        /// 扇形中心(屏幕坐标)
        /// </summary>
        public static readonly DependencyProperty OriginProperty = DependencyProperty.Register("Origin",
             typeof(Point), typeof(DiagCanvas), new FrameworkPropertyMetadata(new Point(300, 300), FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(DiagCanvas.OriginChangeCallback)));
        public Point Origin
        {
            get { return (Point)GetValue(OriginProperty); }
            set { SetValue(OriginProperty, value); }
        }
        private static void OriginChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DiagCanvas uc = d as DiagCanvas;
            if (uc != null)
            {
                uc.UpdateGeometrys();
            }
        }

        /// <summary>
        /// 旋转角度
        /// </summary>
        public static readonly DependencyProperty RotateAngleProperty = DependencyProperty.Register("RotateAngle",
             typeof(double), typeof(DiagCanvas), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(DiagCanvas.RotateAngleCallback)));
        public double RotateAngle
        {
            get { return (double)GetValue(RotateAngleProperty); }
            set { SetValue(RotateAngleProperty, value); }
        }

        public int PointCount
        {
            get { return pointCount; }
            set { this.pointCount = value; }
        }
        public double PointRadius
        {
            get { return this.srnPointRadius; }
            set { this.srnPointRadius = value; }
        }

        public int FieldIndex
        {
            get { return fieldIndex; }
            set { this.fieldIndex = value; }
        }

        public FieldSet FieldSet
        {
            get { return fieldSet; }
            set
            {
                // Assigning a field set rebuilds and redraws at once; the other plain properties
                // here only store their value.
                fieldSet = value;
                this.UpdateView();
            }
        }

        public int FsIndex
        {
            get { return fsIndex; }
            set { this.fsIndex = value; }
        }

        private static void RotateAngleCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DiagCanvas uc = d as DiagCanvas;
            if (uc != null)
            {
                uc.UpdateGeometrys();
            }
        }
        #endregion

        /// <summary>
        /// Points the control at its default style, whose template is expected to contain the
        /// "backCanvas" and "border" parts.
        /// </summary>
        static DiagCanvas()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DiagCanvas),
                new FrameworkPropertyMetadata(typeof(DiagCanvas)));
        }

        /// <summary>
        /// Builds scanPath and its clip geometry. This runs before SizeChanged, which fills in
        /// Geometry2, and before OnApplyTemplate, which adds scanPath to backCanvas.
        /// </summary>
        void DiagCanvas_Initialized(object sender, EventArgs e)
        {
            bluePen = new Pen(Brushes.Blue, 1);
            bluePen.Freeze();
            blueBrush = new SolidColorBrush(Color.FromArgb(200, 173, 216, 230));
            blueBrush.Freeze();
            // Intersect mode keeps only the part of the scan outline inside the control rectangle
            // set as Geometry2.
            boundPolyLineGeometry = new CombinedGeometry();
            boundPolyLineGeometry.GeometryCombineMode = GeometryCombineMode.Intersect;
            boundPolyLineGeometry.Geometry1 = polyLineGeometry;
            scanPath = new System.Windows.Shapes.Path();
            scanPath.Data = this.boundPolyLineGeometry;
            scanPath.Stroke = Brushes.Blue;
            scanPath.Fill = blueBrush;
        }

        void DiagCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The clip rectangle follows the new size, and scan points are placed again because
            // the dot-mode test hides points outside the control.
            boundGeometry = new RectangleGeometry(new Rect(this.RenderSize));
            boundGeometry.Freeze();
            boundPolyLineGeometry.Geometry2 = boundGeometry;
            UpdateScanPoints();
        }

        private void DiagCanvas_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Centres the origin exactly; Loaded uses two thirds of the height instead.
            this.Origin = new Point() { X = (this.RenderSize.Width) / 2, Y = (this.RenderSize.Height) / 2 };
            isMove = false;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs off the UI thread, and InvalidateVisual must run on the dispatcher
            // thread, so the call is queued with BeginInvoke.
            myDelegate =
                       delegate ()
                       {
                           this.InvalidateVisual();
                       };
            this.Dispatcher.BeginInvoke(myDelegate);
        }

        delegate void MyDelegate();
        MyDelegate myDelegate;

        private void DiagCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            Size oldSize = Size.Empty;

            // Sets the starting origin once, at the horizontal centre and two thirds down, and
            // only when a non-zero size is known; later loads keep any origin the user set by
            // panning.
            if (initialized == false && this.RenderSize.Width != 0 && this.RenderSize.Height != 0)
            {
                this.Origin = new Point() { X = (this.RenderSize.Width) / 2, Y = (this.RenderSize.Height) * 2 / 3 };
                initialized = true;
            }
        }

        /// <summary>
        /// 按照指定间距开始缩放
        /// </summary>
        private void DiagCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Point pt = e.GetPosition(this);
            // The physical point under the pointer is found before the scale changes, so the
            // origin can be shifted afterwards to keep it under the pointer.
            Point pt1 = MathHelper.ScreenPointToPhysicPoint(pt, Origin, RotateAngle, Scale);
            // Wheel up halves Scale and wheel down doubles it, clamped to the range 0.01 to 10.
            // For example, 0.1 becomes 0.05; 0.02 would become 0.01, which hits the bound and
            // stays 0.01; and 8 doubled is 16, so it clamps to 10.
            if (e.Delta > 0)
            {
                if (Scale / 2 <= 0.01)
                {
                    Scale = 0.01;
                }
                else
                {
                    Scale /= 2;
                }
            }
            else
            {
                if (Scale * 2 >= 10)
                {
                    Scale = 10;
                }
                else
                {
                    Scale *= 2;
                }
            }
            // pt2 is where pt1 lands with the new scale; moving Origin by pt minus pt2 pulls it
            // back to the pointer. Setting Scale has already rebuilt the geometry once, and
            // setting Origin rebuilds it again.
            Point pt2 = MathHelper.PhysicPointToScreenPoint(pt1, Origin, RotateAngle, Scale);
            this.Origin = new Point() { X = Origin.X - pt2.X + pt.X, Y = Origin.Y - pt2.Y + pt.Y };
            display = "MouseWheel";
        }

        FieldSet fieldSet;

        /// <summary>
        /// 更新行驶边界的几何图像
        /// </summary>
        public void UpdateGeometrys()
        {
            // Leaves the field polygons untouched when no field set is assigned or the control has
            // no size yet, so callbacks that fire during start-up draw no fields; the scan is still
            // placed for the current view.
            if (fieldSet == null
                || this.RenderSize.Width == 0
                || this.RenderSize.Height == 0)
            {
                UpdateScanPoints();
                return;
            }
            UpdateGeometry(0);
            UpdateGeometry(1);
            UpdateGeometry(2);
            UpdateScanPoints();
        }

        /// <summary>
        /// Rebuilds one field polygon in screen coordinates as a filled, closed figure that starts
        /// at Origin and runs through every non-zero field point in index order. Points at (0,0)
        /// are skipped as undefined. A jump between defined indices larger than 180 /
        /// App.AngleResolution (360 slots at 0.5) starts a new figure at Origin, so widely
        /// separated arcs are not joined across the gap. The field set must return at least
        /// pointCount points for the index.
        /// </summary>
        public void UpdateGeometry(int fieldIndexPar)
        {
            Point origin = this.Origin;
            Point point;
            double rotateAngle = this.RotateAngle;
            double scale = this.Scale;
            Point[] points = fieldSet.GetFieldDefinedPoints(fieldIndexPar);
            StreamGeometryContext context = this.fieldPolygons[fieldIndexPar].Open();
            context.BeginFigure(origin, true, true);
            int lastDefinedIndex = -1;
            Point zeroPoint = new Point(0, 0);

            for (int i = 0; i < pointCount; i++)
            {
                if (points[i] != zeroPoint)
                {
                    point = CaltaRix.Utility.MathHelper.PhysicPointToScreenPoint(points[i], origin, rotateAngle, scale);
                    // lastDefinedIndex is seeded with the first defined index, so the first point never
                    // triggers the gap check.
                    if (lastDefinedIndex == -1)
                    {
                        lastDefinedIndex = i;
                    }
                    if (i - lastDefinedIndex > (int)(180 / App.AngleResolution))
                    {
                        context.BeginFigure(origin, true, true);
                    }
                    context.LineTo(point, true, true);
                    lastDefinedIndex = i;
                }
            }
            context.Close();
        }

        /// <summary>
        /// Refreshes the screen positions of the defined and all-point aid markers for the current
        /// fieldIndex. The arrays come from InitScanPoints, so this needs that method to have run
        /// and a field set to be assigned.
        /// </summary>
        public void UpdateScreenPoints()
        {
            Point origin = this.Origin;
            double rotateAngle = this.RotateAngle;
            double scale = this.Scale;
            Point[] definedPoints = fieldSet.GetFieldDefinedPoints(fieldIndex);
            Point[] allPoints = fieldSet.GetFieldAllPoints(fieldIndex);
            for (int i = 0; i < pointCount; i++)
            {
                definedAidPoints[i].Point = MathHelper.PhysicPointToScreenPoint(definedPoints[i], origin, rotateAngle, scale);
                allAidPoints[i].Point = MathHelper.PhysicPointToScreenPoint(allPoints[i], origin, rotateAngle, scale);
            }
        }

        public void UpdateView()
        {
            UpdateGeometrys();
            InvalidateVisual();
        }

        private AidPoint[] definedAidPoints;
        private AidPoint[] allAidPoints;
        private Point mousePosition = new Point();
        private int fsIndex = 0;



        #endregion

        #region

        /// <summary>
        /// 鼠标左键按下时坐标系平移
        /// </summary>
        private void DiagCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            mousePosition = e.GetPosition(this);
            isMove = true;
            moveStart = e.GetPosition(this);
            this.Cursor = Cursors.Hand;
        }

        private void DiagCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (isMove)
                {
                    mousePosition = e.GetPosition(this);
                    Vector vector = Point.Subtract(this.mousePosition, this.moveStart);
                    this.Origin = Point.Add(this.Origin, vector);
                    this.moveStart = this.mousePosition;
                }
            }
            catch (Exception ex)
            {
            }

        }

        private void DiagCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isMove = false;
            this.Cursor = Cursors.Arrow;
            mousePosition = e.GetPosition(this);
        }

        Pen dotLinePen;

        /// <summary>
        /// Drawn from field 2 up to field 0, so field 0 in dark red lies on top of orange field 1
        /// and yellow field 2.
        /// </summary>
        private void DrawFieldPolygons(DrawingContext drawingContext)
        {
            drawingContext.DrawGeometry(this.yellowBrush, pen, this.fieldPolygons[2]);
            drawingContext.DrawGeometry(this.darkOrangeBrush, pen, this.fieldPolygons[1]);
            drawingContext.DrawGeometry(this.darkRedBrush, pen, this.fieldPolygons[0]);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.backCanvas = this.GetTemplateChild("backCanvas") as Canvas;
            this.border = this.GetTemplateChild("border") as Border;
            // Sizes the scan slots from the application-wide angle settings once the template part
            // exists.
            InitScanPoints(App.StartAngle, App.EndAngle, App.AngleResolution);
            // scanPath was built in the Initialized handler, so it is available here.
            this.backCanvas.Children.Add(scanPath);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Only the field polygons are drawn here; the scan is drawn by the child elements on
            // backCanvas.
            base.OnRender(drawingContext);
            try
            {
                if (this.RenderSize.Width == 0 || this.RenderSize.Height == 0)
                {
                    return;
                }
                DrawFieldPolygons(drawingContext);
            }
            catch (Exception ex)
            {
            }
        }
        #endregion 

        #region 扫描点
        /// <summary>
        /// 初始化扫描点
        /// </summary>
        /// <param name="startAngle"></param>
        /// <param name="endAngle"></param>
        /// <param name="angularResolution"></param>
        public void InitScanPoints(double startAngle, double endAngle, double angularResolution)
        {
            // An end angle below the start wraps past 360. For example, 300 to 60 becomes 300 to
            // 420, a span of 120.
            if (endAngle < startAngle)
            {
                endAngle += 360;
            }
            double spanAngle = endAngle - startAngle;
            while (spanAngle > 360)
            {
                spanAngle -= 360;
            }
            this.StartAngle = startAngle;
            this.EndAngle = endAngle;
            this.AngularResolution = angularResolution;
            // The slot count is the span divided by the resolution, plus one for a partial sweep
            // so the end angle gets its own slot. For example, -45 to 225 at 0.5 gives 540 + 1 =
            // 541, while a full 360 gives exactly 720.
            int cnt = (int)(spanAngle / angularResolution);
            if (spanAngle < 360)
            {
                cnt++;      //将终止角包含在扫描范围内
            }
            // Grows or shrinks the ellipse and info lists to the new count, adding or removing
            // ellipses on backCanvas to match. Shrinking drops ellipses from the front of the list
            // and infos from the end, and both lists are left at cnt entries.
            if (cnt > pointCount)
            {
                for (int i = 0; i < (cnt - pointCount); i++)
                {
                    this.scanPointInfos.Add(new ScanPointInfo());
                    Ellipse ellipse = new Ellipse() { Width = srnPointRadius * 2, Height = srnPointRadius * 2 };
                    scanPoints.Add(ellipse);
                    this.backCanvas.Children.Add(ellipse);
                }
            }
            else if (cnt < pointCount)
            {
                scanPointInfos.RemoveRange(cnt, pointCount - cnt);
                for (int i = 0; i < pointCount - cnt; i++)
                {
                    if (scanPoints.Count > 0)
                    {
                        Ellipse ellipse = scanPoints[0];
                        scanPoints.RemoveAt(0);
                        this.backCanvas.Children.Remove(ellipse);
                    }
                }
            }
            pointCount = cnt;

            // The aid point arrays are rebuilt for every call, each slot at startAngle plus its
            // index times the resolution.
            definedAidPoints = new AidPoint[pointCount];
            allAidPoints = new AidPoint[pointCount];
            for (int i = 0; i < pointCount; i++)
            {
                definedAidPoints[i] = new AidPoint() { Index = i, Angle = i * angularResolution + startAngle, RadialDistance = 0, Point = new Point(0, 0) };
                allAidPoints[i] = new AidPoint() { Index = i, Angle = i * angularResolution + startAngle, RadialDistance = 0, Point = new Point(0, 0) };
            }
        }
        /// <summary>
        /// 更改绘制方式
        /// </summary>
        public void ChangeDrawMode()
        {
            // In dot mode only the Path is hidden; UpdateScanPoints then shows the ellipses that
            // have readings. In line mode every ellipse is hidden and the Path is shown. Before the
            // Initialized handler has built the Path there is nothing to switch yet.
            if (scanPath == null)
            {
                return;
            }
            if (drawMode == 0)
            {
                scanPath.Visibility = Visibility.Collapsed;
            }
            else
            {
                for (int i = 0; i < pointCount; i++)
                {
                    scanPoints[i].Visibility = Visibility.Collapsed;
                }
                scanPath.Visibility = Visibility.Visible;
            }
            UpdateScanPoints();
        }

        /// <summary>
        /// Turns raw distances into Cartesian points. Slot i lies at i × App.AngleResolution +
        /// startAngle degrees. For example, at -45 degrees a distance of 1000 gives about (707,
        /// -707). The intensities argument is not read. If count exceeds the slot list, the caught
        /// exception stops the loop, and the earlier slots keep their new values.
        /// </summary>
        public void UpdateScanPointInfos(int[] distances, int[] intensitys, int count)
        {
            try
            {
                for (int i = 0; i < count; i++)
                {
                    scanPointInfos[i].Index = i;
                    scanPointInfos[i].Distance = distances[i];
                    Point pt = new Point()
                    {
                        X = distances[i] * Math.Cos(((i * App.AngleResolution) + startAngle) * Math.PI / 180),
                        Y = distances[i] * Math.Sin(((i * App.AngleResolution) + startAngle) * Math.PI / 180)
                    };
                    scanPointInfos[i].Point = pt;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Draws the scan as outlined circles straight into a drawing context, each coloured by its
        /// revised intensity, with the same screen mapping as the element-based version.
        /// </summary>
        public void UpdateScanPoints(DrawingContext drawingContext)
        {
            try
            {
                Point origin = this.Origin;
                double rotateAngle = this.RotateAngle;
                double scale = this.Scale;
                Point point;
                for (int i = 0; i < pointCount; i++)
                {
                    point = CaltaRix.Utility.MathHelper.PhysicPointToScreenPoint(scanPointInfos[i].Point, origin, rotateAngle, scale);
                    drawingContext.DrawEllipse(null, new Pen(DrawTools.Brushes[scanPointInfos[i].RevisedIntensity], 1), point, this.srnPointRadius, this.srnPointRadius);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Places the scan on screen from scanPointInfos. In dot mode each ellipse is moved or
        /// hidden. In line mode the outline geometry is rebuilt. It must run after new readings or
        /// any change of view or size.
        /// </summary>
        public void UpdateScanPoints()
        {
            try
            {
                Point origin = this.Origin;
                double rotateAngle = this.RotateAngle;
                double scale = this.Scale;
                Ellipse ellipse;
                Point point;
                if (drawMode == 0)
                {
                    for (int i = 0; i < pointCount; i++)
                    {
                        ellipse = scanPoints[i];
                        point = CaltaRix.Utility.MathHelper.PhysicPointToScreenPoint(scanPointInfos[i].Point, origin, rotateAngle, scale);
                        // A reading is shown only if it is not (0,0) and its screen position lies
                        // inside the control; otherwise its ellipse is collapsed.
                        if (scanPointInfos[i].Point != new Point(0, 0) && point.X <= this.RenderSize.Width && point.X >= 0 && point.Y >= 0 && point.Y <= this.RenderSize.Height)
                        {
                            // Canvas.SetLeft and SetTop place the top-left corner, so the radius
                            // is subtracted to centre the circle on the point.
                            point.X -= srnPointRadius;
                            point.Y -= srnPointRadius;
                            ellipse.Fill = DrawTools.Brushes[scanPointInfos[i].RevisedIntensity];
                            Canvas.SetLeft(ellipse, point.X);
                            Canvas.SetTop(ellipse, point.Y);
                            ellipse.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            ellipse.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                else
                {
                    // Reopening the same StreamGeometry replaces its content. The outline starts
                    // at Origin and joins every slot in order, (0,0) readings included. Its
                    // segments are unstroked, so the fill shows the shape, and the
                    // CombinedGeometry clips it to the control.
                    polyLineContext = polyLineGeometry.Open();
                    polyLineContext.BeginFigure(origin, true, true);
                    for (int i = 0; i < pointCount; i++)
                    {
                        point = CaltaRix.Utility.MathHelper.PhysicPointToScreenPoint(scanPointInfos[i].Point, origin, rotateAngle, scale);
                        polyLineContext.LineTo(point, false, false);
                    }
                    polyLineContext.Close();
                    scanPath.InvalidateVisual();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sets every reading to (0,0). In dot mode this hides all ellipses, and in line mode the
        /// outline collapses toward the origin.
        /// </summary>
        public void ClearScanPoints()
        {
            for (int i = 0; i < pointCount; i++)
            {
                scanPointInfos[i].Point = new Point(0, 0);
            }
            UpdateScanPoints();
        }
        #endregion
    }
}
