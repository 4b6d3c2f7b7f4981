/*
 * Draws a small preview of one field set as three translucent filled shapes around an origin on a
 * canvas, with black axes through that origin. The constructor builds one Path per field, each
 * backed by its own StreamGeometry. Every size change moves the origin and axes and then redraws.
 * UpdateView asks the field set for each field's points, scales them to fit through
 * CalcScaleFactor, and rewrites the three geometries in place. Clicking the control marks it
 * selected, which shows a border and enables the clear button; clearing empties the field set and
 * redraws both this view and the main canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CaltaRix.Utility;

namespace CaltaRix.Controls
{
    public partial class SmallViewControl : UserControl
    {
        public SmallViewControl()
        {
            InitializeComponent();
            
            this.SizeChanged += new SizeChangedEventHandler(SmallViewControl_SizeChanged);
            
            // Frozen brushes can no longer change, so WPF can share them across the paths without
            // tracking changes.
            darkRedBrush.Freeze();
            darkOrangeBrush.Freeze();
            yellowBrush.Freeze();

            // Field 0 is dark red, field 1 dark orange and field 2 yellow, all at alpha 128 so
            // overlapping fields stay visible.
            fieldPaths[0] = new Path();
            fieldPaths[0].Fill = darkRedBrush;
            fieldPaths[1] = new Path();
            fieldPaths[1].Fill = darkOrangeBrush;
            fieldPaths[2] = new Path();
            fieldPaths[2].Fill = yellowBrush;

            for (int i = 0; i < 3; i++)
			{
                // Each path keeps the same geometry object for its lifetime; UpdateView refills it
                // through Open, so the path's Data never needs reassigning.
                fieldGeometrys[i] = new StreamGeometry();
                fieldPaths[i].Data = fieldGeometrys[i];
			}

            this.MouseDown += new MouseButtonEventHandler(SmallViewControl_MouseDown);
            // The axes are added first so the fields paint over them.
            backCanvas.Children.Add(xAxis);
            backCanvas.Children.Add(yAxis);
            xAxis.Stroke = Brushes.Black;
            xAxis.StrokeThickness = 2;
            yAxis.Stroke = Brushes.Black;
            yAxis.StrokeThickness = 2;
            // A Canvas draws later children on top, so adding the fields in the order 2, 1, 0
            // leaves field 0 uppermost.
            backCanvas.Children.Add(fieldPaths[2]);
            backCanvas.Children.Add(fieldPaths[1]);
            backCanvas.Children.Add(fieldPaths[0]);
        }

        private void SmallViewControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only sets the flag; the Selected setter updates the border and clear button when the
            // value changes.
            this.Selected = true;
        }

        void SmallViewControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The origin sits at the horizontal centre and two thirds of the way down, e.g. a 300
            // by 150 canvas gives (150, 100), which leaves more room above the origin than below
            // it.
            origin.X = backCanvas.RenderSize.Width / 2;
            origin.Y = backCanvas.RenderSize.Height * 2 / 3;

            // The x axis spans nearly the whole width through the origin; the y axis runs from 5
            // pixels above the bottom edge to 5 below the top edge.
            xAxis.X1 = 2;
            xAxis.Y1 = origin.Y;
            xAxis.X2 = backCanvas.RenderSize.Width - 4;
            xAxis.Y2 = origin.Y;
            yAxis.X1 = origin.X;
            yAxis.Y1 = backCanvas.RenderSize.Height - 5;
            yAxis.X2 = origin.X;
            yAxis.Y2 = 5;

            // Redraw after moving the origin, since both the scale and the screen points depend on
            // it.
            UpdateView();
        }

        Line xAxis = new Line();
        Line yAxis = new Line();

        CaltaRix.Models.FieldSet fieldSet;
        public CaltaRix.Models.FieldSet FieldSet
        {
            get { return fieldSet; }
            set { fieldSet = value; }
        }
        int fieldSetIndex;
        public int FieldSetIndex
        {
            get { return fieldSetIndex; }
            set { fieldSetIndex = value; }
        }


        Path[] fieldPaths = new Path[3];
        StreamGeometry[] fieldGeometrys = new StreamGeometry[3];

        ZoneCanvas mainCanvas;
        public ZoneCanvas MainCanvas
        {
            get { return mainCanvas; }
            set { mainCanvas = value; }
        }

        /// <summary>
        /// Reads and writes the same field as FieldSetIndex.
        /// </summary>
        public int FieldSetIndex1
        {
            get { return fieldSetIndex; }
            set { fieldSetIndex = value; }
        }
        private string displayInfo = "";

        public string DisplayInfo
        {
            get { return displayInfo; }
            set { displayInfo = value; }
        }
        Point origin;
        /// <summary>
        /// Pixels per physical unit, recomputed by CalcScaleFactor before each redraw; it never
        /// exceeds 1.0.
        /// </summary>
        double scale = 1.0;

        SolidColorBrush darkRedBrush = new SolidColorBrush(Color.FromArgb(128, 139, 0, 0));
        SolidColorBrush darkOrangeBrush = new SolidColorBrush(Color.FromArgb(128, 255, 140, 0));
        SolidColorBrush yellowBrush = new SolidColorBrush(Color.FromArgb(128, 255, 255, 0));
        SolidColorBrush grayBrush = new SolidColorBrush(Color.FromArgb(128, 128, 128, 128));

        bool selected;
        public bool Selected
        {
            get { return selected; }
            set
            {
                // Acting only on an actual change avoids allocating a new border brush each time
                // the same value is set again.
                if (this.selected != value)
                {
                    this.selected = value;
                    this.UpdateSelectState();
                }
            }
        }
        public String DisplayName
        {
            set
            {
                this.fieldSetName.Text = value;
            }
        }

        /// <summary>
        /// Starts at 1.0 and lowers the scale until every side of the field set's boundary fits
        /// between the origin and the matching canvas edge, less a 5 pixel margin. Left and right
        /// are each fitted into half the width; e.g. a 300 pixel width and a left edge of -2900
        /// give (150 - 5) / 2900 = 0.05.
        /// </summary>
        private void CalcScaleFactor()
        {
            // fieldSet must be set here; UpdateView returns on null before calling this method.
            Rect boundary = fieldSet.CalcBoundary();
            double boundaryLeft = boundary.Left;
            double boundaryRight = boundary.Right;

            double boundaryTop = boundary.Top;
            double boundaryBottom = boundary.Bottom;
            // A boundary with no width or no height leaves the scale at 1.0.
            if (boundary.Width == 0 || boundary.Height == 0)
            {
                scale = 1.0;
                return;
            }

            scale = 1.0;

            double width = this.backCanvas.RenderSize.Width;
            double height = this.backCanvas.RenderSize.Height;

            if (boundaryLeft != 0)
            {
                if (scale > ((width / 2 - 5) / Math.Abs(boundaryLeft)))
                {
                    scale = ((width / 2 - 5) / Math.Abs(boundaryLeft));
                }
            }

            if (boundaryRight != 0)
            {
                if (scale > ((width / 2 - 5) / Math.Abs(boundaryRight)))
                {
                    scale = ((width / 2 - 5) / Math.Abs(boundaryRight));
                }
            }

            // A negative top is fitted into the space between the origin and the bottom edge, and
            // a positive bottom into the space between the top edge and the origin; with height
            // 150 and origin.Y 100, a bottom of 950 gives (100 - 5) / 950 = 0.1.
            if (boundaryTop < 0)
            {
                if (scale > ((height - origin.Y - 5) / Math.Abs(boundaryTop)))
                {
                    scale = ((height - origin.Y - 5) / Math.Abs(boundaryTop));
                }

                if (boundaryBottom > 0)
                {
                    if (scale > ((origin.Y - 5) / Math.Abs(boundaryBottom)))
                    {
                        scale = ((origin.Y - 5) / Math.Abs(boundaryBottom));
                    }
                }
            }
            else
            {
                // Same bottom check as above, for boundaries whose top is not below zero.
                if (boundaryBottom > 0)
                {
                    if (scale > ((origin.Y - 5) / Math.Abs(boundaryBottom)))
                    {
                        scale = ((origin.Y - 5) / Math.Abs(boundaryBottom));
                    }
                }
            }
        }

        public void UpdateSelectState()
        {
            if (this.selected)
            {
                this.BorderBrush = new SolidColorBrush(Colors.CadetBlue);
                this.btnClear.IsEnabled = true;
            }
            else
            {
                this.BorderBrush = null;
                this.btnClear.IsEnabled = false;
            }
        }

        public void UpdateView()
        {
            // Before the first layout the control has no size, so drawing waits until SizeChanged
            // calls back here.
            if (((this.RenderSize.Width == 0) || (this.RenderSize.Height == 0)))
            {
                return;
            }

            Point[] points;//每个角度对应的定义点
            Point zero = new Point(0, 0);
            // Index of the last non-zero point seen; -1 means none yet.
            int lastDefinedIndex = -1;

            if (fieldSet == null)
            {
                return;
            }

            this.CalcScaleFactor();

            for (int fi = 0; fi < 3; fi++)
            {
                points = this.fieldSet.GetFieldDefinedPoints(fi);
                // Opening the context replaces whatever the geometry held, so each call redraws
                // the field from scratch.
                StreamGeometryContext ctx = fieldGeometrys[fi].Open();
                // Each figure starts at the origin and is filled and closed, so a run of points
                // becomes a wedge fanning out from the origin.
                ctx.BeginFigure(origin, true, true);
                for (int i = 0; i < CaltaRix.App.PointCount; i++)
                {
                    // A point equal to (0, 0) marks an angle with nothing defined, and it is
                    // skipped.
                    if (points[i] != zero)
                    {
                        if (lastDefinedIndex == -1)
                        {
                            lastDefinedIndex = i;
                        }
                        // With App.AngleResolution at 0.5, for example, a jump of more than 360
                        // indexes since the previous defined point starts a new wedge.
                        if (i - lastDefinedIndex > (int)(180/CaltaRix.App.AngleResolution))
                        {//比雷达角度分辨率所需的连贯线段数大太多,视为不连续点,起始一个新的图形区域
                            ctx.BeginFigure(origin, true, true);
                        }
                        Point np = MathHelper.PhysicPointToScreenPoint(points[i], origin, 0, scale);
                        ctx.LineTo(np, true, true);
                        lastDefinedIndex = i;
                    }
                }
                // Closing commits the figures to the geometry; until then the path does not show
                // the new shape.
                ctx.Close();
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // The main canvas is refreshed first and then this preview, so both show the emptied
            // field set; fieldSet and mainCanvas must both be set.
            this.fieldSet.Clear();
            this.mainCanvas.UpdateView();
            this.UpdateView();
        }
    }
}
