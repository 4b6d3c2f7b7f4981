/*
 * Draws a measurement grid that follows Origin, RotateAngle and Scale, plus an arc for the scan's
 * maximum range, all on a canvas that clips to its own bounds. Changes to Scale, Origin or
 * RotateAngle, and any size change, run UpdateView. UpdateView empties Children, asks
 * MathHelper.CalcMarkLines for the X and Y line sets, and inserts a Line and an optional label
 * TextBlock for each. It then re-adds the range arc. OnRender draws only a dot at Origin, so the
 * grid lives in Children and the dot in the render pass. Changing FieldMaxRadialDistance rebuilds
 * only the arc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using CaltaRix.Models;
using CaltaRix.Utility;

namespace CaltaRix
{
    public class ScanCoordinateCanvas : Canvas
    {
        private delegate void MyDelegate();

        #region private members

        /// <summary>
        /// Grid spacing handed to MathHelper.CalcMarkLines; the plain setter redraws nothing, so a
        /// new value shows only after the next UpdateView.
        /// </summary>
        private double interval = 50;    //单位 毫米
        /// <summary>
        /// Passed to MathHelper.CalcMarkLines on every recalculation; it stays 0 unless HTBDistance
        /// is set.
        /// </summary>
        private double hTBDistance = 0;
        /// <summary>
        /// Passed to MathHelper.CalcMarkLines alongside hTBDistance; it also stays 0 unless set.
        /// </summary>
        private double vTBDistance = 0;
        private MyDelegate myDelegate;

        /// <summary>
        /// Null until the first CalcMarkLines, and both draw methods skip work while it is null.
        /// Otherwise they index the "X" and "Y" keys directly, so a result missing either key
        /// throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, List<MarkLine>> markLines;
        /// <summary>
        /// Loaded can fire more than once, for example when the control is re-added to the tree;
        /// this flag keeps the origin from being re-centred after the user has moved it.
        /// </summary>
        private bool initialized = false;   //记录控件是否被初始化过
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Shaded sector reused across updates. ClearMarkLines removes it from Children, so it
        /// shows only after UpdateNonDrawAbleZone adds it back.
        /// </summary>
        private Path nonDrawableZone = new Path();
        /// <summary>
        /// Range arc reused across updates. UpdateView re-adds it after ClearMarkLines has emptied
        /// Children.
        /// </summary>
        private Path maxDrawableArc = new Path();

        /// <summary>
        /// Scale multiplies physical lengths into pixels. At the default 0.1, a
        /// FieldMaxRadialDistance of 4000 gives a 400 px arc radius, and the origin dot gets radius
        /// 25 × 0.1 = 2.5 px.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
            "Scale", typeof(double), typeof(ScanCoordinateCanvas), new FrameworkPropertyMetadata(0.1,
            FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsArrange,
            new PropertyChangedCallback(ScaleChangeCallback)));

        /// <summary>
        /// The setter does not redraw; call UpdateView afterwards.
        /// </summary>
        public double Interval
        {
            get { return interval; }
            set { interval = value; }
        }
        /// <summary>
        /// 水平卷尺之间的距离，单位cm
        /// </summary>
        public double HTBDistance
        {
            get { return hTBDistance; }
            set { hTBDistance = value; }
        }
        /// <summary>
        /// 垂直卷尺之间的距离，单位cm
        /// </summary>
        public double VTBDistance
        {
            get { return vTBDistance; }
            set { vTBDistance = value; }
        }
        
        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        /// <summary>
        /// A zoom change moves every grid line and label, so the whole child set is rebuilt.
        /// </summary>
        static void ScaleChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScanCoordinateCanvas currentCanvas = d as ScanCoordinateCanvas;
            currentCanvas.UpdateView();
        }

        /// <summary>
        /// The default (300, 300) holds only until the first Loaded with a non-zero size moves the
        /// origin.
        /// </summary>
        public static readonly DependencyProperty OriginProperty = DependencyProperty.Register(
            "Origin", typeof(Point), typeof(ScanCoordinateCanvas), new FrameworkPropertyMetadata(new Point(300, 300),
            FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsArrange,
            new PropertyChangedCallback(OriginChangeCallback)));
        /// <summary>
        /// 当前扫描图像的原点在屏幕上的坐标
        /// </summary>
        public Point Origin
        {
            get { return (Point)GetValue(OriginProperty); }
            set { SetValue(OriginProperty, value); }
        }

        /// <summary>
        /// Besides rebuilding the child grid, it refreshes the render pass, because OnRender draws
        /// the origin dot at Origin.
        /// </summary>
        static void OriginChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var currentCanvas = d as ScanCoordinateCanvas;
            currentCanvas.UpdateView();
            currentCanvas.InvalidateVisual();
        }

        /// <summary>
        /// The grid and labels are recomputed on change. The same angle rotates each label.
        /// </summary>
        public static readonly DependencyProperty RotateAngleProperty = DependencyProperty.Register(
            "RotateAngle", typeof(double), typeof(ScanCoordinateCanvas), new FrameworkPropertyMetadata((double)0, 
            FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsArrange,
            new PropertyChangedCallback(RotateAngleCallback)));
        /// <summary>
        /// 当前扫描图像原点的坐标轴的绕正x轴的旋转角度, 逆时针方向为正, 单位：角度
        /// </summary>
        public double RotateAngle
        {
            get { return (double)GetValue(RotateAngleProperty); }
            set { SetValue(RotateAngleProperty, value); }
        }

        static void RotateAngleCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var currentCanvas = d as ScanCoordinateCanvas;
            currentCanvas.UpdateView();
        }

        /// <summary>
        /// Radius of the range arc in physical units. With the default 0, both arc endpoints fall
        /// on Origin and nothing visible is drawn.
        /// </summary>
        public static readonly DependencyProperty FieldMaxRadialDistanceProperty = DependencyProperty.Register(
            "FieldMaxRadialDistance", typeof(double), typeof(ScanCoordinateCanvas), new FrameworkPropertyMetadata((double)0,
            FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsArrange,
            new PropertyChangedCallback(FieldMaxRadialDistancePropertyCallback)));
        /// <summary>
        /// 当前扫描设置的最大半径
        /// </summary>
        public double FieldMaxRadialDistance
        {
            get { return (double)GetValue(FieldMaxRadialDistanceProperty); }
            set { SetValue(FieldMaxRadialDistanceProperty, value); }
        }


        /// <summary>
        /// Despite its name, this flag decides whether UpdateView re-adds the range arc. When
        /// false, the arc vanishes at the next UpdateView, since ClearMarkLines removes it, and
        /// returns only when FieldMaxRadialDistance changes.
        /// </summary>
        bool displayNoDrawableZone = true;
        public bool DisplayNoDrawableZone
        {
            get { return displayNoDrawableZone; }
            set { displayNoDrawableZone = value; }
        }

        /// <summary>
        /// Only the arc depends on this value, so the grid is left as it is.
        /// </summary>
        static void FieldMaxRadialDistancePropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var currentCanvas = d as ScanCoordinateCanvas;
            currentCanvas.UpdateDrawableArc();
        }

        #endregion

        #region public members

        static ScanCoordinateCanvas()
        {
            // Lets theme styles target this type instead of inheriting Canvas's default style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ScanCoordinateCanvas), new FrameworkPropertyMetadata(typeof(ScanCoordinateCanvas)));
        }

        public ScanCoordinateCanvas()
        {
            this.Loaded += ScanCoordinateCanvas_Loaded;
            // A non-null background makes the canvas take mouse hits over its empty area as well
            // as over its children.
            this.Background = new SolidColorBrush(Colors.Transparent);
            this.SizeChanged += ScanCoordinateCanvas_SizeChanged;

            nonDrawableZone = new Path();
            nonDrawableZone.Fill = System.Windows.Media.Brushes.LightGray;
            nonDrawableZone.Stroke = System.Windows.Media.Brushes.Red;
            maxDrawableArc.Stroke = System.Windows.Media.Brushes.Black;
            // Grid lines and the shaded sector can extend past the control; clipping cuts them off
            // at the edges.
            ClipToBounds = true;
        }

        void ScanCoordinateCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // CalcMarkLines reads RenderSize, so any resize must recompute the grid.
            UpdateView();
        }

        void ScanCoordinateCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // Before layout RenderSize can be zero, and an origin computed from it would sit at
            // (0, 0). Setting Origin fires OriginChangeCallback, which builds the first grid.
            // Example: at 800×600 the origin becomes (400, 400).
            if (!initialized && RenderSize.Width != 0 && RenderSize.Height != 0)
            {
                Origin = new Point() { X = RenderSize.Width / 2, Y = RenderSize.Height * 2 / 3 };
                initialized = true;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The base call paints the Transparent background; the origin dot is drawn on top of
            // it.
            base.OnRender(drawingContext);

            try
            {
                // A zero-size control has nothing to draw.
                if (RenderSize.Width == 0 || RenderSize.Height == 0)
                {
                    return;
                }
                drawingContext.DrawEllipse(Brushes.YellowGreen, null, new Point(Origin.X, Origin.Y), 25 * Scale, 25 * Scale);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// 清除已绘制的标记线
        /// </summary>
        public void ClearMarkLines()
        {
            // Removes every child, including the arc and sector paths and anything other code
            // added, which is why UpdateView re-adds the arc afterwards.
            Children.Clear();
        }

        /// <summary>
        /// 计算待绘制的标记线
        /// </summary>
        public void CalcMarkLines()
        {
            // Uses the current RenderSize; called before layout, it computes lines for a zero-size
            // area.
            markLines = MathHelper.CalcMarkLines(Origin, RotateAngle, Interval, HTBDistance, VTBDistance, Scale,
                RenderSize.Width, RenderSize.Height);
        }

        /// <summary>
        /// 绘制标记线
        /// </summary>
        public void DrawMarkLinesAndTicks(DrawingContext drawingContext)
        {
            // Draws the same grid straight into a DrawingContext instead of creating child
            // elements. Index 0 marks the line through the origin.
            if (markLines != null)
            {
                List<MarkLine> xMl = markLines["X"];
                var thickPen = new Pen(Brushes.Black, 2);
                thickPen.DashStyle = DashStyles.Solid;
                // Frozen pens cannot be changed, and WPF can share them across draw calls without
                // tracking changes.
                thickPen.Freeze();
                var dashStyle = new DashStyle(new double[] { 5, 5 }, 0);
                var thinPen = new Pen(Brushes.Red, 0.5);
                thinPen.DashStyle = dashStyle;
                thinPen.Freeze();
                var tf = new Typeface(new FontFamily("Times New Roman"), FontStyles.Italic, FontWeights.ExtraBold, FontStretches.Condensed);
                for (int i = 0; i < xMl.Count; i++)
                {
                    if (xMl[i].Index == 0)  //原点所在线加粗显示
                    {
                        drawingContext.DrawLine(thickPen, xMl[i].Pt1, xMl[i].Pt2);
                    }
                    else
                    {
                        drawingContext.DrawLine(thinPen, xMl[i].Pt1, xMl[i].Pt2);
                    }
                    // Rotates each label about its own anchor point. The Pop below must pair with
                    // this push, or the rotation would apply to every later drawing.
                    drawingContext.PushTransform(new RotateTransform(RotateAngle, xMl[i].LbPoint.X, xMl[i].LbPoint.Y));
                    var ft = new FormattedText(xMl[i].MarkValue.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, tf, 16, Brushes.Black);
                    drawingContext.DrawText(ft, xMl[i].LbPoint);
                    drawingContext.Pop();
                }

                List<MarkLine> yMl = markLines["Y"];
                for (int i = 0; i < yMl.Count; i++)
                {
                    if (yMl[i].Index == 0)  //原点所在线加粗显示
                    {
                        drawingContext.DrawLine(thickPen, yMl[i].Pt1, yMl[i].Pt2);
                    }
                    else
                    {
                        drawingContext.DrawLine(thinPen, yMl[i].Pt1, yMl[i].Pt2);
                    }
                    drawingContext.PushTransform(new RotateTransform(RotateAngle, yMl[i].LbPoint.X, yMl[i].LbPoint.Y));
                    var ft = new FormattedText(yMl[i].MarkValue.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, tf, 16, Brushes.Black);
                    drawingContext.DrawText(ft, yMl[i].LbPoint);
                    drawingContext.Pop();
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid as child Line and TextBlock elements. It expects Children to have been
        /// cleared first, as UpdateView does; otherwise the elements pile up.
        /// </summary>
        public void DrawMarkLinesAndTicks()
        {
            if (markLines != null)
            {
                List<MarkLine> xMl = markLines["X"];
                double thickness;
                Brush color;
                // One collection shared by all dashed lines. WPF dash lengths are multiples of the
                // stroke thickness, so at 0.5 thickness each dash and gap is 2.5 px.
                DoubleCollection dashCollection = new DoubleCollection();
                dashCollection.Add(5);
                dashCollection.Add(5);
                Line line;
                TextBlock txtBlock;
                // Grid elements are inserted from the front of Children in order. Anything already
                // in Children, and the arc appended later, therefore draws above the grid.
                int insertIndex = 0;
                for (int i = 0; i < xMl.Count; i++)
                {
                    if (xMl[i].Index == 0)  //原点所在线加粗显示
                    {
                        thickness = 2.0;
                        color = Brushes.Black;
                        // Grid shapes cannot take keyboard focus, so they do not interfere with
                        // interaction with the view.
                        line = new Line()
                        {
                            X1 = xMl[i].Pt1.X,
                            X2 = xMl[i].Pt2.X,
                            Y1 = xMl[i].Pt1.Y,
                            Y2 = xMl[i].Pt2.Y,
                            Stroke = color,
                            StrokeThickness = thickness,
                            Focusable = false,
                            IsEnabled = false
                        };
                    }
                    else
                    {
                        thickness = 0.5;
                        color = Brushes.Red;
                        line = new Line()
                        {
                            X1 = xMl[i].Pt1.X,
                            X2 = xMl[i].Pt2.X,
                            Y1 = xMl[i].Pt1.Y,
                            Y2 = xMl[i].Pt2.Y,
                            Stroke = color,
                            StrokeThickness = thickness,
                            StrokeDashArray = dashCollection,
                            Focusable = false,
                            IsEnabled = false
                        };
                    }
                    Children.Insert(insertIndex++, line);

                    // An X label is made only when its anchor lies inside the control, and never
                    // for the X line at index 0.
                    if (MathHelper.IsPointInBound(xMl[i].LbPoint, RenderSize.Width, RenderSize.Height) && xMl[i].Index != 0)
                    {
                        txtBlock = new TextBlock();
                        txtBlock.FontFamily = new FontFamily("Times New Roman");
                        txtBlock.FontStyle = FontStyles.Italic;
                        txtBlock.FontWeight = FontWeights.ExtraBold;
                        txtBlock.FontStretch = FontStretches.Condensed;
                        txtBlock.FontSize = 16;
                        txtBlock.Text = xMl[i].MarkValue.ToString();
                        // The rotation turns about the TextBlock's top-left corner, which
                        // Canvas.SetLeft and Canvas.SetTop place on LbPoint.
                        txtBlock.RenderTransform = new RotateTransform(RotateAngle);
                        txtBlock.Focusable = false;
                        txtBlock.IsEnabled = false;
                        Canvas.SetLeft(txtBlock, xMl[i].LbPoint.X);
                        Canvas.SetTop(txtBlock, xMl[i].LbPoint.Y);
                        Children.Insert(insertIndex++, txtBlock);
                    }
                }

                List<MarkLine> yMl = markLines["Y"];
                for (int i = 0; i < yMl.Count; i++)
                {
                    if (yMl[i].Index == 0)  //原点所在线加粗显示
                    {
                        thickness = 2.0;
                        color = Brushes.Black;
                        line = new Line()
                        {
                            X1 = yMl[i].Pt1.X,
                            X2 = yMl[i].Pt2.X,
                            Y1 = yMl[i].Pt1.Y,
                            Y2 = yMl[i].Pt2.Y,
                            Stroke = color,
                            StrokeThickness = thickness,
                            Focusable = false,
                            IsEnabled = false
                        };
                    }
                    else
                    {
                        thickness = 0.5;
                        color = Brushes.Red;
                        line = new Line()
                        {
                            X1 = yMl[i].Pt1.X,
                            X2 = yMl[i].Pt2.X,
                            Y1 = yMl[i].Pt1.Y,
                            Y2 = yMl[i].Pt2.Y,
                            Stroke = color,
                            StrokeThickness = thickness,
                            StrokeDashArray = dashCollection,
                            Focusable = false,
                            IsEnabled = false
                        };
                    }
                    Children.Insert(insertIndex++, line);

                    // Unlike the X loop, this check does not exclude index 0, so the Y line
                    // through the origin gets a label.
                    if (MathHelper.IsPointInBound(yMl[i].LbPoint, RenderSize.Width, RenderSize.Height))
                    {
                        txtBlock = new TextBlock();
                        txtBlock.FontFamily = new FontFamily("Times New Roman");
                        txtBlock.FontStyle = FontStyles.Italic;
                        txtBlock.FontWeight = FontWeights.ExtraBold;
                        txtBlock.FontStretch = FontStretches.Condensed;
                        txtBlock.FontSize = 16;
                        txtBlock.Text = yMl[i].MarkValue.ToString();
                        txtBlock.RenderTransform = new RotateTransform(RotateAngle);
                        txtBlock.Focusable = false;
                        txtBlock.IsEnabled = false;
                        Canvas.SetLeft(txtBlock, yMl[i].LbPoint.X);
                        Canvas.SetTop(txtBlock, yMl[i].LbPoint.Y);
                        Children.Insert(insertIndex++, txtBlock);
                    }
                }
            }
        }

        public void UpdateView()
        {
            // The order matters. Clearing first keeps old lines from accumulating, and the
            // calculation must come before drawing because drawing reads markLines.
            ClearMarkLines();
            CalcMarkLines();
            DrawMarkLinesAndTicks();

            if (displayNoDrawableZone)
            {
                // Appended after the grid, so the arc draws on top of the lines.
                UpdateDrawableArc();
            }
        }

        /// <summary>
        /// Builds a sector from Origin between App.StartAngle + RotateAngle + 90 and App.StartAngle
        /// + RotateAngle + 180. For example, with both angles 0 the sector spans 90° to 180°.
        /// </summary>
        public void UpdateNonDrawAbleZone()
        {
            //画等同于原点和不可视区域的扇形
            //点扫描头为坐标系原点
            double startAngle = App.StartAngle + RotateAngle + 90;
            double endAngle = App.StartAngle + RotateAngle + 180;
            double startMaxDistance = MathHelper.CalcRayBoundaryIntersectionPointsMaxDistance(Origin, startAngle, RenderSize.Width, RenderSize.Height);
            double endMaxDistance = MathHelper.CalcRayBoundaryIntersectionPointsMaxDistance(Origin, endAngle, RenderSize.Width, RenderSize.Height);
            // The larger of the two boundary distances is taken so that both edge rays reach the
            // control's border.
            double maxDistance = Math.Max(startMaxDistance, endMaxDistance);

            PathFigure pathFigure = new PathFigure();
            pathFigure.IsClosed = true;
            pathFigure.StartPoint = Origin;

            Point startPoint = MathHelper.CalcPointOnRay(Origin, startAngle, maxDistance);
            Point endPoint = MathHelper.CalcPointOnRay(Origin, endAngle, maxDistance);
            LineSegment ls = new LineSegment(startPoint, true);
            // isLargeArc is set, so the arc between the two edge points is the one longer than
            // half a circle.
            ArcSegment arcSeg = new ArcSegment(endPoint, new Size(maxDistance, maxDistance), 0, true, SweepDirection.Clockwise, true);
            pathFigure.Segments.Add(ls);
            pathFigure.Segments.Add(arcSeg);
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathFigure);

            // The intersection keeps the shaded area inside the control's rectangle.
            CombinedGeometry clipGeometry = new CombinedGeometry(GeometryCombineMode.Intersect, new RectangleGeometry(new Rect(RenderSize)), pathGeometry);

            nonDrawableZone.Data = clipGeometry;
            // A UIElement can have only one parent, and adding it to the same collection twice
            // throws. The check lets this method run repeatedly.
            if (!Children.Contains(nonDrawableZone))
            {
                Children.Add(nonDrawableZone);
            }
        }
        /// <summary>
        /// Maps the arc endpoints from physical coordinates to screen points and scales the radius.
        /// Example: FieldMaxRadialDistance 4000 with App.StartAngle 0 gives the physical start
        /// point (4000, 0). At Scale 0.1 the screen radius is 400 px.
        /// </summary>
        public void UpdateDrawableArc()
        {
            //画扫描设置的最大半径
            PathFigure pathFigure = new PathFigure();
            // The figure is left open so that no chord is drawn between the arc's ends.
            pathFigure.IsClosed = false;
            // App.StartAngle and App.EndAngle are in degrees and converted to radians for Math.Cos
            // and Math.Sin.
            Point startPoint = new Point(FieldMaxRadialDistance * Math.Cos(App.StartAngle * Math.PI / 180), FieldMaxRadialDistance * Math.Sin(App.StartAngle * Math.PI / 180));
            Point endPoint = new Point(FieldMaxRadialDistance * Math.Cos(App.EndAngle * Math.PI / 180), FieldMaxRadialDistance * Math.Sin(App.EndAngle * Math.PI / 180));
            startPoint = MathHelper.PhysicPointToScreenPoint(startPoint, Origin, RotateAngle, Scale);
            endPoint = MathHelper.PhysicPointToScreenPoint(endPoint, Origin, RotateAngle, Scale);

            pathFigure.StartPoint = startPoint;
            ArcSegment arcSeg = new ArcSegment(endPoint, new Size(FieldMaxRadialDistance * Scale, FieldMaxRadialDistance * Scale), 0, true, SweepDirection.Counterclockwise, true);
            pathFigure.Segments.Add(arcSeg);
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathFigure);

            maxDrawableArc.Data = pathGeometry;
            // ClearMarkLines removes the arc on each UpdateView, so it is re-added here. The check
            // stops it being added twice when only FieldMaxRadialDistance changes.
            if (!Children.Contains(maxDrawableArc))
            {
                Children.Add(maxDrawableArc);
            }
        }
        #endregion
    }
}
