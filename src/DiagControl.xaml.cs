/*
 * Wraps the DiagCanvas named zoneCanvas and passes setup, field set, draw mode and scan data
 * through to it. The numbered doc comments give the call order: set up the scan slots, refresh the
 * view, then feed scan frames. Each frame is stored first and then placed on screen.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CaltaRix.Utility;
using CaltaRix.Models;

namespace CaltaRix
{
    /// <summary>
    /// DiagControl.xaml 的交互逻辑
    /// </summary>
    public partial class DiagControl : UserControl
    {
        public DiagControl()
        {
            InitializeComponent();
        }

        public double AngleResolution
        {
            // Reads the resolution stored by the last InitScanPoints call.
            get { return zoneCanvas.AngularResolution; }
        }

        /// <summary>
        /// 1.初始化雷达扫描图形
        /// </summary>
        public void InitZoneCanvas(double startAngle, double endAngle, double angularResolution)
        {
            zoneCanvas.InitScanPoints(startAngle, endAngle, angularResolution);
        }

        /// <summary>
        /// 2.更新界面
        /// </summary>
        public void UpdateView()
        {
            zoneCanvas.UpdateView();
        }
        /// <summary>
        /// 3.更新扫描点
        /// </summary>
        public void UpdateScanPoints(int[] distances, int[] intensitys, int count)
        {
            // Storing the readings alone changes nothing on screen; the second call positions the
            // ellipses or rebuilds the outline.
            zoneCanvas.UpdateScanPointInfos(distances, intensitys, count);
            zoneCanvas.UpdateScanPoints();
        }

        public void ClearScanPoints()
        {
            zoneCanvas.ClearScanPoints();
        }

        public FieldSet FieldSet
        {
            set
            {
                this.zoneCanvas.FieldSet = value;
            }
        }

        public int FsIndex
        {
            get { return this.zoneCanvas.FsIndex; }
            set { this.zoneCanvas.FsIndex = value; }
        }

        public int DrawMode
        {
            set
            {
                zoneCanvas.DrawMode = value;
            }
            get { return zoneCanvas.DrawMode; }
        }
    }
}
