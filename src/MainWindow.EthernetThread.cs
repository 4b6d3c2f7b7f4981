/*
 * Runs the worker loop for one Ethernet session with the device. On each pass it reads cmdMode and
 * runs the matching case: the connect handshake, live polling through radarDriver, upload and
 * load, zone scan, diagnosis, the echo and frequency tests, calibration of angle, distance and
 * intensity, the level and precision checks, reads of base and FPGA info, and the
 * exclusive-command exchange. Request/reply cases assemble datagrams from udpClient into the
 * shared infoFrame, then answer with the next request or set cmdMode, usually back to 2.
 * Measurement cases read frames from radarDriver instead. Results reach the UI through
 * Dispatcher.Invoke, which blocks the worker until the UI is done, or BeginInvoke, which does not.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CaltaRix.Models;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Windows.Threading;


namespace CaltaRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Worker loop for one device session, driven by cmdMode. Request/reply states send a
        /// request, receive datagrams until infoFrame holds a whole frame, act on CmdType/SubType,
        /// then reset the frame. Each state either sends the next request or sets cmdMode itself,
        /// for example 51 to 52, or back to 2 when done. The finally block always runs: it resets
        /// cmdMode to 0, closes udpClient and re-enables the tools on the UI thread, so a new
        /// session has to start from the connect state with a new client.
        /// </summary>
        private void RecvAndSendThreadFuncEthernet()
        {
            // Cleared on entry because the finally block of the previous session left it true.
            // Without this, the while guard would end the new session before its first pass.
            bBreak = false;
            // These two arrays are reused by every driver read in all cases, and
            // GetDistanceIntensity fills them by ref. Any index computed below, such as 135 /
            // resolution or the point count, must stay under this length of 1500.
            int[] Distances = new int[1500];
            int[] Intensitys = new int[1500];
            // Holds the result of the most recent driver read from one pass to the next. State 52
            // tests it in its loop guard before its first read, so it starts true to let that loop
            // run.
            bool bres = true;
            // False until single-frame mode has set up its canvas. State 2 clears it again on
            // every pass.
            bool bFirst = false;
            // Each Receive call overwrites this by ref with the endpoint of the sender.
            IPEndPoint iep = null;
            byte[] Recv;
            // Passed by ref to infoFrame.Parse. Each receive sets it to the datagram length before
            // the call, so any change Parse makes does not carry into the next datagram.
            int nActuralRecv;
            // Scratch buffer for the first 40 payload bytes of a device-info reply. It is reused
            // by every handshake in this session.
            byte[] revBytes = new byte[40];

            // Created once per session. State 52 restarts it for each frequency test, so earlier
            // runs do not add to the time.
            Stopwatch stopWatch = new Stopwatch();
            // Any exception from a case that has no catch of its own lands in the catch below. The
            // finally block then runs on every way out of the loop, normal or not.
            try
            {
                // bBreak is only checked between passes. A blocking receive or driver read is not
                // interrupted by setting it.
                while (!bBreak)
                {
                    // Scratch value used by states 59 and 60. Because it is declared inside the
                    // loop body, no value is kept from one pass to the next.
                    double dlt;
                    // cmdMode is read once at the top of each pass, so a case that changes it
                    // takes effect on the next pass. A value with no case, 0 included, passes
                    // through the switch with no pause, and the loop goes straight back to its
                    // guard.
                    switch (cmdMode)
                    {
                        //连接过程中
                        case 1:
                            try
                            {
                                // In the connect state any receive failure ends the session. No
                                // request is resent.
                                Recv = udpClient.Receive(ref iep);
                                // Each pass gives Parse the full datagram length as a fresh count.
                                nActuralRecv = Recv.Length;
                                // Adds this datagram to the frame being built in infoFrame. The
                                // partial frame stays in infoFrame across passes until Initialize
                                // is called below, and RecvAll turns true once the whole frame has
                                // arrived.
                                infoFrame.Parse(Recv, ref nActuralRecv);
                            }
                            catch
                            {
                                // Set before the dialog because continue skips the rest of the
                                // case. The while guard then sees true and leaves the loop, so
                                // finally closes the client.
                                bBreak = true;
                                myDelegate = delegate ()
                                {
                                    MessageBox.Show("建立连接失败！");
                                };
                                // Invoke blocks the worker until the user closes the message. The
                                // cleanup in finally therefore runs only after the dialog is gone.
                                Dispatcher.Invoke(myDelegate);
                                continue;
                            }
                            // A frame may arrive over several datagrams. Until RecvAll is set, the
                            // loop keeps receiving into the same frame without resetting it.
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            // Handshake order: a CmdType 0 reply triggers the device-info request.
                            // The CmdType 1 reply is checked against the current model before the
                            // parameters are requested. The CmdType 7 reply completes the
                            // connection.
                            if (infoFrame.CmdType == 0)
                            {
                                // Sends the device-info request. Its CmdType 1 reply is handled on
                                // a later pass of this same case.
                                ReadDeviceInfo();
                            }
                            //获取设备信息完成后进一步读取参数信息
                            else if (infoFrame.CmdType == 1)
                            {
                                // The first 40 bytes of the device-info payload carry the model
                                // data that the compatibility check looks at.
                                Array.Copy(infoFrame.Data, revBytes, 40);
                                // A model that ps.IsCompatibleTo accepts goes straight on to the
                                // parameter read. Otherwise the same 40 bytes are tested as a
                                // model number, and bytes that match none end the session with a
                                // message.
                                if (ps.IsCompatibleTo(revBytes))
                                {
                                    // The device info is parsed before the parameter request is
                                    // sent. The CmdType 7 reply therefore finds it already in
                                    // place.
                                    ParseDeviceInfo(infoFrame);
                                    ReadDevicePars();
                                }
                                else if (ProjectSerialize.IsValidModelNumber(revBytes))
                                {
                                    // Builds the question from two display forms: the current
                                    // model number and the one decoded from revBytes.
                                    var displayText = "当前设备类型为" + App.GetDisplayModelNumber(ps.ModelNumber)
                                        + ",是否切换到" + App.GetDisplayModelNumber(ProjectSerialize.ToModelNumber(revBytes)) + "?";
                                    // switchModel is written inside the delegate and read after
                                    // it. This works only because Dispatcher.Invoke is
                                    // synchronous. Changing it to BeginInvoke would make the read
                                    // at the if below race the dialog.
                                    var switchModel = false;
                                    // The delegate goes into the shared myDelegate field. Invoke
                                    // waits for the dialog to be answered before the worker runs
                                    // on, so the field is not overwritten while the dialog is
                                    // open.
                                    myDelegate =
                                    delegate ()
                                    {
                                        // Runs on the UI thread. The model is switched first and
                                        // the device info parsed afterwards, so ParseDeviceInfo
                                        // fills the newly created profile.
                                        if (MessageBox.Show(this, displayText, "设别类型转换",
                                            MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                                        {
                                            // Set before the rebuild that follows. Once Invoke
                                            // returns, the worker goes on to the parameter read.
                                            switchModel = true;

                                            // Takes the model number decoded from revBytes. The
                                            // calls after it, including ChangeMainUI and the
                                            // registry write, use ps.ModelNumber.
                                            InitUserData(ProjectSerialize.ToModelNumber(revBytes));
                                            // With cmuMode 0, MyThreadWait in the diagnosis code
                                            // sleeps for its full time instead of 20 ms less.
                                            cmuMode = 0;
                                            // Set true for the rebuild of the views and cleared
                                            // once UpdateViews has returned.
                                            isInitializing = true;
                                            ParseDeviceInfo(infoFrame);
                                            InitSmallViewsOptionsView();
                                            // The main UI is switched to the new model before the
                                            // main view is set and the views are refreshed. The
                                            // calls run in the order written.
                                            ChangeMainUI(ps.ModelNumber);
                                            SetMainView();
                                            UpdateViews();
                                            isInitializing = false;

                                            // The chosen model is saved as a string value
                                            // "ModelNumber" under HKCU\SoftWare\CYVALIX.
                                            // OpenSubKey is called with write access because
                                            // CreateSubKey needs it.
                                            var regPath = @"SoftWare";
                                            var regRootPath = @"CYVALIX";
                                            var HKCU = Registry.CurrentUser;
                                            var reg = HKCU.OpenSubKey(regPath, true);
                                            // CreateSubKey opens CYVALIX if it already exists and
                                            // creates it otherwise. Each switch therefore writes
                                            // to the same key.
                                            var regRoot = reg.CreateSubKey(regRootPath);
                                            // Replaces any earlier ModelNumber value with the
                                            // model now in use, stored as a string.
                                            regRoot.SetValue("ModelNumber", ps.ModelNumber, RegistryValueKind.String);
                                            // Both key handles, parent and child, are released
                                            // once the value has been written.
                                            reg.Close();
                                            regRoot.Close();
                                        }
                                        else
                                        {
                                            switchModel = false;
                                        }
                                    };
                                    Dispatcher.Invoke(myDelegate);
                                    // Declining the switch ends the session. Accepting it goes on
                                    // with the parameter read, the same as for a compatible model.
                                    if (switchModel)
                                    {
                                        // Requests the parameters. The CmdType 7 reply then
                                        // completes the connection, the same as for a compatible
                                        // device.
                                        ReadDevicePars();
                                    }
                                    else
                                    {
                                        // Ends the session without a message, because the user has
                                        // just declined in the dialog.
                                        bBreak = true;
                                    }
                                }
                                else
                                {
                                    // Reached when the 40 bytes are neither compatible nor a valid
                                    // model number. The loop ends after the user closes the
                                    // message.
                                    myDelegate = delegate ()
                                    {
                                        MessageBox.Show("不能识别的设备型号！");
                                    };
                                    Dispatcher.Invoke(myDelegate);
                                    bBreak = true;
                                }
                            }
                            //设备参数信息返回
                            else if (infoFrame.CmdType == 7)
                            {
                                // Parsed before ps.AngleResolution and ps.MotorSpeed are read just
                                // below.
                                ParseDevicePars(infoFrame);
                                angleResolution = ps.AngleResolution;
                                // The scan covers 270°, endpoints included. At 0.5° this gives 270
                                // / 0.5 + 1 = 541 points, and at 0.25° it gives 1081. Distances
                                // and Intensitys hold 1500 entries.
                                pointCount = (int)(270.0 / angleResolution + 1);
                                // Period in ms from the motor speed. For example, 25 gives 1000 /
                                // 25 = 40 ms.
                                scanPeriod = 1000 / ps.MotorSpeed;
                                // cmdMode is switched before the UI work so the next loop pass
                                // already polls live data.
                                cmdMode = 2;
                                // Fills the info boxes and selectors from ps while isInitializing
                                // is true. Any selection-changed handlers that fire from setting
                                // SelectedValue therefore run with that flag set.
                                myDelegate = delegate ()
                                {
                                    isInitializing = true;
                                    tbModelNumber.Text = App.GetDisplayModelNumber(ps.ModelNumber);
                                    tbSerialNumber.Text = ps.SerialNumber;
                                    tbFirmVersion.Text = ps.FirmWareVersion;
                                    // The combo boxes are keyed by id, so the motor speed and
                                    // angle resolution values are each mapped to an id first.
                                    cmbMotorSpeed.SelectedValue = MotorSpeedPar.GetIdFromValue(ps.MotorSpeed);
                                    AngleResolutionModify();
                                    cmbAngleResolution.SelectedValue = AngleResolutionPar.GetIdFromValue(ps.AngleResolution);
                                    cmbTrailOptizeLevel.SelectedValue = ps.TrailOptimizeLevel;
                                    cmbFrontJumpOptizeLevel.SelectedValue = ps.FrontJumpOptimizeLevel;

                                    UpdateScanView();
                                    InitTools();

                                    isInitializing = false;
                                    // The dialog is modal and Invoke waits for the delegate, so
                                    // the worker stays blocked until the user closes "连接成功" and
                                    // the driver has been opened and started. Only then does state
                                    // 2 poll it.
                                    MessageBox.Show("连接成功！");
                                    // The driver connects to the IP address of the current radar
                                    // entry.
                                    var strIP = curRadarInfo.IpInfo;
                                    var nPort = curRadarInfo.Port[0] * 256 + curRadarInfo.Port[1];
                                    // Live frames reach the driver-based cases through
                                    // radarDriver, opened here on port 2112. Commands and replies
                                    // keep going through udpClient.
                                    radarDriver.Open(strIP, 2112);
                                    // Starts the measurement stream that state 2 and the other
                                    // driver-based cases then read with GetDistanceIntensity.
                                    radarDriver.StartMeasureData();
                                };
                                Dispatcher.Invoke(myDelegate);
                            }

                            // Clears the frame once a whole frame has been handled, whatever its
                            // type. A complete frame with a CmdType other than 0, 1 or 7 is
                            // dropped here without any reply.
                            infoFrame.Initialize();
                            break;

                        //实时扫描
                        case 2:
                            // Clearing bFirst here makes single-frame mode set up its canvas again
                            // the next time it is entered.
                            bFirst = false;
                            // Reads one frame from the driver on each pass. bres keeps the result
                            // for whichever case runs next.
                            bres = radarDriver.GetDistanceIntensity(ref Distances, ref Intensitys);
                            // The 5 ms pause throttles polling of the driver while idle in live
                            // mode.
                            Thread.Sleep(5);
                            break;

                        //设备诊断 --扫描截面
                        case 3:
                            // States with no work here pass straight to the next iteration, with
                            // no pause.
                            break;

                        //设备诊断 --有效滤噪功能
                        case 4:
                            break;

                        //设备数据管理 -- 上传SD
                        case 5:
                            try
                            {
                                Recv = udpClient.Receive(ref iep);
                                nActuralRecv = Recv.Length;
                                infoFrame.Parse(Recv, ref nActuralRecv);
                            }
                            catch
                            {
                                // In this and the following upload, download and diagnosis states,
                                // a failed receive resends the last request (bsnd, sendBytesCount
                                // bytes) and waits again. A lost datagram therefore costs one
                                // retry, not the session.
                                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
                                continue;
                            }
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            // XE and XR models use the ER upload path. Loading (state 6) uses the
                            // ER path only for XE.
                            if (ps.IsXEModel || ps.IsXRModel)
                            {
                                // Each complete frame goes to the upload handler, and the frame is
                                // reset after the handler returns.
                                UpLoadER(infoFrame);
                            }
                            else
                            {
                                UpLoadSD(infoFrame);
                            }
                            infoFrame.Initialize();
                            break;

                        //设备数据管理 -- 装载SD
                        case 6:
                            try
                            {
                                Recv = udpClient.Receive(ref iep);
                                nActuralRecv = Recv.Length;
                                infoFrame.Parse(Recv, ref nActuralRecv);
                            }
                            catch
                            {
                                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
                                continue;
                            }
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            if (ps.IsXEModel)
                            {
                                DownLoadER(infoFrame);
                            }
                            else
                            {
                                DownLoadSD(infoFrame);
                            }
                            infoFrame.Initialize();
                            break;

                        //系统升级 -- Firmware升级
                        case 7:

                            break;

                        //系统升级 -- 保护区升级
                        case 8:

                            break;

                        //系统升级 -- 保护区编辑
                        case 9:

                            break;

                        //系统升级 -- MAP恢复
                        case 10:

                            break;

                        //区域扫描
                        case 30:
                            try
                            {
                                Recv = udpClient.Receive(ref iep);
                                nActuralRecv = Recv.Length;
                                infoFrame.Parse(Recv, ref nActuralRecv);
                            }
                            catch
                            {
                                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
                                continue;
                            }
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            // Only checksum-valid profile frames (CmdType 6) are used. Anything
                            // else restarts the profile from package 0.
                            if (infoFrame.CmdType == 6 && infoFrame.IsDataCheckSumCorrect)
                            {
                                // Adds this package to the profile. PkgIndex then gives the next
                                // package to request, and RecvAll reports whether the profile is
                                // complete.
                                scanProfile.Parse(infoFrame);
                                if (!scanProfile.RecvAll)
                                {
                                    // The profile spans several packages, and the next one is
                                    // requested by its index until scanProfile reports it is
                                    // complete.
                                    ReadScanProfile(scanProfile.PkgIndex);
                                }
                                else
                                {
                                    // Stop is checked only once a whole profile is in, so a
                                    // profile in progress is always finished before the mode
                                    // returns to 2. On this path the finished profile is not
                                    // drawn.
                                    if (stopScan)
                                    {
                                        cmdMode = 2;
                                        myDelegate = delegate ()
                                        {
                                            InitTools();
                                        };
                                        // BeginInvoke lets the worker move on to state 2 without
                                        // waiting for the tools to be reset.
                                        Dispatcher.BeginInvoke(myDelegate);
                                    }
                                    else
                                    {
                                        myDelegate = delegate ()
                                        {
                                            // Draws the finished profile in the zone view, using
                                            // pointCountBp as the point count.
                                            zoneControl.UpdateScanPoints(scanProfile.Data, null, pointCountBp);
                                        };
                                        Dispatcher.BeginInvoke(myDelegate);

                                        // A 30 ms pause paces profile refreshes. The next request
                                        // is sent before scanProfile is reset, and its reply is
                                        // only read on a later pass.
                                        Thread.Sleep(30);
                                        ReadScanProfile(0);
                                        scanProfile.Initilize();
                                    }
                                }
                            }
                            else
                            {
                                // scanProfile is not reset on this path, unlike the path for a
                                // finished profile below stopScan.
                                ReadScanProfile(0);
                            }
                            infoFrame.Initialize();
                            break;

                        //诊断数据上传
                        case 35:
                            try
                            {
                                Recv = udpClient.Receive(ref iep);
                                nActuralRecv = Recv.Length;
                                infoFrame.Parse(Recv, ref nActuralRecv);
                            }
                            catch
                            {
                                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
                                continue;
                            }
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            // Every complete frame goes to the diagnosis upload handler. No type
                            // is checked here.
                            UpLoadDiag(infoFrame);
                            infoFrame.Initialize();
                            break;

                        //设备诊断--区域诊断
                        case 36:
                            try
                            {
                                Recv = udpClient.Receive(ref iep);
                                nActuralRecv = Recv.Length;
                                infoFrame.Parse(Recv, ref nActuralRecv);
                            }
                            catch
                            {
                                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
                                continue;
                            }
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            // Diagnose handles CmdType 9 replies and sends the next request
                            // itself, so the polling chain continues from inside this call. Before
                            // each new diag-state request it also sleeps the worker through
                            // MyThreadWait, and its stop path sets cmdMode back to 2.
                            Diagnose(infoFrame);
                            infoFrame.Initialize();
                            break;

                        //单帧模式
                        case 50:
                            // Single-frame mode reads one frame on every pass. A failed read ends
                            // the whole session in the else branch below.
                            bres = radarDriver.GetDistanceIntensity(ref Distances, ref Intensitys);
                            if (bres)
                            {
                                // recvPkgCount, lostPkgCount and overTimeCount are never reset in
                                // this case. They keep adding up each time single-frame mode is
                                // entered again in the same run.
                                recvPkgCount++;
                                // The frame number and sample time of the frame just read feed the
                                // loss and timeout checks below.
                                curPkgNumber = radarDriver.CurTotalNum;
                                curTimeStamp = radarDriver.SampleTime;
                                // The first good frame in this state sets up the canvas for -45°
                                // to 225° at the driver's resolution. Invoke is synchronous, so
                                // the canvas is ready before the points are filled in below.
                                if (!bFirst)
                                {
                                    // -1 means there is no previous frame, so the first frame
                                    // after setup is not compared with anything.
                                    lastPkgNumber = -1;
                                    lastTimeStamp = -1;
                                    // The period is worked out from the configured motor speed as
                                    // a double. At 25 Hz it is 40, so a gap of more than 64 counts
                                    // as a timeout.
                                    scanFrequency = ps.MotorSpeed;
                                    scanPeriod = 1000.0 / scanFrequency;
                                    // The resolution is taken from the driver, not from ps. The
                                    // redraw rule in the delegate below therefore uses the spacing
                                    // that is actually streamed.
                                    angleResolution = radarDriver.AngResolution;
                                    myDelegate = delegate ()
                                    {
                                        scanCanvas.InitializeScanPoints(-45.0, 225.0, radarDriver.AngResolution);
                                        InitScanPointInfos(-45.0, 225.0, radarDriver.AngResolution, radarDriver.PointsCount);
                                    };
                                    scanCanvas.Dispatcher.Invoke(myDelegate);
                                    bFirst = true;
                                }
                                // 与上一帧比较：跳过的扫描序号计入丢包数，间隔超过1.6个周期计入超时数
                                if (lastPkgNumber != -1)
                                {
                                    // Example: frame numbers 10 and then 13 mean two frames were
                                    // missed, so 13 − 10 − 1 = 2 is added. A number equal to or
                                    // below the last one adds nothing.
                                    if (curPkgNumber - lastPkgNumber > 1)
                                    {
                                        lostPkgCount += curPkgNumber - lastPkgNumber - 1;
                                    }
                                    // Example with scanPeriod 40: a gap of 70 between sample times
                                    // exceeds 64 and counts one timeout, while a gap of 60 does
                                    // not.
                                    if (curTimeStamp - lastTimeStamp > scanPeriod * 1.6)
                                    {
                                        overTimeCount++;
                                    }
                                }
                                lastPkgNumber = curPkgNumber;
                                lastTimeStamp = curTimeStamp;
                                // Called on the worker, not through the dispatcher. The canvas
                                // takes the new distances and intensities here, and its redraw is
                                // queued separately below.
                                scanCanvas.UpdateScanPointInfos(Distances, Intensitys, radarDriver.PointsCount);
                                // counter counts good frames here. The queued delegate uses it for
                                // the every-second-frame redraw and for the table refresh every
                                // scanFrequency frames.
                                counter++;
                                myDelegate = delegate ()
                                {
                                    // At 40 Hz and above, or at 0.2° resolution or finer, the view
                                    // is redrawn only on every second frame.
                                    if ((scanFrequency >= 40) || angleResolution <= 0.2)
                                    {
                                        if (counter % 2 == 0)
                                            scanCanvas.UpdateView();
                                    }
                                    else
                                    {
                                        scanCanvas.UpdateView();
                                    }
                                    // The point table is refreshed once every scanFrequency
                                    // frames, which is about once per second. At 25 Hz that is
                                    // every 25 frames.
                                    if ((counter) % scanFrequency == 0)
                                    {
                                        UpdateScanPointInfos(Distances, Intensitys, radarDriver.PointsCount);
                                    }
                                    // The counters are read when the delegate runs. The text boxes
                                    // show their values at that moment, which may already include
                                    // later frames.
                                    tbRecvPkgCount.Text = recvPkgCount.ToString();
                                    tbCurPkgNumber.Text = curPkgNumber.ToString();
                                    tbLostPkgCount.Text = lostPkgCount.ToString();
                                    tbOverTimeCount.Text = overTimeCount.ToString();
                                };
                                // Only one display update is queued at a time. A frame that
                                // arrives while the previous update is still pending gets no
                                // update of its own.
                                if (dispatcherOperation == null || dispatcherOperation.Status == DispatcherOperationStatus.Completed)
                                {
                                    dispatcherOperation = Dispatcher.BeginInvoke(myDelegate);
                                }
                                // Checked after the frame has been counted and its display update
                                // possibly queued. The frame just read is the last one handled
                                // before the mode returns to 2.
                                if (stopScan)
                                {
                                    cmdMode = 2;
                                    myDelegate = delegate ()
                                    {
                                        InitTools();
                                    };
                                    Dispatcher.BeginInvoke(myDelegate);
                                }
                            }
                            else
                            {
                                // A failed driver read ends the whole session, not just
                                // single-frame mode. Because BeginInvoke does not wait, finally
                                // can run before the message appears.
                                cmdMode = 0;
                                bBreak = true;
                                myDelegate = delegate ()
                                {
                                    MessageBox.Show("获取数据失败！");
                                };
                                Dispatcher.BeginInvoke(myDelegate);
                            }
                            break;

                        //主动防护
                        case 51:
                            // Sum and latest value of the 90° distance, local to one run of the
                            // test. The minimum, maximum and counters are not declared here, so
                            // the UI delegate below can show them.
                            var ninetyDistance = 0;
                            var ninetyTotalDistance = 0;
                            // Both echo counters are reset at the start of every run.
                            ninetyEchoCount = 0;
                            twoSevenZeroHighEchoCount = 0;
                            // absRelEchoCount must be positive, because the means below divide by
                            // it.
                            for (var nIndex = 0; nIndex < absRelEchoCount; nIndex++)
                            {
                                bres = radarDriver.GetDistanceIntensity(ref Distances, ref Intensitys);
                                if (!bres)
                                {
                                    // Mode 0 has no case, so later passes do nothing until cmdMode
                                    // is set again. Unlike state 50, bBreak is not set, so the
                                    // session stays open.
                                    cmdMode = 0;
                                    myDelegate = delegate ()
                                    {
                                        InitTools();
                                        MessageBox.Show("通信异常！");
                                    };
                                    Dispatcher.Invoke(myDelegate);
                                    // Leaves only the for loop. The bres check after the loop then
                                    // leaves the switch.
                                    break;
                                }
                                else
                                {
                                    // The resolution and point count are taken from the first
                                    // frame of the run and kept for every later frame. The same
                                    // index is used for the 90° point throughout.
                                    if (nIndex == 0)
                                    {
                                        angleResolution = radarDriver.AngResolution;
                                        pointCount = radarDriver.PointsCount;
                                    }
                                    //距离绝对值
                                    ninetyDistance = Distances[(int)(135.0 / angleResolution)];
                                    //强度绝对值
                                    var ninetyIntensity = Intensitys[(int)(135.0 / angleResolution)];

                                    //距离相对值 
                                    if (nIndex == 0)
                                    {
                                        // The minimum and maximum start from the first frame's
                                        // value. A one-frame run therefore gives minimum = maximum
                                        // = that distance.
                                        ninetyMinDistance = ninetyDistance;
                                        ninetyMaxDistance = ninetyDistance;
                                    }
                                    if (ninetyMinDistance > ninetyDistance)
                                    {
                                        ninetyMinDistance = ninetyDistance;
                                    }
                                    if (ninetyMaxDistance < ninetyDistance)
                                    {
                                        ninetyMaxDistance = ninetyDistance;
                                    }
                                    ninetyTotalDistance += ninetyDistance;

                                    //校准方法
                                    if ((ninetyIntensity >= 10000 && ninetyIntensity <= 20000))
                                    {
                                        // Counts frames whose 90° intensity lies in the closed
                                        // range 10000 to 20000. b90Echo passes only if every frame
                                        // of the run is counted.
                                        ninetyEchoCount++;
                                    }
                                    // Every point of every frame is checked against 8000. The
                                    // counter first holds the total over the whole run, and the
                                    // division after the loop turns it into a per-frame figure.
                                    for (var k = 0; k < radarDriver.PointsCount; k++)
                                    {
                                        if (Intensitys[k] >= 8000)
                                        {
                                            twoSevenZeroHighEchoCount++;
                                        }
                                    }
                                    //遍历每个点 求270度的回波

                                }
                            }
                            // A read failure has already set mode 0 and told the user.
                            if (!bres)
                            {
                                // Cleared on both ways out of the test: here on failure, and in
                                // state 52 on completion. This path never reaches state 52.
                                bDoing = false;
                                break;
                            }
                            // ninetyTotalDistance is an int, so the mean is truncated.
                            ninetyMeanDistance = ninetyTotalDistance / absRelEchoCount;
                            // This becomes the average number of points per frame with intensity
                            // 8000 or more.
                            twoSevenZeroHighEchoCount = twoSevenZeroHighEchoCount / absRelEchoCount;
                            // Signed offset of the mean from the standard. Example: a mean of 4010
                            // against a standard of 4000 gives +10, which passes when
                            // AbsDistanceDlt is 10 or more.
                            ninetyAbsDistanceDlt = ninetyMeanDistance - ninetyStdDistance;
                            // min − mean is always zero or below and max − mean zero or above,
                            // even with the truncated mean, because both ends are whole numbers.
                            minMeanDistanceDlt = ninetyMinDistance - ninetyMeanDistance;
                            maxMeanDistaceDlt = ninetyMaxDistance - ninetyMeanDistance;
                            bAbsDistance = Math.Abs(ninetyAbsDistanceDlt) <= AbsDistanceDlt;
                            // Both ends of the spread must lie within relDistanceDlt. Example: min
                            // 3995, max 4008 and mean 4001 give −6 and +7, which pass for a limit
                            // of 7 but fail for 6.
                            bRelDistance = Math.Abs(minMeanDistanceDlt) <= relDistanceDlt && Math.Abs(maxMeanDistaceDlt) <= relDistanceDlt;
                            b90Echo = ninetyEchoCount == absRelEchoCount ? true : false;
                            // This passes when the per-frame share of strong echoes is at most the
                            // limit. For example, 27 of 541 points gives about 5%.
                            b270Echo = ((twoSevenZeroHighEchoCount * 1.0 / pointCount) <= twoSevenZeroHighEchoStdPercent) ? true : false;
                            // Formats the results on the UI thread from the fields just set. The
                            // percentage boxes use P1, one decimal place in the current culture.
                            myDelegate = delegate ()
                            {
                                tbAbsRelEchoStdDistance.Text = ninetyStdDistance.ToString();
                                tbAbsRelEchoStdDistance.Text = ninetyStdDistance.ToString();
                                tb90MeanDistance.Text = ninetyMeanDistance.ToString();
                                tb90AbsDistanceDlt.Text = ninetyAbsDistanceDlt.ToString();
                                tb90MinDistance.Text = ninetyMinDistance.ToString();
                                tb90MaxDistance.Text = ninetyMaxDistance.ToString();
                                tbMinMeanDlt.Text = minMeanDistanceDlt.ToString();
                                tbMaxMeanDlt.Text = maxMeanDistaceDlt.ToString();
                                tb90EchoCount.Text = ninetyEchoCount.ToString();
                                tb90EchoPercent.Text = (ninetyEchoCount * 1.0 / absRelEchoCount).ToString("P1");
                                tb270EchoCount.Text = twoSevenZeroHighEchoCount.ToString();
                                tb270EchoPercent.Text = (twoSevenZeroHighEchoCount * 1.0 / pointCount).ToString("P1");

                                // Each verdict loads Yes.png or No.png from the application's
                                // packed resources as a new BitmapImage, not from the window's
                                // resource dictionary.
                                imgAbsDistaneResult.Source = bAbsDistance ? new BitmapImage(new Uri(@"pack://application:,,,/CaltaRix;component/Assets/Images/Yes.png")) :
                                    new BitmapImage(new Uri(@"pack://application:,,,/CaltaRix;component/Assets/Images/No.png"));

                                imgRelDistaneResult.Source = bRelDistance ? new BitmapImage(new Uri(@"pack://application:,,,/CaltaRix;component/Assets/Images/Yes.png")) :
                                  new BitmapImage(new Uri(@"pack://application:,,,/CaltaRix;component/Assets/Images/No.png"));

                                img90Echo.Source = b90Echo ? new BitmapImage(new Uri(@"pack://application:,,,/CaltaRix;component/Assets/Images/Yes.png")) :
                                  new BitmapImage(new Uri(@"pack://application:,,,/CaltaRix;component/Assets/Images/No.png"));

                                img270Echo.Source = b270Echo ? new BitmapImage(new Uri(@"pack://application:,,,/CaltaRix;component/Assets/Images/Yes.png")) :
                                  new BitmapImage(new Uri(@"pack://application:,,,/CaltaRix;component/Assets/Images/No.png"));
                            };
                            // Queued without waiting. The frequency test in state 52 can therefore
                            // start while the echo results are still being drawn.
                            Dispatcher.BeginInvoke(myDelegate);
                            // The echo test leads straight into the frequency test.
                            cmdMode = 52;

                            break;

                        //主动防护
                        case 52:
                            // Restart zeroes the watch and starts it, so only this run's reads are
                            // timed.
                            stopWatch.Restart();
                            // Reads absRelEchoCount frames back to back. A failed read stops the
                            // loop early, and bFrequency is then false whatever the measured rate.
                            for (var nIndex = 0; nIndex < absRelEchoCount && bres; nIndex++)
                            {
                                bres = radarDriver.GetDistanceIntensity(ref Distances, ref Intensitys);
                            }
                            stopWatch.Stop();
                            scanFrequency = ps.MotorSpeed;
                            // Measured rate is frames per elapsed second. For example, 100 frames
                            // in 4.0 s gives 25 Hz, which is compared with the configured motor
                            // speed within stdFrequencyDlt. A failed read fails the test.
                            measureFrequency = absRelEchoCount / stopWatch.Elapsed.TotalSeconds;
                            bFrequency = bres && Math.Abs(measureFrequency - scanFrequency) <= stdFrequencyDlt;
                            // On completion the mode returns to live polling, unlike the failure
                            // path of state 51, which sets mode 0.
                            cmdMode = 2;
                            bDoing = false;
                            myDelegate = delegate ()
                            {
                                tbSetFreq.Text = scanFrequency.ToString();
                                // The ".0" format shows one decimal place, so 24.96 appears as
                                // 25.0.
                                tbMeasureFreq.Text = measureFrequency.ToString(".0");
                                imgFre.Source = bFrequency ? new BitmapImage(new Uri(@"pack://application:,,,/CaltaRix;component/Assets/Images/Yes.png")) :
                                    new BitmapImage(new Uri(@"pack://application:,,,/CaltaRix;component/Assets/Images/No.png"));
                                InitTools();
                                MessageBox.Show("测试完成");
                            };
                            Dispatcher.BeginInvoke(myDelegate);
                            break;
                        //校准角度、距离、强度
                        case 53:
                            // From here on the receive has no local try. A receive exception
                            // leaves the loop through the outer catch, shows "通信异常！" and ends the
                            // session.
                            Recv = udpClient.Receive(ref iep);
                            nActuralRecv = Recv.Length;
                            infoFrame.Parse(Recv, ref nActuralRecv);
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            // Reply 4/2 carries the calibration parameters. Any other complete
                            // frame makes the code re-send the read request.
                            if (infoFrame.CmdType == 4 && infoFrame.SubType == 2)
                            {
                                // The calibration reply is parsed before the three parameter
                                // fields are shown below.
                                ParseCalibrateInfo(infoFrame);
                                cmdMode = 2;
                                myDelegate = delegate ()
                                {
                                    tbAngleCalibratePar.Text = angleCalibratePar.ToString();
                                    tbDistanceCalibratePar.Text = distanceCalibratePar.ToString();
                                    tbIntensityCalibratePar.Text = intensityCalibratePar.ToString();
                                    InitTools();
                                    MessageBox.Show("读取完成！");
                                };
                                // The worker waits until the message is closed before it resets
                                // the frame and goes on in mode 2.
                                Dispatcher.Invoke(myDelegate);
                            }
                            else
                            {
                                // Repeats the read request. As long as unrelated complete frames
                                // keep arriving, this case keeps asking again.
                                ReadCalibratePars();
                            }
                            infoFrame.Initialize();
                            break;

                        //恢复默认系数
                        case 54:
                            Recv = udpClient.Receive(ref iep);
                            nActuralRecv = Recv.Length;
                            infoFrame.Parse(Recv, ref nActuralRecv);
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            // Reply 4/3 confirms the restore. The parameters are then read back so
                            // the displayed values come from the device.
                            if (infoFrame.CmdType == 4 && infoFrame.SubType == 3)
                            {
                                ReadCalibratePars();
                            }
                            else if (infoFrame.CmdType == 4 && infoFrame.SubType == 2)
                            {
                                // The read-back reply ends the restore the same way state 53 ends
                                // a plain read.
                                ParseCalibrateInfo(infoFrame);
                                cmdMode = 2;
                                myDelegate = delegate ()
                                {
                                    tbAngleCalibratePar.Text = angleCalibratePar.ToString();
                                    tbDistanceCalibratePar.Text = distanceCalibratePar.ToString();
                                    tbIntensityCalibratePar.Text = intensityCalibratePar.ToString();
                                    InitTools();
                                    MessageBox.Show("恢复默认校准参数完成！");
                                };
                                Dispatcher.Invoke(myDelegate);
                            }
                            else
                            {
                                // Any other complete frame sends the restore request again.
                                RestoreCalibratePars();
                            }
                            infoFrame.Initialize();
                            break;

                        //写校准参数
                        case 55:
                            Recv = udpClient.Receive(ref iep);
                            nActuralRecv = Recv.Length;
                            infoFrame.Parse(Recv, ref nActuralRecv);
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            // Reply 4/8 acknowledges the write. Any other frame makes the code
                            // write again with the same values.
                            if (infoFrame.CmdType == 4 && infoFrame.SubType == 8)
                            {
                                // Only the acknowledgement is checked. The written values are not
                                // read back in this case.
                                cmdMode = 2;
                                myDelegate = delegate ()
                                {
                                    InitTools();
                                    MessageBox.Show("写入校准参数成功！");
                                };
                                Dispatcher.Invoke(myDelegate);
                            }
                            else
                            {
                                // Every call in this loop passes its arguments as distance, angle,
                                // intensity, in that order.
                                WriteCalibratePars(distanceCalibratePar, angleCalibratePar, intensityCalibratePar);
                            }
                            infoFrame.Initialize();
                            break;

                        //读取校准信息
                        case 56:
                            Recv = udpClient.Receive(ref iep);
                            nActuralRecv = Recv.Length;
                            infoFrame.Parse(Recv, ref nActuralRecv);
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            // State 56 runs as read, measure, write, read again. The first 4/2
                            // reply measures and writes. The 4/8 acknowledgement sets
                            // calibrateState to 1 and reads again, and the next 4/2 reply measures
                            // once more and reports.
                            if (infoFrame.CmdType == 4 && infoFrame.SubType == 2)
                            {
                                ParseCalibrateInfo(infoFrame);
                                myDelegate = delegate ()
                                {
                                    tbAngleCalibratePar.Text = angleCalibratePar.ToString();
                                    tbDistanceCalibratePar.Text = distanceCalibratePar.ToString();
                                    tbIntensityCalibratePar.Text = intensityCalibratePar.ToString();
                                };
                                // Queued without waiting, so the parameters are shown while the
                                // worker is already sampling frames below.
                                Dispatcher.BeginInvoke(myDelegate);

                                // Totals and the sample count are reset for each 4/2 reply, so the
                                // second measurement after the write starts from zero.
                                pieceATotalAngle = 0;
                                pieceBTotalAngle = 0;
                                sampleCount = 0;
                                // Passed to RadarAngDeviationCalculate for every frame, so the
                                // pieces are located using the driver's current point spacing.
                                angleResolution = radarDriver.AngResolution;
                                var nCheckCount = 0;
                                // Reads frames until maxSampleCount good ones are in, a read
                                // fails, or the limit for rejected frames is reached.
                                while (sampleCount < maxSampleCount)
                                {
                                    bres = radarDriver.GetDistanceIntensity(ref Distances, ref Intensitys);
                                    if (!bres)
                                    {
                                        // A driver failure here ends the session, unlike state 51,
                                        // which only sets mode 0.
                                        bBreak = true;
                                        myDelegate = delegate ()
                                        {
                                            MessageBox.Show("获取数据失败！");
                                        };
                                        Dispatcher.BeginInvoke(myDelegate);
                                        break;
                                    }
                                    // Both pieces are measured on the same frame. A return value
                                    // of -45.0 or less is taken as "no valid piece found", and the
                                    // frame is not counted.
                                    pieceAAvgAngle = RadarAngDeviationCalculate(Distances, pieceAStdAngle, pieceMaxAngleDlt, pieceStdDistance, pieceMaxDistanceDlt, angleResolution, -45.0);
                                    // Runs the same search for piece B with its own standard
                                    // angle. The limits on distance and angle spread are shared by
                                    // both pieces.
                                    pieceBAvgAngle = RadarAngDeviationCalculate(Distances, pieceBStdAngle, pieceMaxAngleDlt, pieceStdDistance, pieceMaxDistanceDlt, angleResolution, -45.0);
                                    if (pieceAAvgAngle > -45.0 && pieceBAvgAngle > -45.0)
                                    {
                                        pieceATotalAngle += pieceAAvgAngle;
                                        pieceBTotalAngle += pieceBAvgAngle;
                                        sampleCount++;
                                    }
                                    else
                                    {
                                        nCheckCount++;
                                        // The measurement gives up after maxSampleCount / 4
                                        // rejected frames. For example, with 100 samples it stops
                                        // after 25 failures.
                                        if (nCheckCount >= maxSampleCount / 4)
                                        {
                                            break;
                                        }
                                    }
                                }
                                // bBreak is already set. This break leaves the switch, so the loop
                                // ends on its next check.
                                if (!bres)
                                {
                                    bBreak = true;
                                    break;
                                }
                                // Reached only when the limit for rejected frames was hit. Nothing
                                // is written to the device on this path.
                                if (nCheckCount >= maxSampleCount / 4)
                                {
                                    cmdMode = 2;
                                    myDelegate = delegate ()
                                    {
                                        InitTools();
                                        MessageBox.Show("无法获取有效数据，角度校准失败！");
                                    };
                                    Dispatcher.BeginInvoke(myDelegate);
                                    break;
                                }
                                // Always true when reached: the while loop ends only on a failed
                                // read, on the rejection limit, or on reaching maxSampleCount, and
                                // the first two have already left the case.
                                if (sampleCount >= maxSampleCount)
                                {
                                    // Each piece angle is averaged over the accepted frames, and
                                    // the 90° estimate is the mean of the two. Example: pieces at
                                    // 89.8° and 90.4° give 90.1°.
                                    pieceAAvgAngle = pieceATotalAngle / sampleCount;
                                    pieceBAvgAngle = pieceBTotalAngle / sampleCount;
                                    nineZeroAvgAngle = (pieceAAvgAngle + pieceBAvgAngle) / 2.0;
                                    // Deviation from 90° in whole angleStep units, first truncated
                                    // and then rounded away from zero when the remainder is more
                                    // than half a step. For example, a deviation of 2.6 steps
                                    // becomes 2, the remainder 0.6 step is over 0.5, so the result
                                    // is 3; 0.6 step becomes 0 and then 1.
                                    angleDlt = (int)((nineZeroAvgAngle - 90) / angleStep);
                                    if (Math.Abs(nineZeroAvgAngle - 90 - angleDlt * angleStep) > (angleStep * 1.0) / 2.0)
                                    {
                                        if (nineZeroAvgAngle > 90)
                                        {
                                            angleDlt++;
                                        }
                                        else
                                        {
                                            angleDlt--;
                                        }
                                    }
                                }
                                //读取校准信息后如果是校准参数写入下位机
                                if (calibrateState == 0)
                                {
                                    // angleCalibratePar is counted in angleStep units. The
                                    // measured step count is added to the value read from the
                                    // device.
                                    angleCalibratePar += angleDlt;
                                    // Only the angle parameter changes here. The distance and
                                    // intensity parameters are written back with the values just
                                    // read.
                                    WriteCalibratePars(distanceCalibratePar, angleCalibratePar, intensityCalibratePar);
                                }
                                else
                                {
                                    cmdMode = 2;
                                    myDelegate = delegate ()
                                    {
                                        // The angle shown is the one measured after the write and
                                        // the read-back, so it reflects the parameters the device
                                        // now holds.
                                        tbCalibratedAngle.Text = nineZeroAvgAngle.ToString("F2");
                                        InitTools();
                                        MessageBox.Show("角度校准完成！");
                                    };
                                    Dispatcher.BeginInvoke(myDelegate);
                                }
                            }
                            else if (infoFrame.CmdType == 4 && infoFrame.SubType == 8)
                            {
                                calibrateState = 1;
                                ReadCalibratePars();
                            }
                            else
                            {
                                // Other replies repeat the parameter read, which restarts the
                                // exchange at the 4/2 reply.
                                ReadCalibratePars();
                            }

                            infoFrame.Initialize();
                            break;

                        //矫正距离
                        case 57:
                            Recv = udpClient.Receive(ref iep);
                            nActuralRecv = Recv.Length;
                            infoFrame.Parse(Recv, ref nActuralRecv);
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            // Same sequence as state 56: read, measure, write, read again, and
                            // report on the second 4/2 reply. Here the sample is the 0° distance
                            // instead of the two angle pieces.
                            if (infoFrame.CmdType == 4 && infoFrame.SubType == 2)
                            {
                                ParseCalibrateInfo(infoFrame);
                                myDelegate = delegate ()
                                {
                                    tbAngleCalibratePar.Text = angleCalibratePar.ToString();
                                    tbDistanceCalibratePar.Text = distanceCalibratePar.ToString();
                                    tbIntensityCalibratePar.Text = intensityCalibratePar.ToString();
                                };
                                Dispatcher.BeginInvoke(myDelegate);

                                sampleCount = 0;
                                // Taken from the driver on each run, so zeroIndex matches the
                                // spacing that is actually streamed.
                                angleResolution = radarDriver.AngResolution;
                                // The point at index 45 / resolution looks at 0°, because the scan
                                // starts at -45°. At 0.25° this is index 180.
                                zeroIndex = (int)(45.0 / angleResolution);
                                zeroAvgDistance = 0;
                                zeroTotalDistance = 0;
                                var nCheckCount = 0;

                                while (sampleCount < maxSampleCount)
                                {
                                    bres = radarDriver.GetDistanceIntensity(ref Distances, ref Intensitys);
                                    if (!bres)
                                    {
                                        bBreak = true;
                                        myDelegate = delegate ()
                                        {
                                            MessageBox.Show("获取数据失败！");
                                        };
                                        Dispatcher.BeginInvoke(myDelegate);
                                        break;
                                    }
                                    // Only frames within 500 of zeroStandDistance count. As in
                                    // state 56, the measurement gives up after maxSampleCount / 4
                                    // rejected frames.
                                    if (Math.Abs(Distances[zeroIndex] - zeroStandDistance) < 500)
                                    {
                                        sampleCount++;
                                        zeroTotalDistance += Distances[zeroIndex];
                                    }
                                    else if (++nCheckCount >= maxSampleCount / 4)
                                    {
                                        break;
                                    }
                                }
                                // bBreak is already set by the failure branch in the loop, so
                                // leaving the switch here ends the session.
                                if (!bres)
                                {
                                    break;
                                }
                                // The failure test here uses the sample count rather than
                                // nCheckCount. After the loop stops at the rejection limit, the
                                // count is below maxSampleCount, so the result matches state 56.
                                if (sampleCount < maxSampleCount)
                                {
                                    cmdMode = 2;
                                    myDelegate = delegate ()
                                    {
                                        InitTools();
                                        MessageBox.Show("无法获取有效数据，距离校准失败！");
                                    };
                                    Dispatcher.BeginInvoke(myDelegate);
                                    break;
                                }
                                if (sampleCount >= maxSampleCount)
                                {
                                    zeroAvgDistance = zeroTotalDistance / sampleCount;
                                    // The correction is the standard minus the mean, as an int.
                                    // For example, a standard of 5000 and a mean of 4988 add +12
                                    // to distanceCalibratePar.
                                    distanceDlt = (int)(zeroStandDistance - zeroAvgDistance);
                                }
                                //距离矫正时由下发下位机
                                if (calibrateState == 0)
                                {
                                    // Only the distance parameter changes. As in state 56, the 4/8
                                    // acknowledgement sets calibrateState to 1, and the read that
                                    // follows measures again and ends in the report branch.
                                    distanceCalibratePar += distanceDlt;
                                    WriteCalibratePars(distanceCalibratePar, angleCalibratePar, intensityCalibratePar);
                                }
                                else
                                {
                                    cmdMode = 2;
                                    myDelegate = delegate ()
                                    {
                                        // Shows the mean 0° distance from the second measurement,
                                        // taken with the parameters just written.
                                        tbCalibratedDistance.Text = zeroAvgDistance.ToString("F2");
                                        InitTools();
                                        MessageBox.Show("距离校准完成！");
                                    };
                                    Dispatcher.BeginInvoke(myDelegate);
                                }
                            }
                            else if (infoFrame.CmdType == 4 && infoFrame.SubType == 8)
                            {
                                calibrateState = 1;
                                ReadCalibratePars();
                            }
                            else
                            {
                                ReadCalibratePars();
                            }
                            infoFrame.Initialize();
                            break;

                        //校准距离、角度
                        case 58:
                            Recv = udpClient.Receive(ref iep);
                            nActuralRecv = Recv.Length;
                            infoFrame.Parse(Recv, ref nActuralRecv);
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            // The same sequence once more, but angle and distance are both
                            // measured from one set of accepted frames and written in a single
                            // call.
                            if (infoFrame.CmdType == 4 && infoFrame.SubType == 2)
                            {
                                ParseCalibrateInfo(infoFrame);
                                myDelegate = delegate ()
                                {
                                    tbAngleCalibratePar.Text = angleCalibratePar.ToString();
                                    tbDistanceCalibratePar.Text = distanceCalibratePar.ToString();
                                    tbIntensityCalibratePar.Text = intensityCalibratePar.ToString();
                                };
                                Dispatcher.BeginInvoke(myDelegate);

                                pieceATotalAngle = 0;
                                pieceBTotalAngle = 0;
                                sampleCount = 0;
                                angleResolution = radarDriver.AngResolution;
                                zeroIndex = (int)(45.0 / angleResolution);
                                zeroAvgDistance = 0;
                                zeroTotalDistance = 0;
                                var nCheckCount = 0;
                                while (sampleCount < maxSampleCount)
                                {
                                    bres = radarDriver.GetDistanceIntensity(ref Distances, ref Intensitys);
                                    if (!bres)
                                    {
                                        bBreak = true;
                                        myDelegate = delegate ()
                                        {
                                            MessageBox.Show("获取数据失败！");
                                        };
                                        Dispatcher.BeginInvoke(myDelegate);
                                        break;
                                    }
                                    pieceAAvgAngle = RadarAngDeviationCalculate(Distances, pieceAStdAngle, pieceMaxAngleDlt, pieceStdDistance, pieceMaxDistanceDlt, angleResolution, -45.0);
                                    pieceBAvgAngle = RadarAngDeviationCalculate(Distances, pieceBStdAngle, pieceMaxAngleDlt, pieceStdDistance, pieceMaxDistanceDlt, angleResolution, -45.0);
                                    if (pieceAAvgAngle > -45.0 && pieceBAvgAngle > -45.0)
                                    {
                                        pieceATotalAngle += pieceAAvgAngle;
                                        pieceBTotalAngle += pieceBAvgAngle;
                                        sampleCount++;
                                        // The 0° distance is summed only for frames where both
                                        // angle pieces are valid, so angle and distance come from
                                        // the same set of frames.
                                        zeroTotalDistance += Distances[zeroIndex];
                                    }
                                    else
                                    {
                                        nCheckCount++;
                                    }
                                    // Checked on every pass, unlike state 56, where it is checked
                                    // only after a rejected frame. The result is the same, because
                                    // the count only changes on rejection.
                                    if (nCheckCount >= maxSampleCount/4)
                                    {
                                        break;
                                    }
                                }
                                if (!bres)
                                {
                                    break;
                                }
                                if (nCheckCount >= maxSampleCount / 4)
                                {
                                    cmdMode = 2;
                                    myDelegate = delegate ()
                                    {
                                        InitTools();
                                        MessageBox.Show("无法获取有效数据，校验失败！");
                                    };
                                    Dispatcher.BeginInvoke(myDelegate);
                                    break;
                                }
                                // Always true when reached, for the same reason as in state 56.
                                // Both corrections come from the same sampleCount frames.
                                if (sampleCount >= maxSampleCount)
                                {
                                    pieceAAvgAngle = pieceATotalAngle / sampleCount;
                                    pieceBAvgAngle = pieceBTotalAngle / sampleCount;
                                    nineZeroAvgAngle = (pieceAAvgAngle + pieceBAvgAngle) / 2.0;
                                    angleDlt = (int)((nineZeroAvgAngle - 90) / angleStep);
                                    if (Math.Abs(nineZeroAvgAngle - 90 - angleDlt * angleStep) > (angleStep * 1.0) / 2.0)
                                    {
                                        if (nineZeroAvgAngle > 90)
                                        {
                                            angleDlt++;
                                        }
                                        else
                                        {
                                            angleDlt--;
                                        }
                                    }
                                    zeroAvgDistance = zeroTotalDistance / sampleCount;
                                    distanceDlt = (int)(zeroStandDistance - zeroAvgDistance);
                                }
                                //读取校准信息后如果是校准参数写入下位机
                                if (calibrateState == 0)
                                {
                                    angleCalibratePar += angleDlt;
                                    distanceCalibratePar += distanceDlt;
                                    WriteCalibratePars(distanceCalibratePar, angleCalibratePar, intensityCalibratePar);
                                }
                                else
                                {
                                    cmdMode = 2;
                                    myDelegate = delegate ()
                                    {
                                        tbCalibratedAngle.Text = nineZeroAvgAngle.ToString("F2");
                                        tbCalibratedDistance.Text = zeroAvgDistance.ToString("F2");
                                        InitTools();
                                        MessageBox.Show("校准完成！");
                                    };
                                    Dispatcher.BeginInvoke(myDelegate);
                                }
                            }
                            else if (infoFrame.CmdType == 4 && infoFrame.SubType == 8)
                            {
                                calibrateState = 1;
                                ReadCalibratePars();
                            }
                            else
                            {
                                ReadCalibratePars();
                            }
                            infoFrame.Initialize();
                            break;

                        //强度测量
                        case 59:
                            Recv = udpClient.Receive(ref iep);
                            nActuralRecv = Recv.Length;
                            infoFrame.Parse(Recv, ref nActuralRecv);
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            // Intensity calibration runs as a sequence of replies. 4/1 resets
                            // calibrateState and reads the parameters. 4/2 with state 0 requests
                            // the fit-times info. The first 2/1 reply parses that info, requests
                            // the first 512-entry block and sets state 1. Later 2/1 replies read
                            // block by block until finished, then measure and write. The write
                            // acknowledgement 4/8 triggers a read, and the 4/2 reply with state 1
                            // reports completion.
                            if (infoFrame.CmdType == 4 && infoFrame.SubType == 1)
                            {
                                calibrateState = 0;
                                ReadCalibratePars();
                            }
                            else if (infoFrame.CmdType == 4 && infoFrame.SubType == 2)
                            {
                                ParseCalibrateInfo(infoFrame);
                                if (calibrateState == 0)
                                {
                                    ReadFitTimesInfo();
                                }
                                else
                                {
                                    // With state 1 this 4/2 reply is the read-back after the
                                    // write, so the intensity parameter shown is the one the
                                    // device holds.
                                    cmdMode = 2;
                                    myDelegate = delegate ()
                                    {
                                        tbAngleCalibratePar.Text = angleCalibratePar.ToString();
                                        tbDistanceCalibratePar.Text = distanceCalibratePar.ToString();
                                        tbIntensityCalibratePar.Text = intensityCalibratePar.ToString();
                                        InitTools();
                                        MessageBox.Show("强度校准完成！");
                                    };
                                    Dispatcher.BeginInvoke(myDelegate);
                                }
                            }
                            else if (infoFrame.CmdType == 2 && infoFrame.SubType == 1)
                            {
                                if (calibrateState == 0)
                                {
                                    ParseFitTimesInfo(infoFrame);
                                    // The start index comes from samplePoints. Its CurIndex and
                                    // IsFinishReadFitTimes track how far the block reads have got,
                                    // and each request asks for 512 entries.
                                    ReadFitTimes(samplePoints.CurIndex, 512);
                                    calibrateState = 1;
                                }
                                else
                                {
                                    ParseFitTimes(infoFrame);
                                    if (!samplePoints.IsFinishReadFitTimes)
                                    {
                                        ReadFitTimes(samplePoints.CurIndex, 512);
                                    }
                                    else
                                    {
                                        var bRepeat = samplePoints.IsRechoFitTimesCorrect;
                                        // The next 20 frames are read and dropped, so they are not
                                        // part of the averages.
                                        for (int i = 0; i < 20; i++)
                                        {
                                            radarDriver.GetDistanceIntensity(ref Distances, ref Intensitys);
                                        }
                                        // The accumulation arrays are cleared for 3072 entries, so
                                        // pointCount must not exceed 3072.
                                        Array.Clear(totalDistance, 0, 3072);
                                        Array.Clear(totalIntensity, 0, 3072);
                                        Array.Clear(avgDistance, 0, 3072);
                                        Array.Clear(avgIntensity, 0, 3072);
                                        Array.Clear(distanceCounts, 0, 3072);
                                        Array.Clear(intensityCounts, 0, 3072);
                                        sampleCount = 0;
                                        angleResolution = radarDriver.AngResolution;
                                        // Point count and resolution come from the driver, so the
                                        // averaging loops cover exactly the points streamed.
                                        pointCount = radarDriver.PointsCount;
                                        // Index 135 / resolution is the 90° direction. Index 141 /
                                        // resolution is 96°. At 0.5° these are indices 270 and
                                        // 282.
                                        nineZeroIndex = (int)(135.0 / angleResolution);
                                        nineZeroAvgDistance = 0;
                                        nineZeroTotalDistance = 0;
                                        intensityCalibrateBlackIndex = (int)(141.0 / angleResolution);
                                        // Adds up every point of each frame with no filtering
                                        // until maxSampleCount frames are in. This loop has no
                                        // limit for rejected frames.
                                        while (sampleCount < maxSampleCount)
                                        {
                                            bres = radarDriver.GetDistanceIntensity(ref Distances, ref Intensitys);
                                            if (!bres)
                                            {
                                                bBreak = true;
                                                myDelegate = delegate ()
                                                {
                                                    MessageBox.Show("获取数据失败！");
                                                };
                                                Dispatcher.BeginInvoke(myDelegate);
                                                break;
                                            }
                                            for (var i = 0; i < pointCount; i++)
                                            {
                                                totalDistance[i] += Distances[i];
                                                totalIntensity[i] += Intensitys[i];
                                            }
                                            sampleCount++;
                                        }
                                        // bBreak is already set, so leaving the switch here ends
                                        // the session without a write.
                                        if (!bres)
                                        {
                                            break;
                                        }
                                        // Per-point means over all sampled frames. Only the
                                        // entries at the 90° and 96° indices are used below.
                                        for (var i = 0; i < pointCount; i++)
                                        {
                                            avgDistance[i] = totalDistance[i] / sampleCount;
                                            avgIntensity[i] = totalIntensity[i] / sampleCount;
                                        }
                                        nineZeroAvgDistance = avgDistance[nineZeroIndex];
                                        nineZeroAvgIntensity = avgIntensity[nineZeroIndex];
                                        //强度校准
                                        dlt = intensityCalibrateBlackIndex * radarDriver.AngResolution - 45.0;
                                        // dlt is first the black point's angle: its index times
                                        // the resolution, minus the −45° start. It then becomes
                                        // the distance from 90°. At 0.5°, index 282 gives 96° and
                                        // so 6°.
                                        dlt = Math.Abs(dlt - 90);
                                        // The black-target distance is projected onto the 90°
                                        // axis. For example, 2000 × cos 6° ≈ 1989.
                                        intensityCalibrateBlackDistance = avgDistance[intensityCalibrateBlackIndex] * Math.Cos(dlt * Math.PI / 180);
                                        // Intensity difference per unit of distance difference,
                                        // truncated to int. For example, (15000 − 12000) / |1989 −
                                        // 1800| = 3000 / 189 ≈ 15. This needs the two distances to
                                        // differ.
                                        intensityCalibratePar = (int)((nineZeroAvgIntensity - samplePoints.RechoMaxWidth) / (Math.Abs(intensityCalibrateBlackDistance - nineZeroAvgDistance)));
                                        // Writes the new intensity parameter with the distance and
                                        // angle parameters unchanged. The 4/8 acknowledgement then
                                        // starts the read, whose 4/2 reply reports completion
                                        // because calibrateState is 1.
                                        WriteCalibratePars(distanceCalibratePar, angleCalibratePar, intensityCalibratePar);
                                        myDelegate = delegate ()
                                        {
                                            tbDistanceDlt.Text = Math.Abs(intensityCalibrateBlackDistance - nineZeroAvgDistance).ToString("F2");
                                            tbIntensityDlt.Text = (nineZeroAvgIntensity - samplePoints.RechoMaxWidth).ToString("F2");
                                        };
                                        Dispatcher.BeginInvoke(myDelegate);
                                    }
                                }
                            }
                            else if (infoFrame.CmdType == 4 && infoFrame.SubType == 8)
                            {
                                // Only triggers the read-back. calibrateState is already 1, since
                                // it was set when the fit-times info was parsed.
                                ReadCalibratePars();
                            }
                            // A complete frame of any other type is dropped here without a new
                            // request, unlike states 53 to 58.
                            infoFrame.Initialize();
                            break;

                        //水平度检测
                        case 60:
                            // Only the distance buffers are cleared. Intensities play no part in
                            // this check.
                            Array.Clear(totalDistance, 0, 3072);
                            Array.Clear(distanceCounts, 0, 3072);
                            Array.Clear(avgDistance, 0, 3072);
                            sampleCount = 0;
                            pointCount = radarDriver.PointsCount;
                            angleResolution = radarDriver.AngResolution;
                            // Runs on driver frames alone: no request is sent, and there is no
                            // limit for rejected frames.
                            while (sampleCount < maxSampleCount)
                            {
                                bres = radarDriver.GetDistanceIntensity(ref Distances, ref Intensitys);
                                if (!bres)
                                {
                                    bBreak = true;
                                    myDelegate = delegate ()
                                    {
                                        MessageBox.Show("获取数据失败，测试终止！");
                                    };
                                    Dispatcher.BeginInvoke(myDelegate);
                                    break;
                                }
                                for (var j = 0; j < pointCount; j++)
                                {
                                    // Distances at or above invalidDistance are left out. A point
                                    // that never gets a valid sample keeps an average of 0.
                                    if (Distances[j] < invalidDistance)
                                    {
                                        totalDistance[j] += Distances[j];
                                        distanceCounts[j]++;
                                    }
                                }
                                sampleCount++;
                            }
                            if (!bres)
                            {
                                break;
                            }
                            for (var j = 0; j < pointCount; j++)
                            {
                                if (distanceCounts[j] > 0)
                                {
                                    avgDistance[j] = totalDistance[j] / distanceCounts[j];
                                }
                            }
                            // Piece A is searched around 180° and piece B around 0°, both at a
                            // standard distance of 4000.
                            pieceAAvgAngle = RadarAngDeviationCalculate(avgDistance, 180, pieceMaxAngleDlt, 4000, pieceMaxDistanceDlt, angleResolution, -45.0);
                            pieceBAvgAngle = RadarAngDeviationCalculate(avgDistance, 0, pieceMaxAngleDlt, 4000, pieceMaxDistanceDlt, angleResolution, -45.0);

                            // For a level scanner the two pieces are 180° apart, so alfa is 0. The
                            // tolerance is in points: for example, alfa 0.2° at 0.25° resolution
                            // gives dlt 0.8, which is compared with lineCriterion.
                            alfa = pieceAAvgAngle - pieceBAvgAngle - 180;
                            dlt = alfa / angleResolution;

                            // The check runs once per entry, and the mode returns to live polling
                            // straight after.
                            cmdMode = 2;
                            myDelegate = delegate ()
                            {
                                tbAngleResolution.Text = angleResolution.ToString("F2");
                                piece1Angle.Text = pieceAAvgAngle.ToString("F2");
                                piece2Angle.Text = pieceBAvgAngle.ToString("F2");
                                tbAlfa.Text = alfa.ToString("F2");
                                if (Math.Abs(dlt) <= lineCriterion)
                                {
                                    imgLineResult.Source = new BitmapImage(new Uri(@"pack://application:,,,/CaltaRix;component/Assets/Images/Yes.png"));
                                }
                                else
                                {
                                    imgLineResult.Source = new BitmapImage(new Uri(@"pack://application:,,,/CaltaRix;component/Assets/Images/No.png"));
                                }
                                InitTools();
                            };
                            Dispatcher.BeginInvoke(myDelegate);

                            infoFrame.Initialize();
                            break;

                        //精度检测
                        case 61:
                            counter = 0;
                            // Exactly 100 successful frames are collected, so
                            // precisionInfo.Distances needs at least 100 entries. Failed reads are
                            // retried with no delay and no limit. counter is shared with state 50.
                            while (counter < 100)
                            {
                                bres = radarDriver.GetDistanceIntensity(ref Distances, ref Intensitys);
                                if (bres)
                                {
                                    // The resolution and the 90° index are taken from the first
                                    // good frame. At 0.25° that index is 540.
                                    if (counter == 0)
                                    {
                                        angleResolution = radarDriver.AngResolution;
                                        nineZeroIndex = (int)(135.0 / angleResolution);
                                    }
                                    precisionInfo.Distances[counter] = Distances[nineZeroIndex];
                                    counter++;
                                }
                            }
                            // Uses the 100 stored 90° distances. The boxes below show the results
                            // through precisionInfo's properties.
                            precisionInfo.CalcRepeatPrecision();
                            cmdMode = 2;
                            myDelegate = delegate ()
                            {
                                tbAvgDistance.Text = precisionInfo.AvDistance.ToString();
                                tbAvgDistance68.Text = precisionInfo.AvDistance68.ToString();
                                tbMinDistance68.Text = precisionInfo.DownDistance68.ToString();
                                tbMaxDistance68.Text = precisionInfo.UpDistance68.ToString();
                                // Shows how far the 68 % average lies from precisionInfo.Location.
                                tbDistanceDlt68.Text = (precisionInfo.AvDistance68 - precisionInfo.Location).ToString();
                                InitTools();
                                MessageBox.Show("测试完成！");
                            };
                            Dispatcher.BeginInvoke(myDelegate);
                            break;

                        //写型号 sn
                        case 62:
                            Recv = udpClient.Receive(ref iep);
                            nActuralRecv = Recv.Length;
                            infoFrame.Parse(Recv, ref nActuralRecv);
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            // Reply 1/2 acknowledges the model and serial write. Any other
                            // complete frame repeats WriteDeviceInfo.
                            if (infoFrame.CmdType == 1 && infoFrame.SubType == 2)
                            {
                                cmdMode = 2;
                                myDelegate = delegate ()
                                {
                                    InitTools();
                                    MessageBox.Show("写入型号、SN成功！");
                                };
                                Dispatcher.Invoke(myDelegate);
                            }
                            else
                            {
                                WriteDeviceInfo();
                            }
                            infoFrame.Initialize();
                            break;

                        //读基准
                        case 63:
                            Recv = udpClient.Receive(ref iep);
                            nActuralRecv = Recv.Length;
                            infoFrame.Parse(Recv, ref nActuralRecv);
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            if (infoFrame.CmdType == 14 && infoFrame.SubType == 1)
                            {
                                StringBuilder sb = new StringBuilder();

                                // Payload layout: byte 0 is the count, bytes 1–2 hold baseValue
                                // big-endian, then count big-endian distances, then count
                                // big-endian intensities. For example, with a count of 3 the
                                // distances are at bytes 3–8 and the intensities at bytes 9–14.
                                baseCount = infoFrame.Data[0];
                                baseValue = (infoFrame.Data[1] << 8) + infoFrame.Data[2];//有效基准数组
                                // The arrays are only replaced when too short, so they may be
                                // longer than baseCount. Entries beyond baseCount are stale.
                                if (baseDistances == null || baseDistances.Length < baseCount)
                                {
                                    baseDistances = new int[baseCount];
                                    baseIntensitys = new int[baseCount];
                                }
                                //基准数据打印
                                for (var i = 0; i < baseCount; i++)
                                {
                                    sb.Append("(");
                                    // Example with count 3: entry 1 takes its distance from bytes
                                    // 5 and 6 and its intensity from bytes 11 and 12. Bytes 0x0F
                                    // and 0xA0 give 4000.
                                    baseDistances[i] = (infoFrame.Data[3 + i * 2] << 8) + infoFrame.Data[4 + i * 2];//距离基准数组
                                    sb.Append(baseDistances[i]);
                                    sb.Append(",");
                                    baseIntensitys[i] = (infoFrame.Data[3 + 2 * baseCount + i * 2] << 8) + infoFrame.Data[4 + 2 * baseCount + i * 2];//强度基准数组
                                    sb.Append(baseIntensitys[i]);
                                    sb.Append(")");
                                    sb.Append(" ");
                                    // Ten (distance, intensity) pairs are printed per line.
                                    if ((i + 1) % 10 == 0)
                                    {
                                        sb.AppendLine();
                                    }
                                }
                                cmdMode = 2;
                                myDelegate = delegate ()
                                {
                                    tbBaseCount.Text = baseCount.ToString();
                                    tbBaseValue.Text = baseValue.ToString();
                                    // The text built on the worker reaches the UI only through
                                    // this Invoke, which waits for the delegate to finish.
                                    tbBaseDistIntensity.Text = sb.ToString();
                                    InitTools();
                                    MessageBox.Show("读取基准完成！");
                                };
                                Dispatcher.Invoke(myDelegate);
                            }
                            else
                            {
                                // Other frames resend the base-info request.
                                ReadBaseInfo();
                            }
                            infoFrame.Initialize();
                            break;

                        //读FPGA粗糙度 距离有效点
                        case 64:
                            Recv = udpClient.Receive(ref iep);
                            nActuralRecv = Recv.Length;
                            infoFrame.Parse(Recv, ref nActuralRecv);
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            if (infoFrame.CmdType == 1 && infoFrame.SubType == 0xA0)
                            {
                                ParseFpgaInfo(infoFrame);
                                if (!stopScan)
                                {
                                    // FPGA info is polled about once per second until stopScan is
                                    // set. The last reply is shown synchronously before returning
                                    // to state 2.
                                    Thread.Sleep(1000);
                                    // The view is updated after the one-second pause, so each
                                    // reply appears about a second after it arrived.
                                    myDelegate = delegate ()
                                    {
                                        UpdateFpgaInfoView();
                                    };
                                    Dispatcher.BeginInvoke(myDelegate);
                                    // The next request goes out only after the pause, which sets
                                    // the polling interval.
                                    ReadFpgaInfo();
                                }
                                else
                                {
                                    cmdMode = 2;
                                    myDelegate = delegate ()
                                    {
                                        UpdateFpgaInfoView();
                                        InitTools();
                                    };
                                    Dispatcher.Invoke(myDelegate);
                                }
                            }
                            else
                            {
                                // Any other complete frame resends the FPGA info request.
                                ReadFpgaInfo();
                            }
                            infoFrame.Initialize();
                            break;

                        //独占命令
                        case 100:
                            Recv = udpClient.Receive(ref iep);
                            nActuralRecv = Recv.Length;
                            infoFrame.Parse(Recv, ref nActuralRecv);
                            if (!infoFrame.RecvAll)
                            {
                                continue;
                            }
                            // Reply 0/2 ends the session. Any other frame resends the exclusive
                            // connect request with mode 0x02.
                            if (infoFrame.CmdType == 0 && infoFrame.SubType == 2)
                            {
                                bBreak = true;
                                myDelegate = delegate ()
                                {
                                    MessageBox.Show("连接断开！");
                                };
                                Dispatcher.Invoke(myDelegate);
                            }
                            else
                            {
                                CommunicationConnect(0x02);
                            }
                            infoFrame.Initialize();
                            break;

                        // Modes 31–34 and 37–49 have empty bodies. Setting one leaves the loop
                        // idle until cmdMode changes.
                        case 31:
                            break;

                        case 32:
                            break;

                        case 33:
                            break;

                        case 34:
                            break;

                        case 37:
                            break;

                        case 38:
                            break;

                        case 39:
                            break;

                        case 40:
                            break;

                        case 41:
                            break;

                        case 42:
                            break;

                        case 43:
                            break;

                        case 44:
                            break;

                        case 45:
                            break;

                        case 46:
                            break;

                        case 47:
                            break;

                        case 48:
                            break;

                        case 49:
                            break;
                    }
                }
            }
            catch (System.Exception)
            {
                // Any uncaught exception, including receive failures in states without a local
                // try, ends the session with this message before the finally block runs.
                myDelegate = delegate () { MessageBox.Show("通信异常！"); };
                // Invoke waits for the message to be closed, so the client is closed only
                // afterwards, in finally.
                Dispatcher.Invoke(myDelegate);
            }
            finally
            {
                // Resets to mode 0, which has no case. A new session's loop then does nothing
                // until cmdMode is set again.
                cmdMode = 0;
                bBreak = true;
                udpClient.Close();
                myDelegate = delegate ()
                {
                    InitTools();
                };
                // Resets the tools synchronously as the worker's last step, after any message from
                // the catch block has been closed.
                Dispatcher.Invoke(myDelegate);
            }
        }
    }
}
