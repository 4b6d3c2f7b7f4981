/*
 * Draws a movable, rotatable and zoomable coordinate grid as child shapes of a Canvas, and
 * outlines a sector arc on top of it. Changes to Scale, Origin, RotateAngle and the control size
 * all lead to UpdateView. UpdateView clears every child, asks MathHelper.CalcMarkLines for tick
 * lines keyed "X" and "Y", and builds Line and TextBlock children from them. It then re-adds the
 * dashed sector path. A change to FieldMaxRadialDistance rebuilds only the sector path. The
 * markLines dictionary is shared state: it must be recalculated before either drawing method reads
 * it, and both methods draw nothing while it is null.
 */
using CaltaRix.Models;
using CaltaRix.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace CaltaRix
{
    /// <summary>
    /// Children are rebuilt from scratch on every view change, so any child added from outside is
    /// removed by the next UpdateView.
    /// </summary>
    public class CoordinateCanvas : Canvas
    {
        #region 属性

        /// <summary>
        /// Holds the tick lines computed for the current view. The drawing methods read the "X" and
        /// "Y" entries with the indexer, so a result without either key throws
        /// KeyNotFoundException. The field stays null until CalcMarkLines first runs.
        /// </summary>
        private Dictionary<string, List<MarkLine>> markLines;
        //水平方向上标签之间的距离
        private double hTBDistance = 0;
        //垂直方向上标签之间的距离
        private double vTBDistance = 0;

        /// <summary>
        /// Passed to MathHelper.CalcMarkLines as the spacing between ticks, so it sets how far
        /// apart the grid lines are.
        /// </summary>
        private double interval = 50;

        /// <summary>
        /// UI线程调用方法委托
        /// </summary>
        private delegate void MyDelegate();
        private MyDelegate myDelegate;
        /// <summary>
        /// 标签之间的间距，单位：毫米
        /// </summary>
        public double Interval
        {
            get { return interval; }
            set { interval = value; }
        }
        public double HTBDistance
        {
            get { return hTBDistance; }
            set { hTBDistance = value; }
        }

        public double VTBDistance
        {
            get { return vTBDistance; }
            set { vTBDistance = value; }
        }

        /// <summary>
        /// 比例，单位：像素/米
        /// </summary>
        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }
        /// <summary>
        /// Defaults to 0.1. AffectsArrange and AffectsRender make WPF re-run layout and rendering
        /// on change, and the callback also rebuilds all grid children.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("Scale", typeof(double), typeof(CoordinateCanvas),
                new FrameworkPropertyMetadata(0.1, FrameworkPropertyMetadataOptions.AffectsArrange| FrameworkPropertyMetadataOptions.AffectsRender, ScaleChangeCallback));
        private static void ScaleChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on this type, so the cast yields the owning canvas.
            CoordinateCanvas canvas = d as CoordinateCanvas;
            canvas.UpdateView();
        }
        /// <summary>
        /// 原点坐标
        /// </summary>
        public Point Origin
        {
            get => (Point)GetValue(OriginProperty);
            set => SetValue(OriginProperty, value);
        }
        /// <summary>
        /// The (300, 300) default is used only until the first Loaded event with a non-zero size
        /// replaces it with a point based on the control size.
        /// </summary>
        public static readonly DependencyProperty OriginProperty =
            DependencyProperty.Register("Origin", typeof(Point), typeof(CoordinateCanvas),
                new FrameworkPropertyMetadata(new Point(300, 300), FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OriginChangeCallback));

        private string display = "";//用于存放数据
       
        private Typeface typeface = new Typeface(new FontFamily("Times New Roman"), FontStyles.Italic, FontWeights.ExtraBold, FontStretches.Condensed);
        private bool initialized = false;
        /// <summary>
        /// 计时器
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// 不可绘制区域
        /// </summary>
        private Path nonDrawableZone = new Path();
        /// <summary>
        /// x轴与探测场最大径向范围交点圆弧路径
        /// </summary>
        private Path maxDrawableArc = new Path();
        /// <summary>
        /// 是否显示不可绘制区域
        /// </summary>
        private bool displayNoDrawableZone = true;

        /// <summary>
        /// Unlike the other callbacks, this one also calls InvalidateVisual, which forces OnRender
        /// to run even when arrange does not.
        /// </summary>
        private static void OriginChangeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CoordinateCanvas canvas = d as CoordinateCanvas;
            canvas.UpdateView();//更新界面
            canvas.InvalidateVisual();//调用虚方法OnRender进行重绘
        }
        /// <summary>
        /// 顺时针旋转角度
        /// </summary>
        public double RotateAngle
        {
            get => (double)GetValue(RotateAngleProperty);
            set => SetValue(RotateAngleProperty, value);
        }
        public static readonly DependencyProperty RotateAngleProperty =
            DependencyProperty.Register("RotateAngle", typeof(double), typeof(CoordinateCanvas),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange| FrameworkPropertyMetadataOptions.AffectsRender,RotateAngleCallback));
        /// <summary>
        /// Any rotation rebuilds the whole grid, because tick positions and label points depend on
        /// the angle through MathHelper.
        /// </summary>
        private static void RotateAngleCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CoordinateCanvas canvas = d as CoordinateCanvas;
            canvas.UpdateView();
        }
        public double FieldMaxRadialDistance
        {
            get => (double)GetValue(FieldMaxRadialDistanceProperty);
            set => SetValue(FieldMaxRadialDistanceProperty, value);
        }
        public bool DisplayNoDrawableZone
        {
            get => displayNoDrawableZone;
            set => displayNoDrawableZone = value;
        }
        public static readonly DependencyProperty FieldMaxRadialDistanceProperty =
            DependencyProperty.Register("FieldMaxRadialDistance", typeof(double), typeof(CoordinateCanvas),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,FieldMaxRadialDistancePropertyCallback));
        /// <summary>
        /// Rebuilds only the sector outline. The tick lines do not depend on the radial distance,
        /// so they are left as they are.
        /// </summary>
        private static void FieldMaxRadialDistancePropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CoordinateCanvas canvas = d as CoordinateCanvas;
            canvas.UpdateDrawableArc();
        }
        #endregion

        /// <summary>
        /// Points the default style key at this type, so an implicit style targeting
        /// CoordinateCanvas applies to it.
        /// </summary>
        static CoordinateCanvas()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CoordinateCanvas),
                new FrameworkPropertyMetadata(typeof(CoordinateCanvas)));
        }


        /// <summary>
        /// Hooks SizeChanged because tick lines are clipped to RenderSize and must be recomputed
        /// whenever the control is resized.
        /// </summary>
        public CoordinateCanvas()
        {
 

            this.Loaded += CoordinateCanvas_Loaded;
            // A Transparent background, unlike a null one, makes the whole area hit-testable, so
            // mouse events reach the canvas between the drawn lines.
            this.Background = new SolidColorBrush(Colors.Transparent);
            this.SizeChanged += CoordinateCanvas_SizeChanged;

            // WPF measures dash lengths in multiples of the stroke thickness. With the default
            // thickness of 1, the two paths get 5-pixel dashes and 5-pixel gaps. The same
            // collection instance is shared by both paths.
            DoubleCollection collection = new DoubleCollection { 5, 5 };

            nonDrawableZone = new Path();
            nonDrawableZone.Stroke = Brushes.Black;
            nonDrawableZone.StrokeDashArray = collection;

            maxDrawableArc.Stroke = Brushes.Black;
            maxDrawableArc.StrokeDashArray = collection;

            //限制绘图范围在控件内部
            this.ClipToBounds = true;
        }

        private void CoordinateCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateView();
        }
        /// <summary>
        /// Loaded can fire while the size is still zero and can fire again if the control is
        /// re-parented. The size check and the initialized flag make the default origin be set
        /// exactly once, so a panned origin is not reset later.
        /// </summary>
        private void CoordinateCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            if(!initialized && this.RenderSize.Width!=0 && this.RenderSize.Height != 0)
            {
                // For example, a 600 by 450 control gets its origin at (300, 300), which is
                // centred horizontally and two thirds of the way down. Setting Origin runs
                // OriginChangeCallback, which builds the first grid.
                Origin = new Point { X = this.RenderSize.Width / 2, Y = this.RenderSize.Height * 2 / 3 }; 
                initialized = true;
            }
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            //使用虚方法OnRender
            try
            {
                // Returns before drawing when the control has no area yet. The grid itself is made
                // of child elements, which WPF renders after this method's own output.
                if (this.RenderSize.Width == 0 || this.RenderSize.Height == 0)
                {
                    return;
                }

                Pen blackPen = new Pen(Brushes.Black, 1);
                blackPen.Freeze();

            }
            catch (Exception)
            {
                
            }
            
        }

        /// <summary>
        /// Removes every child, including the sector and zone Path objects, not only the tick lines
        /// and labels. Callers must re-add those paths afterwards.
        /// </summary>
        public void ClearMarkLines()
        {
            Children.Clear();
        }

        /// <summary>
        /// 计算所有刻度坐标点及其标签
        /// </summary>
        public void CalcMarkLines()
        {
            // Reads the current RenderSize, so the result follows the last layout pass. Before the
            // first layout both dimensions are zero.
            markLines = MathHelper.CalcMarkLines(Origin, RotateAngle, Interval, HTBDistance, VTBDistance, Scale, this.RenderSize.Width, this.RenderSize.Height);
        }

        /// <summary>
        /// 使用OnRender的方式来绘制刻度线 
        /// </summary>
        /// <param name="drawingContext"></param>
        public void DrawMarkLinesAndTicks(DrawingContext drawingContext)
        {
            if (markLines != null)
            {
                //x轴上的比例尺
                var xmarkLines = markLines["X"];
                Pen blackPen = new Pen(Brushes.Black, 2);
                blackPen.DashStyle = DashStyles.Solid;
                // Freezing makes the pen immutable, which lets WPF render it without tracking
                // changes.
                blackPen.Freeze();
                DashStyle dashedLine = new DashStyle(new double[] { 5, 5 }, 0);

                Pen redDashedPen = new Pen(Brushes.Red, 0.5);
                redDashedPen.DashStyle = dashedLine;
                redDashedPen.Freeze();

                Typeface typeface = new Typeface(new FontFamily("Times New Roman"), FontStyles.Italic, FontWeights.ExtraBold, FontStretches.Condensed);

                for (int i = 0; i < xmarkLines.Count; i++)
                {
                    if (xmarkLines[i].Index == 0)
                    {
                        drawingContext.DrawLine(blackPen, xmarkLines[i].Pt1, xmarkLines[i].Pt2);
                    }
                    else
                    {
                        drawingContext.DrawLine(redDashedPen, xmarkLines[i].Pt1, xmarkLines[i].Pt2);
                    }

                    // A rotation of 0 leaves the text upright. Each PushTransform is paired with
                    // the Pop after DrawText; without the Pop, the transform would pile up onto
                    // every later draw in this context.
                    drawingContext.PushTransform(new RotateTransform(0, xmarkLines[i].LbPoint.X, xmarkLines[i].LbPoint.Y));


                    FormattedText formattedText = new FormattedText(xmarkLines[i].MarkValue.ToString(),
                      System.Globalization.CultureInfo.CurrentCulture,
                      FlowDirection.LeftToRight, typeface, 16, Brushes.Black);

                    drawingContext.DrawText(formattedText, xmarkLines[i].LbPoint);
                    drawingContext.Pop();
                }

                var ymarkLines = markLines["Y"];
                for (int i = 0; i < ymarkLines.Count; i++)
                {
                    if (ymarkLines[i].Index == 0)
                    {
                        drawingContext.DrawLine(blackPen, ymarkLines[i].Pt1, ymarkLines[i].Pt2);
                    }
                    else
                    {
                        drawingContext.DrawLine(redDashedPen, ymarkLines[i].Pt1, ymarkLines[i].Pt2);
                    }

                    drawingContext.PushTransform(new RotateTransform(0, ymarkLines[i].LbPoint.X, ymarkLines[i].LbPoint.Y));

                    FormattedText formattedText = new FormattedText(ymarkLines[i].MarkValue.ToString(),
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, typeface, 16, Brushes.Black);

                    drawingContext.DrawText(formattedText, ymarkLines[i].LbPoint);
                    drawingContext.Pop();
                }
            }
        }

        /// <summary>
        /// Builds the grid as Line and TextBlock children rather than drawing it in OnRender. Lines
        /// with Index 0 are solid black and 2 pixels wide. All other lines are red, 0.5 pixels wide
        /// and dashed, so the 5,5 pattern gives 2.5-pixel dashes.
        /// </summary>
        public void DrawMarkLinesAndTicks()
        {
            if (markLines != null)
            {
                // 尝试将比例尺图形添加到容器中
                //x轴上的比例尺
                var xmarkLines = markLines["X"];
                double lineWidth;
                Brush brush;

                // A single dash collection is shared by every auxiliary line made in this call.
                DoubleCollection doubleCollection = new DoubleCollection();
                doubleCollection.Add(5);
                doubleCollection.Add(5);

                Line line;
                TextBlock textBlock;
                int cnt = 0;

                for (int i = 0; i < xmarkLines.Count; i++)
                {
                    if (xmarkLines[i].Index == 0)
                    {
                        // 比例尺的主刻度部分
                        lineWidth = 2;
                        brush = Brushes.Black;

                        // Focusable and IsEnabled are false, so the grid shapes cannot take
                        // keyboard focus and cannot be interacted with.
                        line = new Line
                        {
                            X1 = xmarkLines[i].Pt1.X,
                            X2 = xmarkLines[i].Pt2.X,
                            Y1 = xmarkLines[i].Pt1.Y,
                            Y2 = xmarkLines[i].Pt2.Y,
                            Stroke = brush,
                            StrokeThickness = lineWidth,
                            Focusable = false,
                            IsEnabled = false
                        };
                    }
                    else
                    {
                        // 比例尺的辅助刻度部分
                        lineWidth = 0.5;
                        brush = Brushes.Red;

                        line = new Line
                        {
                            X1 = xmarkLines[i].Pt1.X,
                            X2 = xmarkLines[i].Pt2.X,
                            Y1 = xmarkLines[i].Pt1.Y,
                            Y2 = xmarkLines[i].Pt2.Y,
                            Stroke = brush,
                            StrokeThickness = lineWidth,
                            StrokeDashArray = doubleCollection,
                            Focusable = false,
                            IsEnabled = false
                        };
                    }
                    // ClearMarkLines has just emptied Children, so cnt starts at 0. Inserting at
                    // cnt keeps the lines and labels in creation order, ahead of anything added
                    // later such as the sector path. WPF draws later children on top, so the grid
                    // stays underneath.
                    Children.Insert(cnt++, line);


                    // 目前标签文字没有旋转，因为只有x轴和y轴上会标注文字
                    if (MathHelper.IsPointInBound(xmarkLines[i].LbPoint, RenderSize.Width, RenderSize.Height) && xmarkLines[i].Index != 0)
                    {
                        // 文字
                        textBlock = new TextBlock
                        {
                            FontFamily = new FontFamily("Times New Roman"),
                            FontStyle = FontStyles.Italic,
                            FontWeight = FontWeights.ExtraBold,
                            FontStretch = FontStretches.Condensed,
                            FontSize = 16,
                            Text = xmarkLines[i].MarkValue.ToString(),
                            RenderTransform = new RotateTransform(0),
                            Focusable = false,
                            IsEnabled = false
                        };
                        // The label's top-left corner is placed at LbPoint, so the text extends
                        // right and down from that point.
                        Canvas.SetLeft(textBlock, xmarkLines[i].LbPoint.X);
                        Canvas.SetTop(textBlock, xmarkLines[i].LbPoint.Y);
                        Children.Insert(cnt++, textBlock);

                    }
                }
                var ymarkLines = markLines["Y"];
                for (int i = 0; i < ymarkLines.Count; i++)
                {
                    if (ymarkLines[i].Index == 0)
                    {
                        // 比例尺的主刻度部分
                        lineWidth = 2;
                        brush = Brushes.Black;

                        line = new Line
                        {
                            X1 = ymarkLines[i].Pt1.X,
                            X2 = ymarkLines[i].Pt2.X,
                            Y1 = ymarkLines[i].Pt1.Y,
                            Y2 = ymarkLines[i].Pt2.Y,
                            Stroke = brush,
                            StrokeThickness = lineWidth,
                            Focusable = false,
                            IsEnabled = false
                        };
                    }
                    else
                    {
                        // 比例尺的辅助刻度部分
                        lineWidth = 0.5;
                        brush = Brushes.Red;

                        line = new Line
                        {
                            X1 = ymarkLines[i].Pt1.X,
                            X2 = ymarkLines[i].Pt2.X,
                            Y1 = ymarkLines[i].Pt1.Y,
                            Y2 = ymarkLines[i].Pt2.Y,
                            Stroke = brush,
                            StrokeThickness = lineWidth,
                            StrokeDashArray = doubleCollection,
                            Focusable = false, IsEnabled = false
                        };
                    }
                    Children.Insert(cnt++, line);

                    // Y labels are filtered only by bounds, so, unlike on the X axis, the Index 0
                    // line also gets a label.
                    if (MathHelper.IsPointInBound(ymarkLines[i].LbPoint, RenderSize.Width, RenderSize.Height))
                    {

                        // 文字
                        textBlock = new TextBlock
                        {
                            FontFamily = new FontFamily("Times New Roman"),
                            FontStyle = FontStyles.Italic,
                            FontWeight = FontWeights.ExtraBold,
                            FontStretch = FontStretches.Condensed,
                            FontSize = 16,
                            Text = ymarkLines[i].MarkValue.ToString(),
                            RenderTransform = new RotateTransform(0),
                            Focusable = false,
                            IsEnabled = false
                        };
                        Canvas.SetLeft(textBlock, ymarkLines[i].LbPoint.X);
                        Canvas.SetTop(textBlock, ymarkLines[i].LbPoint.Y);
                        Children.Insert(cnt++, textBlock);


                    }
                }
            }
        }


        /// <summary>
        /// The order matters. Clearing first stops duplicate shapes from building up, CalcMarkLines
        /// must run before drawing because drawing reads markLines, and the sector path is added
        /// last so it sits above the grid. While displayNoDrawableZone is false, the cleared sector
        /// path is not added back.
        /// </summary>
        public void UpdateView()
        {
            ClearMarkLines();
            CalcMarkLines();
            DrawMarkLinesAndTicks();
            if(displayNoDrawableZone)
            {
                UpdateDrawableArc();
            }
        }

        /// <summary>
        /// 更新不可绘制区域
        /// </summary>
        public void UpdateNonDrawAbleZone()
        {
            // Both rays are offset by the same StartAngle and RotateAngle, so they are always 90
            // degrees apart. For example, StartAngle 0 with RotateAngle 30 gives rays at 120 and
            // 210 degrees.
            double firstAngle = App.StartAngle + RotateAngle + 90;
            double endAngle = App.StartAngle + RotateAngle + 180;

            double firstAngleRayIntersectTBBoundryMaxDistance = MathHelper.CalcRayBoundaryIntersectionPointsMaxDistance(Origin, firstAngle, RenderSize.Width, RenderSize.Height);
            double endAngleRayIntersectTBBoundryMaxDistance = MathHelper.CalcRayBoundaryIntersectionPointsMaxDistance(Origin, endAngle, RenderSize.Width, RenderSize.Height);

            // Using the larger of the two distances to the control edge makes the wedge reach the
            // border along both rays.
            double maxDistance = Math.Max(firstAngleRayIntersectTBBoundryMaxDistance, endAngleRayIntersectTBBoundryMaxDistance);

            PathFigure pathFigure = new PathFigure();
            pathFigure.IsClosed = true;
            pathFigure.StartPoint = Origin;

            Point p1 = MathHelper.CalcPointOnRay(Origin, firstAngle, maxDistance);
            Point p2 = MathHelper.CalcPointOnRay(Origin, endAngle, maxDistance);

            LineSegment lineSegment = new LineSegment(p1, true);
            // The arc is centred on Origin, which is equidistant from p1 and p2. It sweeps
            // clockwise, and the isLargeArc flag set to true selects the arc of more than 180
            // degrees between the two points.
            ArcSegment arcSegment = new ArcSegment(p2, new Size(maxDistance, maxDistance), 0, true, SweepDirection.Clockwise, true);

            pathFigure.Segments.Add(lineSegment);
            pathFigure.Segments.Add(arcSegment);

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathFigure);

            // Intersecting with the control's own rectangle keeps only the part of the wedge that
            // is visible inside the control.
            var interSection = new CombinedGeometry(GeometryCombineMode.Intersect, new RectangleGeometry(new Rect(RenderSize)), pathGeometry);

            nonDrawableZone.Data = interSection;
            // A WPF element can belong to only one parent collection, and adding it again would
            // throw. The Contains check adds the path only once and later calls just swap its
            // Data.
            if(!Children.Contains(nonDrawableZone))
            {
                Children.Add(nonDrawableZone);
            }
        }

        /// <summary>
        /// Outlines the sector bounded by FieldMaxRadialDistance as a closed figure: an arc from
        /// the start-angle point to the end-angle point, a line to Origin, and the implicit closing
        /// line back to the start point.
        /// </summary>
        public void UpdateDrawableArc()
        {
            PathFigure pathFigure = new PathFigure();
            pathFigure.IsClosed = true;

            // Angles are converted from degrees to radians before Cos and Sin. For example, a
            // distance of 4 with StartAngle 0 gives the physical point (4, 0), which is then
            // mapped to the screen through Origin, RotateAngle and Scale.
            Point p1 = new Point(FieldMaxRadialDistance * Math.Cos(App.StartAngle * Math.PI / 180), FieldMaxRadialDistance * Math.Sin(App.StartAngle * Math.PI / 180));
            Point p2 = new Point(FieldMaxRadialDistance * Math.Cos(App.EndAngle * Math.PI / 180), FieldMaxRadialDistance * Math.Sin(App.EndAngle * Math.PI / 180));

            p1 = MathHelper.PhysicPointToScreenPoint(p1, Origin, RotateAngle, Scale);
            p2 = MathHelper.PhysicPointToScreenPoint(p2, Origin, RotateAngle, Scale);

            pathFigure.StartPoint = p1;

            // The pixel radius is the physical distance times Scale. For example, a distance of 5
            // at a Scale of 100 gives a 500-pixel radius. The sweep is counterclockwise, and the
            // isLargeArc flag set to true selects the arc of more than 180 degrees.
            ArcSegment arcSegment = new ArcSegment(p2, new Size(FieldMaxRadialDistance * Scale, FieldMaxRadialDistance * Scale), 0, true, SweepDirection.Counterclockwise, true);
            LineSegment lineSegment = new LineSegment(Origin, true);

            pathFigure.Segments.Add(arcSegment);
            pathFigure.Segments.Add(lineSegment);

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathFigure);

            maxDrawableArc.Data = pathGeometry;
            // Same single-add rule as for the non-drawable zone. After ClearMarkLines, this check
            // re-adds the path on top of the grid.
            if (!Children.Contains(maxDrawableArc))
            {
                Children.Add(maxDrawableArc);
            }
        }
    }
}
