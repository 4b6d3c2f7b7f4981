/*
 * Shows and edits three angular field shapes over a pannable, zoomable, rotatable view, and
 * overlays the points of the latest scan. Every physical point is mapped to the screen through
 * Origin, RotateAngle and Scale; a change to any of these dependency properties calls
 * UpdateGeometrys, which rebuilds all three field polygons, the edited field's screen markers and
 * the scan point positions. Mouse handlers branch on ToolMode (0 select and drag, 1 freehand, 2
 * two-click segment, 3 arc, 5 pan; 4 does nothing), change the FieldSet, then call UpdateEditView
 * and AddStep to record an undo snapshot. OnRender paints polygons, point markers and per-tool
 * previews, while scan points and grid lines are child elements of the template's backCanvas.
 * OnApplyTemplate must run InitScanPoints before any per-index array is read, and FieldSet,
 * ParentWin, RelatedSmallView and FieldSetSteps must be assigned before editing starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CaltaRix.Controls;
using CaltaRix.Models;
using CaltaRix.Utility;

namespace CaltaRix
{
    public class ZoneCanvas : Control
    {
        /// <summary>
        /// Template parts found in OnApplyTemplate; backCanvas holds the scan ellipses, the scan
        /// path and the grid Line and TextBlock children.
        /// </summary>
        Canvas backCanvas = null;
        Border border = null;
        /// <summary>
        /// Stored by InitScanPoints; endAngle may end up above 360 there, because it is raised by a
        /// full turn when it is below startAngle.
        /// </summary>
        double startAngle = 0;
        double endAngle = 0;
        double angularResolution = 0;
        /// <summary>
        /// These setters only store the value; the scan arrays are resized only by InitScanPoints.
        /// </summary>
        public double StartAngle { get => startAngle; set => startAngle = value; }
        public double EndAngle { get => endAngle; set => endAngle = value; }
        public double AngularResolution { get => angularResolution; set => angularResolution = value; }

        /// <summary>
        /// 0 shows each scan return as its own Ellipse; any other value shows the scan as one
        /// filled path instead.
        /// </summary>
        private int drawMode = 0;
        public int DrawMode
        {
            get => drawMode;
            set
            {
                // Only a real change switches visibility, so setting the same mode twice does no
                // work.
                if (drawMode != value)
                {
                    drawMode = value;
                    ChangeDrawMode();
                }

            }
        }

        /// <summary>
        /// One Ellipse per scan index, kept the same length as scanPointInfos by InitScanPoints.
        /// </summary>
        List<Ellipse> scanPoints = new List<Ellipse>();

        /// <summary>
        /// Number of angular steps; it bounds every per-index loop over the screen point arrays,
        /// scanPoints and scanPointInfos. Setting it through PointCount does not resize those
        /// lists.
        /// </summary>
        int pointCount;

        /// <summary>
        /// Marker half-size in screen pixels. Dividing it by Scale gives the hit-test half-size in
        /// physical units.
        /// </summary>
        double srnPointRadius = 3;

        /// <summary>
        /// scanPath displays boundPolyLineGeometry; polyLineGeometry is reopened and refilled by
        /// UpdateScanPoints whenever DrawMode is not 0.
        /// </summary>
        Path scanPath;
        StreamGeometry polyLineGeometry = new StreamGeometry();
        StreamGeometryContext polyLineContext;

        /// <summary>
        /// The polyline is intersected with the control's own rectangle, so the filled scan shape
        /// is cut to the visible area; Geometry2 is replaced on every size change.
        /// </summary>
        RectangleGeometry boundGeometry;
        CombinedGeometry boundPolyLineGeometry;

        /// <summary>
        /// Latest scan, one entry per index with a physical position; a position of (0,0) is
        /// treated as no return and hidden.
        /// </summary>
        List<ScanPointInfo> scanPointInfos = new List<ScanPointInfo>();

        /// <summary>
        /// Grid spacing passed to MathHelper.CalcMarkLines.
        /// </summary>
        double interval = 50;
        public double Interval { get => interval; set => interval = value; }

        /// <summary>
        /// Grid lines keyed "X" and "Y"; null until CalcMarkLines has run, in which case both draw
        /// methods do nothing.
        /// </summary>
        Dictionary<string, List<MarkLine>> markLines = null;

        /// <summary>
        /// HTBDistance and VTBDistance are only forwarded to MathHelper.CalcMarkLines together with
        /// Interval.
        /// </summary>
        double hTBDistance = 0;

        public double HTBDistance
        {
            get { return hTBDistance; }
            set { hTBDistance = value; }
        }
        double vTBDistance = 0;

        public double VTBDistance
        {
            get { return vTBDistance; }
            set { vTBDistance = value; }
        }

        /// <summary>
        /// Screen position at the previous pan step; it is moved forward on every MouseMove so each
        /// step adds only the new movement.
        /// </summary>
        Point moveStart = new Point();
        String display = "";
        Typeface typeface = new Typeface(new FontFamily("Times New Roman"), FontStyles.Italic, FontWeights.ExtraBold, FontStretches.Condensed);

        public static readonly DependencyProperty ScaleProperty;
        public static readonly DependencyProperty OriginProperty;
        public static readonly DependencyProperty RotateAngleProperty;

        /// <summary>
        /// All three transform properties affect arrange and render, and each change callback
        /// rebuilds the geometry. Defaults are Scale 0.1, Origin (300,300) and RotateAngle 0. The
        /// style key override makes the theme style for ZoneCanvas supply the template that holds
        /// backCanvas and border.
        /// </summary>
        static ZoneCanvas()
        {
            ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(ZoneCanvas), new FrameworkPropertyMetadata(0.1, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ScaleChangeCallback)));
            OriginProperty = DependencyProperty.Register("Origin", typeof(Point), typeof(ZoneCanvas), new FrameworkPropertyMetadata(new Point(300, 300), FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OriginChangeCallback)));
            RotateAngleProperty = DependencyProperty.Register("RotateAngle", typeof(double), typeof(ZoneCanvas), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(RotateAngleCallback)));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoneCanvas), new FrameworkPropertyMetadata(typeof(ZoneCanvas)));
        }

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        /// <summary>
        /// The cast yields null for any other owner, and the null-conditional call then skips the
        /// rebuild.
        /// </summary>
        private static void ScaleChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoneCanvas canvas = d as ZoneCanvas;
            canvas?.UpdateGeometrys();
        }

        public Point Origin
        {
            get { return (Point)GetValue(OriginProperty); }
            set { SetValue(OriginProperty, value); }
        }

        private static void OriginChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoneCanvas canvas = d as ZoneCanvas;
            canvas?.UpdateGeometrys();
        }

        public double RotateAngle
        {
            get { return (double)GetValue(RotateAngleProperty); }
            set { SetValue(RotateAngleProperty, value); }
        }

        private static void RotateAngleCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoneCanvas canvas = d as ZoneCanvas;
            canvas?.UpdateGeometrys();
        }

        public int PointCount
        {
            get { return pointCount; }
            set { pointCount = value; }
        }

        /// <summary>
        /// Wires the input and size handlers, creates the per-field geometries and freezes the
        /// shared brushes and pens. The 10 ms timer is only created and hooked here, not started.
        /// </summary>
        public ZoneCanvas()
        {
            Initialized += ZoneCanvase_Initialized;
            Loaded += ZoneCanvase_Loaded;
            MouseDown += ZoneCanvase_MouseDown;
            MouseMove += ZoneCanvase_MouseMove;
            MouseUp += ZoneCanvase_MouseUp;
            MouseWheel += ZoneCanvase_MouseWheel;
            MouseLeave += ZoneCanvase_MouseLeave;
            Focusable = true;
            MouseEnter += ZoneCanvase_MouseEnter;
            MouseLeftButtonUp += ZoneCanvase_MouseLeftButtonUp;

            // A transparent brush, unlike a null background, makes the whole control area receive
            // mouse hits, so clicks on empty space still reach the handlers.
            Background = new SolidColorBrush(Colors.Transparent);

            timer = new System.Timers.Timer(10);
            timer.Elapsed += Timer_Elapsed;

            this.SizeChanged += ZoneCanvase_SizeChanged;
            this.ClipToBounds = true;

            // Exactly three fields; DrawFieldPolygons and UpdateGeometrys address indexes 0 to 2
            // directly.
            for(int i = 0; i < 3; ++i)
            {
                fieldPolygons[i] = new StreamGeometry();
            }

            // Frozen brushes and pens cannot change, so the same instances can be reused in every
            // OnRender without change tracking.
            darkRedBrush.Freeze();
            darkOrangeBrush.Freeze();
            yellowBrush.Freeze();
            grayBrush.Freeze();
            pen.Freeze();

            // Dashes of 5 and gaps of 5, measured in multiples of the pen thickness.
            double[] dashStylePar = {5.0, 5.0};
            DashStyle dashStyle = new DashStyle(dashStylePar, 0);
            dashStyle.Freeze();

            blackDotLinePen = new Pen(Brushes.Black, 0.5);
            blackDotLinePen.DashStyle = dashStyle;
            blackDotLinePen.Freeze();

            greenDotLinePen = new Pen(Brushes.DarkGreen, 1.0);
            greenDotLinePen.DashStyle = dashStyle;
            greenDotLinePen.Freeze();

            greenSolidPen = new Pen(Brushes.DarkGreen, 1.0);
            greenSolidPen.Freeze();

            selectAidPoints = new List<AidPoint>();
            smallToBigPoints = new List<AidPoint>();
            bigToSmallPoints = new List<AidPoint>();
        }

        /// <summary>
        /// Rebuilds the clip rectangle for the new RenderSize and re-places the scan points, since
        /// their visibility depends on the control bounds. It relies on boundPolyLineGeometry
        /// having been created in the Initialized handler.
        /// </summary>
        private void ZoneCanvase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            boundGeometry = new RectangleGeometry(new Rect(RenderSize));
            boundGeometry.Freeze();

            boundPolyLineGeometry.Geometry2 = boundGeometry;

            UpdateScanPoints();
        }

        private void ZoneCanvase_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MessageBox.Show("doubleClicked");
        }

        System.Timers.Timer timer;
        MyDelegate myDelegate;

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, and WPF elements may only be touched on their
        /// own thread, so the repaint is queued through the Dispatcher instead of being called
        /// directly.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            myDelegate = new MyDelegate(delegate
            {
                InvalidateVisual();
            });
            Dispatcher.BeginInvoke(myDelegate);
        }

        private void ZoneCanvase_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int i = 0;
        }

        private void ZoneCanvase_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        Pen bluePen;
        Brush blueBrush;
        /// <summary>
        /// Creates the pen and fill for the scan path and the combined geometry it shows. Only
        /// Geometry1 is set here; Geometry2, the bounds, comes with the first size change.
        /// </summary>
        private void ZoneCanvase_Initialized(object sender, EventArgs e)
        {
            bluePen = new Pen(Brushes.Blue, 1);
            bluePen.Freeze();

            // Light blue with alpha 200 of 255, so the field polygons stay visible under the scan
            // shape.
            blueBrush = new SolidColorBrush(Color.FromArgb(200, 173, 216, 230));
            blueBrush.Freeze();


            boundPolyLineGeometry = new CombinedGeometry();
            boundPolyLineGeometry.GeometryCombineMode = GeometryCombineMode.Intersect;
            boundPolyLineGeometry.Geometry1 = polyLineGeometry;

            scanPath = new Path();
            scanPath.Data = boundPolyLineGeometry;
            scanPath.Stroke = Brushes.Blue;
            scanPath.Fill = blueBrush;
        }

        /// <summary>
        /// On the first load with a real size, the origin is placed at the horizontal centre and
        /// two thirds down; for example 600 by 450 gives (300, 300). Setting Origin rebuilds the
        /// geometry through its property callback.
        /// </summary>
        private void ZoneCanvase_Loaded(object sender, RoutedEventArgs e)
        {
            Size size = Size.Empty;
            if (!initialized && RenderSize.Width != 0 && RenderSize.Height != 0)
            {
                Origin = new Point
                { X = RenderSize.Width / 2, Y = RenderSize.Height * 2 / 3 };
                initialized = true;
            }
        }

        /// <summary>
        /// Keeps the origin from being reset on later Loaded events.
        /// </summary>
        bool initialized = false;
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

        public double PointRadius
        {
            get
            {
                return srnPointRadius;
            }
            set
            {
                srnPointRadius = value;
            }
        }

        /// <summary>
        /// Drawing tools 1 to 3 get a cross cursor and pan mode 5 a hand. The ToolMode setter does
        /// not change the cursor, so a new tool shows its cursor only at the next MouseEnter.
        /// </summary>
        private void ZoneCanvase_MouseEnter(object sender, MouseEventArgs e)
        {
            if (toolMode == 1 || toolMode == 2 || toolMode == 3)
            {
                Cursor = Cursors.Cross;
            }
            else if (toolMode == 5)
            {
                Cursor = Cursors.Hand;
            }
            else
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Current tool: 0 select and drag, 1 freehand, 2 segment, 3 arc, 4 none, 5 pan.
        /// </summary>
        int toolMode = 0;
        bool isShowAllPoints = false;
        int fieldIndex = 0;
        PathGeometry pathGeometry = new PathGeometry();

        /// <summary>
        /// Switching the edited field drops the selection, disables the delete button and redraws
        /// the new field, so parentWin must already be set.
        /// </summary>
        public int FieldIndex
        {
            get { return fieldIndex; }
            set
            {
                if (fieldIndex != value)
                {
                    fieldIndex = value;
                    selectAidPoints.Clear();
                    parentWin.SetDeleteButtonState(false);
                    UpdateEditView();
                }
            }
        }

        /// <summary>
        /// Chooses whether DrawFiledPoints marks every field point or only the defined ones.
        /// </summary>
        public bool IsShowAllPoints
        {
            get { return isShowAllPoints; }
            set
            {
                isShowAllPoints = value;
                InvalidateVisual();
            }
        }

        public int ToolMode
        {
            get { return toolMode; }
            set
            {
                toolMode = value;
                // 切换工具时清除上一个工具留下的起点和终点
                startPoint = new AidPoint();
                endPoint = new AidPoint();
            }
        }

        Color darkRed = Color.FromArgb(128, 139, 0, 0);
        Color darkOrange = Color.FromArgb(128, 255, 140, 0);
        Color yellow = Color.FromArgb(128, 255, 255, 0);

        /// <summary>
        /// Half-transparent fill per field: the edited field uses its own colour (0 dark red, 1
        /// orange, 2 yellow) and the other two use gray.
        /// </summary>
        SolidColorBrush darkRedBrush = new SolidColorBrush(Color.FromArgb(128, 139, 0, 0));
        SolidColorBrush darkOrangeBrush = new SolidColorBrush(Color.FromArgb(128, 255, 140, 0));
        SolidColorBrush yellowBrush = new SolidColorBrush(Color.FromArgb(128, 255, 255, 0));
        SolidColorBrush grayBrush = new SolidColorBrush(Color.FromArgb(128, 128, 128, 128));

        Pen pen = new Pen(Brushes.Blue, 0.5);

        /// <summary>
        /// One polygon geometry per field, refilled in place by UpdateGeometry and UpdateEditView.
        /// </summary>
        StreamGeometry[] fieldPolygons = new StreamGeometry[3];

        /// <summary>
        /// Zooms around the cursor. The physical point under the mouse is recorded, Scale is halved
        /// for a positive Delta or doubled otherwise and kept in [0.01, 10], then Origin is shifted
        /// so the same physical point maps back to the cursor. Example: Scale 0.015 halves to
        /// 0.0075, which is at most 0.01, so it becomes 0.01; Scale 6 doubles to 12, which is at
        /// least 10, so it becomes 10.
        /// </summary>
        private void ZoneCanvase_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Point position = e.GetPosition(this);

            // Scale is screen pixels per physical unit, so a halved Scale shows the same physical
            // area smaller.
            Point phyPoint = position.ScreenPointToPhysicPoint(Origin, RotateAngle, Scale);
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

            // Where the recorded physical point lands under the new Scale but the old Origin.
            Point ctmPosition = phyPoint.PhysicPointToScreenPoint(Origin, RotateAngle, Scale);

            // Moving Origin by the cursor position minus that landing point puts the point back
            // under the cursor. Setting Scale and then Origin each rebuild the geometry, so one
            // wheel step rebuilds it twice.
            Origin = new Point { X = Origin.X - ctmPosition.X + position.X, Y = Origin.Y - ctmPosition.Y + position.Y };

            display = "MouseWheel";
        }

        /// <summary>
        /// Rebuilds the edited field's polygon and its screen markers in one pass, then refreshes
        /// the linked small view and repaints. Each edit path calls it after changing fieldSet and
        /// before AddStep.
        /// </summary>
        public void UpdateEditView()
        {
            Point origin = Origin;
            double angle = RotateAngle;
            double scale = Scale;
            

            // Both arrays are indexed up to pointCount, so they must have at least that many
            // entries.
            Point[] definedPoints = fieldSet.GetFieldDefinedPoints(fieldIndex);//definedPoints长度为App.PointCount
            Point[] allPoints = fieldSet.GetFieldAllPoints(fieldIndex);

            // Open replaces the previous contents of the StreamGeometry, and nothing is kept until
            // Close is called.
            StreamGeometryContext streamGeometryContext = fieldPolygons[fieldIndex].Open();
            streamGeometryContext.BeginFigure(origin, true, true);

            int lastDefinedIndex = -1;
            for (int i = 0; i < pointCount; ++i)
            {
                srnDefAidPoints[i].Point = definedPoints[i].PhysicPointToScreenPoint(origin, angle, scale);
                // A defined point whose screen position equals the origin is treated as undefined
                // and skipped.
                if (srnDefAidPoints[i].Point != origin)
                {
                    if (lastDefinedIndex == -1)
                        lastDefinedIndex = i;
                    // A gap of more than half a turn starts a new wedge from the origin, so
                    // separate sectors are not joined across the gap. Example: AngleResolution 0.5
                    // gives a limit of 360 indexes; defined points at 10 and 400 differ by 390, so
                    // 400 starts a new figure.
                    if (i - lastDefinedIndex > (int)(180 / App.AngleResolution))
                    {
                        streamGeometryContext.BeginFigure(origin, true, true);
                    }
                    streamGeometryContext.LineTo(srnDefAidPoints[i].Point, true, true);
                    lastDefinedIndex = i;
                }
                // Every index gets an all-points screen position, defined or not, for the
                // IsShowAllPoints view.
                srnAllAidPoints[i].Point = allPoints[i].PhysicPointToScreenPoint(origin, angle, scale);
            }
            streamGeometryContext.Close();

            // Called without a null check, so RelatedSmallView must be set before any edit.
            relatedSmallView.UpdateView();

            InvalidateVisual();
        }

        /// <summary>
        /// Rebuilds everything that depends on the view transform. It returns early while there is
        /// no fieldSet or no size, so such changes show only after a later call. It does not
        /// repaint by itself; UpdateView adds that.
        /// </summary>
        public void UpdateGeometrys()
        {
            if (fieldSet == null || RenderSize.Width == 0 || RenderSize.Height == 0)
            {
                return;
            }
            // All three polygons are rebuilt because panning or zooming moves every field, not
            // only the edited one.
            UpdateGeometry(0);
            UpdateGeometry(1);
            UpdateGeometry(2);
            // Only the edited field has screen markers; the other two fields are drawn as polygons
            // alone.
            UpdateScreenPoints();
            UpdateScanPoints();
        }

        /// <summary>
        /// Same wedge building as in UpdateEditView, but the undefined test is on the physical
        /// point (0,0), and no markers are touched, so it works for fields that are not being
        /// edited.
        /// </summary>
        public void UpdateGeometry(int fieldIndexPar)
        {
            Point origin = Origin;
            Point point;
            double angle = RotateAngle;
            double scale = Scale;
            Point[] pts = fieldSet.GetFieldDefinedPoints(fieldIndexPar);

            StreamGeometryContext streamGeometryContext = fieldPolygons[fieldIndexPar].Open();
            streamGeometryContext.BeginFigure(origin, true, true);
            int lastDefinedIndex = -1;
            Point defaultPoint = new Point(0, 0);
            for (int i = 0; i < pointCount; ++i)
            {
                if (pts[i] != defaultPoint)
                {
                    point = pts[i].PhysicPointToScreenPoint(origin, angle, scale);
                    if (lastDefinedIndex == -1)
                        lastDefinedIndex = i;
                    if (i - lastDefinedIndex > (int)(180 / App.AngleResolution))
                    {
                        streamGeometryContext.BeginFigure(origin, true, true);
                    }
                    streamGeometryContext.LineTo(point, true, true);
                    lastDefinedIndex = i;
                }
            }
            streamGeometryContext.Close();
        }

        /// <summary>
        /// Recomputes the edited field's screen positions for both defined and all points without
        /// touching the polygon.
        /// </summary>
        public void UpdateScreenPoints()
        {
            Point origin = Origin;
            double angle = RotateAngle;
            double scale = Scale;
            Point[] definedPoints = fieldSet.GetFieldDefinedPoints(fieldIndex);//默认点置为0
            Point[] allPoints = fieldSet.GetFieldAllPoints(fieldIndex);

            for (int i = 0; i < pointCount; ++i)
            {
                srnDefAidPoints[i].Point = definedPoints[i].PhysicPointToScreenPoint(origin, angle, scale);

                srnAllAidPoints[i].Point = allPoints[i].PhysicPointToScreenPoint(origin, angle, scale);
            }
        }

        public void UpdateView()
        {
            UpdateGeometrys();
            InvalidateVisual();
        }

        Pen blackDotLinePen;
        Pen greenDotLinePen;
        Pen greenSolidPen;

        /// <summary>
        /// Tests the hit in physical units because the selection stores physical points. Example: a
        /// radius of 3 px at Scale 0.1 gives a half-size of 30 units, a 60 by 60 box around each
        /// selected point. The first hit ends the search.
        /// </summary>
        public bool IsAnySelectPointClickedBy(Point phyPoint)
        {
            bool ret = false;
            Rect selectedRect = new Rect();
            double phyPointRadius = srnPointRadius / Scale;
            for (int i = 0; i < selectAidPoints.Count; ++i)
            {
                selectedRect.Location = new Point { X = selectAidPoints[i].Point.X - phyPointRadius, Y = selectAidPoints[i].Point.Y - phyPointRadius };
                selectedRect.Width = 2 * phyPointRadius;
                selectedRect.Height = 2 * phyPointRadius;
                if(selectedRect.Contains(phyPoint))
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Clears the selection and disables the delete button through parentWin, then repaints.
        /// </summary>
        public void ClearSelectPoints()
        {
            selectAidPoints.Clear();
            parentWin.SetDeleteButtonState(false);
            InvalidateVisual();
        }

        /// <summary>
        /// Single-point pick: the lowest index defined point whose hit box contains the physical
        /// position becomes the only selection. It then sets rightPoint and leftPoint to the
        /// nearest defined neighbours below and above that index. This loop runs to App.PointCount,
        /// not pointCount.
        /// </summary>
        public void SelectDefinedFieldPointAt(Point position)
        {
            Point[] points = fieldSet.GetFieldDefinedPoints(fieldIndex);
            int[] distances = fieldSet.GetFieldDefinedDistances(fieldIndex);

            selectAidPoints.Clear();

            Rect selectedRect = new Rect();
            double phyPointRadius = srnPointRadius / Scale;
            Point defaultPt = new Point();
            for (int i = 0; i < App.PointCount; ++i)
            {
                selectedRect.X = points[i].X - phyPointRadius;
                selectedRect.Y = points[i].Y - phyPointRadius;
                selectedRect.Width = 2 * phyPointRadius;
                selectedRect.Height = 2 * phyPointRadius;
                if (points[i] != defaultPt && selectedRect.Contains(position))
                {
                    AidPoint aidPoint = new AidPoint();
                    aidPoint.Index = i;
                    // Index to angle: with StartAngle -45 and AngleResolution 0.5, index 90 is at
                    // 0 degrees.
                    aidPoint.Angle = i * App.AngleResolution + App.StartAngle;
                    aidPoint.RadialDistance = distances[i];
                    aidPoint.Point = points[i];

                    selectAidPoints.Add(aidPoint);
                    break;
                }
            }//针对单点移动

            if(selectAidPoints.Count > 0)
            {
                // Fallbacks one step outside the range at the maximum radial distance (index -1
                // and index PointCount), used when no defined neighbour exists on that side.
                rightPoint = new AidPoint { Index = -1, Angle = App.StartAngle - App.AngleResolution, RadialDistance = (int)App.FieldMaxRadialDistance };
                rightPoint.UpdatePoint();
                leftPoint = new AidPoint { Index = App.PointCount, Angle = App.EndAngle + App.AngleResolution, RadialDistance = (int)App.FieldMaxRadialDistance };
                leftPoint.UpdatePoint();

                if (selectAidPoints.Count > 0)
                {
                    // The neighbour keeps its own angle but gets the maximum radial distance, not
                    // its own distance.
                    for (int i = selectAidPoints[0].Index - 1; i >= 0; --i)
                    {
                        if (points[i] != defaultPt)
                        {
                            rightPoint.Index = i;
                            rightPoint.Angle = i * App.AngleResolution + App.StartAngle;
                            rightPoint.RadialDistance = (int)App.FieldMaxRadialDistance;
                            rightPoint.UpdatePoint();//只更新Point
                            break;
                        }
                    }
                    for (int i = selectAidPoints[selectAidPoints.Count - 1].Index + 1; i < App.PointCount; ++i)
                    {
                        if (points[i] != defaultPt)
                        {
                            leftPoint.Index = i;
                            leftPoint.Angle = i * App.AngleResolution + App.StartAngle;
                            leftPoint.RadialDistance = (int)App.FieldMaxRadialDistance;
                            leftPoint.UpdatePoint();
                            break;
                        }
                    }
                }
            }
            
        }

        //用于绘制辅助点
        AidPoint startPoint = null, endPoint = null, leftPoint = null, rightPoint = null;

        /// <summary>
        /// 调出该Zone所关联的小视窗
        /// </summary>
        SmallViewControl relatedSmallView = null;

        /// <summary>
        /// UpdateEditView calls this view without a null check, so it must be assigned before
        /// editing.
        /// </summary>
        public SmallViewControl RelatedSmallView
        {
            get
            {
                return relatedSmallView;
            }
            set
            {
                relatedSmallView = value;
            }
        }

        /// <summary>
        /// Only the left button acts here; MouseUp, unlike this handler, is not filtered by button.
        /// </summary>
        private void ZoneCanvase_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            curSrnPosition = e.GetPosition(this);

            switch (toolMode)
            {
                // A press on an already selected point starts a drag. Otherwise a single-point
                // pick is tried, and a hit computes its neighbour limits and starts a drag at
                // once. With no hit, startPoint becomes the fixed corner of a rubber-band
                // rectangle.
                case 0:
                    curPhyPosition = curSrnPosition.ScreenPointToPhysicPoint(Origin, RotateAngle, Scale);
                    if(IsAnySelectPointClickedBy(curPhyPosition))
                    {
                        isMovingPoint = true;
                    }
                    else
                    {
                        SelectDefinedFieldPointAt(curPhyPosition);

                        if(selectAidPoints.Count > 0)
                        {
                            FindSelectPointUpDownLimitPoints();
                            isMovingPoint = true;
                        }

                        InvalidateVisual();
                    }
                    //用于移动选中的点
                    startPoint = curPhyPosition.PhysicPointToAidPoint(App.AngleResolution, App.StartAngle);
                    break;
                // Freehand: the press adds the first point, MouseMove adds the rest, and MouseUp
                // records one undo step for the whole stroke.
                case 1:
                    startPoint = curSrnPosition.ScreenPointToAmendedAidPoint(Origin, RotateAngle, Scale, App.AngleResolution, App.StartAngle, App.EndAngle, App.FieldMaxRadialDistance);
                    fieldSet.InsertPoint(fieldIndex, startPoint);

                    UpdateEditView();
                    break;
                // Two-click segment: the first click adds the start point; the second adds the end
                // point and the line between them, clears both, and records the step. Between the
                // clicks MouseMove draws a dashed preview.
                case 2:
                    if(startPoint == null || startPoint.IsEmpty)
                    {
                        startPoint = curSrnPosition.ScreenPointToAmendedAidPoint(Origin, RotateAngle, Scale, App.AngleResolution, App.StartAngle, App.EndAngle, App.FieldMaxRadialDistance);
                        //第一个点
                        fieldSet.InsertPoint(fieldIndex, startPoint);
                        UpdateEditView();
                    }
                    else
                    {
                        //第二个点，触发绘制线段
                        endPoint = curSrnPosition.ScreenPointToAmendedAidPoint(Origin, RotateAngle, Scale, App.AngleResolution, App.StartAngle, App.EndAngle, App.FieldMaxRadialDistance);
                        //第二个点
                        fieldSet.InsertPoint(fieldIndex, endPoint);
                        //完成线段
                        fieldSet.InsertLine(fieldIndex, startPoint, endPoint);
                        UpdateEditView();

                        startPoint = new AidPoint();
                        endPoint = new AidPoint();
                        AddStep();
                    }
                    break;
                // Arc: the press only records the start; the arc is inserted on MouseUp.
                case 3:
                    startPoint = curSrnPosition.ScreenPointToAmendedAidPoint(Origin, RotateAngle, Scale, App.AngleResolution, App.StartAngle, App.EndAngle, App.FieldMaxRadialDistance);
                    break;
                case 4:
                    break;
                // Pan start; MouseMove then shifts Origin by each further movement.
                case 5:
                    moveStart = e.GetPosition(this);
                    break;
            }
        }


        /// <summary>
        /// Inactive fields are drawn gray first and the edited field last, so it lies on top. Any
        /// fieldIndex other than 0 or 1 is drawn as field 2.
        /// </summary>
        private void DrawFieldPolygons(DrawingContext drawingContext)
        {
            if (fieldIndex == 0)
            {
                drawingContext.DrawGeometry(grayBrush, pen, fieldPolygons[1]);
                drawingContext.DrawGeometry(grayBrush, pen, fieldPolygons[2]);
                drawingContext.DrawGeometry(darkRedBrush, pen, fieldPolygons[0]);
            }
            else if (fieldIndex == 1)
            {
                drawingContext.DrawGeometry(grayBrush, pen, fieldPolygons[0]);
                drawingContext.DrawGeometry(grayBrush, pen, fieldPolygons[2]);
                drawingContext.DrawGeometry(darkOrangeBrush, pen, fieldPolygons[1]);
            }
            else
            {
                drawingContext.DrawGeometry(grayBrush, pen, fieldPolygons[0]);
                drawingContext.DrawGeometry(grayBrush, pen, fieldPolygons[1]);
                drawingContext.DrawGeometry(yellowBrush, pen, fieldPolygons[2]);
            }
        }

        /// <summary>
        /// Gets the template parts, sizes the scan point lists and screen arrays from the App
        /// angles, then adds the scan path. It is added after the ellipses, so it draws above them.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            backCanvas = GetTemplateChild("backCanvas") as Canvas;
            border = GetTemplateChild("border") as Border;

            InitScanPoints(App.StartAngle, App.EndAngle, App.AngleResolution);

            backCanvas.Children.Add(scanPath);
        }

        

        /// <summary>
        /// Dashed preview for tool 2: from the lower neighbour through the pending end point to the
        /// upper neighbour, as chosen by UpdateDottedLines.
        /// </summary>
        private void DrawDottedLines(DrawingContext drawingContext)
        {
            Point pt1 = rightPoint.Point.PhysicPointToScreenPoint(Origin, RotateAngle, Scale);
            Point pt2 = leftPoint.Point.PhysicPointToScreenPoint(Origin, RotateAngle, Scale);
            Point pt3 = endPoint.Point.PhysicPointToScreenPoint(Origin, RotateAngle, Scale);
            drawingContext.DrawLine(blackDotLinePen, pt1, pt3);
            drawingContext.DrawLine(blackDotLinePen, pt3, pt2);
        }

        /// <summary>
        /// 在窗口中来绘制生成的场定义点
        /// </summary>
        /// <param name="drawingContext"></param>
        public void DrawFiledPoints(DrawingContext drawingContext)
        {
            Rect selectedRect = new Rect();
            Point origin = Origin;

            if (isShowAllPoints)
            {
                for (int i = 0; i < pointCount; ++i)
                {
                    if (!srnAllAidPoints[i].IsEmpty && srnAllAidPoints[i].Point != origin)
                    {
                        selectedRect.X = srnAllAidPoints[i].Point.X - srnPointRadius;
                        selectedRect.Y = srnAllAidPoints[i].Point.Y - srnPointRadius;
                        selectedRect.Width = 2 * srnPointRadius;
                        selectedRect.Height = 2 * srnPointRadius;
                        drawingContext.DrawRectangle(null, pen, selectedRect);
                    }
                }
            }
            else
            {
                for (int i = 0; i < pointCount; ++i)
                {
                    if (!srnDefAidPoints[i].IsEmpty && srnDefAidPoints[i].Point != origin)
                    {
                        selectedRect.X = srnDefAidPoints[i].Point.X - srnPointRadius;
                        selectedRect.Y = srnDefAidPoints[i].Point.Y - srnPointRadius;
                        selectedRect.Width = 2 * srnPointRadius;
                        selectedRect.Height = 2 * srnPointRadius;
                        drawingContext.DrawRectangle(null, pen, selectedRect);//绘制方点
                    }
                }
            }
        }

        //绘制矩形选择区域
        public void DrawSelectRect(DrawingContext drawingContext)
        {
            // The rectangle is stored in physical units and converted on every render, so it
            // follows pan and zoom while it is dragged.
            srnSelectRect = phySelectRect.PhysicRectToScrennRect(Origin, RotateAngle, Scale);
            drawingContext.DrawRectangle(null, greenDotLinePen, srnSelectRect);
        }

        //绘制选中点
        private void DrawSelectPoints(DrawingContext drawingContext)
        {
            // Selected points are drawn filled green over the plain markers, again converted from
            // physical units on each render.
            Point scrnPoint = new Point();
            Rect selectedRect = new Rect();
            for (int i = 0; i < selectAidPoints.Count; ++i)
            {
                scrnPoint = selectAidPoints[i].Point.PhysicPointToScreenPoint(Origin, RotateAngle, Scale);
                selectedRect.X = scrnPoint.X - srnPointRadius;
                selectedRect.Y = scrnPoint.Y - srnPointRadius;
                selectedRect.Width = 2 * srnPointRadius;
                selectedRect.Height = 2 * srnPointRadius;
                drawingContext.DrawRectangle(Brushes.Green, greenSolidPen, selectedRect);
            }
        }


        /// <summary>
        /// Latest mouse position in screen and physical units; phySelectRect is the rubber band in
        /// physical units.
        /// </summary>
        Point curSrnPosition = new Point(), curPhyPosition = new Point();
        Rect phySelectRect = new Rect(), srnSelectRect = new Rect();
        /// <summary>
        /// Current selection in physical coordinates with indexes and limits; the two other lists
        /// split it by drag direction in ClassifySelectPoints.
        /// </summary>
        List<AidPoint> selectAidPoints = new List<AidPoint>();
        List<AidPoint> smallToBigPoints = new List<AidPoint>();
        List<AidPoint> bigToSmallPoints = new List<AidPoint>();

        /// <summary>
        /// Paints polygons and markers first, then the overlay for the current tool so it lies on
        /// top. Grid lines and scan points are child elements and are not drawn here. Any exception
        /// ends this frame's drawing without being passed on.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            
            try
            {
                if (RenderSize.Width == 0 || RenderSize.Height == 0)
                {
                    return;
                }

                DrawFieldPolygons(drawingContext);
                DrawFiledPoints(drawingContext);

                if(toolMode == 0)
                {
                    if(Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        // A zero-size rectangle means no drag has happened yet, so nothing is
                        // drawn.
                        if(phySelectRect.Width != 0 || phySelectRect.Height != 0)
                        {
                            DrawSelectRect(drawingContext);
                        }
                    }
                    if(selectAidPoints.Count > 0)
                    {
                        DrawSelectPoints(drawingContext);
                    }
                    
                }
                else if(toolMode == 2)
                {
                    // The preview appears only after the first click (start set) and one move (end
                    // set).
                    if(startPoint != null && !startPoint.IsEmpty && endPoint != null && !endPoint.IsEmpty)
                    {
                        DrawDottedLines(drawingContext);
                    }
                }
                else if(toolMode == 3)
                {
                    if(Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        drawingContext.DrawGeometry(null, blackDotLinePen, dottedArc);
                    }
                }
            }
            catch (Exception )
            {
            }
            
        }

        /// <summary>
        /// Removes every Line and TextBlock child. The index advances only when nothing is removed,
        /// because a removal shifts the later children down; ellipses and the scan path stay.
        /// </summary>
        public void ClearMarkLines()
        {
            UIElement element;
            int i = 0;
            while (i < backCanvas.Children.Count)
            {
                element = backCanvas.Children[i];
                if (element is Line || element is TextBlock)
                {
                    backCanvas.Children.Remove(element);
                }
                else
                {
                    ++i;
                }
            }
        }

        /// <summary>
        /// Grid geometry in screen coordinates for the current transform and size; it must run
        /// before either DrawMarkLinesAndTicks overload.
        /// </summary>
        public void CalcMarkLines()
        {
            markLines = MathHelper.CalcMarkLines(Origin, RotateAngle, Interval, HTBDistance, VTBDistance, Scale, RenderSize.Width, RenderSize.Height);
        }

        /// <summary>
        /// Immediate-mode grid: the line with Index 0 is drawn solid black at 2 px and the others
        /// red dashed at 0.5 px, each followed by its value label.
        /// </summary>
        public void DrawMarkLinesAndTicks(DrawingContext drawingContext)
        {
            if (markLines != null)
            {
                List<MarkLine> xMarkLines = markLines["X"];
                Pen blackPen = new Pen(Brushes.Black, 2);
                blackPen.DashStyle = DashStyles.Solid;
                blackPen.Freeze();

                double[] dashStylePar = { 5.0, 5.0 };
                DashStyle dashStyle = new DashStyle(dashStylePar, 0);
                Pen redDashedPen = new Pen(Brushes.Red, 0.5);
                redDashedPen.DashStyle = dashStyle;
                redDashedPen.Freeze();

                Typeface typeface = new Typeface(new FontFamily("Times New Roman"), FontStyles.Italic, FontWeights.ExtraBold, FontStretches.Condensed);

                for (int i = 0; i < xMarkLines.Count; ++i)
                {
                    if (xMarkLines[i].Index == 0)
                    {
                        drawingContext.DrawLine(blackPen, xMarkLines[i].Pt1, xMarkLines[i].Pt2);
                    }
                    else
                    {
                        drawingContext.DrawLine(redDashedPen, xMarkLines[i].Pt1, xMarkLines[i].Pt2);
                    }

                    // The label is rotated by RotateAngle about its own anchor point; the matching
                    // Pop keeps the rotation from spreading to the following lines.
                    drawingContext.PushTransform(new RotateTransform(RotateAngle, xMarkLines[i].LbPoint.X, xMarkLines[i].LbPoint.Y));

                    FormattedText ftxt = new FormattedText(xMarkLines[i].MarkValue.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 16, Brushes.Black);
                    drawingContext.DrawText(ftxt, xMarkLines[i].LbPoint);

                    drawingContext.Pop();
                }

                List<MarkLine> yMarkLines = markLines["Y"];
                for (int i = 0; i < yMarkLines.Count; ++i)
                {
                    if (yMarkLines[i].Index == 0)
                    {
                        drawingContext.DrawLine(blackPen, yMarkLines[i].Pt1, yMarkLines[i].Pt2);
                    }
                    else
                    {
                        drawingContext.DrawLine(redDashedPen, yMarkLines[i].Pt1, yMarkLines[i].Pt2);
                    }

                    drawingContext.PushTransform(new RotateTransform(RotateAngle, yMarkLines[i].LbPoint.X, yMarkLines[i].LbPoint.Y));

                    FormattedText ftxt = new FormattedText(yMarkLines[i].MarkValue.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 16, Brushes.Black);
                    drawingContext.DrawText(ftxt, yMarkLines[i].LbPoint);

                    drawingContext.Pop();
                }

            }

        }

        /// <summary>
        /// Element-based grid: builds Line and TextBlock children and inserts them at the front of
        /// backCanvas, so they stay beneath the scan ellipses and path already there. X labels are
        /// skipped for Index 0 and for anchors outside the control; Y labels only for anchors
        /// outside.
        /// </summary>
        public void DrawMarkLinesAndTicks()
        {
            if (markLines != null)
            {
                List<MarkLine> xMarkLines = markLines["X"];
                double strokeThickness = 0;
                System.Windows.Media.Brush stroke;

                // One dash array shared by all dashed lines.
                DoubleCollection doubleCollection = new DoubleCollection();
                doubleCollection.Add(5);
                doubleCollection.Add(5);
                Line line;
                TextBlock tb;
                int stepIndex = 0;
                for (int i = 0; i < xMarkLines.Count; ++i)
                {
                    if (xMarkLines[i].Index == 0)
                    {
                        strokeThickness = 2;
                        stroke = Brushes.Black;
                        line = new Line
                        {
                            X1 = xMarkLines[i].Pt1.X,
                            X2 = xMarkLines[i].Pt2.X,
                            Y1 = xMarkLines[i].Pt1.Y,
                            Y2 = xMarkLines[i].Pt2.Y,
                            Stroke = stroke,
                            StrokeThickness = strokeThickness,
                            Focusable = false,
                            IsEnabled = false
                        };
                    }
                    else
                    {
                        strokeThickness = 0.5;
                        stroke = Brushes.Red;
                        line = new Line
                        {
                            X1 = xMarkLines[i].Pt1.X,
                            X2 = xMarkLines[i].Pt2.X,
                            Y1 = xMarkLines[i].Pt1.Y,
                            Y2 = xMarkLines[i].Pt2.Y,
                            Stroke = stroke,
                            StrokeThickness = strokeThickness,
                            StrokeDashArray = doubleCollection,
                            Focusable = false,
                            IsEnabled = false
                        };
                    }
                    // Inserting at a running index keeps the grid in creation order ahead of every
                    // other child.
                    backCanvas.Children.Insert(stepIndex++, line);

                    if (MathHelper.IsPointInBound(xMarkLines[i].LbPoint, RenderSize.Width, RenderSize.Height) && xMarkLines[i].Index != 0)
                    {
                        tb = new TextBlock
                        {
                            FontFamily = new FontFamily("Times New Roman"),
                            FontStyle = FontStyles.Italic,
                            FontWeight = FontWeights.ExtraBold,
                            FontStretch = FontStretches.Condensed,
                            FontSize = 16,
                            Text = xMarkLines[i].MarkValue.ToString(),
                            RenderTransform = new RotateTransform(RotateAngle),
                            Focusable = false,
                            IsEnabled = false
                        };
                        Canvas.SetLeft(tb, xMarkLines[i].LbPoint.X);
                        Canvas.SetTop(tb, xMarkLines[i].LbPoint.Y);
                        backCanvas.Children.Insert(stepIndex++, tb);
                    }
                }

                List<MarkLine> yMarkLines = markLines["Y"];
                for (int i = 0; i < yMarkLines.Count; ++i)
                {
                    if (yMarkLines[i].Index == 0)
                    {
                        strokeThickness = 2;
                        stroke = Brushes.Black;
                        line = new Line
                        {
                            X1 = yMarkLines[i].Pt1.X,
                            X2 = yMarkLines[i].Pt2.X,
                            Y1 = yMarkLines[i].Pt1.Y,
                            Y2 = yMarkLines[i].Pt2.Y,
                            Stroke = stroke,
                            StrokeThickness = strokeThickness,
                            Focusable = false,
                            IsEnabled = false
                        };
                    }
                    else
                    {
                        strokeThickness = 0.5;
                        stroke = Brushes.Red;
                        line = new Line
                        {
                            X1 = yMarkLines[i].Pt1.X,
                            X2 = yMarkLines[i].Pt2.X,
                            Y1 = yMarkLines[i].Pt1.Y,
                            Y2 = yMarkLines[i].Pt2.Y,
                            Stroke = stroke,
                            StrokeThickness = strokeThickness,
                            StrokeDashArray = doubleCollection,
                            Focusable = false,
                            IsEnabled = false
                        };
                    }
                    backCanvas.Children.Insert(stepIndex++, line);

                    if (MathHelper.IsPointInBound(yMarkLines[i].LbPoint, RenderSize.Width, RenderSize.Height))
                    {
                        tb = new TextBlock
                        {
                            FontFamily = new FontFamily("Times New Roman"),
                            FontStyle = FontStyles.Italic,
                            FontWeight = FontWeights.ExtraBold,
                            FontStretch = FontStretches.Condensed,
                            FontSize = 16,
                            Text = yMarkLines[i].MarkValue.ToString(),
                            RenderTransform = new RotateTransform(RotateAngle),
                            Focusable = false,
                            IsEnabled = false
                        };
                        Canvas.SetLeft(tb, yMarkLines[i].LbPoint.X);
                        Canvas.SetTop(tb, yMarkLines[i].LbPoint.Y);
                        backCanvas.Children.Insert(stepIndex++, tb);
                    }
                }
            }

        }

        /// <summary>
        /// Converts the angle range into a point count and resizes the scan lists and screen arrays
        /// to match. An end below the start gains 360, and the span is reduced to at most 360. The
        /// count is span / resolution, plus one unless the span is a full turn, so both ends are
        /// sampled but a full circle does not repeat its closing point. Example: -45 to 225 at 0.5
        /// gives 270 / 0.5 + 1 = 541; 0 to 360 at 1 gives 360.
        /// </summary>
        public void InitScanPoints(double startAngle, double endAngle, double angularResolution)
        {
            if (endAngle < startAngle)
            {
                endAngle += 360.0;
            }

            double angle = endAngle - startAngle;

            while (angle > 360)
            {
                angle -= 360;
            }

            StartAngle = startAngle;
            EndAngle = endAngle;
            AngularResolution = angularResolution;

            int count = (int)(angle / angularResolution);
            if(angle < 360)
            {
                ++count;
            }

            //去除多余的点
            Ellipse el;
            // Only the difference is added or removed. Ellipses are removed from the front and
            // infos from the end; only their counts have to match.
            if(count > pointCount)
            {
                for(int i = 0; i < count - pointCount; ++i)
                {
                    scanPointInfos.Add(new ScanPointInfo());
                    el = new Ellipse { Width = srnPointRadius * 2, Height = srnPointRadius * 2 };
                    scanPoints.Add(el);
                    backCanvas.Children.Add(el);
                }
            }
            else if(count < pointCount)
            {
                scanPointInfos.RemoveRange(count, pointCount - count);
                for(int i = 0; i < pointCount - count; ++i)
                {
                    if(scanPoints.Count > 0)
                    {
                        el = scanPoints[0];
                        scanPoints.RemoveAt(0);
                        backCanvas.Children.Remove(el);
                    }
                }
            }

            pointCount = count;

            // Fresh arrays drop all previous screen positions; UpdateScreenPoints or
            // UpdateEditView fill them again.
            srnDefAidPoints = new AidPoint[pointCount];
            srnAllAidPoints = new AidPoint[pointCount];

            for (int i = 0; i < pointCount; ++i)
            {
                srnDefAidPoints[i] = new AidPoint { Index = i, Angle = i * angularResolution + startAngle, RadialDistance = 0, Point = new Point(0, 0) }; 
                srnAllAidPoints[i] = new AidPoint { Index = i, Angle = i * angularResolution + startAngle, RadialDistance = 0, Point = new Point(0, 0) };
            }
        }

        /// <summary>
        /// Mode 0 hides the path and leaves each ellipse's visibility to UpdateScanPoints; any
        /// other mode hides every ellipse and shows the path. The scan is then redrawn in the new
        /// form.
        /// </summary>
        public void ChangeDrawMode()
        {
            if (drawMode == 0)
            {
                scanPath.Visibility = Visibility.Hidden;
            }
            else
            {
                for (int i = 0; i < pointCount; ++i)
                {
                    scanPoints[i].Visibility = Visibility.Hidden;
                }
                scanPath.Visibility = Visibility.Visible;
            }
            UpdateScanPoints();
        }

        /// <summary>
        /// Converts polar readings to physical points: the angle is i × AngleResolution +
        /// startAngle in degrees, turned into radians. Example: startAngle -45 and distance 1000 at
        /// i = 0 give about (707.1, -707.1). A distance of 0 gives (0,0), which counts as no
        /// return. count must not exceed scanPointInfos; on an exception the remaining entries keep
        /// their old values.
        /// </summary>
        public void UpdateScanPointInfos(int[] distances, int[] intensitys, int count)
        {
            try
            {
                Point phy = new Point();
                for (int i = 0; i < count; ++i)
                {
                    scanPointInfos[i].Index = i;
                    scanPointInfos[i].Distance = distances[i];

                    // Point is a value type, so each assignment below stores a copy and reusing
                    // phy does not change earlier entries.
                    phy.X = distances[i] * Math.Cos((i * App.AngleResolution + startAngle) * Math.PI / 180);
                    phy.Y = distances[i] * Math.Sin((i * App.AngleResolution + startAngle) * Math.PI / 180);
                    scanPointInfos[i].Point = phy;
                }


            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Draws each scan point as a 1 px circle outline whose colour is the entry in
        /// DrawTools.Brushes at the point's RevisedIntensity.
        /// </summary>
        public void UpdateScanPoints(DrawingContext drawingContext)
        {
            try
            {
                Point origin = Origin;
                double angle = RotateAngle;
                double scale = Scale;
                Point point;
                for (int i = 0; i < pointCount; ++i)
                {
                    point = scanPointInfos[i].Point.PhysicPointToScreenPoint(origin, angle, scale);
                    drawingContext.DrawEllipse(null, new Pen(DrawTools.Brushes[scanPointInfos[i].RevisedIntensity], 1), point, srnPointRadius, srnPointRadius);

                }
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Brings the scan display up to date with scanPointInfos and the current transform, as
        /// ellipses or as a path depending on drawMode. Any exception stops the update part way
        /// through without being passed on.
        /// </summary>
        public void UpdateScanPoints()
        {
            try
            {
                Point origin = Origin;
                double angle = RotateAngle;
                double scale = Scale;
                Ellipse ellipse;
                Point point;

                if (drawMode == 0)
                {
                    for (int i = 0; i < pointCount; ++i)
                    {
                        ellipse = scanPoints[i];
                        point = scanPointInfos[i].Point.PhysicPointToScreenPoint(origin, angle, scale);
                        // An ellipse is hidden when there is no return or when its centre lies
                        // outside the control.
                        if (scanPointInfos[i].Point == new Point() || point.X > RenderSize.Width || point.X < 0 || point.Y < 0 || point.Y > RenderSize.Height)
                        {
                            ellipse.Visibility = Visibility.Hidden;
                            continue;
                        }
                        else
                        {
                            // Canvas places an element by its top-left corner, so the centre is
                            // moved back by the radius.
                            point.X -= srnPointRadius;
                            point.Y -= srnPointRadius;

                            ellipse.Fill = DrawTools.Brushes[scanPointInfos[i].RevisedIntensity];

                            Canvas.SetLeft(ellipse, point.X);
                            Canvas.SetTop(ellipse, point.Y);
                            ellipse.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    // Fan from the origin through every scan point, closed and filled. The
                    // segments are not stroked, so the path's blue Stroke does not outline each
                    // ray.
                    polyLineContext = polyLineGeometry.Open();
                    polyLineContext.BeginFigure(origin, true, true);
                    for (int i = 0; i < pointCount; ++i)
                    {
                        point = scanPointInfos[i].Point.PhysicPointToScreenPoint(origin, angle, scale);
                        polyLineContext.LineTo(point, false, false);
                    }
                    polyLineContext.Close();
                    scanPath.InvalidateVisual();
                }
            }
            catch (Exception )
            {
            }
        }
        
        /// <summary>
        /// Clearing comes first because DrawMarkLinesAndTicks only inserts; without it each call
        /// would stack a new grid over the old one.
        /// </summary>
        public void UpdateMarkLines()
        {
            ClearMarkLines();
            CalcMarkLines();
            DrawMarkLinesAndTicks();
        }

        /// <summary>
        /// Zeroes every scan entry, so in ellipse mode UpdateScanPoints hides all of them.
        /// </summary>
        public void ClearScanPoints()
        {
            for(int i = 0; i < pointCount; ++i)
            {
                scanPointInfos[i].Point = new Point();
            }
            UpdateScanPoints();
        }

        /// <summary>
        /// Same order as every edit: change the field, redraw, then snapshot for undo.
        /// </summary>
        public void InsertRect(double leftWidth, double rightWidth, double lenth)
        {
            fieldSet.InsertRect(fieldIndex, leftWidth, rightWidth, lenth);
            UpdateEditView();
            AddStep();
        }

        /// <summary>
        /// Restores the current field from whichever step FieldSetSteps returns; no new step is
        /// added, so the history position is not extended.
        /// </summary>
        public void GoBackOrGoForward()
        {
            FieldStep step = fieldSetSteps.GetStep(fieldIndex);

            fieldSet.RestoreTo(fieldIndex,  step);

            UpdateEditView();
        }

        /// <summary>
        /// Snapshots the edited field's defined distances and points into the history and updates
        /// the back and forward buttons. It must follow the change to fieldSet, otherwise the
        /// snapshot would not contain the edit.
        /// </summary>
        public void AddStep()
        {
            int[] definedDistances = fieldSet.GetFieldDefinedDistances(fieldIndex);
            Point[] pts = fieldSet.GetFieldDefinedPoints(fieldIndex);

            FieldStep step = new FieldStep(definedDistances, pts);
            fieldSetSteps.AddStep(fieldIndex, step);

            parentWin.SetGoBackAndGoForwardButtonStates();
        }


        /// <summary>
        /// 当前场的方案参数信息
        /// </summary>
        FieldSet fieldSet;
        /// <summary>
        /// A new field set clears the selection, which needs parentWin, and rebuilds all geometry
        /// for it.
        /// </summary>
        public FieldSet FieldSet
        {
            get
            {
                return fieldSet;
            }
            set
            {
                if (fieldSet != value)
                {
                    fieldSet = value;
                    ClearSelectPoints();
                    UpdateGeometrys();
                    InvalidateVisual();
                }
            }
        }


        /// <summary>
        /// Screen positions per index for the edited field, defined and all points; sized by
        /// InitScanPoints, filled by UpdateScreenPoints and UpdateEditView.
        /// </summary>
        AidPoint[] srnDefAidPoints;
        AidPoint[] srnAllAidPoints;
        FieldSetSteps fieldSetSteps;

        public FieldSetSteps FieldSetSteps
        {
            get { return fieldSetSteps; }
            set { fieldSetSteps = value; }
        }

        MainWindow parentWin;

        public MainWindow ParentWin
        {
            get { return parentWin; }
            set { parentWin = value; }
        }

        /// <summary>
        /// Resets each selected index, recomputes the field's points once for all of them, then
        /// clears the selection, redraws and records one undo step.
        /// </summary>
        public void Delete()
        {
            for(int i = 0; i < selectAidPoints.Count; ++i)
            {
                fieldSet.ResetDefinedFieldPoint(fieldIndex, selectAidPoints[i].Index);
            }
            fieldSet.UpdateFieldPoints(fieldIndex);

            selectAidPoints.Clear();
            UpdateEditView();
            AddStep();
            parentWin.SetDeleteButtonState(false);
        }

        bool isMovingPoint = false;

        /// <summary>
        /// Follows the pointer for the active tool; any exception ends handling of that move
        /// without being passed on.
        /// </summary>
        private void ZoneCanvase_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                curSrnPosition = e.GetPosition(this);
                switch (toolMode)
                {
                    case 0:
                        if(e.LeftButton == MouseButtonState.Pressed)
                        {
                            // While dragging, the snapped pointer is compared with the last
                            // applied position; points move only when it changes, and copying it
                            // into startPoint makes the next move add only the new offset.
                            if(isMovingPoint)
                            {
                                
                                endPoint = curSrnPosition.ScreenPointToAidPoint(Origin, RotateAngle, Scale, App.AngleResolution, App.StartAngle);
                                if (!endPoint.EqualsTo(startPoint))
                                {
                                    MoveSelectPoints();
                                    startPoint.Copy(endPoint);
                                }
                            }
                            else
                            {
                                // Without a drag the rubber band spans from the press position to
                                // the pointer, both snapped to aid points.
                                endPoint = curSrnPosition.ScreenPointToAidPoint(Origin, RotateAngle, Scale, App.AngleResolution, App.StartAngle);
                                phySelectRect= MathHelper.GetBoundRect(startPoint, endPoint);
                                InvalidateVisual();
                            }
                        }
                        break;
                    case 1:
                        // Each move while held adds a point and a line from the previous one, so a
                        // stroke becomes a chain of short segments.
                        if(e.LeftButton == MouseButtonState.Pressed && startPoint != null && !startPoint.IsEmpty)
                        {
                            endPoint = curSrnPosition.ScreenPointToAmendedAidPoint(Origin, RotateAngle, Scale, App.AngleResolution, App.StartAngle, App.EndAngle, App.FieldMaxRadialDistance);
                            //end作为下次绘制的start起点
                            fieldSet.InsertPoint(fieldIndex, endPoint);
                            fieldSet.InsertLine(fieldIndex, startPoint, endPoint);
                            UpdateEditView();
                            startPoint.Copy(endPoint);
                            endPoint.Initialize();
                        }
                        break;
                    case 2:
                        // No button check: after the first click the preview follows the pointer
                        // until the second click.
                        if (startPoint != null && !startPoint.IsEmpty)
                        {
                            endPoint = curSrnPosition.ScreenPointToAmendedAidPoint(Origin, RotateAngle, Scale, App.AngleResolution, App.StartAngle, App.EndAngle, App.FieldMaxRadialDistance);
                            UpdateDottedLines();
                        }
                        break;
                    case 3:
                        // The arc preview follows the pointer only while the button is held.
                        if(e.LeftButton == MouseButtonState.Pressed)
                        {
                            endPoint = curSrnPosition.ScreenPointToAmendedAidPoint(Origin, RotateAngle, Scale, App.AngleResolution, App.StartAngle, App.EndAngle, App.FieldMaxRadialDistance);
                            UpdateDottedArc();
                        }
                        break;
                    case 4:
                        break;
                    case 5:
                        //手形移动
                        if(e.LeftButton == MouseButtonState.Pressed)
                        {
                            // Example: a move of 10 px right and 4 px down since the last event
                            // shifts Origin by (10, 4), which rebuilds the geometry.
                            Vector vec = Point.Subtract(curSrnPosition, moveStart);

                            Origin = Point.Add(Origin, vec);
                            moveStart = curSrnPosition;
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        //下面需要检测的是矩形区域内是否存在预定义的点
        private void SelectPoints(Rect rect)
        {
            // Collects every defined point inside the physical rectangle in ascending index order;
            // the drag code depends on that order.
            selectAidPoints.Clear();
            Point[] definedPoints = fieldSet.GetFieldDefinedPoints(fieldIndex);
            int[] distances = fieldSet.GetFieldDefinedDistances(fieldIndex);

            AidPoint aidPoint;
            double angle;
            Point defaultPt = new Point();
            for (int i = 0; i < App.PointCount; ++i)
            {
                if(definedPoints[i] != defaultPt)
                {
                    if (rect.Contains(definedPoints[i]))
                    {
                        angle = i * App.AngleResolution + App.StartAngle;

                        aidPoint = new AidPoint();
                        aidPoint.Index = i;
                        aidPoint.Angle = angle;
                        aidPoint.RadialDistance = distances[i];
                        aidPoint.Point = definedPoints[i];
                        selectAidPoints.Add(aidPoint);
                    }
                }
            }

            // Resets the neighbour fallbacks to outside the range; the limits each selected point
            // needs are set afterwards by FindSelectPointUpDownLimitPoints.
            rightPoint = new AidPoint { Index = -1, Angle = App.StartAngle - App.AngleResolution, RadialDistance = (int)App.FieldMaxRadialDistance };
            rightPoint.UpdatePoint();
            leftPoint = new AidPoint { Index = App.PointCount, Angle = App.EndAngle + App.AngleResolution, RadialDistance = (int)App.FieldMaxRadialDistance };
            leftPoint.UpdatePoint();
        }

        /// <summary>
        /// Gives each selected point a down limit (nearest defined point at a lower index) and an
        /// up limit (nearest at a higher index). Only the nearest defined neighbour on each side is
        /// checked. Example: with indexes 10 and 11 selected and 8 defined, 10 gets a new AidPoint
        /// for 8 as its down limit and the selected 11 object as its up limit, and 11 gets the
        /// selected 10 object as its down limit.
        /// </summary>
        private void FindSelectPointUpDownLimitPoints()
        {
            Point[] definedPoints = fieldSet.GetFieldDefinedPoints(fieldIndex);
            int[] distances = fieldSet.GetFieldDefinedDistances(fieldIndex);

            AidPoint aidPoint;
            double angle;
            Point defaultPt = new Point();
            if (selectAidPoints.Count > 0)
            {
                for (int i = 0; i < selectAidPoints.Count; ++i)
                {
                    for (int j = selectAidPoints[i].Index - 1; j >= 0; --j)
                    {
                        if (definedPoints[j] != defaultPt)
                        {
                            for (int k = 0; k < selectAidPoints.Count; ++k)
                            {
                                // Matching is by point value; a selected neighbour is linked as
                                // the same object, so its later moves also change the limit.
                                if (selectAidPoints[k].Point == definedPoints[j])
                                {
                                    selectAidPoints[i].DownLimitAidPoint = selectAidPoints[k];
                                    break;
                                }
                            }
                            if (selectAidPoints[i].DownLimitAidPoint == null)
                            {
                                angle = j * App.AngleResolution + App.StartAngle;
                                aidPoint = new AidPoint();
                                aidPoint.Index = j;
                                aidPoint.Angle = angle;
                                aidPoint.RadialDistance = distances[j];
                                aidPoint.Point = definedPoints[j];
                                selectAidPoints[i].DownLimitAidPoint = aidPoint;
                            }
                            break;
                        }
                    }

                    // No defined neighbour below: the limit is one step before StartAngle at the
                    // maximum distance.
                    if(selectAidPoints[i].DownLimitAidPoint == null)
                    {
                        aidPoint = new AidPoint();
                        aidPoint.Index = -1;
                        aidPoint.Angle = App.StartAngle - App.AngleResolution;
                        aidPoint.RadialDistance = (int)App.FieldMaxRadialDistance;
                        aidPoint.UpdatePoint();
                        selectAidPoints[i].DownLimitAidPoint = aidPoint;
                    }

                    for (int j = selectAidPoints[i].Index + 1; j < App.PointCount; ++j)
                    {
                        if (definedPoints[j] != defaultPt)
                        {
                            for (int k = 0; k < selectAidPoints.Count; ++k)
                            {
                                if (selectAidPoints[k].Point == definedPoints[j])
                                {
                                    selectAidPoints[i].UpLimitAidPoint = selectAidPoints[k];
                                    break;
                                }
                            }
                            if (selectAidPoints[i].UpLimitAidPoint == null)
                            {
                                angle = j * App.AngleResolution + App.StartAngle;
                                aidPoint = new AidPoint();
                                aidPoint.Index = j;
                                aidPoint.Angle = angle;
                                aidPoint.RadialDistance = distances[j];
                                aidPoint.Point = definedPoints[j];
                                selectAidPoints[i].UpLimitAidPoint = aidPoint;
                            }
                            break;
                        }
                    }

                    // No defined neighbour above: the limit is one step after EndAngle at the
                    // maximum distance.
                    if (selectAidPoints[i].UpLimitAidPoint == null)
                    {
                        aidPoint = new AidPoint();
                        aidPoint.Index = App.PointCount;
                        aidPoint.Angle = App.EndAngle + App.AngleResolution;
                        aidPoint.RadialDistance = (int)App.FieldMaxRadialDistance;
                        aidPoint.UpdatePoint();
                        selectAidPoints[i].UpLimitAidPoint = aidPoint;
                    }
                }
            }
        }

        /// <summary>
        /// Ends the current tool's action.
        /// </summary>
        private void ZoneCanvase_MouseUp(object sender, MouseButtonEventArgs e)
        {
            curSrnPosition = e.GetPosition(this);
            switch (toolMode)
            {
                case 0:
                    // A plain click that hit nothing leaves phySelectRect zero-sized at (0,0);
                    // defined points are never (0,0), so the selection ends up empty.
                    if(!isMovingPoint)
                    {
                        SelectPoints(phySelectRect);
                        FindSelectPointUpDownLimitPoints();
                        InvalidateVisual();

                        parentWin.SetDeleteButtonState(selectAidPoints.Count > 0);
                    }
                    else
                    {
                        // A finished drag is redrawn and recorded as one undo step, however many
                        // moves it took.
                        UpdateEditView();
                        AddStep();
                    }
                    // Clearing the rectangles keeps the old rubber band from being drawn on the
                    // next press.
                    isMovingPoint = false;
                    phySelectRect = new Rect();
                    srnSelectRect = new Rect();
                    break;
                // Ends a freehand stroke: one undo step for all its points, and cleared points so
                // the next press starts a new stroke.
                case 1:
                    AddStep();
                    startPoint = new AidPoint();
                    endPoint = new AidPoint();
                    break;
                case 2:
                    break;
                case 3:
                    endPoint = curSrnPosition.ScreenPointToAmendedAidPoint(Origin, RotateAngle, Scale, App.AngleResolution, App.StartAngle, App.EndAngle, App.FieldMaxRadialDistance);
                    // A release at the same index as the press adds no arc.
                    if (startPoint.Index != endPoint.Index)
                    {
                        fieldSet.InsertArc(fieldIndex, startPoint, endPoint);
                        UpdateEditView();
                        ClearDottedArc();
                        AddStep();
                    }
                    startPoint = new AidPoint();
                    endPoint = new AidPoint();
                    break;
                case 4:
                    break;
                case 5:
                    break;
            }
        }

        /// <summary>
        /// Preview wedge for the arc tool, refilled by UpdateDottedArc and emptied by
        /// ClearDottedArc.
        /// </summary>
        StreamGeometry dottedArc = new StreamGeometry();

        /// <summary>
        /// Picks the two neighbours the segment preview connects to through the pending end point:
        /// rightPoint on the lower index side and leftPoint on the higher. halfTurnIndexCount is
        /// the number of indexes in 180 degrees, for example 360 at 0.5 degrees. A neighbour at
        /// least half a turn away, or none at all, becomes an empty AidPoint.
        /// </summary>
        private void UpdateDottedLines()
        {
            Point[] definedPoints = fieldSet.GetFieldDefinedPoints(fieldIndex);
            Point defaultPt = new Point(0, 0);

            int halfTurnIndexCount = (int)(180 / App.AngleResolution);
            // A gap shorter than half a turn is taken as a direct segment; a longer one is taken
            // as running the other way round, and the searches below change sides.
            if (Math.Abs(startPoint.Index - endPoint.Index) < halfTurnIndexCount)
            {
                if (startPoint.Index < endPoint.Index)
                {
                    rightPoint = new AidPoint(startPoint);
                    int i = endPoint.Index + 1;
                    for (; i < App.PointCount; ++i)
                    {
                        if (definedPoints[i] != defaultPt)
                        {
                            break;
                        }
                    }

                    if (i == App.PointCount || (i - endPoint.Index) >= halfTurnIndexCount)
                    {
                        leftPoint = new AidPoint();
                    }
                    else
                    {
                        leftPoint = new AidPoint();
                        leftPoint.Index = i;
                        leftPoint.Angle = i * App.AngleResolution + App.StartAngle;
                        leftPoint.RadialDistance = definedPoints[i].GetRadialDistanceOfPoint();
                        leftPoint.Point = definedPoints[i];
                    }
                }
                else if (startPoint.Index == endPoint.Index)
                {
                    //找左侧参考点
                    int i = startPoint.Index - 1;
                    for (; i >= 0; --i)
                    {
                        if (definedPoints[i] != defaultPt)
                        {
                            break;
                        }
                    }

                    if (i == -1 || (startPoint.Index - i) >= halfTurnIndexCount)
                    {
                        rightPoint = new AidPoint();
                    }
                    else
                    {
                        rightPoint = new AidPoint();
                        rightPoint.Index = i;
                        rightPoint.Angle = i * App.AngleResolution + App.StartAngle;
                        rightPoint.RadialDistance = definedPoints[i].GetRadialDistanceOfPoint();
                        rightPoint.Point = definedPoints[i];
                    }

                    int j = endPoint.Index + 1;
                    for (; j < App.PointCount; ++j)
                    {
                        if (definedPoints[j] != defaultPt)
                        {
                            break;
                        }
                    }

                    if (j == App.PointCount || (j - endPoint.Index) >= halfTurnIndexCount)
                    {
                        leftPoint = new AidPoint();
                    }
                    else
                    {
                        leftPoint = new AidPoint();
                        leftPoint.Index = j;
                        leftPoint.Angle = j * App.AngleResolution + App.StartAngle;
                        leftPoint.RadialDistance = definedPoints[j].GetRadialDistanceOfPoint();
                        leftPoint.Point = definedPoints[j];
                    }
                }
                else
                {
                    //右参考点为endPoint，左参考点在右上侧找
                    leftPoint = new AidPoint(startPoint);
                    int i = endPoint.Index - 1;
                    for (; i >= 0; --i)
                    {
                        if (definedPoints[i] != defaultPt)
                        {
                            break;
                        }
                    }

                    if (i == -1 || (endPoint.Index - i) >= halfTurnIndexCount)
                    {
                        rightPoint = new AidPoint();
                    }
                    else
                    {
                        rightPoint = new AidPoint();
                        rightPoint.Index = i;
                        rightPoint.Angle = i * App.AngleResolution + App.StartAngle;
                        rightPoint.RadialDistance = definedPoints[i].GetRadialDistanceOfPoint();
                        rightPoint.Point = definedPoints[i];
                    }
                }
            }
            else
            {
                // Long span with end above start: the lower reference is searched between the end
                // and the start, and the upper one anywhere above the end.
                if (startPoint.Index < endPoint.Index)
                {
                    //找右侧参考点
                    int j = endPoint.Index - 1;
                    for (; j > startPoint.Index; --j)
                    {
                        if (definedPoints[j] != defaultPt)
                        {
                            break;
                        }
                    }

                    if ((endPoint.Index - j) >= halfTurnIndexCount)
                    {
                        rightPoint = new AidPoint();
                    }
                    else
                    {
                        rightPoint = new AidPoint();
                        rightPoint.Index = j;
                        rightPoint.Angle = j * App.AngleResolution + App.StartAngle;
                        rightPoint.RadialDistance = definedPoints[j].GetRadialDistanceOfPoint();
                        rightPoint.Point = definedPoints[j];
                    }

                    //找左侧参考点
                    int i = endPoint.Index + 1;
                    for (; i < App.PointCount; ++i)
                    {
                        if (definedPoints[i] != defaultPt)
                        {
                            break;
                        }
                    }

                    if (i == App.PointCount)
                    {
                        leftPoint = new AidPoint();
                    }
                    else
                    {
                        leftPoint = new AidPoint();
                        leftPoint.Index = i;
                        leftPoint.Angle = i * App.AngleResolution + App.StartAngle;
                        leftPoint.RadialDistance = definedPoints[i].GetRadialDistanceOfPoint();
                        leftPoint.Point = definedPoints[i];
                    }
                }
                else
                {
                    //当前绘制状态下右侧参考点为endPoint
                    int j = endPoint.Index - 1;
                    for (; j >= 0; --j)
                    {
                        if (definedPoints[j] != defaultPt)
                        {
                            break;
                        }
                    }

                    if (j == -1)
                    {
                        rightPoint = new AidPoint();
                    }
                    else
                    {
                        rightPoint = new AidPoint();
                        rightPoint.Index = j;
                        rightPoint.Angle = j * App.AngleResolution + App.StartAngle;
                        rightPoint.RadialDistance = definedPoints[j].GetRadialDistanceOfPoint();
                        rightPoint.Point = definedPoints[j];
                    }

                    int i = endPoint.Index + 1;
                    for (; i < startPoint.Index; ++i)
                    {
                        if (definedPoints[i] != defaultPt)
                        {
                            break;
                        }
                    }

                    if ((i - endPoint.Index) >= halfTurnIndexCount)
                    {
                        leftPoint = new AidPoint();
                    }
                    else
                    {
                        leftPoint = new AidPoint();
                        leftPoint.Index = i;
                        leftPoint.Angle = i * App.AngleResolution + App.StartAngle;
                        leftPoint.RadialDistance = definedPoints[i].GetRadialDistanceOfPoint();
                        leftPoint.Point = definedPoints[i];
                    }
                }
            }

            InvalidateVisual();
        }

        /// <summary>
        /// Builds the arc preview as wedges from the origin at the end point's radius; the start
        /// point is given the same radius, and InsertArc later receives it that way. Its screen
        /// radius is the distance times Scale. The large-arc flag is set for a span of more than
        /// half a turn; at 1 degree a span of 200 indexes sets it.
        /// </summary>
        private void UpdateDottedArc()
        {
            StreamGeometryContext streamGeometryContext = dottedArc.Open();
            startPoint.RadialDistance = endPoint.RadialDistance;
            startPoint.UpdatePoint();

            Point pt1 = startPoint.Point.PhysicPointToScreenPoint(Origin, RotateAngle, Scale);
            Point pt2 = endPoint.Point.PhysicPointToScreenPoint(Origin, RotateAngle, Scale);

            bool isLargeArc = (Math.Abs(endPoint.Index - startPoint.Index) > (int)(180 / App.AngleResolution));
            double radial = endPoint.RadialDistance * Scale;

            if(endPoint.Index > startPoint.Index)
            {
                streamGeometryContext.BeginFigure(Origin, true, true);
                streamGeometryContext.LineTo(pt1, true, true);
                streamGeometryContext.ArcTo(pt2, new Size { Width = radial, Height = radial }, 0, isLargeArc, SweepDirection.Counterclockwise, true, true);
            }
            else
            {
                Point startPt = new Point { X = endPoint.RadialDistance * Math.Cos(App.StartAngle * Math.PI / 180), Y = endPoint.RadialDistance * Math.Sin(App.StartAngle * Math.PI / 180) };
                Point endPt = new Point { X = endPoint.RadialDistance * Math.Cos(App.EndAngle * Math.PI / 180), Y = endPoint.RadialDistance * Math.Sin(App.EndAngle * Math.PI / 180) };
                startPt = startPt.PhysicPointToScreenPoint(Origin, RotateAngle, Scale);
                endPt = endPt.PhysicPointToScreenPoint(Origin, RotateAngle, Scale);

                streamGeometryContext.BeginFigure(Origin, true, true);
                streamGeometryContext.LineTo(startPt, true, true);
                isLargeArc = endPoint.Index > (int)(180 / App.AngleResolution);
                streamGeometryContext.ArcTo(pt2, new Size { Width = radial, Height = radial }, 0, isLargeArc, SweepDirection.Counterclockwise, true, true);

                streamGeometryContext.BeginFigure(Origin, true, true);
                streamGeometryContext.LineTo(pt1, true, true);
                isLargeArc = (int)((App.EndAngle - App.StartAngle) / App.AngleResolution) - startPoint.Index > (int)(180 / App.AngleResolution);
                streamGeometryContext.ArcTo(endPt, new Size { Width = radial, Height = radial }, 0, isLargeArc, SweepDirection.Counterclockwise, true, true);
            }
            streamGeometryContext.Close();
            InvalidateVisual();
        }

        /// <summary>
        /// Opening and closing without adding a figure leaves the preview geometry empty.
        /// </summary>
        private void ClearDottedArc()
        {
            StreamGeometryContext streamGeometryContext = dottedArc.Open();
            streamGeometryContext.Close();
        }

        /// <summary>
        /// Sorts each selected point by the index it would reach under the current drag offset:
        /// less than half a turn ahead goes to smallToBigPoints, anything else to bigToSmallPoints.
        /// </summary>
        private void ClassifySelectPoints()
        {
            double offsetX = endPoint.Point.X - startPoint.Point.X;
            double offsetY = endPoint.Point.Y - startPoint.Point.Y;

            AidPoint tmpAidPoint = new AidPoint();

            smallToBigPoints.Clear();
            bigToSmallPoints.Clear();
            for (int i = 0; i < selectAidPoints.Count; ++i)
            {
                tmpAidPoint = selectAidPoints[i].OffsetRestricted(offsetX, offsetY, App.AngleResolution, App.StartAngle);

                if (tmpAidPoint.Index >= selectAidPoints[i].Index)
                {
                    //小->大(绕行大弧小->大)
                    if(tmpAidPoint.Index - selectAidPoints[i].Index < 180 / App.AngleResolution)
                    {
                        smallToBigPoints.Add(selectAidPoints[i]);
                    }
                    else//绕行小弧
                    {
                        bigToSmallPoints.Add(selectAidPoints[i]);
                    }
                }
                else
                {
                    //大->小(绕行小弧)
                    bigToSmallPoints.Add(selectAidPoints[i]);
                }
            }
        }

        /// <summary>
        /// Moves the points headed to higher indexes, each held by its up limit and the maximum
        /// radial distance. Walking from the highest index down means that a selected up-limit
        /// neighbour has already been moved and updated by Copy before it limits the next point. A
        /// moved point is reset at its old index and inserted at the new one.
        /// </summary>
        private void SmallToBigSelectAidPointsMove()
        {
            AidPoint tmpAidPoint;

            for (int i = smallToBigPoints.Count - 1; i >= 0; --i)//从大到小排序
            {
                tmpAidPoint = smallToBigPoints[i].OffsetRestricted(endPoint.Point.X - startPoint.Point.X, endPoint.Point.Y - startPoint.Point.Y, App.AngleResolution, App.StartAngle, smallToBigPoints[i].UpLimitAidPoint, App.FieldMaxRadialDistance);

                if (tmpAidPoint != smallToBigPoints[i])
                {
                    fieldSet.ResetDefinedFieldPoint(fieldIndex, smallToBigPoints[i].Index);
                    fieldSet.InsertPoint(fieldIndex, tmpAidPoint);
                    smallToBigPoints[i].Copy(tmpAidPoint);
                }
            }
        }

        /// <summary>
        /// Mirror of the above for points headed to lower indexes: ascending order, so a selected
        /// down-limit neighbour has already moved when it is used.
        /// </summary>
        private void BigToSmallSelectAidPointsMove()
        {
            AidPoint tmpAidPoint;
            for (int i = 0; i < bigToSmallPoints.Count; ++i)//从小到大排序
            {
                tmpAidPoint = bigToSmallPoints[i].OffsetRestricted(endPoint.Point.X - startPoint.Point.X, endPoint.Point.Y - startPoint.Point.Y, App.AngleResolution, App.StartAngle, bigToSmallPoints[i].DownLimitAidPoint, App.FieldMaxRadialDistance);
                if (tmpAidPoint != bigToSmallPoints[i])
                {
                    fieldSet.ResetDefinedFieldPoint(fieldIndex, bigToSmallPoints[i].Index);
                    
                    fieldSet.InsertPoint(fieldIndex, tmpAidPoint);
                    bigToSmallPoints[i].Copy(tmpAidPoint);
                }
            }
        }

        /// <summary>
        /// Moves the selection by one drag step: classify, move upward-bound points, move
        /// downward-bound points, recompute the field points, redraw. No undo step is recorded
        /// here; MouseUp records one for the whole drag.
        /// </summary>
        private void MoveSelectPoints()
        {
            //对选中的点进行分类
            ClassifySelectPoints();

            SmallToBigSelectAidPointsMove();
            BigToSmallSelectAidPointsMove();

            fieldSet.UpdateFieldPoints();

            UpdateEditView();
        }

        /// <summary>
        /// Dispatcher.BeginInvoke takes a Delegate, and an anonymous method needs a concrete
        /// delegate type to convert to, which this parameterless type provides.
        /// </summary>
        private delegate void MyDelegate();
    }

}
