/*
 * Hosts a coordinate canvas with a scan canvas layered above it in one grid. It exposes the scan
 * canvas's view settings and scan-point data, and forwards scan setup, new readings and refresh
 * requests to it. Every member here reads from or calls scanCanvas only.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CaltaRix.Models;

namespace CaltaRix
{
    /// <summary>
    /// 扫描视图主控件
    /// </summary>
    public partial class ScanViewControl : UserControl
    {
        #region properties
        /// <summary>
        /// Read-only here; the value comes from scanCanvas, not from the coordinate canvas.
        /// </summary>
        public Point Origin
        {
            get { return scanCanvas.Origin; }
        }
        public double RotateAngle
        {
            get { return scanCanvas.RotateAngle; }
            // Only scanCanvas receives the new angle; corCanvas.RotateAngle is left unchanged.
            set { scanCanvas.RotateAngle = value; }
        }
        public double Scale
        {
            get { return scanCanvas.Scale; }
        }
        /// <summary>
        /// 提供外部访问扫描点
        /// </summary>
        public List<ScanPointInfo> ScanPointInfos
        {
            get { return scanCanvas.ScanPointInfos; }
        }
        /// <summary>
        /// 扫描图的绘制模式
        /// </summary>
        public int DrawMode
        {
            get { return scanCanvas.DrawMode; }
            set { scanCanvas.DrawMode = value; }
        }
        /// <summary>
        /// 最小角度分辨率。单位角度
        /// </summary>
        public double AngleResolution
        {
            // Maps onto scanCanvas.AngularResolution.
            get { return scanCanvas.AngularResolution; }
        }

        #endregion

        #region constructors
        public ScanViewControl()
        {
            // Creates the corCanvas and scanCanvas fields that every member below dereferences.
            InitializeComponent();
        }
        #endregion

        #region public members
        /// <summary>
        /// 遍历所有扫描点，判断扫描点是否在扫描设置范围内，并根据该信息设置对应扫描点的IsWithinScanRange属性                          
        /// </summary>
        /// <param name="startAngle">起始角度</param>
        /// <param name="endAngle">结束角度</param>
        /// <param name="angularResolution">角度分辨率</param>
        public void InitializeScanPoints(double startAngle, double endAngle, double angularResolution)
        {
            scanCanvas.InitializeScanPoints(startAngle, endAngle, angularResolution);
        }
        /// <summary>
        /// 根据激光数据，设置扫描点对象的属性
        /// </summary>
        public void UpdateScanPointInfos(int[] distances, int[] intensitys, int count)
        {
            scanCanvas.UpdateScanPointInfos(distances, intensitys, count);
        }
        /// <summary>
        /// Same as the three-argument overload, but passes intensityRevised through to scanCanvas.
        /// </summary>
        public void UpdateScanPointInfos(int[] distances, int[] intensitys, int count, bool intensityRevised)
        {
            scanCanvas.UpdateScanPointInfos(distances, intensitys, count, intensityRevised);
        }

        /// <summary>
        /// Calls scanCanvas.UpdateScanPoints; the coordinate grid is not rebuilt here.
        /// </summary>
        public void UpdateView()
        {
            scanCanvas.UpdateScanPoints();
        }
        #endregion
    }
}
