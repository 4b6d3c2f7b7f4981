/*
 * Handlers that configure, read and write the device and run calibration. They cover the
 * resolution choices offered for a model and motor speed, uploading and downloading configuration,
 * disconnecting, digit-only input, the cursor readout over the scan canvas, measurement and
 * calibration buttons, and locating the centre of a target region in a scan. Most device actions
 * set cmdMode, or cmdMode232 on XR models, and then call a read or write routine, with the model
 * flags on ps choosing which routine is used. A download on the general path runs a progress
 * dialog through a worker thread. That thread and the UI thread share the done, usbOut,
 * progressWinShowed, displayInfo, progressValue and downResult fields, so these must be reset
 * before each run.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CaltaRix.Models;
using CaltaRix.Utility;

namespace CaltaRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rebuilds angleResolutuions from the model flags on ps and the Id of the chosen motor
        /// speed entry. CX is tested before HE, so a ps that reports both uses the CX table. Every
        /// branch adds at least one entry, so the list is never empty afterwards, which
        /// VerifyAngleResolutionPar depends on. Each list is built in ascending order and ends at
        /// its largest value. For example, a CX model with Id 7 gets 7, 8 and 9.
        /// </summary>
        private void AngleResolutionModify(MotorSpeedPar motorSpeedPar)
        {
            // Clearing first stops options from the previous speed staying in the list.
            angleResolutuions.Clear();
            if (ps.IsCXModel)
            {
                // On CX models a higher Id leaves a shorter list. Ids 1 to 3 give 4 to 9, Id 4
                // gives 5 to 9, Ids 5 and 6 give 6 to 9, and Id 8 leaves only 9. Any Id not listed
                // takes the 5 to 9 default.
                switch (motorSpeedPar.Id)
                {
                    case 1:
                    case 2:
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 3:
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 4:
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 5:
                    case 6:
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 7:
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 8:
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    default:
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                }
            }
            else if (ps.IsHEModel)
            {
                // HE models keep 3 to 9 for Ids 1 to 6 and for any unlisted Id. They drop 3 at Id
                // 7, and both 3 and 4 at Id 8.
                switch (motorSpeedPar.Id)
                {
                    case 1:
                    case 2:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 3:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 4:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 5:
                    case 6:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 7:
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 8:
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    default:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                }
            }
            else
            {
                // Every other model only gets values from the set 3, 4 and 7. Id 7 drops 3, and Id
                // 8 leaves 7 alone.
                switch (motorSpeedPar.Id)
                {
                    case 1:
                    case 2:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        break;
                    case 3:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        break;
                    case 4:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        break;
                    case 5:
                    case 6:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        break;
                    case 7:
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        break;
                    case 8:
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        break;
                    default:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the same kind of list, but keys on the numeric ps.MotorSpeed instead of a speed
        /// entry, so ps.MotorSpeed must be up to date before the call. Any speed not listed among
        /// 10, 15, 20, 25, 28, 30, 40 and 50 falls to the default row of its model. Like the other
        /// overload, every branch adds at least one entry.
        /// </summary>
        private void AngleResolutionModify()
        {
            angleResolutuions.Clear();
            if (ps.IsCXModel)
            {
                // On CX models, speeds 10, 15 and 25 give 5 to 9 and speed 20 gives 4 to 9. The
                // list shrinks to 6 to 9 at 28 or 30, to 7 to 9 at 40, and to 9 alone at 50.
                switch (ps.MotorSpeed)
                {
                    case 10:
                    case 15:
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 20:
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 25:
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 28:
                    case 30:
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 40:
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 50:
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    default:
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                }
            }
            else if (ps.IsHEModel)
            {
                // HE models offer 3 to 9 up to speed 30. Speed 40 drops 3, and speed 50 drops both
                // 3 and 4.
                switch (ps.MotorSpeed)
                {
                    case 10:
                    case 15:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 20:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 25:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 28:
                    case 30:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 40:
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    case 50:
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                    default:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(5));
                        angleResolutuions.Add(new AngleResolutionPar(6));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        angleResolutuions.Add(new AngleResolutionPar(8));
                        angleResolutuions.Add(new AngleResolutionPar(9));
                        break;
                }
            }
            else
            {
                // Other models offer 3, 4 and 7 up to speed 30, then 4 and 7 at speed 40, and 7
                // alone at 50.
                switch (ps.MotorSpeed)
                {
                    case 10:
                    case 15:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        break;
                    case 20:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        break;
                    case 25:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        break;
                    case 28:
                    case 30:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        break;
                    case 40:
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        break;
                    case 50:
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        break;
                    default:
                        angleResolutuions.Add(new AngleResolutionPar(3));
                        angleResolutuions.Add(new AngleResolutionPar(4));
                        angleResolutuions.Add(new AngleResolutionPar(7));
                        break;
                }
            }
        }

        /// <summary>
        /// Keeps the current resolution consistent with the list just built. If the id of
        /// ps.AngleResolution is not in the list, ps.AngleResolution is replaced by the value of
        /// the first entry. Call it only after an AngleResolutionModify overload, because reading
        /// index 0 of an empty list throws.
        /// </summary>
        private void VerifyAngleResolutionPar()
        {
            bool itemContains = false;
            AngleResolutionPar p;
            for (int index = 0; index < angleResolutuions.Count;index++ )
            {
                p= angleResolutuions[index];
                // Entries are matched by id, so the current value is converted with GetIdFromValue
                // on every pass instead of being compared directly.
                if (p.Id == AngleResolutionPar.GetIdFromValue(ps.AngleResolution))
                {
                    itemContains = true;
                    break;
                }
            }
            if (!itemContains)
            {
                // Because each list is built in ascending order, the fallback is the smallest
                // resolution value allowed for the current speed.
                ps.AngleResolution = angleResolutuions[0].Value;
            }
            // The combo box is set from the id, not the raw value. This runs whether or not the
            // fallback changed ps.AngleResolution.
            cmbAngleResolution.SelectedValue = AngleResolutionPar.GetIdFromValue(ps.AngleResolution);
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            // Only sets the stopScan flag; this handler does not halt anything itself.
            stopScan = true;
        }

        /// <summary>
        /// Reads parameters back from the device, with the path chosen by model. XE models use
        /// cmdMode with ReadDevicePars, XR models use the separate cmdMode232 with
        /// ReadDeviceParsBack, and all others use ReadCfgState. In each path the mode is stored
        /// before the read routine is called.
        /// </summary>
        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            if (ps.IsXEModel)
            {
                cmdMode = 5;
                ReadDevicePars();
            }
            else if (ps.IsXRModel)
            {
                cmdMode232 = 5;
                ReadDeviceParsBack();
            }
            else
            {
                cmdMode = 5;
                // serialPort is only touched when cmuMode is nonzero. Discarding pending input
                // keeps old bytes out of the reply to the read that follows.
                if (cmuMode != 0)
                {
                    serialPort.DiscardInBuffer();                                  //清空输入缓存区
                }
                ReadCfgState();
            }

        }

        /// <summary>
        /// Runs on the UI thread after ProgressFun posts it with BeginInvoke. It builds the
        /// progress dialog, hooks its Closed event and publishes the two delegates the worker
        /// calls. ShowDialog is modal, so this method does not return until the dialog closes.
        /// </summary>
        private void ShowProcessWin()
        {
            progressWindow = new ProgressWindow();
            progressWindow.RelatedWin = this;
            progressWindow.SetMaxValue(maxProgressValue);
            progressWindow.Closed+=new EventHandler(ProgressWin_Closed);
            // Both delegates are assigned before ShowDialog, because once the dialog is showing
            // ProgressFun starts invoking them.
            updateTitle = new Action<string>(progressWindow.UpdateTitle);
            updateValue = new Func<int, bool>(progressWindow.UpdateProgressValue);
            progressWindow.ShowDialog();

        }

        /// <summary>
        /// Chooses the result text in a fixed order: done, then usbOut, then cancel, then a
        /// communication error. A lost link during a cancel is therefore reported as a
        /// communication error. Only a cancel sets cmdMode back to 2. Whatever the outcome, the
        /// resolution and point count are reloaded from ps and the view is refreshed.
        /// </summary>
        private void ProgressWin_Closed(object sender, EventArgs e)
        {
            if (done)
                downResult = "下载完成！";
            else if (usbOut)
                downResult = "通信异常！";
            else if (progressWindow.Canceled)
            {
                cmdMode = 2;
                downResult = "下载已取消!";
            }
            else
            {
                downResult = "通信异常！";
            }
            angleResolution = ps.AngleResolution;
            // One point per resolution step across the 270 sweep, plus the point at the end of the
            // sweep.
            pointCount = (int)(270 / angleResolution + 1);
            UpdateScanView();
            InitTools();
        }

        /// <summary>
        /// Body of the worker thread started by btnDownLoad_Click. It posts ShowProcessWin with
        /// BeginInvoke instead of Invoke because that method blocks in ShowDialog; a synchronous
        /// call would hold this thread until the dialog closed.
        /// </summary>
        private void ProgressFun()
        {
            Action action = ShowProcessWin;
             this.Dispatcher.BeginInvoke(action);
            bool shouldContinue = true;
            // 100 ms pauses until the dialog has rendered, by which time ShowProcessWin has
            // assigned the updateTitle and updateValue delegates invoked below.
            while(!progressWinShowed)
            {
                Thread.Sleep(100);
            }
            // Each pass pushes displayInfo and progressValue to the dialog with synchronous Invoke
            // calls, with no pause between passes. The loop ends only when updateValue returns
            // false.
            while (shouldContinue)
            {
                  this.Dispatcher.Invoke(updateTitle,displayInfo);
                 shouldContinue = (bool)this.Dispatcher.Invoke(updateValue, progressValue);
            }
             // Shows downResult as it stands when the loop ends, marshalled to the UI thread like
             // the other dialog calls.
             Action act = delegate() { MessageBox.Show(downResult); };
             this.Dispatcher.Invoke(act);
        }

        /// <summary>
        /// Writes configuration to the device. XE and XR models write directly without a progress
        /// dialog. All other models build the configuration stream, reset the shared status flags,
        /// start the progress worker and then begin the write.
        /// </summary>
        private void btnDownLoad_Click(object sender, RoutedEventArgs e)
        {
            if (ps.IsXEModel)
            {
                cmdMode = 6;
                WriteDevicePars();
            }
            else if (ps.IsXRModel)
            {
                cmdMode232 = 6;
                WriteDeviceParsBack();
            }
            else
            {
                GenerateCfgStream();
                // These fields are reset before the worker starts because ProgressFun waits on
                // progressWinShowed, and ProgressWin_Closed reads done and usbOut to choose its
                // message. Values left over from an earlier download would end that wait early or
                // pick the wrong result text.
                done = false;
                usbOut = false;
                overtime = false;
                progressWinShowed = false;
                progresThread = new System.Threading.Thread(ProgressFun);
                progresThread.Start();
                // The first title and value the worker pushes to the dialog.
                displayInfo = "清空配置！";
                progressValue = 0;
                cmdMode = 6;
                if (cmuMode != 0)
                {
                    serialPort.DiscardInBuffer();                                  //清空输入缓存区
                }
                // The write starts only after cmdMode is 6 and the serial input has been cleared;
                // InitTools follows at once, without waiting for the write to finish.
                WriteCfgState(1);
                InitTools();
            }
        }

        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            // XS, XD and XE models disconnect through CommunicationConnect(2) with cmdMode 100.
            // Every other model only sets backBreak.
            if (ps.IsXSModel || ps.IsXDModel || ps.IsXEModel)
            {
                cmdMode = 100;
                CommunicationConnect(2);
            }
            else
            {
                backBreak = true;
            }
        }
        /// <summary>
        /// 角度偏移只能输入数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbRotateAngle_KeyDown(object sender, KeyEventArgs e)
        {
            // Lets through top-row and keypad digits, keypad decimal and minus, Backspace and
            // Delete. Any other key is marked handled, so the text box does not receive it.
            // Key.Subtract is the keypad minus, so the minus key on the main keyboard is blocked.
            if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Decimal || e.Key == Key.Back || e.Key == Key.Delete||e.Key==Key.Subtract||(e.Key>=Key.D0&&e.Key<=Key.D9))
            {
                e.Handled = false;
            }
            else
                e.Handled = true;
            return;
        }

        /// <summary>
        /// Shows what lies under the cursor. The screen position is converted to physical
        /// coordinates using the canvas origin, rotation and scale, then turned into an angle, a
        /// sample index and a radius. The index is used to look up that sample's intensity in
        /// ScanPointInfos.
        /// </summary>
        private void mainCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            double angleResolution = scanCanvas.AngleResolution;
            Point screenPos = e.GetPosition(scanCanvas);
            Point curPoint = MathHelper.ScreenPointToPhysicPoint(screenPos, scanCanvas.Origin, scanCanvas.RotateAngle, scanCanvas.Scale);
            // The same start offset of -45 is passed to both helpers, so the angle shown and the
            // index used share one origin.
            double angle = MathHelper.GetAngleOfPhysicPoint(curPoint, angleResolution, -45);
            int angleIndex = MathHelper.GetAngleIndex(angle, angleResolution, -45);
            // The radius is truncated to whole millimetres, while X and Y are rounded when
            // formatted.
            int r = (int)Math.Sqrt(curPoint.X * curPoint.X + curPoint.Y * curPoint.Y);
            // Caps the index at the last sample of the 270 sweep. At a resolution of 0.25 the cap
            // is 1080, so a cursor past the end of the sweep shows the intensity of the last
            // point. Only the upper end is capped.
            if (angleIndex > (int)(270 / angleResolution))
            {
                angleIndex = (int)(270 / angleResolution);
            }
            string info = string.Format("X:{0}mm,Y:{1}mm,R:{2}mm,θ:{3:F2}, S:{4}", Math.Round(curPoint.X), Math.Round(curPoint.Y), r, angle, scanCanvas.ScanPointInfos[angleIndex].Intensity);
            sbiInfo.Content = info;
        }

        /// <summary>
        /// Starts a measurement run. While bDoing is set, repeat clicks are ignored; this handler
        /// does not clear the flag. Every result box and image is emptied first, so old figures are
        /// not shown next to the new run.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (bDoing)
                return;
            bDoing = true;
            tb90MeanDistance.Text = "";
            tb90AbsDistanceDlt.Text = "";
            tb90MinDistance.Text = "";
            tb90MaxDistance.Text = "";
            tbMinMeanDlt.Text = "";
            tbMaxMeanDlt.Text = "";
            tb90EchoCount.Text = "";
            tb90EchoPercent.Text = "";
            tb270EchoCount.Text = "";
            tb270EchoPercent.Text = "";
            tbSetFreq.Text = "";
            tbMeasureFreq.Text = "";
            imgAbsDistaneResult.Source = null;
            imgRelDistaneResult.Source = null;
            img90Echo.Source = null;
            img270Echo.Source = null;
            imgFre.Source = null;
            string ip = curRadarInfo.IpInfo;
            int port = curRadarInfo.Port[0] * 256 + curRadarInfo.Port[1]; ;
            // Opens the driver at the address in curRadarInfo on the fixed port 2112 and starts
            // measurement data before cmdMode becomes 51.
            radarDriver.Open(ip, 2112);
            radarDriver.StartMeasureData();
            cmdMode = 51;
            InitTools();
        }

        private void btnLineMode_Click(object sender, RoutedEventArgs e)
        {
            // DrawMode 1 selects line drawing. The active button turns light green, and the other
            // gets a brush with alpha 0, which shows no fill.
            scanCanvas.DrawMode = 1;
            btnLineMode.Background = Brushes.LightGreen;
            btnPointMode.Background = new SolidColorBrush(Color.FromArgb(0, 0xff, 0xff, 0xff)); ;
        }

        private void btnPointMode_Click(object sender, RoutedEventArgs e)
        {
            // DrawMode 0 selects point drawing, with the button highlights swapped from the line
            // mode handler.
            scanCanvas.DrawMode = 0;
            btnLineMode.Background = new SolidColorBrush(Color.FromArgb(0, 0xff, 0xff, 0xff));
            btnPointMode.Background = Brushes.LightGreen;
        }

        private void btnReadCalibratePars_Click(object sender, RoutedEventArgs e)
        {
            // Mode 53 marks a plain read of the calibration parameters.
            cmdMode = 53;
            ReadCalibratePars();
            InitTools();
        }

        /// <summary>
        /// Parses the three calibration boxes as integers. Any failure, whether from parsing or
        /// from WriteCalibratePars, shows a single message. cmdMode is set only after all three
        /// parse, but any field parsed before the failing one keeps its new value.
        /// </summary>
        private void btnWriteCalibratePars_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                angleCalibratePar = int.Parse(tbAngleCalibratePar.Text);
                distanceCalibratePar = int.Parse(tbDistanceCalibratePar.Text);
                intensityCalibratePar = int.Parse(tbIntensityCalibratePar.Text);
                cmdMode = 55;
                // The arguments are passed in the order distance, angle, intensity, which differs
                // from the order they are parsed in.
                WriteCalibratePars(distanceCalibratePar,angleCalibratePar,intensityCalibratePar);
            }
            catch
            {
                MessageBox.Show("校准参数异常！");
            }
        }

        private void btnRestoreDefault_Click(object sender, RoutedEventArgs e)
        {
            // Mode 54 is set before RestoreCalibratePars runs.
            cmdMode = 54;
            RestoreCalibratePars();
        }

        private void btnAngCalibrate_Click(object sender, RoutedEventArgs e)
        {
            // Angle calibration reads the parameters with mode 56. calibrateState is reset to 0 so
            // the calibration starts from its first state.
            cmdMode = 56;
            calibrateState = 0;
            ReadCalibratePars();
            InitTools();
        }

        private void btnDisCalibrate_Click(object sender, RoutedEventArgs e)
        {
            // Distance calibration follows the same pattern with mode 57; only the mode tells it
            // apart from angle calibration.
            cmdMode = 57;
            calibrateState = 0;
            ReadCalibratePars();
            InitTools();
        }

        private void btnCalibratec_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern with mode 58.
            cmdMode = 58;
            calibrateState = 0;
            ReadCalibratePars();
            InitTools();
        }

        private void btnHeighReflectCalibrate_Click(object sender, RoutedEventArgs e)
        {
            // Uses mode 59 and calls SupressHeighReflectPar instead of ReadCalibratePars, again
            // with calibrateState reset to 0.
            cmdMode = 59;
            calibrateState = 0;
            SupressHeighReflectPar();
            InitTools();
        }

        /// <summary>
        /// 计算目标区域中线的角度。
        /// </summary>
        /// <param name="scanData">完整扫描数组(包含270°数据)</param>
        /// <param name="pieceActualAngle">中线目标区域真实角度</param>
        /// <param name="maxAngleDlt">最大偏移角度范围</param>
        /// <param name="pieceActualDistane">中线目标区域真实距离</param>
        /// <param name="maxDistanceDlt">中线目标区域距离偏差范围</param>
        /// <param name="angleResolution">精度</param>
        /// <param name="startAngle">起始角度索引</param>
        /// <returns>区域中线角度的偏移角度值</returns>
        public double RadarAngDeviationCalculate(double[] scanData, double pieceActualAngle,
            double maxAngleDlt, double pieceActualDistane,
            double maxDistanceDlt, double angleResolution, double startAngle)
        {
            // Searches outward from the expected angle for a run of samples whose distance is
            // within maxDistanceDlt of the expected distance. It then returns the angle at the
            // middle of that run, or startAngle - angleResolution when no single run is found.
            try
            {
                // The start index is truncated toward zero. For example, an angle of 90 with
                // startAngle -45 and resolution 0.5 gives index 270.
                int CAngleIndex = (int)((pieceActualAngle - startAngle) / angleResolution);
                double DetAngleDeviation = 0;
                int RAngleIndex = CAngleIndex;
                int RAngleSearchStart = CAngleIndex;
                int LAngleIndex = CAngleIndex;
                int LAngleSearchStart = CAngleIndex;
                // Half-width of the search window in samples. For example, 5 degrees at a
                // resolution of 0.5 gives 10 samples.
                int MaxAngleRange = (int)(maxAngleDlt / angleResolution);

                // 记录是否起点在目标范围内
                bool IfStartPointAtRange = false;
                bool LeftAngleStop = false;
                bool RightAngleStop = false;
                bool RightAngleAdded = false;

                if (Math.Abs(scanData[CAngleIndex] - pieceActualDistane) <= maxDistanceDlt)
                {
                    // 如果起点在目标范围
                    IfStartPointAtRange = true;
                }

                // The R search walks toward lower indices. Until it finds the first sample in
                // range it only moves. Going more than MaxAngleRange below the centre ends the
                // loop with RightAngleAdded still false.
                while(true)
                {
                    if(!RightAngleAdded)
                    {
                        if(Math.Abs(scanData[RAngleSearchStart] - pieceActualDistane) <= maxDistanceDlt)
                        {
                            if(CAngleIndex - RAngleSearchStart <= MaxAngleRange)
                            {
                                RAngleIndex = RAngleSearchStart;
                                RAngleSearchStart--;
                                RightAngleAdded = true;
                            }
                            else
                            {
                                RAngleIndex = RAngleSearchStart;
                                break;
                            }
                        }
                        else
                        {
                            if(CAngleIndex - RAngleSearchStart <= MaxAngleRange)
                            {
                                RAngleSearchStart--;
                            }
                            else
                            {
                                RAngleIndex = RAngleSearchStart;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // After the first hit, the search keeps moving while samples stay in
                        // range. RAngleSearchStart therefore ends one index below the run, or just
                        // past the window limit.
                        if(Math.Abs(scanData[RAngleSearchStart] - pieceActualDistane) <= maxDistanceDlt)
                        {
                            if(CAngleIndex - RAngleSearchStart <= MaxAngleRange)
                            {
                                RAngleSearchStart--;
                            }
                            else
                            {
                                // 如果到达最大偏差范围，跳出。
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // The L search mirrors the R search toward higher indices, with LeftAngleStop
                // marking that a sample in range was found.
                while(true)
                {
                    if(!LeftAngleStop)
                    {
                        if(Math.Abs(scanData[LAngleSearchStart] - pieceActualDistane) <= maxDistanceDlt)
                        {
                            if(LAngleSearchStart - CAngleIndex <= MaxAngleRange)
                            {
                                LAngleIndex = LAngleSearchStart;
                                LAngleSearchStart++;
                                LeftAngleStop = true;
                            }
                            else
                            {
                                LAngleIndex = LAngleSearchStart;
                                break;
                            }
                        }
                        else
                        {
                            if(LAngleSearchStart - CAngleIndex <= MaxAngleRange)
                            {
                                LAngleSearchStart++;
                            }
                            else
                            {
                                LAngleIndex = LAngleSearchStart;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if(Math.Abs(scanData[LAngleSearchStart] - pieceActualDistane) <= maxDistanceDlt)
                        {
                            if(LAngleSearchStart - CAngleIndex <= MaxAngleRange)
                            {
                                LAngleSearchStart++;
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

                if(IfStartPointAtRange)
                {
                    // When the centre sample is in range, both loops hit at CAngleIndex at once,
                    // and the run lies strictly between the two stop indices. For example, with
                    // centre 270 and samples 265 to 276 in range, the loops stop at 264 and 277.
                    // That gives 270.5, and 270.5 * 0.5 - 45 returns 90.25.
                    DetAngleDeviation = (LAngleSearchStart + RAngleSearchStart) / 2.0;
                }
                else if(RightAngleAdded && !LeftAngleStop)
                {
                    // Only the lower side found a run. It spans RAngleIndex down to
                    // RAngleSearchStart + 1, and this is its midpoint.
                    DetAngleDeviation = (RAngleIndex + RAngleSearchStart + 1) / 2.0;
                }
                else if (!RightAngleAdded & LeftAngleStop)
                {
                    // Only the upper side found a run. It spans LAngleIndex up to
                    // LAngleSearchStart - 1.
                    DetAngleDeviation = (LAngleIndex + LAngleSearchStart - 1) / 2.0;
                }
                else
                {
                    // Reached when neither side found a run, or when both did while the centre was
                    // out of range, which means two separate runs. The index -1 maps to startAngle
                    // - angleResolution.
                    DetAngleDeviation = -1;
                }
                // Turns the possibly half-step index back into an angle.
                return DetAngleDeviation * angleResolution + startAngle;
            }
            catch
            {
                // Any exception, such as the search stepping past either end of scanData, returns
                // the same value as the not-found case, so callers cannot tell the two apart.
                return startAngle - angleResolution;
            }
        }
    }
}
