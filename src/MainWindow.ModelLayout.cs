/*
 * Sets which controls in the main window are enabled, visible or relabelled, based on
 * connection/operation mode fields and on the device model string. InitToolsCS maps the single
 * mode field cmdMode to button states. InitToolsCR makes three passes: cmdMode232 drives the
 * serial-side scan buttons, cmdMode drives the front-port and calibration buttons, and the last
 * pass needs both. ChangeMainUI shows or hides panels, tree items and file menu items for a model
 * string, and BtnStart_Click resets package statistics and switches to mode 50. In every mapping,
 * a control a branch does not name keeps whatever state an earlier call gave it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Microsoft.Win32;

using CaltaRix.Models;
using CaltaRix.Utility;

namespace CaltaRix
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Maps cmdMode to the enabled state of connection, scan, diagnosis and calibration
        /// controls, plus the status bar text and scan-profile caption. Each value set is absolute
        /// rather than toggled, so calling it twice with the same mode gives the same result. Mode
        /// 43 leaves everything as it was. Any value without its own branch falls into the final
        /// disable-all branch.
        /// </summary>
        private void InitToolsCS()
        {
            // Any cmdMode below 2 (0, 1 or negative) is the disconnected state: among the listed
            // controls only Connect is usable.
            if (cmdMode < 2)
            {
                this.btnConnect.IsEnabled = true;
                this.btnDisconnect.IsEnabled = false;
                this.btnUpload.IsEnabled = false;

                this.btnDownLoad.IsEnabled = false;
                
                this.btnScanProfile.IsEnabled = false;
                // The caption is put back to the scan-profile text because mode 30 replaces it
                // with the stop-scan text; without this, a disconnect during a scan would leave
                // the wrong label.
                this.btnScanProfile.Content = "扫描轮廓";
                this.sbiState.Content = "未连接";

                // Diagnosis and every calibration action need a connection, so all are disabled
                // here, including btnReadFpgaInfo, which no other branch of this method touches.
                this.btnStartDiagnose.IsEnabled = false;
                this.btnStopDiagnose.IsEnabled = false;
                this.btnStartTest.IsEnabled = false;
                this.btnAngCalibrate.IsEnabled = false;
                this.btnDisCalibrate.IsEnabled = false;
                this.btnReadCalibratePars.IsEnabled = false;
                this.btnWriteCalibratePars.IsEnabled = false;
                this.btnRestoreDefault.IsEnabled = false;
                this.btnCalibrate.IsEnabled = false;
                this.btnLineTest.IsEnabled = false;
                this.btnHeighReflectCalibrate.IsEnabled = false;
                this.btnReadFpgaInfo.IsEnabled = false;
            }
            else if (cmdMode == 2)
            {
                // Mode 2 is the connected idle state: connection-dependent actions open up and
                // Connect closes so it cannot be pressed twice.
                this.btnConnect.IsEnabled = false;
                this.btnDisconnect.IsEnabled = true;
                this.btnUpload.IsEnabled = true;
                this.btnDownLoad.IsEnabled = true;
                this.btnScanProfile.IsEnabled = true;
                this.btnScanProfile.Content = "扫描轮廓";
                this.sbiState.Content = "已连接";
                
                this.btnStartDiagnose.IsEnabled = true;
                this.btnStopDiagnose.IsEnabled = true;
                this.btnStartTest.IsEnabled = false;          // 测试需要以太网扫描数据
                this.btnAngCalibrate.IsEnabled = true;
                this.btnDisCalibrate.IsEnabled = true;
                this.btnReadCalibratePars.IsEnabled = true;
                this.btnWriteCalibratePars.IsEnabled = true;
                // Restore-default stays disabled even when connected in this method, whereas the
                // cmdMode 2 branch of InitToolsCR enables it.
                this.btnRestoreDefault.IsEnabled = false;
                this.btnCalibrate.IsEnabled = true;
                this.btnLineTest.IsEnabled = true;
                this.btnHeighReflectCalibrate.IsEnabled = false;  // 强度校准需要232串口
                // btnReadBaseInfo is switched off while connected; the disconnected branch above
                // does not touch it, so there it keeps its previous state.
                this.btnReadBaseInfo.IsEnabled = false;
            }
            else if(cmdMode == 30)
            {
                // Mode 30 is a profile scan in progress. IsEnabled of btnScanProfile is not
                // changed here, so it keeps the value the connected branch gave it and serves as
                // the stop control with the swapped caption.
                this.btnConnect.IsEnabled = false;
                this.btnDisconnect.IsEnabled = false;
                this.btnUpload.IsEnabled = false;
                this.btnDownLoad.IsEnabled = false;
                this.btnStart.IsEnabled = false;
                this.btnStop.IsEnabled = false;
                this.btnScanProfile.Content = "停止扫描";
                
                this.btnStartDiagnose.IsEnabled = false;
                this.btnStopDiagnose.IsEnabled = false;
                this.btnStartTest.IsEnabled = false;
                this.btnAngCalibrate.IsEnabled = false;
                this.btnDisCalibrate.IsEnabled = false;
                this.btnReadCalibratePars.IsEnabled = false;
                this.btnWriteCalibratePars.IsEnabled = false;
                this.btnRestoreDefault.IsEnabled = false;
                this.btnCalibrate.IsEnabled = false;
                this.btnLineTest.IsEnabled = false;
                this.btnHeighReflectCalibrate.IsEnabled = false;
                this.btnWrtieSN.IsEnabled = false;
                this.btnReadBaseInfo.IsEnabled = false;
                this.tbPrecisionTest.IsEnabled = false;

            }
            else if(cmdMode == 35||cmdMode == 36)
            {
                // Modes 35 and 36 share one layout in which btnStopDiagnose is the only listed
                // control left enabled, so the running diagnosis can be ended but nothing new
                // started. btnScanProfile and the status text are left untouched.
                this.btnConnect.IsEnabled = false;
                this.btnDisconnect.IsEnabled = false;
                this.btnUpload.IsEnabled = false;
                this.btnDownLoad.IsEnabled = false;
                this.btnStart.IsEnabled = false;
                this.btnStop.IsEnabled = false;
                
                this.btnStartDiagnose.IsEnabled = false;
                this.btnStopDiagnose.IsEnabled = true;
                this.btnStartTest.IsEnabled = false;
                this.btnAngCalibrate.IsEnabled = false;
                this.btnDisCalibrate.IsEnabled = false;
                this.btnReadCalibratePars.IsEnabled = false;
                this.btnWriteCalibratePars.IsEnabled = false;
                this.btnRestoreDefault.IsEnabled = false;
                this.btnCalibrate.IsEnabled = false;
                this.btnLineTest.IsEnabled = false;
                this.btnHeighReflectCalibrate.IsEnabled = false;
                this.btnWrtieSN.IsEnabled = false;
                this.btnReadBaseInfo.IsEnabled = false;
                this.tbPrecisionTest.IsEnabled = false;
            }
            else if(cmdMode == 42)
            {
                // Mode 42 restores a disconnected-looking layout with Connect enabled and the
                // disconnected status text. Unlike the branch for modes below 2, it does not touch
                // the scan-profile or diagnose buttons, which keep their earlier state.
                this.btnConnect.IsEnabled = true;
                this.btnDisconnect.IsEnabled = false;
                this.btnUpload.IsEnabled = false;
                this.btnDownLoad.IsEnabled = false;
                this.btnStart.IsEnabled = false;
                this.btnStop.IsEnabled = false;
                this.sbiState.Content = "未连接";
                
                this.btnStartTest.IsEnabled = false;
                this.btnAngCalibrate.IsEnabled = false;
                this.btnDisCalibrate.IsEnabled = false;
                this.btnReadCalibratePars.IsEnabled = false;
                this.btnWriteCalibratePars.IsEnabled = false;
                this.btnRestoreDefault.IsEnabled = false;
                this.btnCalibrate.IsEnabled = false;
                this.btnLineTest.IsEnabled = false;
                this.btnHeighReflectCalibrate.IsEnabled = false;
            }
            else if(cmdMode == 43)
            {
                // Mode 43 returns before any assignment, so every control keeps its current state;
                // without this branch the final else would disable them all.
                return;
            }
            else if (cmdMode == 50)
            {
                // Mode 50, the value BtnStart_Click assigns, leaves btnStop as the only listed
                // control that can be pressed.
                this.btnConnect.IsEnabled = false;
                this.btnDisconnect.IsEnabled = false;
                this.btnUpload.IsEnabled = false;
                this.btnDownLoad.IsEnabled = false;
                this.btnStart.IsEnabled = false;
                this.btnStop.IsEnabled = true;
                this.btnScanProfile.IsEnabled = false;
                
                this.btnStartDiagnose.IsEnabled = false;
                this.btnStopDiagnose.IsEnabled = false;
                this.btnStartTest.IsEnabled = false;
                this.btnAngCalibrate.IsEnabled = false;
                this.btnDisCalibrate.IsEnabled = false;
                this.btnReadCalibratePars.IsEnabled = false;
                this.btnWriteCalibratePars.IsEnabled = false;
                this.btnRestoreDefault.IsEnabled = false;
                this.btnCalibrate.IsEnabled = false;
                this.btnLineTest.IsEnabled = false;
                this.btnHeighReflectCalibrate.IsEnabled = false;
                this.btnWrtieSN.IsEnabled = false;
                this.btnReadBaseInfo.IsEnabled = false;
                this.tbPrecisionTest.IsEnabled = false;
            }
            else
            {
                // Catch-all for any other mode, for example 3 or 40: listed controls are disabled,
                // but the status text and scan-profile caption are not changed.
                this.btnConnect.IsEnabled = false;
                this.btnDisconnect.IsEnabled = false;
                this.btnUpload.IsEnabled = false;
                this.btnDownLoad.IsEnabled = false;
                this.btnScanProfile.IsEnabled = false;
                
                this.btnStartDiagnose.IsEnabled = false;
                this.btnStopDiagnose.IsEnabled = false;
                this.btnStartTest.IsEnabled = false;
                this.btnAngCalibrate.IsEnabled = false;
                this.btnDisCalibrate.IsEnabled = false;
                this.btnReadCalibratePars.IsEnabled = false;
                this.btnWriteCalibratePars.IsEnabled = false;
                this.btnRestoreDefault.IsEnabled = false;
                this.btnCalibrate.IsEnabled = false;
                this.btnLineTest.IsEnabled = false;
                this.btnHeighReflectCalibrate.IsEnabled = false;


            }
        }

        /// <summary>
        /// Three independent passes in fixed order: cmdMode232 sets the serial-side buttons,
        /// cmdMode sets the front-port and calibration buttons, and a final check sets
        /// btnHeighReflectCalibrate. Because the last pass runs after the other two, its value for
        /// that button is the one that remains. Example: cmdMode232 = 2 and cmdMode = 1 leaves it
        /// disabled.
        /// </summary>
        private void InitToolsCR()
        {
            // cmdMode232 below 2 is the disconnected serial state: only Connect is enabled and
            // every scan, test and info button is off.
            if (cmdMode232 < 2)
            {
                this.btnConnect.IsEnabled = true;
                this.btnDisconnect.IsEnabled = false;
                this.btnUpload.IsEnabled = false;
                this.btnDownLoad.IsEnabled = false;
                this.btnStart.IsEnabled = false;
                this.btnStop.IsEnabled = false;
                // The status bar text is written only in the cmdMode232 pass; the cmdMode pass
                // below never sets it, so the text follows the serial side alone.
                this.sbiState.Content = "未连接";
                this.btnStartTest.IsEnabled = false;
                this.btnSingleDistScan.IsEnabled = false;
                this.btnSingleDistIntensityScan.IsEnabled = false;
                this.btnRepeatDistScan.IsEnabled = false;
                this.btnRepeatDistIntensityScan.IsEnabled = false;
                this.btnWrtieSN.IsEnabled = false;
                this.btnReadBaseInfo.IsEnabled = false;
                this.btnReadFpgaInfo.IsEnabled = false;
            }
            else if (cmdMode232 == 2)
            {
                // cmdMode232 2 is serial-connected idle: all scan modes, test, start and stop
                // become available.
                this.btnConnect.IsEnabled = false;
                this.btnDisconnect.IsEnabled = true;
                this.btnUpload.IsEnabled = true;
                this.btnDownLoad.IsEnabled = true;
                this.btnStart.IsEnabled = true;
                this.btnStop.IsEnabled = true;
                this.sbiState.Content = "已连接";
                this.btnStartTest.IsEnabled = true;
                this.btnSingleDistScan.IsEnabled = true;   
                this.btnSingleDistIntensityScan.IsEnabled = true;
                this.btnRepeatDistScan.IsEnabled = true;
                // Both repeat-scan captions are reset because modes 42 and 43 turn one of them
                // into a stop label. Returning to mode 2 therefore always shows the start captions
                // again.
                this.btnRepeatDistScan.Content = "连续距离扫描";
                this.btnRepeatDistIntensityScan.IsEnabled = true;
                this.btnRepeatDistIntensityScan.Content = "连续距离回波";
                this.btnReadBaseInfo.IsEnabled = false;
                this.btnReadFpgaInfo.IsEnabled = false;
            }
            else if (cmdMode232 == 42)
            {
                // cmdMode232 42 is continuous distance scanning. The same btnRepeatDistScan stays
                // enabled with a stop caption, so one button both starts and stops; every other
                // scan button is off to prevent a second stream.
                this.btnConnect.IsEnabled = false;
                this.btnDisconnect.IsEnabled = false;
                this.btnUpload.IsEnabled = false;
                this.btnDownLoad.IsEnabled = false;
                this.btnStart.IsEnabled = false;
                this.btnStop.IsEnabled = false;
                this.sbiState.Content = "未连接";
                this.btnStartTest.IsEnabled = false;
                this.btnSingleDistScan.IsEnabled = false;
                this.btnSingleDistIntensityScan.IsEnabled = false;
                this.btnRepeatDistScan.IsEnabled = true;
                this.btnRepeatDistScan.Content = "停止";
                this.btnRepeatDistIntensityScan.IsEnabled = false;
            }
            else if (cmdMode232 == 43)
            {
                // cmdMode232 43 mirrors mode 42 for the distance-plus-intensity stream:
                // btnRepeatDistIntensityScan alone stays enabled, relabelled to stop.
                this.btnConnect.IsEnabled = false;
                this.btnDisconnect.IsEnabled = false;
                this.btnUpload.IsEnabled = false;
                this.btnDownLoad.IsEnabled = false;
                this.btnStart.IsEnabled = false;
                this.btnStop.IsEnabled = false;
                this.sbiState.Content = "未连接";
                this.btnStartTest.IsEnabled = false;
                this.btnSingleDistScan.IsEnabled = false;
                this.btnSingleDistIntensityScan.IsEnabled = false;
                this.btnRepeatDistScan.IsEnabled = false;
                this.btnRepeatDistIntensityScan.IsEnabled = true;
                this.btnRepeatDistIntensityScan.Content = "停止";
            }
            else if(cmdMode232 == 50)
            {
                // cmdMode232 50 leaves only Stop enabled and shows the connected text. The single
                // and repeat scan buttons are not touched, so they keep whatever state they had.
                this.btnConnect.IsEnabled = false;
                this.btnDisconnect.IsEnabled = false;
                this.btnUpload.IsEnabled = false;
                this.btnDownLoad.IsEnabled = false;
                this.btnStart.IsEnabled = false;
                this.btnStop.IsEnabled = true;
                this.sbiState.Content = "已连接";
                this.btnStartTest.IsEnabled = false;
            }
            else
            {
                // Any other cmdMode232 value disables the listed connection and test buttons while
                // still showing the connected status text.
                this.btnConnect.IsEnabled = false;
                this.btnDisconnect.IsEnabled = false;
                this.btnUpload.IsEnabled = false;
                this.btnDownLoad.IsEnabled = false;
                this.btnStart.IsEnabled = false;
                this.btnStop.IsEnabled = false;
                this.sbiState.Content = "已连接";
                this.btnStartTest.IsEnabled = false;
            }

            // The second pass reads cmdMode rather than cmdMode232 and controls only the
            // front-port connection and the calibration, serial-number and precision-test
            // controls.
            if (cmdMode < 2)
            {
                this.btnConnectFront.IsEnabled = true;
                this.btnDisconnectFront.IsEnabled = false;
                this.btnStartFront.IsEnabled = false;
                this.btnStopFront.IsEnabled = false;
                this.btnAngCalibrate.IsEnabled = false;
                this.btnDisCalibrate.IsEnabled = false;
                this.btnReadCalibratePars.IsEnabled = false;
                this.btnWriteCalibratePars.IsEnabled = false;
                this.btnRestoreDefault.IsEnabled = false;
                this.btnCalibrate.IsEnabled = false;
                this.btnLineTest.IsEnabled = false;
                this.btnWrtieSN.IsEnabled = false;
                this.btnReadBaseInfo.IsEnabled = false;
                this.tbPrecisionTest.IsEnabled = false;
            }
            else if (cmdMode == 2)
            {
                // cmdMode 2 enables every front-port and calibration action. This includes
                // restore-default, serial-number writing and the precision-test box, which stay
                // disabled in all InitToolsCS branches.
                this.btnConnectFront.IsEnabled = false;
                this.btnDisconnectFront.IsEnabled = true;
                this.btnStartFront.IsEnabled = true;
                this.btnStopFront.IsEnabled = true;
                this.btnAngCalibrate.IsEnabled = true;
                this.btnDisCalibrate.IsEnabled = true;
                this.btnReadCalibratePars.IsEnabled = true;
                this.btnWriteCalibratePars.IsEnabled = true;
                this.btnRestoreDefault.IsEnabled = true;
                this.btnCalibrate.IsEnabled = true;
                this.btnLineTest.IsEnabled = true;
                this.btnWrtieSN.IsEnabled = true;
                this.btnReadBaseInfo.IsEnabled = true;
                this.tbPrecisionTest.IsEnabled = true;
            }
            else
            {
                // Every other cmdMode, including 50 set by BtnStart_Click, leaves btnStopFront as
                // the only enabled control in this group, so a running front-port operation can
                // still be stopped.
                this.btnConnectFront.IsEnabled = false;
                this.btnDisconnectFront.IsEnabled = false;
                this.btnStartFront.IsEnabled = false;
                this.btnStopFront.IsEnabled = true;
                this.btnAngCalibrate.IsEnabled = false;
                this.btnDisCalibrate.IsEnabled = false;
                this.btnReadCalibratePars.IsEnabled = false;
                this.btnWriteCalibratePars.IsEnabled = false;
                this.btnRestoreDefault.IsEnabled = false;
                this.btnCalibrate.IsEnabled = false;
                this.btnLineTest.IsEnabled = false;
                this.btnWrtieSN.IsEnabled = false;
                this.btnReadBaseInfo.IsEnabled = false;
                this.tbPrecisionTest.IsEnabled = false;
                this.btnLineTest.IsEnabled = false;
            }

            // Reflectivity calibration needs both links connected: it is enabled only when
            // cmdMode232 and cmdMode are both 2.
            if (cmdMode232 == 2 && cmdMode == 2)
            {
                this.btnHeighReflectCalibrate.IsEnabled = true;
            }
            else
            {
                this.btnHeighReflectCalibrate.IsEnabled = false;
            }
        }
        /// <summary>
        /// Shows or hides settings groups, scan buttons, tree items and file menu items by exact,
        /// case-sensitive string comparison against fixed model strings. A string that matches no
        /// branch changes no visibility and still reaches the final selection step.
        /// Visibility.Hidden, used throughout, keeps the element's layout space in WPF, so the
        /// window layout does not shift between models.
        /// </summary>
        private void ChangeMainUI(string modelNumber)
        {
                // First group: work mode, scan time, communication mode, zone groups, diagnosis
                // and the file menu items are hidden, while angle resolution, start/stop and the
                // scan and data-handling views are shown. The trail and front-jump optimisation
                // groups are hidden here and in every other branch.
                if ((modelNumber == "YB27-15CE") || (modelNumber == "YB27-25CE") || (modelNumber == "YB27-40CE"))
                {
                    this.gbWorkMode.Visibility = Visibility.Hidden;
                    this.gbScanTime.Visibility = Visibility.Hidden;
                    this.cmbCmuModes.Visibility = Visibility.Hidden;
                    this.gbScanScope.Visibility = Visibility.Hidden;
                    this.spBaudrate.Visibility = Visibility.Hidden;
                    this.spAngleResolution.Visibility = Visibility.Visible;
                    this.gbTrailOptizeLevel.Visibility = Visibility.Hidden;
                    this.gbFrontJumpOptizeLevel.Visibility = Visibility.Hidden;
                    this.btnSingleDistScan.Visibility = Visibility.Hidden;
                    this.btnSingleDistIntensityScan.Visibility = Visibility.Hidden;
                    this.btnRepeatDistScan.Visibility = Visibility.Hidden;
                    this.btnRepeatDistIntensityScan.Visibility = Visibility.Hidden;
                    this.btnStart.Visibility = Visibility.Visible;
                    this.btnStop.Visibility = Visibility.Visible;
                    // tviDataHandle is set in this branch but not in either group that shows
                    // cmbCmuModes. For those groups it keeps the visibility left by the previous
                    // call.
                    this.tviDataHandle.Visibility = Visibility.Visible;
                    this.tviZoneGroupActivate.Visibility = Visibility.Hidden;
                    this.tviZoneGroupSet.Visibility = Visibility.Hidden;
                    this.tviScanView.Visibility = Visibility.Visible;
                    this.tviFrontPort.Visibility = Visibility.Hidden;
                    this.tviDiagonis.Visibility = Visibility.Hidden;
                    this.miNew.Visibility = Visibility.Hidden;
                    this.miOpen.Visibility = Visibility.Hidden;
                    this.miSave.Visibility = Visibility.Hidden;
                    this.miSaveAs.Visibility = Visibility.Hidden;
                }
                else if (modelNumber == "YB27-15CD" || modelNumber == "YB27-25CD")
                {
                    // Second group: work mode, scan time and the communication mode combo are
                    // shown, along with zone group activation and setup, diagnosis and the file
                    // menu items.
                    this.gbWorkMode.Visibility = Visibility.Visible;
                    this.gbScanTime.Visibility = Visibility.Visible;
                    this.cmbCmuModes.Visibility = Visibility.Visible;
                    // The combo is shown together with its selection taken from the cmuMode field,
                    // so the displayed mode matches the stored one each time this group is
                    // applied.
                    this.cmbCmuModes.SelectedIndex = this.cmuMode;
                    this.gbScanScope.Visibility = Visibility.Hidden;
                    this.spBaudrate.Visibility = Visibility.Hidden;
                    this.spAngleResolution.Visibility = Visibility.Hidden;
                    this.gbTrailOptizeLevel.Visibility = Visibility.Hidden;
                    this.gbFrontJumpOptizeLevel.Visibility = Visibility.Hidden;
                    this.btnSingleDistScan.Visibility = Visibility.Hidden;
                    this.btnSingleDistIntensityScan.Visibility = Visibility.Hidden;
                    this.btnRepeatDistScan.Visibility = Visibility.Hidden;
                    this.btnRepeatDistIntensityScan.Visibility = Visibility.Hidden;
                    this.btnStart.Visibility = Visibility.Visible;
                    this.btnStop.Visibility = Visibility.Visible;
                    this.tviZoneGroupActivate.Visibility = Visibility.Visible;
                    this.tviZoneGroupSet.Visibility = Visibility.Visible;
                    this.tviScanView.Visibility = Visibility.Visible;
                    this.tviFrontPort.Visibility = Visibility.Hidden;
                    this.tviDiagonis.Visibility = Visibility.Visible;
                    this.miNew.Visibility = Visibility.Visible;
                    this.miOpen.Visibility = Visibility.Visible;
                    this.miSave.Visibility = Visibility.Visible;
                    this.miSaveAs.Visibility = Visibility.Visible;
                }
                else if (modelNumber == "YB27-15CS" || modelNumber == "YB27-25CS")
                {
                    // Third group: like the second, but the communication mode combo, the scan
                    // view and the data-handling item are hidden.
                    this.gbWorkMode.Visibility = Visibility.Visible;
                    this.gbScanTime.Visibility = Visibility.Visible;
                    this.cmbCmuModes.Visibility = Visibility.Hidden;
                    this.gbScanScope.Visibility = Visibility.Hidden;
                    this.spBaudrate.Visibility = Visibility.Hidden;
                    this.spAngleResolution.Visibility = Visibility.Hidden;
                    this.gbTrailOptizeLevel.Visibility = Visibility.Hidden;
                    this.gbFrontJumpOptizeLevel.Visibility = Visibility.Hidden;
                    this.btnSingleDistScan.Visibility = Visibility.Hidden;
                    this.btnSingleDistIntensityScan.Visibility = Visibility.Hidden;
                    this.btnRepeatDistScan.Visibility = Visibility.Hidden;
                    this.btnRepeatDistIntensityScan.Visibility = Visibility.Hidden;
                    this.btnStart.Visibility = Visibility.Visible;
                    this.btnStop.Visibility = Visibility.Visible;
                    this.tviDataHandle.Visibility = Visibility.Hidden;
                    this.tviZoneGroupActivate.Visibility = Visibility.Visible;
                    this.tviZoneGroupSet.Visibility = Visibility.Visible;
                    this.tviScanView.Visibility = Visibility.Hidden;
                    this.tviFrontPort.Visibility = Visibility.Hidden;
                    this.tviDiagonis.Visibility = Visibility.Visible;
                    this.miNew.Visibility = Visibility.Visible;
                    this.miOpen.Visibility = Visibility.Visible;
                    this.miSave.Visibility = Visibility.Visible;
                    this.miSaveAs.Visibility = Visibility.Visible;
                }
                else if (modelNumber == "YB27-15CR" || modelNumber == "YB27-25CR")
                {
                    // Fourth group: the only branch that shows the scan-scope group, baud rate,
                    // front-port tree item and the four single/repeat scan buttons. These are the
                    // buttons InitToolsCR enables, and Start/Stop are hidden in their place.
                    this.gbWorkMode.Visibility = Visibility.Hidden;
                    this.gbScanTime.Visibility = Visibility.Hidden;
                    this.cmbCmuModes.Visibility = Visibility.Hidden;
                    this.gbScanScope.Visibility = Visibility.Visible;
                    this.spBaudrate.Visibility = Visibility.Visible;
                    this.spAngleResolution.Visibility = Visibility.Visible;
                    this.gbTrailOptizeLevel.Visibility = Visibility.Hidden;
                    this.gbFrontJumpOptizeLevel.Visibility = Visibility.Hidden;
                    this.btnSingleDistScan.Visibility = Visibility.Visible;
                    this.btnSingleDistIntensityScan.Visibility = Visibility.Visible;
                    this.btnRepeatDistScan.Visibility = Visibility.Visible;
                    this.btnRepeatDistIntensityScan.Visibility = Visibility.Visible;
                    this.btnStart.Visibility = Visibility.Hidden;
                    this.btnStop.Visibility = Visibility.Hidden;
                    this.tviZoneGroupActivate.Visibility = Visibility.Hidden;
                    this.tviZoneGroupSet.Visibility = Visibility.Hidden;
                    this.tviScanView.Visibility = Visibility.Visible;
                    this.tviFrontPort.Visibility = Visibility.Visible;
                    this.tviDiagonis.Visibility = Visibility.Hidden;
                    this.miNew.Visibility = Visibility.Hidden;
                    this.miOpen.Visibility = Visibility.Hidden;
                    this.miSave.Visibility = Visibility.Hidden;
                    this.miSaveAs.Visibility = Visibility.Hidden;
                }
                else if ((modelNumber == "YB27-25HE") || (modelNumber == "YB27-35HE")||(modelNumber == "YB27-40HE"))
                {
                    // Same visibility set as the first group, applied to a different set of model
                    // strings.
                    this.gbWorkMode.Visibility = Visibility.Hidden;
                    this.gbScanTime.Visibility = Visibility.Hidden;
                    this.cmbCmuModes.Visibility = Visibility.Hidden;
                    this.gbScanScope.Visibility = Visibility.Hidden;
                    this.spBaudrate.Visibility = Visibility.Hidden;
                    this.spAngleResolution.Visibility = Visibility.Visible;
                    this.gbTrailOptizeLevel.Visibility = Visibility.Hidden;
                    this.gbFrontJumpOptizeLevel.Visibility = Visibility.Hidden;
                    this.btnSingleDistScan.Visibility = Visibility.Hidden;
                    this.btnSingleDistIntensityScan.Visibility = Visibility.Hidden;
                    this.btnRepeatDistScan.Visibility = Visibility.Hidden;
                    this.btnRepeatDistIntensityScan.Visibility = Visibility.Hidden;
                    this.btnStart.Visibility = Visibility.Visible;
                    this.btnStop.Visibility = Visibility.Visible;
                    this.tviDataHandle.Visibility = Visibility.Visible;
                    this.tviZoneGroupActivate.Visibility = Visibility.Hidden;
                    this.tviZoneGroupSet.Visibility = Visibility.Hidden;
                    this.tviScanView.Visibility = Visibility.Visible;
                    this.tviFrontPort.Visibility = Visibility.Hidden;
                    this.tviDiagonis.Visibility = Visibility.Hidden;
                    this.miNew.Visibility = Visibility.Hidden;
                    this.miOpen.Visibility = Visibility.Hidden;
                    this.miSave.Visibility = Visibility.Hidden;
                    this.miSaveAs.Visibility = Visibility.Hidden;
                }
                else if ((modelNumber == "YB27-25HD") || (modelNumber == "YB27-35HD") || (modelNumber == "YB27-40HD"))
                {
                    // Same as the second group except that angle resolution is shown; cmbCmuModes
                    // again takes its selection from cmuMode.
                    this.gbWorkMode.Visibility = Visibility.Visible;
                    this.gbScanTime.Visibility = Visibility.Visible;
                    this.cmbCmuModes.Visibility = Visibility.Visible;
                    this.cmbCmuModes.SelectedIndex = this.cmuMode;
                    this.gbScanScope.Visibility = Visibility.Hidden;
                    this.spBaudrate.Visibility = Visibility.Hidden;
                    this.spAngleResolution.Visibility = Visibility.Visible;
                    this.gbTrailOptizeLevel.Visibility = Visibility.Hidden;
                    this.gbFrontJumpOptizeLevel.Visibility = Visibility.Hidden;
                    this.btnSingleDistScan.Visibility = Visibility.Hidden;
                    this.btnSingleDistIntensityScan.Visibility = Visibility.Hidden;
                    this.btnRepeatDistScan.Visibility = Visibility.Hidden;
                    this.btnRepeatDistIntensityScan.Visibility = Visibility.Hidden;
                    this.btnStart.Visibility = Visibility.Visible;
                    this.btnStop.Visibility = Visibility.Visible;
                    this.tviZoneGroupActivate.Visibility = Visibility.Visible;
                    this.tviZoneGroupSet.Visibility = Visibility.Visible;
                    this.tviScanView.Visibility = Visibility.Visible;
                    this.tviFrontPort.Visibility = Visibility.Hidden;
                    this.tviDiagonis.Visibility = Visibility.Visible;
                    this.miNew.Visibility = Visibility.Visible;
                    this.miOpen.Visibility = Visibility.Visible;
                    this.miSave.Visibility = Visibility.Visible;
                    this.miSaveAs.Visibility = Visibility.Visible;
                }
                else if ((modelNumber == "YB27-25HS") || (modelNumber == "YB27-35HS")|| (modelNumber == "YB27-40HS"))
                {
                    // Same visibility set as the third group, applied to a different set of model
                    // strings.
                    this.gbWorkMode.Visibility = Visibility.Visible;
                    this.gbScanTime.Visibility = Visibility.Visible;
                    this.cmbCmuModes.Visibility = Visibility.Hidden;
                    this.gbScanScope.Visibility = Visibility.Hidden;
                    this.spBaudrate.Visibility = Visibility.Hidden;
                    this.spAngleResolution.Visibility = Visibility.Hidden;
                    this.gbTrailOptizeLevel.Visibility = Visibility.Hidden;
                    this.gbFrontJumpOptizeLevel.Visibility = Visibility.Hidden;
                    this.btnSingleDistScan.Visibility = Visibility.Hidden;
                    this.btnSingleDistIntensityScan.Visibility = Visibility.Hidden;
                    this.btnRepeatDistScan.Visibility = Visibility.Hidden;
                    this.btnRepeatDistIntensityScan.Visibility = Visibility.Hidden;
                    this.btnStart.Visibility = Visibility.Visible;
                    this.btnStop.Visibility = Visibility.Visible;
                    this.tviDataHandle.Visibility = Visibility.Hidden;
                    this.tviZoneGroupActivate.Visibility = Visibility.Visible;
                    this.tviZoneGroupSet.Visibility = Visibility.Visible;
                    this.tviScanView.Visibility = Visibility.Hidden;
                    this.tviFrontPort.Visibility = Visibility.Hidden;
                    this.tviDiagonis.Visibility = Visibility.Visible;
                    this.miNew.Visibility = Visibility.Visible;
                    this.miOpen.Visibility = Visibility.Visible;
                    this.miSave.Visibility = Visibility.Visible;
                    this.miSaveAs.Visibility = Visibility.Visible;
                }
            // Runs after whichever branch matched, or none, and moves the tree selection to
            // tviBasePar. This method never changes that item's visibility, so the selection does
            // not stay on an item a branch just hid.
            tviBasePar.IsSelected = true;
        }

        private void tbControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        /// <summary>
        /// Starts a run: counts of received, lost and timed-out packages go to 0, and the current
        /// package number is reset. The last package number and time stamp go to -1, distinct from
        /// the 0 used for counts. All of this happens before the mode changes, so the new run's
        /// statistics start fresh.
        /// </summary>
        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            this.recvPkgCount = 0;
            this.curPkgNumber = 0;
            this.lastPkgNumber = -1;
            this.lastTimeStamp = -1;
            this.lostPkgCount = 0;
            this.overTimeCount = 0;
            // stopScan is cleared before the mode switch so the new run is not stopped by a flag
            // left set from the previous one.
            this.stopScan = false;
            // cmdMode is assigned before InitTools is called, so the button refresh sees mode 50.
            // In both InitToolsCS and InitToolsCR that value leaves a stop button enabled.
            this.cmdMode = 50;
            InitTools();
        }

        /// <summary>
        /// Applies the typed rotation angle to scanCanvas. Valid text is normalised through
        /// MathHelper.NormolizeAngle before use, and text that Double.Parse rejects is replaced by
        /// the canvas's current angle.
        /// </summary>
        private void TbRotateAngle_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Double.Parse uses the current culture's number format and throws on text it
                // cannot read, which sends control to the catch block.
                double angle = Double.Parse(this.tbRotateAngle.Text);
                angle = MathHelper.NormolizeAngle(angle);
                // The handler can run while scanCanvas is still null. In that case valid text is
                // not applied, and invalid text is not reverted either.
                if (this.scanCanvas != null)
                {
                    // The property is assigned only when the value differs, so typing a value
                    // equal to the current angle after normalisation causes no update on the
                    // canvas.
                    if (this.scanCanvas.RotateAngle != angle)
                    {
                        this.scanCanvas.RotateAngle = angle;
                    }
                }
            }
            catch
            {
                if (this.scanCanvas != null)
                {
                    // Writing Text from inside its own TextChanged handler raises the event again.
                    // That second pass parses the restored angle text instead of the rejected
                    // input.
                    this.tbRotateAngle.Text = scanCanvas.RotateAngle.ToString();
                }
            }
        }
    }
}
