/*
 * Lets the user edit the defined points of one field in a FieldSet, shown as a list sorted by
 * Index and mirrored on a ZoneCanvas. The caller must set FieldSet, FieldIndex and ZoneCanvas
 * before the window loads, because loading snapshots and reads that field. Each add, modify or
 * delete writes straight into the FieldSet, redraws the canvas, updates the list and then records
 * a snapshot through AddStep. Undo and redo move within FieldSetSteps for the current field index,
 * restore either that step or the load-time snapshot, and rebuild the list from the FieldSet. The
 * x, y, radialDistance and angle fields are shared by selection, parsing and the step buttons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CaltaRix.Models;

namespace CaltaRix
{
    /// <summary>
    /// FieldEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FieldEditWindow : Window
    {
        /// <summary>
        /// Rows bound to the ListView, kept in Index order; add and modify drop other rows that
        /// carry the same Index as the edited point.
        /// </summary>
        ObservableCollection<FieldEditPoint> fieldEditPoints = new ObservableCollection<FieldEditPoint>();
        private FieldSet fieldSet;
        ZoneCanvas zoneCanvas;
        private int fieldIndex;
        private FieldSetSteps fieldSetSteps;


        /// <summary>
        /// Row being edited; set on selection, on add and on delete.
        /// </summary>
        FieldEditPoint selectEditPoint;
        /// <summary>
        /// Working values for the Cartesian tab: refreshed on selection, overwritten by each parse
        /// attempt (0 after a failed parse), and stepped by the +/- buttons.
        /// </summary>
        double x, y;
        /// <summary>
        /// Same roles as x and y, for the polar tab.
        /// </summary>
        double radialDistance, angle;

        public FieldEditWindow()
        {
            InitializeComponent();

            Loaded += FieldEditWindow_Loaded;

            defPointLv.ItemsSource = fieldEditPoints;

            // The FieldSetSteps property can swap in another instance; undo, redo and AddStep use
            // whichever instance is held at the time of the call.
            fieldSetSteps = new FieldSetSteps();
        }

        private void FieldEditWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Splits the list width evenly among the columns with a floor of 60; e.g. an
            // ActualWidth of 500 over 5 columns gives 100 each, while 250 gives 50, which is
            // raised to 60.
            GridView gridView = this.defPointLv.View as GridView;
            if (gridView != null)
            {
                //求列表总宽度
                double columnWidth = this.defPointLv.ActualWidth;
                //获取列数
                int n = gridView.Columns.Count;
                double columnOneWidth = columnWidth / n;
                if (columnOneWidth < 60)
                {
                    columnOneWidth = 60;
                }
                //设置列宽
                foreach (var column in gridView.Columns)
                {
                    column.Width = columnOneWidth;
                }
            }

            // Must run before any edit, because undoing past the first recorded step restores this
            // snapshot.
            SaveOriginStep();

            InitEditPointView();

            EnableUndoAndRedoButtons();
        }


        /// <summary>
        /// Copies the newly selected point into the working fields and the text boxes of both tabs,
        /// so either tab can edit it; a pure deselection (no added items) leaves them unchanged.
        /// </summary>
        private void defPointLv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] is FieldEditPoint)
                {
                    selectEditPoint = (FieldEditPoint)e.AddedItems[0];
                    x = selectEditPoint.X;
                    y = selectEditPoint.Y;
                    radialDistance = selectEditPoint.RadialDistance;
                    angle = selectEditPoint.Angle;

                    tbXValue.Text = selectEditPoint.X.ToString("F2");
                    tbYValue.Text = selectEditPoint.Y.ToString("F2");

                    tbRadialDistanceValue.Text = selectEditPoint.RadialDistance.ToString();
                    tbAngleValue.Text = selectEditPoint.Angle.ToString("F2");
                }
            }
        }


        /// <summary>
        /// Applies the text of the active tab to the selected point: X/Y on tab 0, otherwise R/θ.
        /// The old slot is cleared in the FieldSet and the new point is inserted at its own Index,
        /// which can differ when the edit moves it into another angle slot. Input that comes to the
        /// origin is rejected as in add. If EqualsTo reports the parsed point matches the selected
        /// one, nothing is written and no step is recorded.
        /// </summary>
        private void btnModify_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (selectEditPoint == null || this.defPointLv.SelectedItems.Count == 0)
                {
                    MessageBox.Show("请选择编辑点！");
                    return;
                }

                bool result = false;
                if (tbControl.SelectedIndex == 0)
                {
                    result = Double.TryParse(tbXValue.Text, out x);
                    if (!result)
                    {
                        MessageBox.Show("X坐标异常！");
                        return;
                    }

                    result = Double.TryParse(tbYValue.Text, out y);
                    if (!result)
                    {
                        MessageBox.Show("Y坐标异常！");
                        return;
                    }

                    if (Utility.MathHelper.GetRadialDistanceOfPoint(x, y) == 0)
                    {
                        MessageBox.Show("插入点非法！");
                        return;
                    }
                    // The new point, including the Index used below, is built from x and y
                    // together with App's angle and distance settings.
                    FieldEditPoint fieldEditPoint = new FieldEditPoint(x, y, App.AngleResolution, App.StartAngle, App.EndAngle, App.FieldMaxRadialDistance);
                    if (!selectEditPoint.EqualsTo(fieldEditPoint))
                    {//确实修改了，修改坐标，并刷新UI
                        // Clearing before inserting keeps a point that moved to another slot from
                        // also leaving its old slot defined.
                        fieldSet.ResetDefinedFieldPoint(fieldIndex, selectEditPoint.Index);

                        fieldSet.InsertPoint(fieldIndex, fieldEditPoint.Index, fieldEditPoint.X, fieldEditPoint.Y, fieldEditPoint.RadialDistance);

                        //刷新UI
                        this.zoneCanvas.UpdateEditView();


                        // Updating the existing object in place keeps the same row object;
                        // other rows with the new Index are dropped because InsertPoint has just
                        // overwritten that slot, and the row then moves to its place in Index
                        // order.
                        selectEditPoint.CopyFrom(fieldEditPoint);
                        for (int i = 0; i < fieldEditPoints.Count; i++)
                        {
                            if (selectEditPoint != fieldEditPoints[i])
                            {
                                if (selectEditPoint.Index == fieldEditPoints[i].Index)
                                {
                                    fieldEditPoints.RemoveAt(i);
                                }
                            }
                        }
                        fieldEditPoints.Move(fieldEditPoints.IndexOf(selectEditPoint), fieldEditPoints.Count(p => p != selectEditPoint && p.Index < selectEditPoint.Index));

                        // Clearing and then reselecting raises SelectionChanged again, so the text
                        // boxes and working fields show the values the new point actually holds.
                        this.defPointLv.SelectedItem = null;
                        this.defPointLv.SelectedItem = selectEditPoint;

                        //添加步骤
                        AddStep();
                    }
                }
                else
                {
                    result = Double.TryParse(tbRadialDistanceValue.Text, out radialDistance);
                    if (!result)
                    {
                        MessageBox.Show("R值异常！");
                        return;
                    }

                    result = Double.TryParse(tbAngleValue.Text, out angle);
                    if (!result)
                    {
                        MessageBox.Show("θ值异常！");
                        return;
                    }

                    if ((int)radialDistance == 0)
                    {
                        MessageBox.Show("插入点非法！");
                        return;
                    }

                    // R is truncated to an integer before conversion, e.g. 12.7 becomes 12.
                    FieldEditPoint fieldEditPoint = FieldEditPoint.FromRadialDistanceAndAngle((int)radialDistance, angle, App.AngleResolution, App.StartAngle, App.EndAngle, App.FieldMaxRadialDistance);


                    if (!selectEditPoint.EqualsTo(fieldEditPoint))
                    {//确实修改了，修改坐标，并刷新UI
                        fieldSet.ResetDefinedFieldPoint(fieldIndex, selectEditPoint.Index);

                        fieldSet.InsertPoint(fieldIndex, fieldEditPoint.Index, fieldEditPoint.X, fieldEditPoint.Y, fieldEditPoint.RadialDistance);

                        //刷新UI
                        this.zoneCanvas.UpdateEditView();

                        selectEditPoint.CopyFrom(fieldEditPoint);
                        for (int i = 0; i < fieldEditPoints.Count; i++)
                        {
                            if (selectEditPoint != fieldEditPoints[i])
                            {
                                if (selectEditPoint.Index == fieldEditPoints[i].Index)
                                {
                                    fieldEditPoints.RemoveAt(i);
                                }
                            }
                        }
                        fieldEditPoints.Move(fieldEditPoints.IndexOf(selectEditPoint), fieldEditPoints.Count(p => p != selectEditPoint && p.Index < selectEditPoint.Index));

                        this.defPointLv.SelectedItem = null;
                        this.defPointLv.SelectedItem = selectEditPoint;

                        //添加步骤
                        AddStep();
                    }
                }
            }
            catch
            {
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Selects which field of the FieldSet is edited; the undo history is keyed by it as well.
        /// </summary>
        public int FieldIndex
        {
            get { return fieldIndex; }
            set { fieldIndex = value; }
        }

        public FieldSet FieldSet
        {
            get { return fieldSet; }
            set { fieldSet = value; }
        }

        public ZoneCanvas ZoneCanvas
        {
            get { return zoneCanvas; }
            set { zoneCanvas = value; }
        }

        /// <summary>
        /// Adds a point from the active tab; input that comes to radius 0, so the origin, is
        /// rejected in either form. The point is written into the FieldSet at its Index, any row
        /// with the same Index is removed, and the new row goes before the first row whose Index is
        /// equal or greater, else at the end; e.g. rows with Index 2, 5, 9 and a new Index 6 give
        /// 2, 5, 6, 9.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            this.defPointLv.SelectedItem = null;

            bool result = false;
            if (tbControl.SelectedIndex == 0)
            {
                result = Double.TryParse(tbXValue.Text, out x);
                if (!result)
                {
                    MessageBox.Show("X坐标异常！");
                    return;
                }

                result = Double.TryParse(tbYValue.Text, out y);
                if (!result)
                {
                    MessageBox.Show("Y坐标异常！");
                    return;
                }

                if (Utility.MathHelper.GetRadialDistanceOfPoint(x, y) == 0)
                {
                    MessageBox.Show("插入点非法！");
                    return;
                }

                selectEditPoint = new FieldEditPoint(x, y, App.AngleResolution, App.StartAngle, App.EndAngle, App.FieldMaxRadialDistance);

                fieldSet.InsertPoint(fieldIndex, selectEditPoint.Index, selectEditPoint.X, selectEditPoint.Y, selectEditPoint.RadialDistance);
                //刷新UI
                this.zoneCanvas.UpdateEditView();

                // A row already at this Index is dropped, since InsertPoint has just replaced that
                // slot.
                for (int i = 0; i < fieldEditPoints.Count; i++)
                {
                    if (selectEditPoint.Index == fieldEditPoints[i].Index)
                    {
                        fieldEditPoints.RemoveAt(i);
                    }
                }

                // n stays -1 when every remaining row has a smaller Index, which means append.
                int n = -1;
                for (int i = 0; i < fieldEditPoints.Count; i++)
                {
                    if (selectEditPoint.Index <= fieldEditPoints[i].Index)
                    {
                        n = i;
                        break;
                    }
                }

                if (n == -1)
                {
                    fieldEditPoints.Add(selectEditPoint);
                }
                else
                {
                    fieldEditPoints.Insert(n, selectEditPoint);
                }

                this.defPointLv.SelectedItem = selectEditPoint;

                //添加步骤
                AddStep();
            }
            else
            {
                result = Double.TryParse(tbRadialDistanceValue.Text, out radialDistance);
                if (!result)
                {
                    MessageBox.Show("R值异常！");
                    return;
                }

                result = Double.TryParse(tbAngleValue.Text, out angle);
                if (!result)
                {
                    MessageBox.Show("θ值异常！");
                    return;
                }

                if ((int)radialDistance == 0)
                {
                    MessageBox.Show("插入点非法！");
                    return;
                }


                // R is truncated to an integer here too, as in modify.
                selectEditPoint = FieldEditPoint.FromRadialDistanceAndAngle((int)radialDistance, angle, App.AngleResolution, App.StartAngle, App.EndAngle, App.FieldMaxRadialDistance);

                fieldSet.InsertPoint(fieldIndex, selectEditPoint.Index, selectEditPoint.X, selectEditPoint.Y, selectEditPoint.RadialDistance);
                //刷新UI
                this.zoneCanvas.UpdateEditView();

                for (int i = 0; i < fieldEditPoints.Count; i++)
                {
                    if (selectEditPoint.Index == fieldEditPoints[i].Index)
                    {
                        fieldEditPoints.RemoveAt(i);
                    }
                }

                int n = -1;
                for (int i = 0; i < fieldEditPoints.Count; i++)
                {
                    if (selectEditPoint.Index <= fieldEditPoints[i].Index)
                    {
                        n = i;
                        break;
                    }
                }

                if (n == -1)
                {
                    fieldEditPoints.Add(selectEditPoint);
                }
                else
                {
                    fieldEditPoints.Insert(n, selectEditPoint);
                }

                this.defPointLv.SelectedItem = selectEditPoint;

                //添加步骤
                AddStep();
            }

        }


        /// <summary>
        /// Clears the selected point's slot in the FieldSet, removes its row and records the result
        /// as a step; does nothing when no row is selected.
        /// </summary>
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            if (this.defPointLv.SelectedItem != null)
            {
                selectEditPoint = (FieldEditPoint)this.defPointLv.SelectedItem;
                fieldSet.ResetDefinedFieldPoint(fieldIndex, selectEditPoint.Index);
                fieldSet.UpdateFieldPoints(fieldIndex);

                //刷新UI
                this.zoneCanvas.UpdateEditView();

                fieldEditPoints.Remove(selectEditPoint);

                //添加步骤
                AddStep();
            }
        }

        /// <summary>
        /// History is kept per field index; after moving back, GoBackOrGoToward applies whatever
        /// step is now current.
        /// </summary>
        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            if (this.fieldSetSteps.CanGoBack(fieldIndex))
            {
                this.fieldSetSteps.GoBack(fieldIndex);
                this.GoBackOrGoToward();
            }
        }

        private void btnRedo_Click(object sender, RoutedEventArgs e)
        {
            if (this.fieldSetSteps.CanGoForward(fieldIndex))
            {
                this.fieldSetSteps.GoForward(fieldIndex);
                this.GoBackOrGoToward();
            }

        }

        public FieldSetSteps FieldSetSteps
        {
            get { return fieldSetSteps; }
            set { fieldSetSteps = value; }
        }


        /// <summary>
        /// Enables each button only when there is a step to move to, and shows the gray image from
        /// the window resources while it is disabled.
        /// </summary>
        public void EnableUndoAndRedoButtons()
        {
            if (this.fieldSetSteps.CanGoBack(fieldIndex))
            {
                this.btnUndo.IsEnabled = true;
                this.imgUndo.Source = (System.Windows.Media.Imaging.BitmapImage)this.Resources["Undo"];
            }
            else
            {
                this.btnUndo.IsEnabled = false;
                this.imgUndo.Source = (System.Windows.Media.Imaging.BitmapImage)this.Resources["Undo_Gray"];
            }

            if (this.fieldSetSteps.CanGoForward(fieldIndex))
            {
                this.btnRedo.IsEnabled = true;
                this.imgRedo.Source = (System.Windows.Media.Imaging.BitmapImage)this.Resources["Redo"];
            }
            else
            {
                this.btnRedo.IsEnabled = false;
                this.imgRedo.Source = (System.Windows.Media.Imaging.BitmapImage)this.Resources["Redo_Gray"];
            }
        }


        /// <summary>
        /// Runs after an edit has already been applied to the FieldSet, so each step holds the
        /// state following its edit and the state before the first edit exists only in oriStep.
        /// </summary>
        public void AddStep()
        {
            int[] distances = fieldSet.GetFieldDefinedDistances(fieldIndex);
            System.Windows.Point[] points = fieldSet.GetFieldDefinedPoints(fieldIndex);

            //目前修改保存在fieldSet中，点击确定时，才做真正的修改；保存界面上修改的点；每次生成step时拷贝保存点到step中，以便后续撤销和重做操作
            FieldStep step = new FieldStep(distances, points);
            fieldSetSteps.AddStep(fieldIndex, step);

            EnableUndoAndRedoButtons();

        }

        /// <summary>
        /// The +/- buttons step the working value by 1 and rewrite the text with two decimals; they
        /// start from the working field, not from text typed since the last selection or parse.
        /// </summary>
        private void btnXAdd_Click(object sender, RoutedEventArgs e)
        {
            x++;
            tbXValue.Text = x.ToString("F2");
        }

        private void btnXSub_Click(object sender, RoutedEventArgs e)
        {
            x--;
            tbXValue.Text = x.ToString("F2");
        }

        private void btnYAdd_Click(object sender, RoutedEventArgs e)
        {
            y++;
            tbYValue.Text = y.ToString("F2");
        }

        private void btnYSub_Click(object sender, RoutedEventArgs e)
        {
            y--;
            tbYValue.Text = y.ToString("F2");
        }

        private void btnRadialDistanceAdd_Click(object sender, RoutedEventArgs e)
        {
            radialDistance++;
            tbRadialDistanceValue.Text = radialDistance.ToString("F2");
        }

        private void btnRadialDistanceSub_Click(object sender, RoutedEventArgs e)
        {
            radialDistance--;
            tbRadialDistanceValue.Text = radialDistance.ToString("F2");
        }

        private void btnAngleAdd_Click(object sender, RoutedEventArgs e)
        {
            angle++;
            tbAngleValue.Text = angle.ToString("F2");
        }

        private void btnAngleSub_Click(object sender, RoutedEventArgs e)
        {
            angle--;
            tbAngleValue.Text = angle.ToString("F2");
        }

        /// <summary>
        /// A null step means the history has moved before its first recorded step, so the load-time
        /// snapshot is restored instead. The canvas, the buttons and the list are then refreshed
        /// from the FieldSet, and the list is rebuilt with new row objects.
        /// </summary>
        public void GoBackOrGoToward()
        {
            FieldStep fieldStep = fieldSetSteps.GetStep(fieldIndex);
            if (fieldSetSteps.GetStep(fieldIndex) != null)
            {
                fieldSet.RestoreTo(fieldIndex, fieldStep);
            }
            else
            {
                fieldSet.RestoreTo(fieldIndex, this.oriStep);
            }
            //刷新UI
            this.zoneCanvas.UpdateEditView();

            EnableUndoAndRedoButtons();

            InitEditPointView();
        }

        private FieldStep oriStep;
        /// <summary>
        /// Rebuilds the rows by scanning all App.PointCount slots; a slot whose point is (0, 0)
        /// counts as undefined and is skipped. Does nothing while fieldSet is null.
        /// </summary>
        public void InitEditPointView()
        {
            if (fieldSet != null)
            {
                fieldEditPoints.Clear();

                int[] distances = fieldSet.GetFieldDefinedDistances(fieldIndex);
                System.Windows.Point[] points = fieldSet.GetFieldDefinedPoints(fieldIndex);

                System.Windows.Point oriPoint = new System.Windows.Point();
                double angle;
                FieldEditPoint fieldEditPoint;
                for (int i = 0; i < App.PointCount; i++)
                {
                    if (points[i] != oriPoint)
                    {
                        // Angle of slot i; e.g. with a resolution of 0.5 and a start angle of -45,
                        // slot 10 gives -40.
                        angle = i * App.AngleResolution + App.StartAngle;
                        fieldEditPoint = new FieldEditPoint(i, points[i].X, points[i].Y, distances[i], angle);
                        fieldEditPoints.Add(fieldEditPoint);
                    }
                }
            }
        }



        /// <summary>
        /// Called once at load, so FieldSet and FieldIndex must already be set.
        /// </summary>
        public void SaveOriginStep()
        {
            int[] distances = fieldSet.GetFieldDefinedDistances(fieldIndex);
            System.Windows.Point[] points = fieldSet.GetFieldDefinedPoints(fieldIndex);

            oriStep = new FieldStep(distances, points);
        }
    }
}
