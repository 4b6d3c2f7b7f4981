/*
 * Turns the device's diagnosis frames into display updates and keeps a polling cycle going. A
 * state frame (CmdType 9, SubType 26) is parsed into diagState and shown as icons on the UI
 * thread. It then calls ReadDiagProfile(0) and resets scanProfile. Profile frames (SubType 16)
 * collect packages into scanProfile, calling ReadDiagProfile for the next package until RecvAll.
 * Then the points are redrawn through the Dispatcher, and the cycle either stops (stopScan) or
 * waits and calls ReadDiagState. The fields diagState, scanProfile, counter, diagFsIndex and
 * myDelegate are shared between the frame-handling thread and the queued UI delegates.
 */
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CaltaRix.Models;

namespace CaltaRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Sets Image sources, so it must run on the UI thread; Diagnose reaches it only through
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private void UpdateDiagState(DiagState diagState)
        {
            int input1 = diagState.Input1;
            int input2 = diagState.Input2;
            int input3 = diagState.Input3;
            int input4 = diagState.Input4;
            // FsIndex is split into decimal digits, e.g. FsIndex 13 gives tensDigit 1 and unitsDigit 3.
            int tensDigit = diagState.FsIndex / 10;
            int unitsDigit = diagState.FsIndex % 10;
            // Each input code maps the same way: 1 shows ON, 2 shows OFF, and any other value
            // (such as 0 or 3) shows the X image.
            if (input1 == 1)
            {
                imgInput1.Source = (BitmapImage)this.Resources["I1_ON"];
            }
            else if (input1 == 2)
            {
                imgInput1.Source = (BitmapImage)this.Resources["I1_OFF"];
            }
            else
            {
                imgInput1.Source = (BitmapImage)this.Resources["I1_X"];
            }
            if (input2 == 1)
            {
                imgInput2.Source = (BitmapImage)this.Resources["I2_ON"];
            }
            else if (input2 == 2)
            {
                imgInput2.Source = (BitmapImage)this.Resources["I2_OFF"];
            }
            else
            {
                imgInput2.Source = (BitmapImage)this.Resources["I2_X"];
            }
            if (input3 == 1)
            {
                imgInput3.Source = (BitmapImage)this.Resources["I3_ON"];
            }
            else if (input3 == 2)
            {
                imgInput3.Source = (BitmapImage)this.Resources["I3_OFF"];
            }
            else
            {
                imgInput3.Source = (BitmapImage)this.Resources["I3_X"];
            }
            if (input4 == 1)
            {
                imgInput4.Source = (BitmapImage)this.Resources["I4_ON"];
            }
            else if (input4 == 2)
            {
                imgInput4.Source = (BitmapImage)this.Resources["I4_OFF"];
            }
            else
            {
                imgInput4.Source = (BitmapImage)this.Resources["I4_X"];
            }
            // Only a tens digit of 0 shows D0; any nonzero tens digit shows the D1 image.
            if (tensDigit == 0)
            {
                imgD0.Source = (BitmapImage)this.Resources["D0"];
            }
            else
            {
                imgD0.Source = (BitmapImage)this.Resources["D1"];
            }
            // Digits 0 to 8 pick the matching image; the final else catches 9 and any other value,
            // such as the negative remainder from a negative FsIndex.
            if (unitsDigit == 0)
            {
                imgD1.Source = (BitmapImage)this.Resources["D0"];
            }
            else if (unitsDigit == 1)
            {
                imgD1.Source = (BitmapImage)this.Resources["D1"];
            }
            else if (unitsDigit == 2)
            {
                imgD1.Source = (BitmapImage)this.Resources["D2"];
            }
            else if (unitsDigit == 3)
            {
                imgD1.Source = (BitmapImage)this.Resources["D3"];
            }
            else if (unitsDigit == 4)
            {
                imgD1.Source = (BitmapImage)this.Resources["D4"];
            }
            else if (unitsDigit == 5)
            {
                imgD1.Source = (BitmapImage)this.Resources["D5"];
            }
            else if (unitsDigit == 6)
            {
                imgD1.Source = (BitmapImage)this.Resources["D6"];
            }
            else if (unitsDigit == 7)
            {
                imgD1.Source = (BitmapImage)this.Resources["D7"];
            }
            else if (unitsDigit == 8)
            {
                imgD1.Source = (BitmapImage)this.Resources["D8"];
            }
            else
            {
                imgD1.Source = (BitmapImage)this.Resources["D9"];
            }
            // Outputs and fault have no X state: only 1 shows ON, and every other value shows OFF.
            if (diagState.Out1 == 1)
            {
                imgOut1.Source = (BitmapImage)this.Resources["O1_ON"];
            }
            else
            {
                imgOut1.Source = (BitmapImage)this.Resources["O1_OFF"];
            }
            if (diagState.Out2 == 1)
            {
                imgOut2.Source = (BitmapImage)this.Resources["O2_ON"];
            }
            else
            {
                imgOut2.Source = (BitmapImage)this.Resources["O2_OFF"];
            }
            if (diagState.Out3 == 1)
            {
                imgOut3.Source = (BitmapImage)this.Resources["O3_ON"];
            }
            else
            {
                imgOut3.Source = (BitmapImage)this.Resources["O3_OFF"];
            }
            if (diagState.FaultOut == 1)
            {
                imgFault.Source = (BitmapImage)this.Resources["F_ON"];
            }
            else
            {
                imgFault.Source = (BitmapImage)this.Resources["F_OFF"];
            }
        }

        /// <summary>
        /// Frames whose CmdType is not 9, or whose SubType is neither 26 nor 16, are ignored.
        /// </summary>
        private void Diagnose(InfoFrame infoFrame)
        {
            if (infoFrame.CmdType == 9)
            {
                if (infoFrame.SubType == 26)
                {
                    // The queued closure reads the diagState field when it runs, not a copy taken
                    // here.
                    ParseDiagState(infoFrame);
                    myDelegate = () =>
                    {
                        UpdateDiagState(diagState);
                    };
                    this.Dispatcher.BeginInvoke(myDelegate);
                    // After each state frame, the profile read starts again from package 0, and
                    // scanProfile is reset for that sequence.
                    ReadDiagProfile(0);
                    scanProfile.Initilize();
                }
                else if (infoFrame.SubType == 16)
                {
                    scanProfile.Parse(infoFrame);
                    // One package is handled per frame; while packages are missing, it calls
                    // ReadDiagProfile with PkgIndex, so the profile arrives over several round
                    // trips.
                    if (!scanProfile.RecvAll)
                    {
                        ReadDiagProfile(scanProfile.PkgIndex);
                    }
                    else
                    {
                        // Counts completed profiles; the UI delegate uses it to throttle
                        // point-info refreshes.
                        counter += 1;
                        myDelegate = () =>
                        {
                            // diagFsIndex is 0 at start and after a stop, so the first full
                            // profile always takes this branch. FieldSets is indexed by FsIndex
                            // minus one, e.g. FsIndex 1 uses FieldSets[0], so FsIndex must be at
                            // least 1.
                            if(diagFsIndex != diagState.FsIndex)
                            {
                                diagFsIndex = diagState.FsIndex;
                                UpdateDiagPointInfos(scanProfile.Data, null, pointCountBp, psDiag.FieldSets[diagFsIndex - 1].Field1AllDistances, psDiag.FieldSets[diagFsIndex - 1].Field2AllDistances, psDiag.FieldSets[diagFsIndex - 1].Field3AllDistances);
                                diagControl.FsIndex = diagFsIndex;
                                diagControl.FieldSet = psDiag.FieldSets[diagFsIndex - 1];
                            }
                            else
                            {
                                // With an unchanged field set, point info is refreshed only every
                                // MotorSpeed profiles, e.g. MotorSpeed 10 refreshes at counter 10,
                                // 20, 30; MotorSpeed must be nonzero.
                                if (counter % psDiag.MotorSpeed == 0)
                                {
                                    UpdateDiagPointInfos(scanProfile.Data, null, pointCountBp);
                                }
                            }             
                            // The scan points themselves are redrawn on every completed profile.
                            diagControl.UpdateScanPoints(scanProfile.Data, null, pointCountBp);
                        };
                        this.Dispatcher.BeginInvoke(myDelegate);

                        // Checked after the draw is queued, so the last profile is still shown.
                        // Returning here skips ReadDiagState, which ends the polling cycle.
                        if (stopScan)
                        {
                            counter = 0;
                            cmdMode = 2;
                            // Reset on the UI thread, after the queued draw has set it.
                            myDelegate = () =>
                            {
                                diagFsIndex = 0;
                                InitTools();
                            };
                            this.Dispatcher.BeginInvoke(myDelegate);
                            return;
                        }

                        // Otherwise it pauses this thread and calls ReadDiagState, so the cycle
                        // starts again with the next state frame.
                        MyThreadWait();
                        ReadDiagState();
                    }
                }
            }
        }
        /// <summary>
        /// Blocks the calling thread: the full time when cmuMode is 0, otherwise 20 ms less. The
        /// default 50 gives 50 or 30 ms. With a nonzero cmuMode, time must be at least 20, since
        /// Thread.Sleep rejects negatives other than -1, and -1 (time 19) waits forever.
        /// </summary>
        private void MyThreadWait(int time = 50)
        {
            if (cmuMode == 0)
            {
                Thread.Sleep(time);
            }
            else
            {
                Thread.Sleep(time - 20);
            }
        }
    }
}
