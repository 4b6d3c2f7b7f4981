/*
 * Handles the main window's user actions for a scanning device and holds one scan-analysis
 * routine. RadarAngDeviationCalculate finds, in an array of distance samples, the angle at which a
 * target of known distance actually appears. Many handlers parse text boxes into shared fields
 * such as startAngle/startIndex or lineCriterion, set a numeric command code in cmdMode or
 * cmdMode232, and then call a request helper followed by InitTools. Tree-view handlers switch
 * tbControl tabs. The zone handlers keep field and tool indexes in step between their buttons and
 * zoneControl. Two menu handlers save settings in the registry under the current user's Software
 * key.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CaltaRix.Models;
using System.IO.Ports;
using System.Threading;
using CaltaRix.Utility;
using System.Windows.Threading;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Windows.Controls.Primitives;
namespace CaltaRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 算法
        /// <summary>
        /// Converts the expected angle to a sample index and searches left and right, within
        /// maxAngleDlt, for samples whose distance lies within maxDistanceDlt of the expected
        /// distance. It then takes the midpoint index of the matching run and converts it back to
        /// an angle. When no usable run is found, or any index falls outside scanData, it returns
        /// startAngle - angleResolution, so callers can treat that value as "not found".
        /// </summary>
        public double RadarAngDeviationCalculate(int[] scanData, double pieceActualAngle, double maxAngleDlt,
        double pieceActualDistane, double maxDistanceDlt, double angleResolution, double startAngle)
        {
            try
            {
                // Truncating conversion: with startAngle -45, resolution 0.5 and expected angle
                // 10, index is (10+45)/0.5 = 110.
                int index = (int)((pieceActualAngle - startAngle) / angleResolution);
                double avgAngleIndex = 0.0;
                int indexL = index, indexR = index;
                int indexleft = index, indexright = index;
                // Search half-width in samples; for example, maxAngleDlt 3 at resolution 0.5
                // allows 6 samples on each side of index.
                int maxDltIndex = (int)(maxAngleDlt / angleResolution);
                // isTest records whether the expected sample itself is within tolerance. isLeft
                // and isRight switch each scan from looking for the first matching sample to
                // extending the matching run.
                bool isTest = false;
                bool isRight = false;
                bool isLeft = false;
                if (Math.Abs(scanData[index] - pieceActualDistane) <= maxDistanceDlt)
                {
                    isTest = true;
                }
                // Left scan. In phase one (isLeft false) it walks left from index to the first
                // in-tolerance sample and keeps it in indexL. In phase two it keeps walking while
                // samples stay in tolerance. On exit, indexleft sits one step beyond the last
                // accepted sample, and the midpoint formulas below compensate for that. Walking
                // below index 0 throws and ends in the catch.
                while (true)
                {
                    if (!isLeft)
                    {
                        if (Math.Abs(scanData[indexleft] - pieceActualDistane) <= maxDistanceDlt)
                        {
                            if (index - indexleft <= maxDltIndex)
                            {
                               
                                    indexL = indexleft;
                                    indexleft--;
                                    isLeft = true;
                                
                            }
                            else
                            {
                                // A match found beyond the window is recorded, but isLeft stays
                                // false, so it does not count toward the result.
                                indexL = indexleft;
                                break;
                            }
                        }
                        else
                        {
                          
                            if (index - indexleft <= maxDltIndex)
                            {
                                indexleft--;
                            }
                            else
                            {
                                indexL = indexleft;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Inside the run the window check still applies, so a run never extends
                        // past index - maxDltIndex, even when further samples match.
                        if (Math.Abs(scanData[indexleft] - pieceActualDistane) <= maxDistanceDlt)
                        {
                            if (index - indexleft <= maxDltIndex)
                            {
                                indexleft--;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }

                    }
                }


                // Mirrors the left scan: indexR is the first matching sample to the right, and
                // indexright ends one past the last accepted sample.
                while (true)
                {
                    if (!isRight)
                    {
                        if (Math.Abs(scanData[indexright] - pieceActualDistane) <= maxDistanceDlt)
                        {
                            if (indexright - index <= maxDltIndex)
                            {
                               
                                    indexR = indexright;
                                    indexright++;

                                    isRight = true;
                               
                            }
                            else
                            {
                                indexR = indexright;
                                break;
                            }

                        }
                        else
                        {
                            if (indexright - index <= maxDltIndex)
                            {
                                indexright++;

                            }
                            else
                            {
                                indexR = indexright;
                                break;
                            }

                        }


                    }
                    else
                    {
                        if (Math.Abs(scanData[indexright] - pieceActualDistane) <= maxDistanceDlt)
                        {
                            if (indexright - index <= maxDltIndex)
                            {
                                indexright++;

                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                }
                // When the expected sample matches, both scans start on it, so the run is
                // contiguous across index. The one-past ends then sit symmetrically outside it,
                // and their mean is the run's midpoint. Example: matches at 97..104 around index
                // 100 leave indexleft 96 and indexright 105, giving 100.5, the same as (97+104)/2.
                if (isTest)
                {
                    avgAngleIndex = (indexright + indexleft) / 2.0;
                }
                else
                {
                    // A run only on the left spans indexleft+1 to indexL. Example: index 100 with
                    // matches at 92..95 gives indexL 95 and indexleft 91, so (95+91+1)/2 = 93.5.
                    if (isLeft && !isRight)
                    {
                        avgAngleIndex = (indexL + indexleft + 1) / 2.0;
                    }
                    else if (!isLeft & isRight)
                    {
                        // A run only on the right spans indexR to indexright-1, so its midpoint is
                        // (indexR + indexright - 1)/2.
                        avgAngleIndex = (indexR + indexright - 1) / 2.0;
                    }
                    else
                    {
                        // Covers no run at all, or runs on both sides of a non-matching expected
                        // sample. -1 maps to startAngle - angleResolution, the same value the
                        // catch returns.
                        avgAngleIndex = -1;
                    }
                }
                // Converts the index, possibly a half step, back to degrees; for example, 100.5 at
                // resolution 0.5 from -45 gives 5.25.
                return avgAngleIndex * angleResolution + startAngle;
            }
            catch
            {
                return startAngle - angleResolution;
            }

        }

        #endregion
        #region 直线度测试

        /// <summary>
        /// Parses the criterion first, so a bad value shows the parse error and changes nothing
        /// else. Otherwise it clears the previous result image and angle fields, sets command mode
        /// 60, requests a scan profile only for XS or XR models, and then calls InitTools.
        /// </summary>
        private void btnLineTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.lineCriterion = double.Parse(tbLineCriterion.Text);
                imgLineResult.Source = null;
                this.piece1Angle.Text = "";
                this.piece2Angle.Text = "";
                this.tbAngleResolution.Text = "";
                this.cmdMode = 60;
                if (ps.IsXSModel || ps.IsXRModel)
                {
                    ReadScanProfile(0);

                }
                InitTools();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Lets through only digit keys on the main row or keypad, Backspace, Delete and keypad
        /// minus. Every other key, including the decimal point and the main-row minus, is marked
        /// handled and dropped. Typed values are therefore whole numbers, and a negative one is
        /// corrected by the TextChanged handler.
        /// </summary>
        private void tbLineCriterion_KeyDown(object sender, KeyEventArgs e)
        {
            if (((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9)) || ((e.Key >= Key.D0) && (e.Key <= Key.D9))
                || e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Subtract)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Keeps lineCriterion in step with the text. Text that does not parse, such as an empty
        /// box or a lone minus, is ignored and the previous value stays. Zero or negative values
        /// become 1. Writing "1" back raises this handler again, which then parses 1 and exits
        /// without another message.
        /// </summary>
        private void tbLineCriterion_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                this.lineCriterion = double.Parse(tbLineCriterion.Text);
                if (this.lineCriterion <= 0)
                {
                    this.lineCriterion = 1;
                    tbLineCriterion.Text = "1";
                    MessageBox.Show("最小一个分辨率");
                    return;
                }
            }
            catch
            {
            }
        }
       
     

        #endregion

      
        private void cmbPortList_DropDownOpened(object sender, EventArgs e)
        {
        }

        private void cmbCmuModes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the selected position, not the item, and -1 when the selection is cleared.
            // tbPrecisionTest_Click compares this value with 1.
            this.cmuMode = cmbCmuModes.SelectedIndex;

        }

        private void tviBasePar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // These tab indexes depend on the order of tabs in tbControl, whereas the Selected
            // handlers below choose tabs by item.
            tbControl.SelectedIndex = 0;
        }

        private void tviFilter_MouseDown(object sender, MouseButtonEventArgs e)
        {
            tbControl.SelectedIndex = 1;
        }

        private void tviDataHandle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            tbControl.SelectedIndex = 2;
        }

        private void tviScanView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            tbControl.SelectedIndex = 3;
        }

        private void tbControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }


        private void tviBasePar_Selected(object sender, RoutedEventArgs e)
        {
            
            tbControl.SelectedItem = tbiBasePar;
        }

        private void tviFilter_Selected(object sender, RoutedEventArgs e)
        {
            
            tbControl.SelectedItem = tbiFilter;
        }

        private void tviDataHandle_Selected(object sender, RoutedEventArgs e)
        {
         
            tbControl.SelectedItem = tbiDataHandle;
        }

        private void tviScanView_Selected(object sender, RoutedEventArgs e)
        {
            
            tbControl.SelectedItem = tbiScanView;
        }


        private void tviBasePar_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
          
           
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Ends the whole application when this window closes, even if other windows are still
            // open.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Nothing cancels the close, so closing always goes on to Window_Closed.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {

        }
        #region 扫描 

        //扫描
        private void btnSingleDistScan_Click(object sender, RoutedEventArgs e)
        {   
            // Reads the angle range, normalizes it with -45 as the reference and turns it into
            // sample indexes; for example, a normalized angle of 0 with angleResolution232 of 0.5
            // gives (0+45)/0.5 = 90. Any exception, from parsing or from the calls that follow,
            // shows the same range message. If only the end angle fails, the start angle and index
            // are already stored.
            try
            {
                startAngle = double.Parse(tbStartAngle.Text);
                startAngle = MathHelper.NormolizeAngle(startAngle, -45);
                startIndex = (int)((startAngle + 45) / angleResolution232);
                endAngle = double.Parse(tbEndAngle.Text);
                endAngle = MathHelper.NormolizeAngle(endAngle, -45);
                endIndex = (int)((endAngle + 45) / angleResolution232);
                SingleDistanceScanBack();
                // Here the command mode is set after the send call, whereas the repeat scans below
                // set it before.
                cmdMode232 = 40;
                InitTools();
            }
            catch
            {
                MessageBox.Show("范围异常！");
            }
        }
        private void btnSingleDistIntensityScan_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same range handling as the single distance scan, with the
            // distance-and-intensity request and command mode 41.
            try
            {
                startAngle = double.Parse(tbStartAngle.Text);
                startAngle = MathHelper.NormolizeAngle(startAngle, -45);
                startIndex = (int)((startAngle + 45) / angleResolution232);
                endAngle = double.Parse(tbEndAngle.Text);
                endAngle = MathHelper.NormolizeAngle(endAngle, -45);
                endIndex = (int)((endAngle + 45) / angleResolution232);
                SingleDistIntenScanBack();
                cmdMode232 = 41;
                InitTools();
            }
            catch
            {
                MessageBox.Show("范围异常！");
            }
        }
        private void btnRepeatDistScan_Click(object sender, RoutedEventArgs e)
        {
            // Works as a start/stop toggle keyed on the button caption. Only the exact start
            // caption starts a scan, with mode 42. Any other caption sends the stop request with
            // mode 44. InitTools runs on both paths, and twice when starting.
            try
            {
                if (btnRepeatDistScan.Content.ToString() == "连续距离扫描")
                {
                    startAngle = double.Parse(tbStartAngle.Text);
                    startAngle = MathHelper.NormolizeAngle(startAngle, -45);
                    startIndex = (int)((startAngle + 45) / angleResolution232);
                    endAngle = double.Parse(tbEndAngle.Text);
                    endAngle = MathHelper.NormolizeAngle(endAngle, -45);
                    endIndex = (int)((endAngle + 45) / angleResolution232);
                    cmdMode232 = 42;
                    RepeatDistanceScanBack();
                    InitTools();
                }
                else
                {
                    cmdMode232 = 44;
                    StopRepeatScanBack();
                }
                InitTools();
            }
            catch
            {
                MessageBox.Show("范围异常！");
            }
        }
        private void btnRepeatDistIntensityScan_Click(object sender, RoutedEventArgs e)
        {
            // Same toggle for the distance-and-intensity stream, with mode 43. Starting also
            // zeroes the receive, check-failure and timeout counters, the scan-time figures and
            // the monitor-initialized flag, so the statistics cover only the new run.
            try
            {
                if (btnRepeatDistIntensityScan.Content.ToString() == "连续距离回波")
                {
                    startAngle = double.Parse(tbStartAngle.Text);
                    startAngle = MathHelper.NormolizeAngle(startAngle, -45);
                    startIndex = (int)((startAngle + 45) / angleResolution232);
                    endAngle = double.Parse(tbEndAngle.Text);
                    endAngle = MathHelper.NormolizeAngle(endAngle, -45);
                    endIndex = (int)((endAngle + 45) / angleResolution232);
                    recvCount232 = 0;
                    checkFailCount232 = 0;
                    overtimeCount232 = 0;
                    maxScantime = 0;
                    scanTime = 0;
                    bMonitorIntialized232 = false;
                    cmdMode232 = 43;
                    RepeatDistIntenScanBack();
                    // The stopwatch restarts after the request has been sent, so elapsed time is
                    // measured from that point.
                    swTimer.Restart();
                    InitTools();
                }
                else
                {
                    cmdMode232 = 44;
                    StopRepeatScanBack();
                }
                InitTools();
            }
            catch
            {
                MessageBox.Show("范围异常！");
            }
        }

        #endregion
        #region 主界面切换
        private void tviDiagonis_Selected(object sender, RoutedEventArgs e)
        {
            tbControl.SelectedItem = tbiDiagnosis;
        }

        private void tviZoneGroupActivate_Selected(object sender, RoutedEventArgs e)
        {
            tbControl.SelectedItem = tbiZoneGropActivate;
        }

        private void tviZoneGroupSet_Selected(object sender, RoutedEventArgs e)
        {
            tbControl.SelectedItem = tbiZoneGropSet;
        }

        private void tviFrontPort_Selected(object sender, RoutedEventArgs e)
        {
            tbControl.SelectedItem = tbiFrontPort;
        }

        #endregion

        #region 前扇区界面
       

        private void btnConnectFront_Click(object sender, RoutedEventArgs e)
        {
            // Only XR models connect here. The user picks a port in a modal dialog, and cancelling
            // or leaving no port selected does nothing. The port opens at 115200 baud with the
            // SerialPort defaults for its other settings. CommunicationConnect(1) runs and cmdMode
            // becomes 1 before the receive/send thread starts. If the port fails to open, the
            // exception text is shown and no thread is started.
            if (ps.IsXRModel)
            {
                PortSelectWindow psw = new PortSelectWindow(false);
                if (psw.ShowDialog().Value)
                {
                    if (psw.cmbPortNames.SelectedItem != null)
                    {
                      try
                      {
                      string serialPortName = psw.cmbPortNames.SelectedItem.ToString();
                      serialPort = new SerialPort(serialPortName, 115200);
                        serialPort.Open();
                        CommunicationConnect(1); cmdMode = 1;
                        recvSendThread = new Thread(new ThreadStart(RecvAndSendThreadFuncFront));
                        // A background thread does not keep the process alive once the application
                        // shuts down.
                        recvSendThread.IsBackground = true;
                        recvSendThread.Start();
                      }
                      catch (Exception ex)
                      {
                          MessageBox.Show(ex.Message);
                      }
                    }
                }
            }
        }
        private void tbRotateAngleFront_TextChanged(object sender, TextChangedEventArgs e)
        {
            double rotateAngleFront;
            // Ignores text that does not parse, normalizes the angle, and assigns it to the canvas
            // only when it differs. The null check covers the handler running while frontCanvas is
            // not yet assigned.
            if (!double.TryParse(tbRotateAngleFront.Text, out rotateAngleFront))
            {
                return;
            }
            rotateAngleFront = MathHelper.NormolizeAngle(rotateAngleFront);
            if (frontCanvas != null)
            {
                if (frontCanvas.RotateAngle != rotateAngleFront)
                {
                    frontCanvas.RotateAngle = rotateAngleFront;
                }
            }
        }

        private void btnDisconnectFront_Click(object sender, RoutedEventArgs e)
        {
            // Sets mode 100 and calls CommunicationConnect(2); this handler does not close the
            // serial port or stop the thread.
            cmdMode = 100;
            CommunicationConnect(2);
        }

        private void btnStartFront_Click(object sender, RoutedEventArgs e)
        {
            // Clears stopScan before requesting the profile and setting mode 50.
            // btnStopFront_Click only sets the flag again and leaves the mode and connection
            // unchanged.
            stopScan = false;
            ReadScanProfile(0);
            cmdMode = 50;
            InitTools();
        }

        private void btnStopFront_Click(object sender, RoutedEventArgs e)
        {
            stopScan = true;
        }

        private void btnLineModeFront_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnPointModeFront_Click(object sender, RoutedEventArgs e)
        {

        }


        private void frontCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Shows the pointer's physical position on the front scan. The screen point is
            // converted to millimetres using the canvas origin, rotation and scale. Angle and
            // sample index are then derived with -45 as the reference. R is the distance from the
            // origin, truncated to whole millimetres.
            double angleResoulution = frontCanvas.AngleResolution;
            Point screenPoint = e.GetPosition(frontCanvas);
            Point physicPoint = MathHelper.ScreenPointToPhysicPoint(screenPoint, frontCanvas.Origin,
                frontCanvas.RotateAngle, frontCanvas.Scale);
            double angle = MathHelper.GetAngleOfPhysicPoint(physicPoint, angleResoulution, -45);
            int angleIndex = MathHelper.GetAngleIndex(angle, angleResoulution, -45);
            int radius = (int)Math.Sqrt(physicPoint.X * physicPoint.X + physicPoint.Y * physicPoint.Y);
            // Caps the index at the last sample of a 270-degree range, for example 540 at
            // resolution 0.5, before it indexes ScanPointInfos for the intensity S.
            if (angleIndex > 270 / angleResoulution)
            {
                angleIndex = (int)(270 / angleResoulution);
            }
            string info = string.Format("X:{0}mm,Y:{1}mm,R:{2}mm,θ:{3:F2}, S:{4}", Math.Round(physicPoint.X), Math.Round(physicPoint.Y), radius, angle,
               frontCanvas.ScanPointInfos[angleIndex].Intensity);
            sbiInfo.Content = info;
        }

        #endregion

        private void tbStartAngle_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Parse failures are swallowed, but the finally block still recomputes startIndex
                // from the current startAngle, which is the previous value in that case. Unlike
                // the scan buttons, this handler does not normalize the angle; for example, -45
                // gives index 0.
                try
                {
                    this.startAngle = double.Parse(tbStartAngle.Text);
                }
                catch
                {
                }
            }
            finally
            {
                this.startIndex = (int)((this.startAngle + 45) / angleResolution232);
            }
        }

        private void tbEndAngle_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Mirrors the start-angle handler: endIndex follows endAngle, and a bad entry
                // keeps the old angle.
                try
                {
                    this.endAngle = double.Parse(tbEndAngle.Text);
                }
                catch
                {
                }
            }
            finally
            {
                this.endIndex = (int)((this.endAngle + 45) / angleResolution232);
            }
        }


        private void cmbBaudRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only items of type BaudRatePar232 are taken, and the handler stores their Id rather
            // than the item.
            if (cmbBaudRate.SelectedItem != null)
            {
                if (cmbBaudRate.SelectedItem is BaudRatePar232)
                {
                    ps.BaudRate = ((BaudRatePar232)cmbBaudRate.SelectedItem).Id;
                }
            }
        }

        #region 诊断
        private void tbPrecisionTest_Click(object sender, RoutedEventArgs e)
        {
            // Mode 61 is set in every case. A scan profile is requested only for XS and XR models,
            // or for XD models when cmuMode is 1.
            cmdMode = 61;
            if (ps.IsXSModel || ps.IsXRModel)
            {
                ReadScanProfile(0);
            }
            else if (ps.IsXDModel && cmuMode == 1)
            {
                ReadScanProfile(0);
            }
        }
        #endregion
        #region 标定
        private void btnWrtieSN_Click(object sender, RoutedEventArgs e)
        {
            // Validates and writes the model and serial numbers, both taken from the same text
            // box. Each regex may match anywhere in the text, so surrounding characters are
            // ignored. The model buffer is filled before the serial number is checked, so a bad
            // serial number leaves ps.MN already changed. Any exception is swallowed without a
            // message.
            try
            {
                // Fixed five-character prefix followed by one character from each of four
                // bracketed sets, nine characters in all.
                string pattern = @"YB27-[124][50][CH][EDSR]";
                Match match = Regex.Match(tbModelNumberToWrite.Text, pattern);
                if (!match.Success)
                {
                    MessageBox.Show("型号异常！");
                    return;
                }
                // Clears the first 40 bytes, then copies each matched character as one byte, so
                // the remaining bytes stay zero.
                Array.Clear(ps.MN, 0, 40);
                for (int i = 0; i < match.Value.Length; i++)
                {
                    ps.MN[i] = (byte)match.Value[i];
                }
                // Eight digits, a hyphen and six digits: 15 characters copied into a cleared
                // 32-byte area.
                pattern = @"[\d]{8}-[\d]{6}";
                match = Regex.Match(tbModelNumberToWrite.Text, pattern);
                if (!match.Success)
                {
                    MessageBox.Show("序列号异常！");
                    return;
                }
                Array.Clear(ps.SN, 0, 32);
                for (int i = 0; i < match.Value.Length; i++)
                {
                    ps.SN[i] = (byte)match.Value[i];
                }
                // Mode 62 is set before the write request, just as mode 63 is set before
                // ReadBaseInfo below.
                cmdMode = 62;
                WriteDeviceInfo();
            }
            catch { }
        }
        private void tviCalibrate_Selected(object sender, RoutedEventArgs e)
        {
            tbControl.SelectedItem = tbiCalibrate;
        }

        private void btnReadBaseInfo_Click(object sender, RoutedEventArgs e)
        {
            cmdMode = 63;
            ReadBaseInfo();
        }


        #endregion
        #region 防护区域
        private void zoneSet_MouseMove(object sender, MouseEventArgs e)
        {
            // Takes the position relative to the zone canvas inside zoneControl, not the sender.
            // This status text has no intensity field, unlike the front view.
            Point screenPoint = e.GetPosition(zoneControl.zoneCanvas);
          Point physicPoint = MathHelper.ScreenPointToPhysicPoint(screenPoint, zoneControl.zoneCanvas.Origin,
                zoneControl.zoneCanvas.RotateAngle, zoneControl.zoneCanvas.Scale);
            // The zone canvas's own rotation is applied, and -90 is its angle reference, unlike the
            // front view's -45.
            double angle = MathHelper.GetAngleOfPhysicPoint(physicPoint, App.AngleResolution, -90);
            int radius = (int)Math.Sqrt(physicPoint.X * physicPoint.X + physicPoint.Y * physicPoint.Y);
            string info = string.Format("X:{0}mm,Y:{1}mm,R:{2}mm,θ:{3:F2}", Math.Round(physicPoint.X), Math.Round(physicPoint.Y), radius, angle);
            sbiInfo.Content = info;
        }
        #endregion
        private void tviMonitor_Selected(object sender, RoutedEventArgs e)
        {
            tbControl.SelectedItem = tbiMonitor;
        }

        private void cmbTrailOptizeLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbTrailOptizeLevel.SelectedItem != null)
            {
                if (cmbTrailOptizeLevel.SelectedItem is TrailOptimizePar)
                {
                    ps.TrailOptimizeLevel = ((TrailOptimizePar)cmbTrailOptizeLevel.SelectedItem).Id;
                }
            }
        }

        #region 防护区域
        private void SetFieldSelectButtonStates()
        {
            // Highlights the button of the field being edited and pushes the same index to
            // zoneControl.FieldIndex, so the buttons and the control agree. Any value other than 0
            // or 1 selects the third field.
            if (editfdIndex == 0)
            {
                this.btnField1.Background = new SolidColorBrush(Colors.Blue);
                this.btnFiled2.Background = null;
                this.btnField3.Background = null;
                zoneControl.FieldIndex = 0;
            }
            else if (editfdIndex == 1)
            {
                this.btnField1.Background = null;
                this.btnFiled2.Background = new SolidColorBrush(Colors.Blue);
                this.btnField3.Background = null;
                zoneControl.FieldIndex = 1;
            }
            else
            {
                this.btnField1.Background = null;
                this.btnFiled2.Background = null;
                this.btnField3.Background = new SolidColorBrush(Colors.Blue);
                zoneControl.FieldIndex = 2;
            }
        }

        private void btnField1_Click(object sender, RoutedEventArgs e)
        {
            // Each field button sets the index first, then refreshes the highlight and the
            // control's field index, and then the back/forward buttons.
            editfdIndex = 0;
            SetFieldSelectButtonStates();
            SetGoBackAndGoForwardButtonStates();
        }

        private void btnFiled2_Click(object sender, RoutedEventArgs e)
        {
            editfdIndex = 1;
            SetFieldSelectButtonStates();
            SetGoBackAndGoForwardButtonStates();
        }

        private void btnField3_Click(object sender, RoutedEventArgs e)
        {
            editfdIndex = 2;
            SetFieldSelectButtonStates();
            SetGoBackAndGoForwardButtonStates();
        }

        private void SetFieldDrawButtonStates()
        {
            // Exactly one of the seven tool buttons is highlighted for modes 0 to 6. Any other
            // value leaves all backgrounds unchanged.
            if (fieldDrawMode == 0)//选择
            {
                this.btnSelect.Background = new SolidColorBrush(Colors.Blue);
                this.btnPoint.Background = null;
                this.btnLine.Background = null;
                this.btnArc.Background = null;
                this.btnRectangle.Background = null;
                this.btnMove.Background = null;
                this.btnFieldEdit.Background = null;
            }
            else if (fieldDrawMode == 1)//画点
            {
                this.btnSelect.Background = null;
                this.btnPoint.Background = new SolidColorBrush(Colors.Blue);
                this.btnLine.Background = null;
                this.btnArc.Background = null;
                this.btnRectangle.Background = null;
                this.btnMove.Background = null;
                this.btnFieldEdit.Background = null;
            }
            else if (fieldDrawMode == 2)//画线
            {
                this.btnSelect.Background = null;
                this.btnPoint.Background = null;
                this.btnLine.Background = new SolidColorBrush(Colors.Blue);
                this.btnArc.Background = null;
                this.btnRectangle.Background = null;
                this.btnMove.Background = null;
                this.btnFieldEdit.Background = null;
            }
            else if (fieldDrawMode == 3)//画弧
            {
                this.btnSelect.Background = null;
                this.btnPoint.Background = null;
                this.btnLine.Background = null;
                this.btnArc.Background = new SolidColorBrush(Colors.Blue);
                this.btnRectangle.Background = null;
                this.btnMove.Background = null;
                this.btnFieldEdit.Background = null;
            }
            else if (fieldDrawMode == 4)//画矩形
            {
                this.btnSelect.Background = null;
                this.btnPoint.Background = null;
                this.btnLine.Background = null;
                this.btnArc.Background = null;
                this.btnRectangle.Background = new SolidColorBrush(Colors.Blue);
                this.btnMove.Background = null;
                this.btnFieldEdit.Background = null;
            }
            else if (fieldDrawMode == 5)//移动
            {
                this.btnSelect.Background = null;
                this.btnPoint.Background = null;
                this.btnLine.Background = null;
                this.btnArc.Background = null;
                this.btnRectangle.Background = null;
                this.btnMove.Background = new SolidColorBrush(Colors.Blue);
                this.btnFieldEdit.Background = null;
            }
            else if (fieldDrawMode == 6)//编辑轮廓
            {
                this.btnSelect.Background = null;
                this.btnPoint.Background = null;
                this.btnLine.Background = null;
                this.btnArc.Background = null;
                this.btnRectangle.Background = null;
                this.btnMove.Background = null;
                this.btnFieldEdit.Background = new SolidColorBrush(Colors.Blue);
            }
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // Each tool button keeps fieldDrawMode and zoneControl.ToolMode equal before
            // refreshing the highlights.
            fieldDrawMode = 0;
            zoneControl.ToolMode = 0;
            SetFieldDrawButtonStates();
        }

        private void btnMove_Click(object sender, RoutedEventArgs e)
        {
            fieldDrawMode = 5;
            zoneControl.ToolMode = 5;
            SetFieldDrawButtonStates();
        }

        private void btnPoint_Click(object sender, RoutedEventArgs e)
        {
            fieldDrawMode = 1;
            zoneControl.ToolMode = 1;
            SetFieldDrawButtonStates();
        }

        private void btnLine_Click(object sender, RoutedEventArgs e)
        {
            fieldDrawMode = 2;
            zoneControl.ToolMode = 2;
            SetFieldDrawButtonStates();
        }

        private void btnArc_Click(object sender, RoutedEventArgs e)
        {
            fieldDrawMode = 3;
            zoneControl.ToolMode = 3;
            SetFieldDrawButtonStates();
        }

        private void btnRectangle_Click(object sender, RoutedEventArgs e)
        {
            // After switching to mode 4, asks for the left width, right width and length in a
            // modal dialog. The rectangle is inserted only when the dialog is confirmed, and
            // cancelling leaves mode 4 selected.
            fieldDrawMode = 4;
            zoneControl.ToolMode = 4;
            SetFieldDrawButtonStates();
            RectWindow rw = new RectWindow();
            if (rw.ShowDialog().Value)
            {
                zoneControl.InsertRect(rw.LeftWidth, rw.RightWidth, rw.Length);
            }
        }

        private void btnFieldEdit_Click(object sender, RoutedEventArgs e)
        {
            // Opens the field editor modally on the zone canvas's field set and field index. After
            // it closes, a step is added to the canvas only if the editor recorded steps for
            // editfdIndex.
            fieldDrawMode = 6;
            zoneControl.ToolMode = 6;
            SetFieldDrawButtonStates();
            FieldEditWindow fieldEditWindow = new FieldEditWindow();
            fieldEditWindow.ZoneCanvas = zoneControl.zoneCanvas;
            fieldEditWindow.FieldSet = zoneControl.zoneCanvas.FieldSet;
            fieldEditWindow.FieldIndex = zoneControl.zoneCanvas.FieldIndex;
            fieldEditWindow.ShowDialog();
            if (fieldEditWindow.FieldSetSteps.IsExistSteps(editfdIndex))
            {
                this.zoneControl.zoneCanvas.AddStep();
            }
        }

        private void btnDefinedPoints_Click(object sender, RoutedEventArgs e)
        {
            // The two point buttons set isShowAlPoint and zoneControl.IsShowAllPoints together,
            // and SetDisplayPointButtonStates highlights whichever one is active.
            isShowAlPoint = false;
            zoneControl.IsShowAllPoints = false;
            SetDisplayPointButtonStates();
        }
        private void SetDisplayPointButtonStates()
        {
            if (isShowAlPoint)
            {
                this.btnAllPoints.Background = new SolidColorBrush(Colors.Blue);
                this.btnDefinedPoints.Background = null;
            }
            else
            {
                this.btnAllPoints.Background = null;
                this.btnDefinedPoints.Background = new SolidColorBrush(Colors.Blue);
            }
        }


        private void btnAllPoints_Click(object sender, RoutedEventArgs e)
        {
            isShowAlPoint = true;
            zoneControl.IsShowAllPoints = true;
            SetDisplayPointButtonStates();

        }
        #endregion

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        private void miChangeDeviceType_Click(object sender, RoutedEventArgs e)
        {
			// Registry key names are not case-sensitive, so this opens HKCU\Software for writing.
			// CreateSubKey opens CYVALIX if it already exists.
			RegistryKey keyRoot=Registry.CurrentUser.OpenSubKey("SoftWare",true);
            RegistryKey keyYB = keyRoot.CreateSubKey("CYVALIX");
            // On confirmation, the user data are reloaded for the chosen model, the views and
            // tools are rebuilt, and ps.ModelNumber is written to the ModelNumber value. The later
            // steps read ps.ModelNumber, not the combo box. Both registry keys are closed whether
            // or not the dialog was confirmed.
            StartWindow sw = new StartWindow(false, ps.ModelNumber);
            if (sw.ShowDialog().Value)
            {
                InitUserData(sw.cmbModelNumbers.SelectedValue.ToString());
                InitSmallViewsOptionsView();
                ChangeMainUI(ps.ModelNumber);
                SetMainView();
                UpdateViews();
				
                InitTools();
				keyYB.SetValue("ModelNumber",ps.ModelNumber,RegistryValueKind.String);
            }
            keyRoot.Close();
			keyYB.Close();
        }

        private void miDisplayStartWin_Click(object sender, RoutedEventArgs e)
        {
            // Flips the menu check itself, mirrors it into App.DisplayStartWin and saves it as
            // StartPage.
            miDisplayStartWin.IsChecked = !miDisplayStartWin.IsChecked;
            App.DisplayStartWin = miDisplayStartWin.IsChecked;

            RegistryKey keyRoot = Registry.CurrentUser.OpenSubKey("SoftWare", true);
            RegistryKey keyYB = keyRoot.CreateSubKey("CYVALIX");
            // SetValue with a bool and no value kind stores its text, True or False, as a string
            // value.
            keyYB.SetValue("StartPage",miDisplayStartWin.IsChecked);
            keyRoot.Close();
            keyYB.Close();
            
        }
    }
}
