/*
 * Draws a range sensor's scan into a single DrawingVisual that the element owns and exposes as its
 * only visual child. InitializeScanPoints sizes a list of ScanPointInfo from the angle range and
 * resolution. UpdateScanPointInfos fills that list, turning each distance into a physical X/Y
 * point and each intensity into a brush index. UpdateScanPoints then maps the points to the screen
 * through Origin, RotateAngle and Scale and redraws them as dots or as a filled outline clipped to
 * the control. Changes to Scale, Origin, RotateAngle, DrawMode or size redraw at once, and mouse
 * drag and wheel pan and zoom through Origin and Scale.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CaltaRix.Models;
using CaltaRix.Utility;

namespace CaltaRix
{
    public class ScanCanvas : FrameworkElement
    {

        /// <summary>
        /// This is the only visual child, and all drawing goes into it through RenderOpen rather
        /// than through OnRender.
        /// </summary>
        private DrawingVisual drawingVisual = new DrawingVisual();
        private StreamGeometryContext polyLineContext;
        /// <summary>
        /// Reused for every outline redraw. Open replaces its content, and because it is already
        /// Geometry1 of boundPolyLineGeometry, the clipped shape follows without being rebuilt.
        /// </summary>
        private StreamGeometry polyLineGeometry = new StreamGeometry();
        private RectangleGeometry boundGeometry;
        private CombinedGeometry boundPolyLineGeometry;
        private double startAngle;
        public double StartAngle { get => startAngle; set => startAngle = value; }
        private double endAngle;
        public double EndAngle { get => endAngle; set => endAngle = value; }
        private double angularResolution;
        public double AngularResolution { get => angularResolution; set => angularResolution = value; }
        private List<ScanPointInfo> scanPointInfos = new List<ScanPointInfo>();
        private int drawMode;
        /// <summary>
        /// A value of 0 draws one dot per point, and any other value draws the outline. Only an
        /// actual change triggers a redraw.
        /// </summary>
        public int DrawMode
        {
            set
            {
                if (drawMode != value)
                {
                    drawMode = value;
                    UpdateScanPoints();
                }
            }
            get => drawMode;
        }

        private double interval = 50;
        public double Interval { get => interval; set => interval = value; }

        private double hTBDistance;
        public double HTBDistance { get => hTBDistance; set => hTBDistance = value; }
        private double vTBDistance;
        public double VTBDistance { get => vTBDistance; set => vTBDistance = value; }
        private double curAngle;
        private int curIndex;

        private Point srnStartPoint = new Point();  // 屏幕坐标 开始点
        private Point phyStartPoint = new Point();   // 物理坐标 开始点
        private Point srnCurPoint = new Point();     // 屏幕坐标 中间点
        private Point phyCurPoint = new Point();    // 物理坐标 中间点
        private string info;
        public string Info { get => info; set => info = value; }
        private Vector offset;

        Typeface typeface = new Typeface(new FontFamily("Times New Roman"), FontStyles.Italic, FontWeights.ExtraBold, FontStretches.Condensed);  // 字体格式
        FormattedText formattedText;
        private int pointCount;
        /// <summary>
        /// The factor passed to MathHelper for the physical-to-screen mapping. The mouse wheel
        /// keeps it between 0.01 and 10, but direct sets are not limited.
        /// </summary>
        public double Scale
        {
            get { return (double)GetValue(ScaleFactorProperty); }
            set { SetValue(ScaleFactorProperty, value); }
        }

        public static readonly DependencyProperty ScaleFactorProperty =
            DependencyProperty.Register("Scale", typeof(double), typeof(ScanCanvas),
            new FrameworkPropertyMetadata(0.1, FrameworkPropertyMetadataOptions.AffectsArrange |
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ScaleChangeCallback)));
        /// <summary>
        /// All three property callbacks redraw immediately. The DrawingVisual's content only
        /// changes when UpdateScanPoints reopens it, and the AffectsRender pass only runs OnRender,
        /// which draws nothing.
        /// </summary>
        private static void ScaleChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScanCanvas control = d as ScanCanvas;
            if (control != null)
            {
                control.UpdateScanPoints();
            }
        }

        /// <summary>
        /// Screen position of the physical origin, and also the first vertex of the outline. It
        /// stays at the default (300, 300) until Loaded replaces it.
        /// </summary>
        public Point Origin
        {
            get { return (Point)GetValue(OriginProperty); }
            set { SetValue(OriginProperty, value); }
        }
        public static readonly DependencyProperty OriginProperty =
            DependencyProperty.Register("Origin", typeof(Point), typeof(ScanCanvas),
            new FrameworkPropertyMetadata(new Point(300, 300), FrameworkPropertyMetadataOptions.AffectsArrange |
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OriginChangeCallback)));
        private static void OriginChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScanCanvas control = d as ScanCanvas;
            if (control != null)
            {
                control.UpdateScanPoints();
            }
        }


        public double RotateAngle
        {
            get { return (double)GetValue(RotateAngleProperty); }
            set { SetValue(RotateAngleProperty, value); }
        }
        public static readonly DependencyProperty RotateAngleProperty =
            DependencyProperty.Register("RotateAngle", typeof(double), typeof(ScanCanvas),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange |
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(RotateAngleCallback)));
        private static void RotateAngleCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScanCanvas control = d as ScanCanvas;
            if (control != null)
            {
                control.UpdateScanPoints();
            }
        }

        /// <summary>
        /// Size of the point list as last set by InitializeScanPoints. The drawing loops run to
        /// this count, so it must not exceed ScanPointInfos.Count.
        /// </summary>
        public int PointCount { get => pointCount; set => pointCount = value; }
        private bool isMoveing;
        private double pointRadius = 3;
        public double PointRadius { get => pointRadius; set => pointRadius = value; }

        public Brush Background
        {
            get
            {
                return (Brush)GetValue(BackgroundProperty);
            }
            set
            {
                SetValue(BackgroundProperty, value);
            }
        }

        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(ScanCanvas), new PropertyMetadata(Brushes.Blue));


        private bool initialized;
        private Pen bluePen;
        private Brush blueBrush;

        /// <summary>
        /// Makes theme style lookup use ScanCanvas as its default style key.
        /// </summary>
        static ScanCanvas()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ScanCanvas), new FrameworkPropertyMetadata(typeof(ScanCanvas)));
        }
        private Stopwatch stopwatch = new Stopwatch();
        public ScanCanvas()
        {
            this.Initialized += new EventHandler(ScanCanvas_Initialized);
            this.Loaded += new RoutedEventHandler(ScanCanvas_Loaded);
            this.MouseDown += new MouseButtonEventHandler(ScanCanvas_MouseDown);
            this.MouseMove += new MouseEventHandler(ScanCanvas_MouseMove);
            this.MouseUp += new MouseButtonEventHandler(ScanCanvas_MouseUp);
            this.MouseWheel += new MouseWheelEventHandler(ScanCanvas_MouseWheel);
            this.SizeChanged += new SizeChangedEventHandler(ScanCanvas_SizeChanged);
            // Registering the visual as a child, together with the VisualChildrenCount and
            // GetVisualChild overrides, is what lets WPF render it.
            this.AddVisualChild(drawingVisual);
            this.AddLogicalChild(drawingVisual);
            bluePen = new Pen(Brushes.Blue, 1);
            bluePen.Freeze();
            // An alpha of 200 out of 255 keeps the filled outline partly transparent. The pen and
            // brush are frozen, so they cannot change and carry no change tracking.
            blueBrush = new SolidColorBrush(Color.FromArgb(200, 0xAD, 0xD8, 0xE6));
            blueBrush.Freeze();
            // Intersect keeps only the part of the outline inside the control's rectangle, which
            // SizeChanged supplies as Geometry2.
            boundPolyLineGeometry = new CombinedGeometry();
            boundPolyLineGeometry.GeometryCombineMode = GeometryCombineMode.Intersect;
            boundPolyLineGeometry.Geometry1 = polyLineGeometry;
            RenderOptions.SetBitmapScalingMode(drawingVisual, BitmapScalingMode.NearestNeighbor);//最邻近插值方式，绘图速度极快
            RenderOptions.SetEdgeMode(drawingVisual, EdgeMode.Aliased);//设置边缘安靠着呈现方式，绘图速度极快
            // Also cuts off dots drawn past the element's size, which the geometry clip does not
            // cover.
            this.ClipToBounds = true;

        }
        /// <summary>
        /// Reports a hit at every point, so mouse events arrive even where nothing is drawn and
        /// dragging and zooming work over empty canvas.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }
        /// <summary>
        /// Rebuilds the clip rectangle for each new size so the outline is cut to the current area,
        /// then redraws the scan.
        /// </summary>
        private void ScanCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 裁剪区域
            boundGeometry = new RectangleGeometry(new Rect(RenderSize));
            boundGeometry.Freeze();
            boundPolyLineGeometry.Geometry2 = boundGeometry;

            UpdateScanPoints();
        }
        private void ScanCanvas_Initialized(object sender, EventArgs e)
        {
            // Sets up 270 degrees from -45 to 225 at 0.15 degrees per step, which gives 1801
            // points.
            InitializeScanPoints(-45, 225, 0.15);
        }
        private void ScanCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // Centres the origin horizontally and places it two thirds of the way down. This
            // happens only once, and only after the element has a size. A load at zero size leaves
            // the default (300, 300) until a later Loaded.
            if (initialized == false && this.RenderSize.Width != 0 && this.RenderSize.Height != 0)
            {
                Origin = new System.Windows.Point
                {
                    X = this.RenderSize.Width / 2,
                    Y = this.RenderSize.Height * 2 / 3
                };
                initialized = true;
            }
        }
        private void ScanCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Zooms about the cursor. The cursor's physical position is taken at the old scale.
            // The scale is then halved for a positive delta and doubled otherwise. Finally Origin
            // is shifted so that the same physical point maps back under the cursor.
            Point pt = e.GetPosition(this);

            // Holds the physical point under the cursor, computed before the scale changes.
            Point phyPoint = CaltaRix.Utility.MathHelper.ScreenPointToPhysicPoint(pt, this.Origin, this.RotateAngle, this.Scale);
            if (e.Delta > 0)
            {
                // Both directions are clamped: 0.015 halves to 0.0075 and is raised to 0.01, while
                // 6 doubles to 12 and is held at 10.
                if (Scale / 2 <= 0.01)
                {
                    Scale = 0.01;
                }
                else
                {
                    this.Scale = Scale / 2;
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
                    this.Scale = Scale * 2;
                }

            }

            // This is where the kept physical point lands at the new scale, and subtracting it
            // from the cursor position gives the shift. Setting Scale and then Origin redraws
            // twice per wheel step.
            Point newScreenPoint = CaltaRix.Utility.MathHelper.PhysicPointToScreenPoint(phyPoint, this.Origin, this.RotateAngle, this.Scale);
            this.Origin = new Point()
            {
                X = Origin.X - newScreenPoint.X + pt.X,
                Y = Origin.Y - newScreenPoint.Y + pt.Y
            };

        }
        private void ScanCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isMoveing = false;
            this.Cursor = Cursors.Arrow;
        }

        private void ScanCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                srnCurPoint = e.GetPosition(this);
                // Panning needs the left button held and isMoveing set by MouseDown. srnStartPoint
                // then moves with the cursor, so each event adds only the latest step.
                if (e.LeftButton == MouseButtonState.Pressed && isMoveing == true)
                {
                    offset = Point.Subtract(srnCurPoint, srnStartPoint);
                    Origin = Point.Add(Origin, offset);
                    srnStartPoint = srnCurPoint;
                }
            }
            catch (Exception)
            {

            }
        }
        private void ScanCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any button starts a drag, but MouseMove only pans while the left button is down.
            isMoveing = true;
            srnStartPoint = e.GetPosition(this);
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Draws nothing itself, because the scan lives in drawingVisual; the only work here is the
        /// early return for a zero size.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            try
            {
                if (this.RenderSize.Width == 0 || this.RenderSize.Height == 0)
                {
                    return;
                }
            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// Sizes the point list for the angle range. An end below the start wraps by adding 360:
        /// start 300 with end 60 gives end 420 and diff 120. With -45 to 225 at 0.15, diff is 270
        /// and count is 1800 plus one, so both ends get a point. A span of exactly 360 gets no
        /// extra point, since the last one would fall on the first. The list then grows or shrinks
        /// to count, keeping existing entries at the front.
        /// </summary>
        public void InitializeScanPoints(double startAngle, double endAngle, double angularResolution)
        {
            // When the resolution changes, existing entries are reset with Initilize before the
            // list is resized.
            if (Math.Abs(AngularResolution - angularResolution) > 0.00001)
            {
                if (PointCount > 0)
                {
                    for (int i = 0; i < PointCount; i++)
                    {
                        scanPointInfos[i].Initilize();
                    }
                }
            }
            if (endAngle < startAngle)
            {
                endAngle += 360;
            }
            double diff = endAngle - startAngle;  // 角度扫描范围
            while (diff > 360)
            {
                diff -= 360;   // 保证扫描角度在360度之内
            }
            StartAngle = startAngle;
            // EndAngle is stored after the wrap, so it can exceed 360.
            EndAngle = endAngle;
            AngularResolution = angularResolution;
            int count = (int)(diff / angularResolution);  // 当前角度下需要显示的点数
            if (diff < 360)
            {
                count++;
            }
            if (count > pointCount)
            {
                for (int i = 0; i < count - pointCount; i++)
                {
                    scanPointInfos.Add(new ScanPointInfo());
                }
            }
            else if (count < pointCount)
            {
                scanPointInfos.RemoveRange(count, pointCount - count);
            }

            pointCount = count;
        }
        /// <summary>
        /// Fills the first count entries from the arrays. count must not exceed PointCount or the
        /// length of either array. If it does, the exception is swallowed, and entries from that
        /// index on keep their old values. Null intensities give 0 for both intensity fields.
        /// </summary>
        public void UpdateScanPointInfos(int[] distances, int[] intensitys, int count)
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
                        // Maps raw intensity to a brush index from 0 to 242. Up to 5000 it is
                        // intensity / 25, so 3000 gives 120 and 5000 gives 200. Above that it is
                        // 200 + (intensity - 5000) / 1200, so 17000 gives 210 and 55000 gives 241.
                        // Above 55000 it is 0xf2, which is 242. DrawTools.Brushes must hold at
                        // least 243 entries for the dot drawing.
                        scanPointInfos[i].RevisedIntensity = intensitys[i] > 5000 ? (intensitys[i] > 55000 ? 0xf2 : (200 + (intensitys[i] - 5000) / 1200)) : intensitys[i] / 25;
                        // Point i lies at startAngle + i * angularResolution degrees, converted to
                        // radians. With startAngle -45 and distance 1000, point 0 is about (707,
                        // -707) in physical units.
                        Point point = new Point() { X = distances[i] * Math.Cos((i * angularResolution + startAngle) * Math.PI / 180), Y = distances[i] * Math.Sin((i * angularResolution + startAngle) * Math.PI / 180) };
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
                        Point point = new Point() { X = distances[i] * Math.Cos((i * angularResolution + startAngle) * Math.PI / 180), Y = distances[i] * Math.Sin((i * angularResolution + startAngle) * Math.PI / 180) };
                        scanPointInfos[i].Point = point;
                    }
                }

            }
            catch (System.Exception ex)
            {

            }

        }
        /// <summary>
        /// Works like the other overload, except that when intensityRevised is true the incoming
        /// intensities are used as brush indices as they are.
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
                        if (intensityRevised)
                        {
                            scanPointInfos[i].RevisedIntensity = intensitys[i];
                        }
                        else
                        {
                            scanPointInfos[i].RevisedIntensity = intensitys[i] > 5000 ? (intensitys[i] > 55000 ? 0xf2 : (200 + (intensitys[i] - 5000) / 1200)) : intensitys[i] / 25;
                        }
                        Point point = new Point() { X = distances[i] * Math.Cos((i * angularResolution + startAngle) * Math.PI / 180), Y = distances[i] * Math.Sin((i * angularResolution + startAngle) * Math.PI / 180) };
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
                        Point point = new Point() { X = distances[i] * Math.Cos((i * angularResolution + startAngle) * Math.PI / 180), Y = distances[i] * Math.Sin((i * angularResolution + startAngle) * Math.PI / 180) };
                        scanPointInfos[i].Point = point;
                    }
                }

            }
            catch (System.Exception ex)
            {

            }

        }
        /// <summary>
        /// Draws into a caller's context with the same mapping as UpdateScanPoints(), but here the
        /// outline segments are stroked and the fill is LightBlue. It reopens the shared
        /// polyLineGeometry, so whichever method ran last decides the clipped outline.
        /// </summary>
        public void UpdateScanPoints(DrawingContext drawingContext)
        {
            try
            {
               

                System.Windows.Point origin = Origin;
                double rotateAngle = RotateAngle;
                double scale = Scale;

                if (drawMode == 0)
                {

                    for (int i = 0; i < pointCount; i++)
                    {
                        System.Windows.Point point = CaltaRix.Utility.MathHelper.PhysicPointToScreenPoint(scanPointInfos[i].Point, origin, rotateAngle, scale);
                        // The brush is picked by RevisedIntensity, so colour follows intensity,
                        // and no pen is used.
                        drawingContext.DrawEllipse(DrawTools.Brushes[scanPointInfos[i].RevisedIntensity], null, point, pointRadius, pointRadius);

                    }
                }
                else
                {
                    polyLineContext = polyLineGeometry.Open();
                    // The figure starts at the screen origin and is filled and closed, so the
                    // outline runs from the sensor through every point and back.
                    polyLineContext.BeginFigure(origin, true, true);
                    for (int i = 0; i < pointCount; i++)
                    {
                        System.Windows.Point point = CaltaRix.Utility.MathHelper.PhysicPointToScreenPoint(scanPointInfos[i].Point, origin, rotateAngle, scale);
                        polyLineContext.LineTo(point, true, true);

                    }
                    polyLineContext.Close();
                    drawingContext.DrawGeometry(Brushes.LightBlue, bluePen, boundPolyLineGeometry);
                }
            }
            catch (System.Exception ex)
            {

            }

        }

        public void UpdateScanPoints()
        {
            try
            {
                // RenderOpen discards the visual's previous drawing, and nothing new shows until
                // Close commits it.
                DrawingContext drawingContext = drawingVisual.RenderOpen();
                System.Windows.Point origin = Origin;
                double rotateAngle = RotateAngle;
                double scale = Scale;

                if (drawMode == 0)
                {

                    for (int i = 0; i < pointCount; i++)
                    {
                        System.Windows.Point point = CaltaRix.Utility.MathHelper.PhysicPointToScreenPoint(scanPointInfos[i].Point, origin, rotateAngle, scale);
                        drawingContext.DrawEllipse(DrawTools.Brushes[scanPointInfos[i].RevisedIntensity], null, point, pointRadius, pointRadius);
                    }

                }
                else
                {
                    polyLineContext = polyLineGeometry.Open();
                    polyLineContext.BeginFigure(origin, true, true);
                    for (int i = 0; i < pointCount; i++)
                    {
                        System.Windows.Point point = CaltaRix.Utility.MathHelper.PhysicPointToScreenPoint(scanPointInfos[i].Point, origin, rotateAngle, scale);
                        // Segments are added with isStroked and isSmoothJoin both false.
                        polyLineContext.LineTo(point, false, false);
                    }
                    polyLineContext.Close();
                    // Draws the intersection with the bounds rectangle rather than
                    // polyLineGeometry itself, so a zoomed-in outline stays inside the control.
                    drawingContext.DrawGeometry(blueBrush, bluePen, boundPolyLineGeometry);
                }
                drawingContext.Close();

            }
            catch
            {

            }

        }

        /// <summary>
        /// There is always exactly one child, the DrawingVisual, and GetVisualChild rejects any
        /// other index.
        /// </summary>
        protected override int VisualChildrenCount => 1;

        public List<ScanPointInfo> ScanPointInfos { get => scanPointInfos; set => scanPointInfos = value; }

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= 1)
            {
                throw new ArgumentOutOfRangeException();
            }
            return drawingVisual;
        }
    }
}
