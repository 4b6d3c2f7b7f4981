/*
 * Wraps a drawing canvas and a coordinate canvas in one user control and exposes them to the
 * window as plain properties and methods. Nearly every member passes straight through to
 * zoneCanvas, which holds the zone shapes, scan points and editing state; only the maximum radial
 * distance goes to corCanvas. The control keeps no state of its own, so each read returns the
 * canvas's value at that moment.
 */
using System.Windows;
using System.Windows.Controls;
using CaltaRix.Models;

namespace CaltaRix
{
    /// <summary>
    /// ZoneDrawControl.xaml 的交互逻辑
    /// </summary>
    public partial class ZoneDrawControl : UserControl
    {
        #region 构造方法
        public ZoneDrawControl()
        {
            InitializeComponent();;
        }
        #endregion

        #region 属性
        public int FieldIndex { get => zoneCanvas.FieldIndex; set => zoneCanvas.FieldIndex = value; }

        public int ToolMode { get => zoneCanvas.ToolMode; set => zoneCanvas.ToolMode = value; }

        public bool IsShowAllPoints { get => zoneCanvas.IsShowAllPoints; set => zoneCanvas.IsShowAllPoints = value; }
        public FieldSet FieldSet { get=> zoneCanvas.FieldSet; set => zoneCanvas.FieldSet = value; }
        /// <summary>
        /// This property is write-only, like FieldSetSteps and FieldMaxRadialDistance below: the
        /// value is passed on and cannot be read back through this control.
        /// </summary>
        public MainWindow ParentWin { set => zoneCanvas.ParentWin = value; }
        public Controls.SmallViewControl RelatedSmallView { get => zoneCanvas.RelatedSmallView; set => zoneCanvas.RelatedSmallView = value; }

        /// <summary>
        /// This property is read-only here and exposes the canvas's AngularResolution under a
        /// different name.
        /// </summary>
        public double AngleResolution { get => zoneCanvas.AngularResolution; }

        public FieldSetSteps FieldSetSteps { set => zoneCanvas.FieldSetSteps = value; }
        public double FieldMaxRadialDistance { set => corCanvas.FieldMaxRadialDistance = value; }
        public double RotateAngle { get => zoneCanvas.RotateAngle; set => zoneCanvas.RotateAngle = value; }
        public int DrawMode { get => zoneCanvas.DrawMode; set => zoneCanvas.DrawMode = value; }
        #endregion

        #region 方法   
        // 初始化场地
        public void InitZoneCanvas(double startAngle, double endAngle, double angularResolution)
        {
            // The start angle, end angle and step are passed on unchanged; this control does not
            // check them.
            zoneCanvas.InitScanPoints(startAngle, endAngle, angularResolution);
        }
        // 更新绘图
        public void UpdateView()
        {
            zoneCanvas.UpdateView();
           
        }
        // 更新扫描数据
        public void UpdateScanPoints(int[] distances, int[] intensitys, int count)
        {
            // The canvas gets two calls in this order: first the raw distance and intensity arrays
            // with their count, then a refresh of its scan points.
            zoneCanvas.UpdateScanPointInfos(distances, intensitys, count);
            zoneCanvas.UpdateScanPoints();
        }
        // 清除所有扫描数据
        public void ClearScanPoints()
        {
            zoneCanvas.ClearScanPoints();
        }
        // 通过右键菜单插入矩形
        public void InsertRect(double leftWidth, double rightWidth, double lenth)
        {
            zoneCanvas.InsertRect(leftWidth, rightWidth, lenth);
        }
        //  通过右键菜单序撤销或恢复图形
        public void GoBackOrGoForward()
        {
            zoneCanvas.GoBackOrGoForward();
        }
        // 删除 当前的场地
        public void Delete()
        {
            zoneCanvas.Delete();
        }
        #endregion
    }
}
