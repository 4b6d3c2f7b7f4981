/*
 * Runs the serial-port worker loop. Each pass dispatches on the shared cmdMode field. Most cases
 * wait briefly for bytes, append them to a local buffer and let infoFrame.Parse assemble a reply.
 * Once infoFrame.RecvAll is set, the case either finishes its job or sends the next request
 * through helpers such as ReadScanProfile or ReadCalibratePars. Multi-step jobs are chains of
 * request and reply inside one mode, with fields such as calibrateState, sampleCount and
 * scanProfile carrying progress between passes. UI work goes through myDelegate on the Dispatcher.
 * A finished job sets cmdMode to CMD_FREE_LIBRARY, and setting bBreak ends the loop, after which
 * the finally block disconnects and closes the port.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Threading;
using System.Diagnostics;
using CaltaRix.Models;

namespace CaltaRix
{
    /// <summary>
    /// 主窗口设计
    /// </summary>
    public partial class MainWindow : Window
    {

        #region 函数定义及入参
        /// <summary>
        /// 向设备发指令的函数（线程函数）
        /// </summary>
        private void RecvAndSendThreadFuncFront()
        {
            // Cleared at the start so that a stop flag left set by an earlier run does not end
            // this one at once. The loop below runs until the port check, a disconnect reply, a
            // refused model switch or a failed strength-calibration read sets it again. The
            // finally block then closes the port.
            bBreak = false;
            // Working arrays for one scan. radarDriver.GetDistanceIntensity fills both, and the
            // calibration cases copy scanProfile.Data into the distance array. Any index derived
            // from an angle, such as 135 divided by the resolution, must stay below 3000.
            int[] arrReadDistance = new int[3000];
            int[] arrReadIntensity = new int[3000];
            // Result of the last driver read. It is a local of the whole method, so its value
            // carries from one pass, and from one case, to the next; the mean, scan-rate and
            // strength cases all read and write it.
            bool bSuccess = true;
            // Accumulation buffer for serial bytes. Every Read appends after the nAccBytes bytes
            // already held and asks for at most 10000 - nAccBytes bytes. A reply split over
            // several passes therefore ends up contiguous for the parser.
            byte[] arrRecvMsg = new byte[10000];
            // Count of valid bytes at the start of arrRecvMsg. infoFrame.Parse takes it by
            // reference, so the parser decides how it changes once bytes are consumed. The resend
            // path sets it to 0 to drop a partial reply.
            int nAccBytes = 0;
            // Holds BytesToRead while waiting, then the byte count returned by Read.
            int nRecvBytes = 0;
            // Receives the 40 bytes of model and serial number taken from a model/SN reply.
            // ps.IsCompatibleTo checks them, and ProjectSerialize validates and converts them.
            byte[] arrRecvModelSN = new byte[40];
            // Timer used only by the scan-rate test; it is restarted before, and stopped after,
            // its batch of driver reads.
            Stopwatch sw = new Stopwatch();

            // Any exception not caught inside a case ends the whole loop here. The catch below
            // reports it, and the finally block disconnects in every case.
            try
            {
                // One pass handles one step of the current mode. Modes with an empty case come
                // straight back here with no delay, and only the idle mode sleeps, so the pace is
                // set by the waits inside each case.
                while (!bBreak)
                {
                    // sendCount 每次发指令前加1，一旦发指令能读回来数据置0。
                    // 用来判断是不是发指令如果下位机无数据返回（串口问题）那么就会不停的发指令。
                    sendCount++;
                    // Sampled once per pass. The wait loops in the cases compare it with
                    // recvBytesCount and keep polling until that many bytes are waiting or ten
                    // polls have passed.
                    nRecvBytes = serialPort.BytesToRead;    // 串口缓冲区读到的字节数

                    // Checked on every pass, whatever the mode, so a port closed by other code
                    // ends this thread.
                    if (!serialPort.IsOpen)             // 串口没有被打开
                    {
                        // CMD_DISCONNECT has no case of its own, so the switch below falls to
                        // default on this pass. The loop then stops because bBreak is set.
                        cmdMode = (int)CMDMODE.CMD_DISCONNECT;  // 命令模式变为断开连接
                        bBreak = true;                          // break掉while循环
                        myDelegate = delegate ()
                        {
                            System.Windows.MessageBox.Show("通信异常！");
                        };
                        // Invoke blocks this thread until the message box has been closed on the
                        // UI thread.
                        this.Dispatcher.Invoke(myDelegate);
                    }

                    // cmdMode is an int field shared with other code and is read afresh on each
                    // pass. A mode set elsewhere takes effect on the next pass, and a mode set
                    // inside a case takes effect when the loop comes round again.
                    switch (cmdMode)
                    {
                        // Connection handshake. Each complete reply is answered with the next
                        // request in this same mode: a device-info reply leads to ReadDeviceInfo,
                        // a compatible model/SN reply leads to ReadDevicePars, and the
                        // measure-and-control parameter reply ends the handshake, fills the panel
                        // and switches to idle. sendCount counts the passes spent waiting.
                        case (int)CMDMODE.CMD_LEAVE_SERVICE:    // 退出服务
                            // 在返回应答之前不接受其他命令
                            // 根据通信开始依命令目的给出可能返回的字符串长度
                            while (nRecvBytes < recvBytesCount && count < 10)
                            {
                                // Waits for recvBytesCount bytes for at most ten polls of 10 ms,
                                // about 100 ms. count is a field, so it must be reset afterwards
                                // or the next wait would end at once.
                                Thread.Sleep(10);
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;

                            try
                            {
                                // SerialPort.Read returns as soon as at least one byte is
                                // available. It throws TimeoutException when a read timeout is set
                                // and no byte arrives in time, and that is the exception the catch
                                // below handles.
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);  // 按字节读取
                                nAccBytes += nRecvBytes;    // 累计读取字节数
                            }
                            catch (Exception error)
                            {
                                // sendCount rises on every pass and is cleared only after a
                                // complete reply, so reaching 5 means five passes without one. For
                                // example, four failed reads with an empty buffer each resend the
                                // command, and a fifth gives up, disconnects and tells the user.
                                if (sendCount >= 5)
                                {
                                    cmdMode = (int)CMDMODE.CMD_DISCONNECT;
                                    bBreak = true;
                                    myDelegate = delegate ()
                                    {
                                        System.Windows.MessageBox.Show("通信异常！");
                                    };
                                    this.Dispatcher.Invoke(myDelegate);
                                    break;      // 跳出循环体：直接执行{}外的部分
                                }
                                else if (nRecvBytes == 0 && nAccBytes < 5)      // 如果串口读取不到数据，且已收到数据小于5位
                                {
                                    // The last command is kept in bsnd with length sendBytesCount
                                    // and is resent only when nothing was waiting and fewer than 5
                                    // bytes are buffered. Resetting the parser and nAccBytes drops
                                    // that fragment, so the reply to the resent command is parsed
                                    // from its start.
                                    serialPort.Write(bsnd, 0, sendBytesCount);     // 重发上次发送的指令
                                    infoFrame.Initialize();                        // 上传帧初始化
                                    nAccBytes = 0;
                                    // Leaves the switch without parsing. If neither branch above
                                    // applies, control falls through to Parse with whatever is
                                    // already buffered.
                                    break;
                                }
                            }
                            // Parse may consume bytes from arrRecvMsg and adjust nAccBytes.
                            // RecvAll, CmdType and SubType then describe the frame, which keeps
                            // its state across passes until Initialize is called.
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);    // 上传帧解析

                            // 未接收完整时跳出，继续从串口读取数据直到收到完整信息
                            if (infoFrame.RecvAll)
                            {
                                if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_DEVICE_INFO) //读取设备信息
                                {
                                    // Sends the next handshake request; its reply is handled by
                                    // this same case on a later pass.
                                    ReadDeviceInfo();       // 发送读取设备信息请求
                                }
                                else if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_MODEL_SN)  //读取型号、SN
                                {
                                    // Only the first 40 bytes of the frame data are taken. If they
                                    // match the loaded settings, the info is parsed and the
                                    // parameter request is sent. A valid but different model asks
                                    // the user first, and an unrecognised one ends the connection.
                                    Array.Copy(infoFrame.Data, arrRecvModelSN, 40);
                                    if (ps.IsCompatibleTo(arrRecvModelSN))    //与已读取的设别信息兼容
                                    {
                                        ParseDeviceInfo(infoFrame);
                                        ReadDevicePars();
                                    }
                                    else if (ProjectSerialize.IsValidModelNumber(arrRecvModelSN))
                                    {
                                        // The prompt names the current model in ps and the model
                                        // just read, both turned into display names by
                                        // App.GetDisplayModelNumber.
                                        string disInfo = "当前设备类型为" + App.GetDisplayModelNumber(ps.ModelNumber) + ",是否切换到" + App.GetDisplayModelNumber(ProjectSerialize.ToModelNumber(arrRecvModelSN)) + "?";
                                        // 表示不同的模块类型
                                        bool switchModel = false;
                                        // The delegate runs on the UI thread and writes the
                                        // captured local switchModel. Reading that local after
                                        // Invoke gives the user's answer, because Invoke returns
                                        // only when the delegate has finished.
                                        myDelegate = delegate ()
                                        {
                                            if (MessageBox.Show(this, disInfo, "设别类型转换", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                                            {
                                                switchModel = true;
                                                // InitUserData gets the detected model before the
                                                // frame is parsed and the views are rebuilt.
                                                // ChangeMainUI and the registry write below both
                                                // read ps.ModelNumber after that call.
                                                InitUserData(ProjectSerialize.ToModelNumber(arrRecvModelSN));
                                                cmuMode = (int)XDRP_CMU_MODE.XDRP_FRONT_MODE; // 将模式切换为IS面板
                                                // isInitializing stays true while the views are
                                                // rebuilt and is cleared once UpdateViews returns.
                                                // The parameter branch below uses the same bracket
                                                // around its control updates.
                                                isInitializing = true;
                                                ParseDeviceInfo(infoFrame);
                                                InitSmallViewsOptionsView();
                                                ChangeMainUI(ps.ModelNumber);
                                                SetMainView();
                                                UpdateViews();
                                                isInitializing = false;
                                                // Registry key names are case-insensitive, so this
                                                // opens HKEY_CURRENT_USER\Software for writing.
                                                // CreateSubKey opens CYVALIX if it exists and creates it
                                                // otherwise.
                                                RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey("SoftWare", true);
                                                RegistryKey ybKey = softwareKey.CreateSubKey("CYVALIX");
                                                // Stores ps.ModelNumber as a string value named
                                                // ModelNumber. Both keys are closed afterwards to
                                                // release their handles.
                                                ybKey.SetValue("ModelNumber", ps.ModelNumber, RegistryValueKind.String);
                                                softwareKey.Close();
                                                ybKey.Close();
                                            }
                                            else
                                            {
                                                switchModel = false;
                                            }
                                        };
                                        this.Dispatcher.Invoke(myDelegate);
                                        // On Yes the handshake goes on with the parameter request.
                                        // On No, bBreak ends the loop and the finally block closes
                                        // the port.
                                        if (switchModel)
                                        {
                                            ReadDevicePars();
                                        }
                                        else
                                        {
                                            bBreak = true;
                                        }
                                    }
                                    else
                                    {
                                        // The model number is one ProjectSerialize does not
                                        // accept. The user is told, with this thread waiting
                                        // through Invoke, and then the connection ends.
                                        myDelegate = delegate ()
                                        {
                                            System.Windows.MessageBox.Show("不能识别的设备型号！");
                                        };
                                        this.Dispatcher.Invoke(myDelegate);
                                        bBreak = true;
                                    }
                                }
                                else if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_MEASURE_AND_CONTROL_PARS &&
                                   infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_READ_INFO)     //读取测控参数
                                {
                                    // After parsing, both point counts follow from the
                                    // resolutions: with 0.5 degrees, 270 / 0.5 + 1 gives 541
                                    // points, and with 0.25 degrees it gives 1081. The cast
                                    // truncates, so a resolution that does not divide 270 evenly
                                    // rounds the count down.
                                    ParseDevicePars(infoFrame);
                                    angleResolution = ps.AngleResolution;
                                    pointCount = (int)(270d / angleResolution + 1d);                // 反射点数目 = (360-45-45)/角分辨率 + 1

                                    // The second resolution and point count are kept separately;
                                    // the XR branches of this method use them instead of
                                    // angleResolution and pointCount.
                                    angleResolution232 = ps.AngleResolution232;
                                    pointCount232 = (int)(270d / angleResolution232 + 1d);

                                    // 将界面上的机械状态(转速、角分辨率、滤波等级更新)，此处逻辑结合控件事件
                                    // 修改为应答模式，以便切换到其他界面，而结束通信
                                    cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;

                                    // Runs on the UI thread with isInitializing set while the
                                    // device values are pushed into the controls. The handlers of
                                    // those controls can thus treat these assignments apart from
                                    // user input. Invoke keeps this thread waiting until the
                                    // success message is closed.
                                    myDelegate = delegate ()
                                     {
                                         //通过下拉框控件联动修改配置文件的值
                                         isInitializing = true;
                                         tbModelNumber.Text = App.GetDisplayModelNumber(ps.ModelNumber);
                                         tbSerialNumber.Text = ps.SerialNumber;
                                         tbFirmVersion.Text = ps.FirmWareVersion;

                                         // XR models also show the baud rate and map speed and
                                         // resolution through the 232 parameter tables. Other
                                         // models use MotorSpeedPar and AngleResolutionPar, call
                                         // AngleResolutionModify before the resolution is
                                         // selected, and show the trail optimise level.
                                         if (ps.IsXRModel)
                                         {
                                             cmbBaudRate.SelectedValue = ps.BaudRate;
                                             cmbMotorSpeed.SelectedValue = MotorSpeedPar232.GetIdFromValue(ps.MotorSpeed);
                                             cmbAngleResolution.SelectedValue = AngleResolutionPar232.GetIdFromValue(ps.AngleResolution232);
                                             UpdateR232FrontView();
                                             UpdateScanViewR232();
                                         }
                                         else
                                         {
                                             cmbMotorSpeed.SelectedValue = MotorSpeedPar.GetIdFromValue(ps.MotorSpeed);
                                             AngleResolutionModify();
                                             cmbAngleResolution.SelectedValue = AngleResolutionPar.GetIdFromValue(ps.AngleResolution);
                                             cmbTrailOptizeLevel.SelectedValue = ps.TrailOptimizeLevel;
                                             UpdateScanView();
                                         }

                                         // InitTools is called here, when many of the other jobs
                                         // end, and in the finally block.
                                         InitTools();
                                         isInitializing = false;          // 可以重新进行事件响应
                                         MessageBox.Show("连接成功！");
                                     };

                                    this.Dispatcher.Invoke(myDelegate);
                                }
                                // Any complete frame, of any type, clears the failure counter and
                                // resets the parser. Frames of a type not handled above are
                                // dropped without a reply.
                                sendCount = 0;
                                infoFrame.Initialize();

                            }
                            break;
                        // The idle mode reads nothing, so bytes that arrive now stay in the port's
                        // buffer until a later mode reads them. The 20 ms sleep keeps the loop
                        // from spinning.
                        case (int)CMDMODE.CMD_FREE_LIBRARY:       //待机
                            Thread.Sleep(20);
                            break;
                        // These modes have no handling in this loop and return to the top at once.
                        case (int)CMDMODE.CMD_DOWNLOAD_ASC:       //从电脑下载数据
                            break;
                        case (int)CMDMODE.CMD_UPLOAD_ASC:         //上传数据到电脑
                            break;
                        case (int)CMDMODE.CMD_PREPARE_UPLOAD_ASC: //上传数据到电脑前要告诉下位机   
                            // This wait has no Thread.Sleep, so its ten polls of BytesToRead
                            // follow each other directly instead of spanning about 100 ms as in
                            // the cases that sleep.
                            while (nRecvBytes < recvBytesCount && count < 10)
                            {
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;

                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch
                            {
                                // On a read exception the last command is resent and the bytes
                                // already buffered are kept, so the next pass appends to them.
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                            if (infoFrame.RecvAll)
                            {
                                // XE and XR models are handled by UpLoadER and other models by
                                // UpLoadSD. The frame is reset right after the call returns, so
                                // the handler must take what it needs from it first.
                                if (ps.IsXEModel || ps.IsXRModel)
                                {
                                    UpLoadER(infoFrame);
                                }
                                else
                                {
                                    UpLoadSD(infoFrame);
                                }
                                infoFrame.Initialize();
                            }
                            break;
                        // Same flow as the upload preparation, with complete frames going to
                        // DownLoadER for XE and XR models and to DownLoadSD otherwise.
                        case (int)CMDMODE.CMD_PREPARE_DOWNLOAD_ASC: //从电脑下载数据前要告诉下位机
                            while (nRecvBytes < recvBytesCount && count < 10)
                            {
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;
                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch
                            {
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                            if (infoFrame.RecvAll)
                            {
                                if (ps.IsXEModel || ps.IsXRModel)
                                {
                                    DownLoadER(infoFrame);
                                }
                                else
                                {
                                    DownLoadSD(infoFrame);
                                }
                                infoFrame.Initialize();
                            }
                            break;
                        // No handling here for these modes; the loop passes through them without
                        // delay.
                        case (int)CMDMODE.CMD_UPDATE_FIRM:        //直接更新固件

                            break;
                        case (int)CMDMODE.CMD_CONNECT:            //连接
                            break;
                        case (int)CMDMODE.CMD_REBOOT:             //关闭设备重启
                            break;
                        case (int)CMDMODE.CMD_DOWNLOAD_MPLDBIN:

                            break;
                        // Continuous scan display. A profile arrives as several packages that
                        // scanProfile collects, and while it is incomplete the next package asked
                        // for is scanProfile.PkgIndex. A complete profile is drawn and followed by
                        // a request for package 0, or, when stopScan is set, the mode ends
                        // instead.
                        case (int)CMDMODE.CMD_READ_DISTINTEN:      //开始读取距强数据
                            while (nRecvBytes < recvBytesCount && count < 10)
                            {
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;
                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch (Exception)
                            {
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);


                            // Nothing else is done until a whole frame is in; the bytes stay
                            // buffered and the next pass reads more.
                            if (!infoFrame.RecvAll)
                            {
                                break;
                            }

                            // Only profile frames with a correct data checksum reach scanProfile.
                            // Any other complete frame restarts the profile with a request for
                            // package 0.
                            if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_PROFILE_SCAN_PARS && 
                                infoFrame.IsDataCheckSumCorrect)    //剖面数据传输
                            {
                                scanProfile.Parse(infoFrame);
                                if (!scanProfile.RecvAll)
                                {
                                    ReadScanProfile(scanProfile.PkgIndex);
                                }
                                else
                                {
                                    // stopScan is checked only between whole profiles, so a stop
                                    // takes effect once the current profile is complete.
                                    if (stopScan)
                                    {
                                        cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;
                                        myDelegate = delegate ()
                                        {
                                            InitTools();
                                        };
                                        // BeginInvoke queues InitTools without waiting, so this
                                        // thread goes straight to idle.
                                        this.Dispatcher.BeginInvoke(myDelegate);
                                    }
                                    else
                                    {
                                        // Drawing is queued without waiting and uses pointCountBp
                                        // points of scanProfile.Data. The 30 ms sleep spaces out
                                        // successive profile requests.
                                        myDelegate = delegate () { zoneControl.UpdateScanPoints(scanProfile.Data, null, pointCountBp); };
                                        this.Dispatcher.BeginInvoke(myDelegate);
                                        System.Threading.Thread.Sleep(30);
                                        // The next profile is requested before scanProfile is
                                        // reset. Its reply can only be parsed on a later pass, by
                                        // which time the reset has been done.
                                        ReadScanProfile(0);
                                        scanProfile.Initilize();
                                    }
                                }
                            }
                            else
                            {
                                ReadScanProfile(0);
                            }
                            // Reset after every complete frame, so the next one is parsed from its
                            // start.
                            infoFrame.Initialize();
                            break;
                        // Complete frames are handed to UpLoadDiag; this case never changes
                        // cmdMode itself.
                        case (int)CMDMODE.CMD_READ_DIAGNOSE:  //读诊断信息
                            while (nRecvBytes < recvBytesCount && count < 10)
                            {
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;
                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch (Exception)
                            {
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                            if (!infoFrame.RecvAll)
                            {
                                break;
                            }

                            UpLoadDiag(infoFrame);
                            infoFrame.Initialize();
                            break;
                        // Same receive steps as the diagnose read, with complete frames handed to
                        // Diagnose; this case does not change cmdMode itself either.
                        case (int)CMDMODE.CMD_RESERVE1:    //诊断
                            while (nRecvBytes < recvBytesCount && count < 10)
                            {
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;

                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch (Exception)
                            {
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                            if (!infoFrame.RecvAll)
                            {
                                break;
                            }

                            Diagnose(infoFrame);
                            infoFrame.Initialize();
                            break;
                        // Works like the continuous scan display, except that a complete profile
                        // is drawn on frontCanvas only for XR models. The next profile is also
                        // requested right away, with no sleep.
                        case (int)CMDMODE.CMD_READ_PROFILE: //读取剖面数据
                            while (nRecvBytes < recvBytesCount && count < 10)
                            {
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;
                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch (Exception)
                            {
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                            if (!infoFrame.RecvAll)
                            {
                                break;
                            }

                            if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_PROFILE_SCAN_PARS && 
                                infoFrame.IsDataCheckSumCorrect)  //剖面数据传输
                            {
                                scanProfile.Parse(infoFrame);
                                if (!scanProfile.RecvAll)
                                {
                                    ReadScanProfile(scanProfile.PkgIndex);
                                }
                                else
                                {
                                    if (ps.IsXRModel)
                                    {
                                        // UpdateScanPointInfos is called on this worker thread
                                        // with pointCount points; only the view refresh is sent to
                                        // the UI thread.
                                        frontCanvas.UpdateScanPointInfos(scanProfile.Data, arrReadIntensity, pointCount);
                                        myDelegate = delegate ()
                                        {
                                            frontCanvas.UpdateView();
                                        };
                                        this.Dispatcher.BeginInvoke(myDelegate);
                                    }

                                    // With stopScan set, the mode goes idle and the tools are
                                    // reset without waiting. Otherwise package 0 of the next
                                    // profile is requested and the collector is reset.
                                    if (stopScan)
                                    {
                                        cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;
                                        myDelegate = delegate ()
                                        {
                                            InitTools();
                                        };
                                        this.Dispatcher.BeginInvoke(myDelegate);
                                    }
                                    else
                                    {
                                        ReadScanProfile(0);
                                        scanProfile.Initilize();
                                    }
                                }
                            }
                            else
                            {
                                ReadScanProfile(0);
                            }
                            infoFrame.Initialize();
                            break;
                        // Mean and echo test. It reads absRelEchoCount scans straight from
                        // radarDriver and tracks the distance of the point 135 degrees into the
                        // scan for its minimum, maximum and mean. It counts scans whose echo there
                        // has an intensity from 10000 to 20000, and points above 8000 over the
                        // whole scan. Four pass or fail checks are shown, and the mode moves on to
                        // the scan-rate test.
                        case (int)CMDMODE.CMD_READ_MEANINFO:
                            // The two below take one point of the current scan, and
                            // ninetyTotalDistance adds that point's distance over all scans.
                            int ninetyDistance = 0;
                            int ninetyIntensity = 0;
                            int ninetyTotalDistance = 0;
                            // Both counters are fields reset for each run, because they are summed
                            // across all scans below.
                            ninetyEchoCount = 0;
                            twoSevenZeroHighEchoCount = 0;
                            for (int i = 0; i < absRelEchoCount; i++)
                            {
                                bSuccess = radarDriver.GetDistanceIntensity(ref arrReadDistance, ref arrReadIntensity);
                                if (!bSuccess)
                                {
                                    // A failed read disconnects and tells the user, waiting
                                    // through Invoke. break leaves only the for loop, and the
                                    // check after it leaves the switch. The while loop keeps
                                    // running, but CMD_DISCONNECT has no case, so later passes do
                                    // nothing until cmdMode changes.
                                    cmdMode = (int)CMDMODE.CMD_DISCONNECT;
                                    myDelegate = delegate ()
                                    {
                                        InitTools();
                                        MessageBox.Show("通信异常！");
                                    };
                                    this.Dispatcher.Invoke(myDelegate);
                                    break;
                                }

                                // Resolution and point count come from the driver on the first
                                // scan and are used for every scan of the run.
                                if (i == 0)
                                {
                                    angleResolution = radarDriver.AngResolution;
                                    pointCount = radarDriver.PointsCount;
                                }

                                // The point index is 135 divided by the resolution, truncated: 270
                                // at 0.5 degrees and 540 at 0.25 degrees.
                                ninetyDistance = arrReadDistance[(int)(135d / angleResolution)];
                                ninetyIntensity = arrReadIntensity[(int)(135d / angleResolution)];
                                // The first scan seeds both extremes, so the minimum and maximum
                                // always come from real readings.
                                if (i == 0)
                                {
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
                                // Both limits are inclusive. b90Echo below passes only if every
                                // scan's echo at this point falls in this range.
                                if (ninetyIntensity >= 10000 && ninetyIntensity <= 20000)
                                {
                                    ninetyEchoCount += 1;
                                }

                                // Counts the strong points of each scan over
                                // radarDriver.PointsCount and adds across all scans. The total is
                                // turned into an average per scan after the loop.
                                for (int j = 0; j < radarDriver.PointsCount; j++)
                                {
                                    if (arrReadIntensity[j] >= 8000)
                                    {
                                        twoSevenZeroHighEchoCount += 1;
                                    }
                                }
                            }
                            // A read failure has already set CMD_DISCONNECT and told the user.
                            if (!bSuccess)
                            {
                                bDoing = false;
                                break;
                            }

                            // Mean distance, and the average strong-point count per scan: 1500
                            // strong points over 100 scans give 15.
                            ninetyMeanDistance = ninetyTotalDistance / absRelEchoCount;
                            twoSevenZeroHighEchoCount = twoSevenZeroHighEchoCount / absRelEchoCount;
                            // The deltas are signed: mean minus standard, and minimum or maximum
                            // minus mean. The checks compare their absolute values with the
                            // limits, limits included.
                            ninetyAbsDistanceDlt = ninetyMeanDistance - ninetyStdDistance;
                            minMeanDistanceDlt = ninetyMinDistance - ninetyMeanDistance;
                            maxMeanDistaceDlt = ninetyMaxDistance - ninetyMeanDistance;
                            bAbsDistance = Math.Abs(ninetyAbsDistanceDlt) <= AbsDistanceDlt;
                            bRelDistance = (Math.Abs(minMeanDistanceDlt) <= relDistanceDlt) && (Math.Abs(maxMeanDistaceDlt) <= relDistanceDlt);
                            // b90Echo needs a good echo in every scan. b270Echo compares the
                            // average strong-point count with the point count: 15 of 541 points is
                            // about 2.8 percent, and it passes if that is at most
                            // twoSevenZeroHighEchoStdPercent.
                            b90Echo = (ninetyEchoCount == absRelEchoCount);
                            b270Echo = ((twoSevenZeroHighEchoCount * 1.0 / pointCount) <= twoSevenZeroHighEchoStdPercent);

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
                                // Format P1 shows a ratio as a percentage with one decimal, so
                                // 0.95 becomes 95.0 with the culture's percent sign.
                                tb90EchoPercent.Text = (ninetyEchoCount * 1.0 / absRelEchoCount).ToString("P1");
                                tb270EchoCount.Text = twoSevenZeroHighEchoCount.ToString();
                                tb270EchoPercent.Text = (twoSevenZeroHighEchoCount * 1.0 / pointCount).ToString("P1");

                                // Each check shows either the Yes or the No image from the
                                // application's resources.
                                imgAbsDistaneResult.Source = bAbsDistance ? new BitmapImage(new Uri("pack://application:,,,/CaltaRix;component/Assets/Images/Yes.png")) :
                                                                        new BitmapImage(new Uri("pack://application:,,,/CaltaRix;component/Assets/Images/No.png"));

                                imgRelDistaneResult.Source = bRelDistance ? new BitmapImage(new Uri("pack://application:,,,/CaltaRix;component/Assets/Images/Yes.png")) :
                                                                       new BitmapImage(new Uri("pack://application:,,,/CaltaRix;component/Assets/Images/No.png"));

                                img90Echo.Source = b90Echo ? new BitmapImage(new Uri("pack://application:,,,/CaltaRix;component/Assets/Images/Yes.png")) :
                                                        new BitmapImage(new Uri("pack://application:,,,/CaltaRix;component/Assets/Images/No.png"));

                                img270Echo.Source = b270Echo ? new BitmapImage(new Uri("pack://application:,,,/CaltaRix;component/Assets/Images/Yes.png")) :
                                                        new BitmapImage(new Uri("pack://application:,,,/CaltaRix;component/Assets/Images/No.png"));
                            };

                            // Queued without waiting. The delegate reads the result fields when it
                            // runs, and the scan-rate step that follows does not change any of
                            // them.
                            this.Dispatcher.BeginInvoke(myDelegate);
                            // The scan-rate test follows on the next pass without any further
                            // command.
                            cmdMode = (int)CMDMODE.CMD_READ_MEAN_FRE;
                            if (bBreak)
                            {
                                break;
                            }
                            break;
                        case (int)CMDMODE.CMD_READ_MEAN_FRE:   //读取完均值后读取转速
                            // Times a batch of absRelEchoCount driver reads, stopping early at the
                            // first failure.
                            sw.Restart();
                            for (int i = 0; i < absRelEchoCount && bSuccess; i++)
                            {
                                bSuccess = radarDriver.GetDistanceIntensity(ref arrReadDistance, ref arrReadIntensity);
                            }
                            sw.Stop();
                            // The set speed is taken from the device settings in ps.
                            scanFrequency = ps.MotorSpeed;
                            // Scans per second, e.g. 100 scans in 6.67 s give 15.0. The test
                            // passes when this lies within stdFrequencyDlt of the speed set in ps,
                            // limit included. A failed read fails the test.
                            measureFrequency = absRelEchoCount / sw.Elapsed.TotalSeconds;
                            bFrequency = bSuccess && (Math.Abs(measureFrequency - scanFrequency) <= stdFrequencyDlt);

                            // The test ends here. The mode goes idle, bDoing is cleared, and the
                            // results and the completion message are queued for the UI without
                            // waiting.
                            cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;
                            bDoing = false;
                            myDelegate = delegate ()
                            {
                                tbSetFreq.Text = scanFrequency.ToString();
                                // Format .0 gives one decimal place, so 14.96 shows as 15.0.
                                tbMeasureFreq.Text = measureFrequency.ToString(".0");
                                imgFre.Source = bFrequency ? new BitmapImage(new Uri("pack://application:,,,/CaltaRix;component/Assets/Images/Yes.png")) :
                                                                        new BitmapImage(new Uri("pack://application:,,,/CaltaRix;component/Assets/Images/No.png"));

                                InitTools();
                                MessageBox.Show("测试完成");
                            };

                            this.Dispatcher.BeginInvoke(myDelegate);

                            break;

                        // Reads the calibration parameters. A READ_FLASH reply of type
                        // CMD_TYPE_CALIPARS is parsed, shown and ends the mode. Any other complete
                        // frame makes ReadCalibratePars send the request again.
                        case (int)CMDMODE.CMD_READ_CALIPARS://读校准参数
                            while (nRecvBytes < recvBytesCount && count < 10)   //读完接受到的字符串
                            {
                                Thread.Sleep(10);
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;

                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch
                            {
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                            if (!infoFrame.RecvAll)
                            {
                                break;
                            }

                            if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_CALIPARS && 
                                infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_READ_FLASH)   //校准参数
                            {
                                ParseCalibrateInfo(infoFrame);
                                cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;
                                myDelegate = delegate ()
                                {
                                    tbAngleCalibratePar.Text = angleCalibratePar.ToString();
                                    tbDistanceCalibratePar.Text = distanceCalibratePar.ToString();
                                    tbIntensityCalibratePar.Text = intensityCalibratePar.ToString();

                                    InitTools();
                                    MessageBox.Show("读取完成！");
                                };
                                // Invoke keeps this thread waiting until the completion message is
                                // closed; the parser is reset afterwards.
                                this.Dispatcher.Invoke(myDelegate);
                            }
                            else
                            {
                                ReadCalibratePars();
                            }
                            infoFrame.Initialize();

                            break;

                        // Restores the factory calibration parameters in three steps. Any
                        // unexpected reply sends the restore request again, and the factory-flash
                        // reply triggers a read of the parameters. The READ_FLASH reply is then
                        // parsed, shown and ends the mode.
                        case (int)CMDMODE.CMD_READ_DEFAULT_CALIPARS://读出厂校准参数
                            while (nRecvBytes < recvBytesCount && count < 10)   //读完接受到的字符串
                            {
                                Thread.Sleep(10);
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;

                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch
                            {
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                            if (!infoFrame.RecvAll)
                            {
                                break;
                            }
                            if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_CALIPARS && 
                                infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_READ_FACT_FLASH)   // 已恢复出厂参数
                            {
                                ReadCalibratePars();
                            }
                            else if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_CALIPARS && 
                                     infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_READ_FLASH)   // 校准参数
                            {
                                ParseCalibrateInfo(infoFrame);
                                cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;
                                myDelegate = delegate ()
                                {
                                    tbAngleCalibratePar.Text = angleCalibratePar.ToString();
                                    tbDistanceCalibratePar.Text = distanceCalibratePar.ToString();
                                    tbIntensityCalibratePar.Text = intensityCalibratePar.ToString();

                                    InitTools();
                                    MessageBox.Show("恢复默认校准参数完成！");
                                };
                                this.Dispatcher.Invoke(myDelegate);
                            }
                            else
                            {
                                RestoreCalibratePars();     // 发送恢复出厂参数请求
                            }
                            infoFrame.Initialize();
                            break;

                        // Writes the calibration fields. A SET_FLASH acknowledgement ends the
                        // mode. Any other complete frame makes WriteCalibratePars send the current
                        // distance, angle and intensity values again.
                        case (int)CMDMODE.CMD_WRITE_CALIPARS://写校准参数
                            while (nRecvBytes < recvBytesCount && count < 10)   //读完接受到的字符串
                            {
                                Thread.Sleep(10);//不能删
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;

                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch
                            {
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                            if (!infoFrame.RecvAll)
                            {
                                break;
                            }
                            if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_CALIPARS && 
                                infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_SET_FLASH)   //校准参数类型 写入参数
                            {
                                cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;
                                myDelegate = delegate ()
                                {
                                    InitTools();
                                    MessageBox.Show("写入校准参数成功！");
                                };
                                this.Dispatcher.Invoke(myDelegate);
                            }
                            else
                            {
                                WriteCalibratePars(distanceCalibratePar, angleCalibratePar, intensityCalibratePar);
                            }
                            infoFrame.Initialize();
                            break;

                        // Fast angle calibration. A READ_FLASH reply starts a measurement run of
                        // maxSampleCount profiles. With calibrateState 0 the angle parameter is
                        // corrected and written. The SET_FLASH acknowledgement sets calibrateState
                        // to 1 and reads the parameters back. The second READ_FLASH reply repeats
                        // the whole run but only shows the measured angle.
                        case (int)CMDMODE.CMD_FAST_CALIBRATE_ANGLE:  //快速校角度
                            while (nRecvBytes < recvBytesCount && count < 10)   //读完接受到的字符串
                            {
                                Thread.Sleep(10);
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;

                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch
                            {
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                            if (!infoFrame.RecvAll)
                            {
                                break;
                            }
                            if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_CALIPARS && 
                                infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_READ_FLASH) //校准参数类型 读取信息
                            {
                                // The parameters just read are the base the correction is added
                                // to; their display is queued without waiting.
                                ParseCalibrateInfo(infoFrame);

                                myDelegate = delegate ()
                                {
                                    tbAngleCalibratePar.Text = angleCalibratePar.ToString();
                                    tbDistanceCalibratePar.Text = distanceCalibratePar.ToString();
                                    tbIntensityCalibratePar.Text = intensityCalibratePar.ToString();

                                };
                                this.Dispatcher.BeginInvoke(myDelegate);

                                // The angle totals and the sample count restart for each run,
                                // whether it is the correcting run or the check run.
                                pieceATotalAngle = 0;
                                pieceBTotalAngle = 0;
                                sampleCount = 0;
                                // Index of the point 45 degrees into the scan, so 45 / 0.5 gives
                                // 90. The distance at this point is summed for each kept sample.
                                zeroIndex = (int)(45d / angleResolution);//转换为下标
                                int nCountdownCount = 0;
                               
                                // The first package is requested and the parser reset before the
                                // inner loop. That loop runs inside this single pass, so the outer
                                // loop, and any change to cmdMode, wait until sampling ends.
                                ReadScanProfile(0);
                                infoFrame.Initialize();
                                // Ends when maxSampleCount samples are kept, when rejects reach a
                                // quarter of maxSampleCount, or when a read throws after the last
                                // command has been resent.
                                while (sampleCount < maxSampleCount)
                                {
                                    try
                                    {
                                        // With fewer than 100 bytes waiting, the thread sleeps 30
                                        // ms once, so the following Read takes a larger part of
                                        // the profile.
                                        if (serialPort.BytesToRead < 100)
                                        {
                                            Thread.Sleep(30);
                                        }
                                        nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                        nAccBytes += nRecvBytes;
                                    }
                                    catch
                                    {
                                        serialPort.Write(bsnd, 0, sendBytesCount);
                                        break;
                                    }
                                    infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                                    if (!infoFrame.RecvAll)
                                        continue;

                                    // A frame that is not a valid profile package restarts the
                                    // profile from package 0.
                                    if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_PROFILE_SCAN_PARS && 
                                        infoFrame.IsDataCheckSumCorrect)    //剖面数据传输
                                    {
                                        scanProfile.Parse(infoFrame);
                                    }
                                    else
                                    {
                                        ReadScanProfile(0);
                                    }
                                    if (!scanProfile.RecvAll)
                                    {
                                        ReadScanProfile(scanProfile.PkgIndex);

                                    }
                                    else
                                    {
                                        // The distances of one complete profile are copied. Both
                                        // pieces are then evaluated by RadarAngDeviationCalculate,
                                        // each against its own standard angle, with the same
                                        // distance and deviation limits.
                                        Array.Copy(scanProfile.Data, 0, arrReadDistance, 0, pointCount);
                                        pieceAAvgAngle = RadarAngDeviationCalculate(arrReadDistance, pieceAStdAngle, pieceMaxAngleDlt, pieceStdDistance, pieceMaxDistanceDlt, angleResolution, -45d);
                                        pieceBAvgAngle = RadarAngDeviationCalculate(arrReadDistance, pieceBStdAngle, pieceMaxAngleDlt, pieceStdDistance, pieceMaxDistanceDlt, angleResolution, -45d);
                                        // A sample counts only when both results are above -45,
                                        // the same value passed as the last argument. Otherwise it
                                        // is counted as a reject.
                                        if (pieceAAvgAngle > -45d && pieceBAvgAngle > -45d)
                                        {
                                            pieceATotalAngle += pieceAAvgAngle;
                                            pieceBTotalAngle += pieceBAvgAngle;
                                            sampleCount += 1;
                                            zeroTotalDistance += arrReadDistance[zeroIndex];
                                        }
                                        else
                                        {
                                            nCountdownCount += 1;
                                        }
                                        // Integer division sets the reject limit: with
                                        // maxSampleCount 20, five rejects end the run, and with
                                        // 10, two do.
                                        if (nCountdownCount >= maxSampleCount / 4)
                                        {
                                            break;
                                        }
                                        // The collector is reset. Unless enough samples are in,
                                        // the next profile is requested at the package index
                                        // scanProfile reports after the reset.
                                        scanProfile.Initilize();
                                        if (sampleCount < maxSampleCount)
                                        {
                                            ReadScanProfile(scanProfile.PkgIndex);
                                        }
                                    }
                                    infoFrame.Initialize();
                                }

                                // Checked before the averages, so a run stopped by rejects or by
                                // a read failure reports failure and writes nothing.
                                if (nCountdownCount >= maxSampleCount / 4 || sampleCount < maxSampleCount)
                                {
                                    cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;
                                    myDelegate = delegate ()
                                    {
                                        InitTools();
                                        MessageBox.Show("无法获取有效数据，角度校准失败！");
                                    }; this.Dispatcher.BeginInvoke(myDelegate);
                                    break;
                                }
                                if (sampleCount >= maxSampleCount)
                                {
                                    // Each piece is averaged over all kept samples, and the
                                    // 90-degree angle is the mean of the two, so 90.40 and 90.34
                                    // give 90.37.
                                    pieceAAvgAngle = pieceATotalAngle / sampleCount;
                                    pieceBAvgAngle = pieceBTotalAngle / sampleCount;
                                    nineZeroAvgAngle = (pieceAAvgAngle + pieceBAvgAngle) / 2;
                                    // angleDlt counts whole angleSteps between the measured mean
                                    // and 90 degrees. The cast truncates toward zero; the check
                                    // below adds one more step away from 90 degrees when the
                                    // leftover exceeds half a step. With angleStep 0.1, 90.37 gives 3.7,
                                    // truncated to 3, leftover 0.07 > 0.05, so 4. 89.63 gives -3,
                                    // leftover 0.07, so -4. 90.32 stays 3.
                                    angleDlt = (int)((nineZeroAvgAngle - 90d) / angleStep);
                                    if (Math.Abs(nineZeroAvgAngle - 90d - angleDlt * angleStep) > angleStep * 1.0 / 2)
                                    {
                                        if (nineZeroAvgAngle > 90d)
                                        {
                                            angleDlt += 1;
                                        }
                                        else
                                        {
                                            angleDlt -= 1;
                                        }
                                    }
                                }

                                // calibrateState 0 is the first run: the whole-step correction is
                                // added and written, and the acknowledgement is handled by the
                                // SET_FLASH branch below. Any other value means the check run
                                // after the write, which only shows the measured angle and ends
                                // the mode.
                                if (calibrateState == 0)
                                {
                                    angleCalibratePar = angleCalibratePar + angleDlt;
                                    WriteCalibratePars(distanceCalibratePar, angleCalibratePar, intensityCalibratePar);
                                }
                                else
                                {
                                    cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;
                                    myDelegate = delegate ()
                                    {
                                        tbAngleCalibratePar.Text = angleCalibratePar.ToString();
                                        tbDistanceCalibratePar.Text = distanceCalibratePar.ToString();
                                        tbCalibratedAngle.Text = nineZeroAvgAngle.ToString("F2");
                                        InitTools();
                                        MessageBox.Show("角度校准完成！");
                                    }; this.Dispatcher.BeginInvoke(myDelegate);
                                }
                            }
                            else if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_CALIPARS && 
                                     infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_SET_FLASH)
                            {
                                // The write was acknowledged. calibrateState 1 marks the next
                                // READ_FLASH reply as the start of the check run.
                                calibrateState = 1;
                                ReadCalibratePars();
                            }
                            else
                            {
                                // Any other complete frame repeats the parameter request.
                                ReadCalibratePars();
                            }
                            infoFrame.Initialize();
                            break;
                        // Fast distance calibration, with the same request chain and sampling loop
                        // as the angle case. Only the mean distance at zeroIndex feeds the
                        // correction, and the piece angles serve just to accept or reject each
                        // sample.
                        case (int)CMDMODE.CMD_FAST_CALIBRATE_DIS:  //快速校距离
                            while (nRecvBytes < recvBytesCount && count < 10)   //读完接受到的字符串
                            {
                                Thread.Sleep(10);
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;

                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch
                            {
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                            if (!infoFrame.RecvAll)
                            {
                                break;
                            }

                            if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_CALIPARS && 
                                infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_READ_FLASH)  // 读取校准参数
                            {
                                ParseCalibrateInfo(infoFrame);
                                myDelegate = delegate ()
                                {
                                    tbAngleCalibratePar.Text = angleCalibratePar.ToString();
                                    tbDistanceCalibratePar.Text = distanceCalibratePar.ToString();
                                    tbIntensityCalibratePar.Text = intensityCalibratePar.ToString();
                                }; this.Dispatcher.BeginInvoke(myDelegate);

                                pieceATotalAngle = 0;
                                pieceBTotalAngle = 0;
                                sampleCount = 0;
                                zeroIndex = (int)(45d / angleResolution);//转换为下标
                                zeroAvgDistance = 0;
                                zeroTotalDistance = 0;
                                int nCountdownCount = 0;
                                ReadScanProfile(0);
                                infoFrame.Initialize();
                                while (sampleCount < maxSampleCount)
                                {
                                    try
                                    {
                                        if (serialPort.BytesToRead < 100)
                                        {
                                            Thread.Sleep(30);
                                        }
                                        nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                        nAccBytes += nRecvBytes;
                                    }
                                    catch
                                    {
                                        serialPort.Write(bsnd, 0, sendBytesCount);
                                        break;
                                    }
                                    infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                                    if (!infoFrame.RecvAll)
                                        continue;

                                    if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_PROFILE_SCAN_PARS && 
                                        infoFrame.IsDataCheckSumCorrect)    //剖面数据传输
                                    {
                                        scanProfile.Parse(infoFrame);
                                    }
                                    else
                                    {
                                        ReadScanProfile(0);
                                    }

                                    if (!scanProfile.RecvAll)
                                    {
                                        ReadScanProfile(scanProfile.PkgIndex);

                                    }
                                    else
                                    {
                                        Array.Copy(scanProfile.Data, 0, arrReadDistance, 0, pointCount);
                                        pieceAAvgAngle = RadarAngDeviationCalculate(arrReadDistance, pieceAStdAngle, pieceMaxAngleDlt, pieceStdDistance, pieceMaxDistanceDlt, angleResolution, -45d);
                                        pieceBAvgAngle = RadarAngDeviationCalculate(arrReadDistance, pieceBStdAngle, pieceMaxAngleDlt, pieceStdDistance, pieceMaxDistanceDlt, angleResolution, -45d);
                                        // Stricter than the -45 test of the angle case: both piece
                                        // angles must be above 0 for the sample to count.
                                        if (pieceAAvgAngle > 0 && pieceBAvgAngle > 0)
                                        {
                                            pieceATotalAngle += pieceAAvgAngle;
                                            pieceBTotalAngle += pieceBAvgAngle;
                                            sampleCount += 1;
                                            zeroTotalDistance += arrReadDistance[zeroIndex];
                                        }
                                        else
                                        {
                                            nCountdownCount += 1;
                                        }
                                        if (nCountdownCount >= maxSampleCount / 4)
                                        {
                                            break;
                                        }
                                        scanProfile.Initilize();
                                        if (sampleCount < maxSampleCount)
                                        {
                                            ReadScanProfile(scanProfile.PkgIndex);
                                        }
                                    }
                                    infoFrame.Initialize();
                                }
                                // A run stopped by rejects or by a read failure reports failure
                                // and writes nothing.
                                if (sampleCount < maxSampleCount)
                                {
                                    cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;
                                    myDelegate = delegate ()
                                    {
                                        InitTools();
                                        MessageBox.Show("无法获取有效数据，距离校准失败！");
                                    }; this.Dispatcher.BeginInvoke(myDelegate);
                                    break;
                                }
                                if (sampleCount >= maxSampleCount)
                                {
                                    // Mean distance at zeroIndex and a whole-unit correction: a
                                    // standard of 1000 and a mean of 996.6 give 3.4, truncated to
                                    // 3. That 3 is added to distanceCalibratePar when
                                    // calibrateState is 0.
                                    zeroAvgDistance = zeroTotalDistance / sampleCount;
                                    distanceDlt = (int)(zeroStandDistance - zeroAvgDistance);
                                }
                                // As in the angle case, only the first run writes. The check run
                                // after the acknowledgement shows the parameters and the measured
                                // mean distance.
                                if (calibrateState == 0)
                                {
                                    distanceCalibratePar += distanceDlt;
                                    WriteCalibratePars(distanceCalibratePar, angleCalibratePar, intensityCalibratePar);
                                }
                                else
                                {
                                    cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;

                                    myDelegate = delegate ()
                                    {
                                        tbAngleCalibratePar.Text = angleCalibratePar.ToString();
                                        tbDistanceCalibratePar.Text = distanceCalibratePar.ToString();
                                        tbIntensityCalibratePar.Text = intensityCalibratePar.ToString();
                                        tbCalibratedDistance.Text = zeroAvgDistance.ToString("F2");

                                        InitTools();
                                        MessageBox.Show("距离校准完成！");
                                    }; this.Dispatcher.BeginInvoke(myDelegate);
                                }
                            }
                            else if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_CALIPARS && 
                                     infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_SET_FLASH)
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

                        // Combined angle and distance calibration, using the request chain of the
                        // two fast cases. Both corrections come from the same kept samples, which
                        // need both piece angles above -45.
                        case (int)CMDMODE.CMD_CALIBRATE_ANGLE_AND_DIS :     //角度及距离校准
                            while (nRecvBytes < recvBytesCount && count < 10)   //读完接受到的字符串
                            {
                                Thread.Sleep(10);
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;

                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch
                            {
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                            if (!infoFrame.RecvAll)
                            {
                                break;
                            }

                            if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_CALIPARS && 
                                infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_READ_FLASH)  // 读取校准参数
                            {
                                ParseCalibrateInfo(infoFrame);
                                myDelegate = delegate ()
                                {
                                    tbAngleCalibratePar.Text = angleCalibratePar.ToString();
                                    tbDistanceCalibratePar.Text = distanceCalibratePar.ToString();
                                    tbIntensityCalibratePar.Text = intensityCalibratePar.ToString();

                                }; this.Dispatcher.BeginInvoke(myDelegate);

                                pieceATotalAngle = 0;
                                pieceBTotalAngle = 0;
                                sampleCount = 0;
                                zeroIndex = (int)(45d / angleResolution);//转换为下标
                                zeroAvgDistance = 0;
                                zeroTotalDistance = 0;

                                int nCountdownCount = 0;
                                ReadScanProfile(0);
                                infoFrame.Initialize();
                                while (sampleCount < maxSampleCount)
                                {
                                    // Unlike the fast cases, each read here is preceded by the
                                    // same 10 ms polling wait used for single replies, up to about
                                    // 100 ms.
                                    nRecvBytes = serialPort.BytesToRead;
                                    while (nRecvBytes < recvBytesCount && count < 10)
                                    {
                                        Thread.Sleep(10);
                                        nRecvBytes = serialPort.BytesToRead;
                                        count++;
                                    }
                                    count = 0;

                                    try
                                    {
                                        nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                        nAccBytes += nRecvBytes;
                                    }
                                    catch
                                    {
                                        serialPort.Write(bsnd, 0, sendBytesCount);
                                        break;
                                    }
                                    infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                                    if (!infoFrame.RecvAll)
                                        continue;

                                    if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_PROFILE_SCAN_PARS && 
                                        infoFrame.IsDataCheckSumCorrect)    //剖面数据传输
                                    {
                                        scanProfile.Parse(infoFrame);
                                    }
                                    else
                                    {
                                        ReadScanProfile(0);
                                    }
                                    if (!scanProfile.RecvAll)
                                    {
                                        ReadScanProfile(scanProfile.PkgIndex);

                                    }
                                    else
                                    {
                                        Array.Copy(scanProfile.Data, 0, arrReadDistance, 0, pointCount);
                                        pieceAAvgAngle = RadarAngDeviationCalculate(arrReadDistance, pieceAStdAngle, pieceMaxAngleDlt, pieceStdDistance, pieceMaxDistanceDlt, angleResolution, -45d);
                                        pieceBAvgAngle = RadarAngDeviationCalculate(arrReadDistance, pieceBStdAngle, pieceMaxAngleDlt, pieceStdDistance, pieceMaxDistanceDlt, angleResolution, -45d);
                                        if (pieceAAvgAngle > -45d && pieceBAvgAngle > -45d)
                                        {
                                            pieceATotalAngle += pieceAAvgAngle;
                                            pieceBTotalAngle += pieceBAvgAngle;
                                            sampleCount += 1;
                                            zeroTotalDistance += arrReadDistance[zeroIndex];
                                        }
                                        else
                                        {
                                            nCountdownCount += 1;
                                        }
                                        if (nCountdownCount >= maxSampleCount / 4)
                                        {
                                            break;
                                        }
                                        scanProfile.Initilize();
                                        if (sampleCount < maxSampleCount)
                                        {
                                            ReadScanProfile(scanProfile.PkgIndex);
                                        }
                                    }
                                    infoFrame.Initialize();
                                }

                                // A run stopped by rejects or by a read exception before enough
                                // samples are in reports failure and leaves both parameters
                                // unchanged.
                                if (nCountdownCount >= maxSampleCount / 4 || sampleCount < maxSampleCount)
                                {
                                    cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY; myDelegate = delegate ()
                                    {
                                        InitTools();
                                        MessageBox.Show("无法获取有效数据，校验失败！");
                                    };
                                    this.Dispatcher.BeginInvoke(myDelegate);
                                    break;
                                }
                                if (sampleCount >= maxSampleCount)
                                {
                                    pieceAAvgAngle = pieceATotalAngle / sampleCount;
                                    pieceBAvgAngle = pieceBTotalAngle / sampleCount;
                                    nineZeroAvgAngle = (pieceAAvgAngle + pieceBAvgAngle) / 2;
                                    // Rounds to whole angle steps the same way as the angle case.
                                    // With angleStep 0.05, a mean of 90.12 gives 2.4, truncated to
                                    // 2; the leftover 0.02 is not above 0.025, so it stays 2.
                                    angleDlt = (int)((nineZeroAvgAngle - 90d) / angleStep);
                                    if (Math.Abs(nineZeroAvgAngle - 90d - angleDlt * angleStep) > angleStep * 1.0 / 2)
                                    {
                                        if (nineZeroAvgAngle > 90d)
                                        {
                                            angleDlt += 1;
                                        }
                                        else
                                        {
                                            angleDlt -= 1;
                                        }
                                    }

                                    // Both parameters are adjusted in memory whenever a run
                                    // completes, but they are written to the device only when
                                    // calibrateState is 0.
                                    angleCalibratePar = angleCalibratePar + angleDlt;
                                    zeroAvgDistance = zeroTotalDistance / sampleCount;
                                    distanceDlt = (int)(zeroStandDistance - zeroAvgDistance);
                                    distanceCalibratePar += distanceDlt;
                                }
                                if (calibrateState == 0)
                                {
                                    WriteCalibratePars(distanceCalibratePar, angleCalibratePar, intensityCalibratePar);
                                }
                                else
                                {
                                    // The check run shows the measured angle and mean distance and
                                    // ends the mode.
                                    cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;
                                    myDelegate = delegate ()
                                    {
                                        tbCalibratedAngle.Text = nineZeroAvgAngle.ToString("F2");

                                        tbCalibratedDistance.Text = zeroAvgDistance.ToString("F2");

                                        InitTools();
                                        MessageBox.Show("校准完成！");
                                    }; this.Dispatcher.BeginInvoke(myDelegate);
                                }
                            }
                            else if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_CALIPARS && 
                                     infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_SET_FLASH)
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

                        // 强度校准
                        case (int)CMDMODE.CMD_CALIBRATE_STRENGTH:
                            // Intensity calibration chain. A READ_INFO reply resets calibrateState
                            // and reads the parameters; with state 0 the READ_FLASH reply asks for
                            // the fit-times info. The fit data is then read in chunks of 512,
                            // scans are averaged, and intensityCalibratePar is computed and
                            // written. Its SET_FLASH acknowledgement reads the parameters again,
                            // and the READ_FLASH reply with state 1 shows them and ends the mode.
                            while (nRecvBytes < recvBytesCount && count < 10)   //读完接受到的字符串
                            {
                                Thread.Sleep(10);
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;

                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch
                            {
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                            if (!infoFrame.RecvAll)
                            {
                                break;
                            }

                            if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_CALIPARS && 
                                infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_READ_INFO)
                            {
                                // calibrateState 0 marks the start of the chain, so the next
                                // READ_FLASH reply requests the fit info instead of finishing.
                                calibrateState = 0;
                                ReadCalibratePars();
                            }
                            else if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_CALIPARS && 
                                     infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_READ_FLASH)  // 读取校准参数
                            {
                                ParseCalibrateInfo(infoFrame);
                                if (calibrateState == 0)
                                {
                                    // 读取拟合次数
                                    ReadFitTimesInfo();
                                }
                                else
                                {
                                    cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;
                                    myDelegate = delegate ()
                                    {
                                        tbAngleCalibratePar.Text = angleCalibratePar.ToString();
                                        tbDistanceCalibratePar.Text = distanceCalibratePar.ToString();
                                        tbIntensityCalibratePar.Text = intensityCalibratePar.ToString();
                                        InitTools();
                                        MessageBox.Show("强度校准完成！");
                                    };
                                    this.Dispatcher.BeginInvoke(myDelegate);
                                }
                            }
                            else if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_FIT_DATA && 
                                     infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_READ_INFO) //强度校准拟合数据
                            {
                                if (calibrateState == 0)
                                {
                                    // The first fit-data reply carries the fit info. The first
                                    // chunk of 512, starting at samplePoints.CurIndex, is then
                                    // requested. calibrateState becomes 1, so later fit-data
                                    // replies are parsed as chunks.
                                    ParseFitTimesInfo(infoFrame);
                                    ReadFitTimes(samplePoints.CurIndex, 512);     // 发送读取拟合次数请求
                                    calibrateState = 1;                           // 表示强度校准开始
                                }
                                else
                                {
                                    ParseFitTimes(infoFrame);
                                    // Chunks are requested from samplePoints.CurIndex until
                                    // samplePoints.IsFinishReadFitTimes reports the fit data
                                    // complete.
                                    if (!samplePoints.IsFinishReadFitTimes)
                                    {
                                        ReadFitTimes(samplePoints.CurIndex, 512);
                                    }
                                    else
                                    {
                                        double pa;
                                        // XD models take the resolution and point count from
                                        // radarDriver and discard 20 scans first. XR models use
                                        // angleResolution232 and set start and end indexes
                                        // spanning 270 degrees, 0 to 540 at 0.5 degrees.
                                        if (ps.IsXDModel)
                                        {
                                            angleResolution = radarDriver.AngResolution;
                                            pointCount = radarDriver.PointsCount;
                                            // The reference point lies 135 degrees into the scan
                                            // and the black target 141 degrees: at 0.5 degrees
                                            // these indexes are 270 and 282.
                                            nineZeroIndex = (int)(135d / angleResolution);
                                            intensityCalibrateBlackIndex = (int)(141d / angleResolution);
                                            // These 20 reads are discarded; only the scans in the
                                            // sampling loop below are summed.
                                            for (int i = 0; i < 20; i++)
                                            {
                                                radarDriver.GetDistanceIntensity(ref arrReadDistance, ref arrReadIntensity);
                                            }
                                        }
                                        else if (ps.IsXRModel)
                                        {
                                            nineZeroIndex = (int)(135d / angleResolution232);
                                            intensityCalibrateBlackIndex = (int)(141d / angleResolution232);
                                            startIndex = 0;
                                            endIndex = (int)(270d / angleResolution232);

                                        }

                                        // Clears 3072 entries of each accumulator, so these arrays
                                        // must hold at least that many.
                                        Array.Clear(totalDistance, 0, 3072);
                                        Array.Clear(totalIntensity, 0, 3072);
                                        Array.Clear(avgDistance, 0, 3072);
                                        Array.Clear(avgIntensity, 0, 3072);
                                        Array.Clear(distanceCounts, 0, 3072);
                                        Array.Clear(intensityCounts, 0, 3072);

                                        sampleCount = 0;
                                        nineZeroAvgDistance = 0;
                                        nineZeroTotalDistance = 0;

                                        while (sampleCount < maxSampleCount)
                                        {
                                            // XD models read each scan from the driver here and
                                            // add every point to the per-point totals. A failed
                                            // read sets bBreak, so the thread ends after this pass
                                            // and the port is closed.
                                            if (ps.IsXDModel)
                                            {
                                                bSuccess = radarDriver.GetDistanceIntensity(ref arrReadDistance, ref arrReadIntensity);
                                                if (!bSuccess)
                                                {
                                                    bBreak = true;
                                                    myDelegate = delegate ()
                                                    {
                                                        MessageBox.Show("获取数据失败！");
                                                    };
                                                    this.Dispatcher.BeginInvoke(myDelegate);
                                                    break;
                                                }
                                                for (int i = 0; i < pointCount; i++)
                                                {
                                                    totalDistance[i] += arrReadDistance[i];
                                                    totalIntensity[i] += arrReadIntensity[i];
                                                }
                                            }
                                            else
                                            {
                                                // Other models set cmdMode232, request one scan
                                                // through SingleDistIntenScanBack, then wait up to
                                                // 5000 ms for smpBack to be signaled. A timeout
                                                // counts as a failed read and ends the thread like
                                                // the XD failure.
                                                cmdMode232 = 45;
                                                SingleDistIntenScanBack();
                                                if (!smpBack.WaitOne(5000))
                                                {
                                                    bSuccess = false;
                                                    bBreak = true;
                                                    myDelegate = delegate ()
                                                    {
                                                        MessageBox.Show("获取数据失败！");
                                                    };
                                                    this.Dispatcher.BeginInvoke(myDelegate);
                                                    break;
                                                }
                                            }
                                            // Counts each scan taken, whichever path ran; a failed
                                            // scan leaves the loop before this line.
                                            sampleCount++;
                                        }
                                        // A failure leaves the switch without averaging or writing
                                        // anything.
                                        if (!bSuccess)
                                        {
                                            break;
                                        }
                    
                                        // Per-point averages over all scans: pointCount points for
                                        // XD models and pointCount232 for the others.
                                        if (ps.IsXDModel)
                                        {
                                            for (int i = 0; i < pointCount; i++)
                                            {
                                                avgDistance[i] = totalDistance[i] / sampleCount;
                                                avgIntensity[i] = totalIntensity[i] / sampleCount;
                                            }
                                        }
                                        else
                                        {
                                            for (int i = 0; i < pointCount232; i++)
                                            {
                                                avgDistance[i] = totalDistance[i] / sampleCount;
                                                avgIntensity[i] = totalIntensity[i] / sampleCount;
                                            }
                                        }
                                        // 通过读取拟合结果计算强度校准结果
                                        nineZeroAvgDistance = avgDistance[nineZeroIndex];
                                        nineZeroAvgIntensity = avgIntensity[nineZeroIndex];
                                        // 因为141度时激光打台阶比较稳定，所以这么做；
                                        pa = 6;
                                        // The distance at 141 degrees is scaled by cos 6 degrees,
                                        // about 0.9945, before it is compared with the distance at
                                        // 135 degrees.
                                        intensityCalibrateBlackDistance = avgDistance[intensityCalibrateBlackIndex] * Math.Cos(pa * Math.PI / 180);
                                        // The result is the intensity above
                                        // samplePoints.RechoMaxWidth per unit of distance
                                        // difference, truncated. Intensity 12000, RechoMaxWidth
                                        // 2000, a black distance of 1000 x 0.9945 = 994.5 and a
                                        // reference distance of 900 give 10000 / 94.5, about
                                        // 105.8, so 105.
                                        intensityCalibratePar = (int)((nineZeroAvgIntensity - samplePoints.RechoMaxWidth) / Math.Abs(intensityCalibrateBlackDistance - nineZeroAvgDistance));

                                        // The new parameter is written. Its SET_FLASH
                                        // acknowledgement leads to a fresh parameter read, and
                                        // with calibrateState now 1 that reply ends the chain.
                                        WriteCalibratePars(distanceCalibratePar, angleCalibratePar, intensityCalibratePar);

                                        myDelegate = delegate ()
                                        {
                                            tbDistanceDlt.Text = Math.Abs(intensityCalibrateBlackDistance - nineZeroAvgDistance).ToString("F2");
                                            tbIntensityDlt.Text = (nineZeroAvgIntensity - samplePoints.RechoMaxWidth).ToString("F2");
                                        };
                                        this.Dispatcher.BeginInvoke(myDelegate);
                                    }
                                }
                            }
                            else if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_CALIPARS && 
                                     infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_SET_FLASH)
                            {
                                ReadCalibratePars();
                            }
                            infoFrame.Initialize();
                            break;

                        // Line test. maxSampleCount profiles are averaged per point, counting only
                        // distances below invalidDistance. RadarAngDeviationCalculate then fits
                        // two pieces at 180 and 0 degrees with a standard distance of 4000. The
                        // test passes when their deviation from a straight line, in resolution
                        // steps, is within lineCriterion.
                        case (int)CMDMODE.CMD_READ_AVERANGE:  // 读取均值
                            Array.Clear(totalDistance, 0, 3072);
                            Array.Clear(distanceCounts, 0, 3072);
                            Array.Clear(avgDistance, 0, 3072);
                            sampleCount = 0;
                            // No profile request is sent before this loop, so it reads the reply
                            // already on its way. A complete frame that is not a valid profile
                            // package asks for package 0.
                            while (sampleCount < maxSampleCount)
                            {
                                try
                                {
                                    if (serialPort.BytesToRead < 100)
                                    {
                                        Thread.Sleep(30);
                                    }
                                    nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                    nAccBytes += nRecvBytes;
                                }
                                catch
                                {
                                    serialPort.Write(bsnd, 0, sendBytesCount);
                                    break;
                                }
                                infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                                if (!infoFrame.RecvAll)
                                    continue;

                                if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_PROFILE_SCAN_PARS && 
                                    infoFrame.IsDataCheckSumCorrect)    // 剖面扫描参数
                                {
                                    scanProfile.Parse(infoFrame);
                                }
                                else
                                {
                                    ReadScanProfile(0);
                                }

                                if (!scanProfile.RecvAll)
                                {
                                    ReadScanProfile(scanProfile.PkgIndex);
                                }
                                else
                                {
                                    Array.Copy(scanProfile.Data, 0, arrReadDistance, 0, pointCount);
                                    for (int i = 0; i < pointCount; i++)
                                    {
                                        // Readings at or above invalidDistance are left out of
                                        // both the total and the count for that point.
                                        if (arrReadDistance[i] < invalidDistance)
                                        {
                                            totalDistance[i] += arrReadDistance[i];
                                            distanceCounts[i] += 1;
                                        }
                                    }
                                    sampleCount++;

                                    scanProfile.Initilize();
                                    if (sampleCount < maxSampleCount)
                                    {
                                        ReadScanProfile(scanProfile.PkgIndex);
                                    }
                                }
                                infoFrame.Initialize();
                            }
                            // Points without a single valid reading keep the 0 set by the clear
                            // above.
                            for (int i = 0; i < pointCount; i++)    // 求得每个点的平均距离
                            {
                                if (distanceCounts[i] > 0)
                                {
                                    avgDistance[i] = totalDistance[i] / distanceCounts[i];
                                }
                            }
                            pieceAAvgAngle = RadarAngDeviationCalculate(avgDistance, 180d, pieceMaxAngleDlt, 4000d, pieceMaxDistanceDlt, angleResolution, -45d);
                            pieceBAvgAngle = RadarAngDeviationCalculate(avgDistance, 0d, pieceMaxAngleDlt, 4000d, pieceMaxDistanceDlt, angleResolution, -45d);
                            // alfa is how far the two pieces are from lying 180 degrees apart, and
                            // dlt gives that in resolution steps. 180.3 and 0.1 give 0.2, which at
                            // 0.5 degrees per step is 0.4.
                            alfa = pieceAAvgAngle - pieceBAvgAngle - 180d;
                            double dlt = alfa / angleResolution;

                            cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;
                            myDelegate = delegate ()
                            {
                                tbAngleResolution.Text = angleResolution.ToString("F2");
                                piece1Angle.Text = pieceAAvgAngle.ToString("F2");
                                piece2Angle.Text = pieceBAvgAngle.ToString("F2");
                                tbAlfa.Text = alfa.ToString("F2");
                                // The limit is inclusive and applies to the absolute step count.
                                if (Math.Abs(dlt) <= lineCriterion)
                                {
                                    imgLineResult.Source = new BitmapImage(new Uri("pack://application:,,,/CaltaRix;component/Assets/Images/Yes.png"));
                                }
                                else
                                {
                                    imgLineResult.Source = new BitmapImage(new Uri("pack://application:,,,/CaltaRix;component/Assets/Images/No.png"));
                                }
                                InitTools();
                            };
                            this.Dispatcher.BeginInvoke(myDelegate);
                            infoFrame.Initialize();
                            break;

                        // Repeatability test. 100 complete profiles are read, and from each one
                        // the distance 135 degrees into the scan is stored in
                        // precisionInfo.Distances. CalcRepeatPrecision then computes the
                        // statistics shown.
                        case (int)CMDMODE.CMD_READ_REPEATABILITY:   // 通过测量直线墙面重复精度
                            // i advances only when a whole profile has been stored, so incomplete
                            // frames and packages do not use up samples. A read exception resends
                            // the command and leaves the for loop.
                            for (int i = 0; i < 100; )   //取100次
                            {
                                while (nRecvBytes < recvBytesCount && count < 10)   //向串口buff读完接受到的字符串
                                {
                                    Thread.Sleep(10);
                                    nRecvBytes = serialPort.BytesToRead;
                                    count++;
                                }
                                count = 0;

                                try
                                {
                                    nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                    nAccBytes += nRecvBytes;
                                }
                                catch
                                {
                                    serialPort.Write(bsnd, 0, sendBytesCount);
                                    break;
                                }
                                infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                                if (!infoFrame.RecvAll)
                                {
                                    continue;
                                }

                                if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_PROFILE_SCAN_PARS && 
                                    infoFrame.IsDataCheckSumCorrect) //剖面数据传输
                                {
                                    scanProfile.Parse(infoFrame);
                                    if (!scanProfile.RecvAll)
                                    {
                                        ReadScanProfile(scanProfile.PkgIndex);
                                    }
                                    else
                                    {
                                        // The index is fixed on the first sample, using
                                        // angleResolution232 for XR models and angleResolution
                                        // otherwise; 135 / 0.5 gives 270.
                                        if (i == 0)
                                        {
                                            if (ps.IsXRModel)
                                            {
                                                nineZeroIndex = (int)(135d / angleResolution232);
                                            }
                                            else
                                            {
                                                nineZeroIndex = (int)(135d / angleResolution);
                                            }
                                        }

                                        precisionInfo.Distances[i] = scanProfile.Data[nineZeroIndex];
                                        i++;
                                        // The next profile is requested only while samples remain,
                                        // so no request follows the hundredth sample.
                                        if (i < 100)
                                        {
                                            ReadScanProfile(0);
                                        }
                                        scanProfile.Initilize();
                                    }
                                }
                                else
                                {
                                    ReadScanProfile(0);
                                }
                                infoFrame.Initialize();
                            }
                            // Runs once the for loop ends, whether after 100 samples or after a
                            // read exception.
                            precisionInfo.CalcRepeatPrecision();
                            cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;
                            myDelegate = delegate ()
                            {
                                tbAvgDistance.Text = precisionInfo.AvDistance.ToString();
                                tbAvgDistance68.Text = precisionInfo.AvDistance68.ToString();
                                tbMinDistance68.Text = precisionInfo.DownDistance68.ToString();
                                tbMaxDistance68.Text = precisionInfo.UpDistance68.ToString();
                                // The last value shown is AvDistance68 minus
                                // precisionInfo.Location.
                                tbDistanceDlt68.Text = (precisionInfo.AvDistance68 - precisionInfo.Location).ToString();
                                InitTools();
                                MessageBox.Show("测试完成！");
                            };
                            this.Dispatcher.BeginInvoke(myDelegate);
                            break;

                        // Factory write of model and serial number. A SET_INFO acknowledgement of
                        // type CMD_TYPE_MODEL_SN ends the mode. Any other complete frame makes
                        // WriteDeviceInfo send the data again.
                        case (int)CMDMODE.CMD_FACTORY_CALI://工厂模式写型号、SN
                            while (nRecvBytes < recvBytesCount && count < 10)   //读完接受到的字符串
                            {
                                Thread.Sleep(10);
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;

                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch (Exception)
                            {
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                            if (!infoFrame.RecvAll)
                            {
                                break;
                            }


                            if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_MODEL_SN && 
                                infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_SET_INFO)     //写入型号、SN
                            {

                                // Idle is set before the blocking Invoke, so once the message is
                                // closed the loop does not wait for further replies.
                                cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;

                                myDelegate = delegate ()
                                {
                                    InitTools();
                                    MessageBox.Show("写入型号、SN成功！");
                                };
                                this.Dispatcher.Invoke(myDelegate);

                            }
                            else
                            {
                                WriteDeviceInfo();
                            }
                            infoFrame.Initialize();
                            break;
                        // Reads the base values. A READ_FORM reply of type CMD_TYPE_BASE_INFO is
                        // decoded and shown as distance and intensity pairs, which ends the mode.
                        // Any other complete frame repeats the request through ReadBaseInfo.
                        case (int)CMDMODE.CMD_READ_BASE_PARS:
                            while (nRecvBytes < recvBytesCount && count < 10)   //读完接受到的字符串
                            {
                                Thread.Sleep(10);
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;

                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch (Exception)
                            {
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                            if (!infoFrame.RecvAll)
                            {
                                break;
                            }
                            if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_BASE_INFO && 
                                infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_READ_FORM)     //读取基准
                            {
                                StringBuilder sb = new StringBuilder();
                                // Reply layout: byte 0 is the pair count and bytes 1 and 2 a
                                // big-endian base value. That many big-endian distances follow
                                // from byte 3, then as many intensities. With a count of 2, the
                                // distances sit in bytes 3-4 and 5-6 and the intensities in 7-8
                                // and 9-10.
                                this.baseCount = infoFrame.Data[0];
                                this.baseValue = (infoFrame.Data[1] << 8) + infoFrame.Data[2];
                                // The arrays are reallocated only when too small, so they may be
                                // longer than baseCount and keep older values beyond it.
                                if (this.baseDistances == null || this.baseDistances.Length < this.baseCount)
                                {
                                    this.baseDistances = new int[this.baseCount];
                                    this.baseIntensitys = new int[this.baseCount];
                                }
                                for (int i = 0; i < this.baseCount; i++)
                                {
                                    // Each pair is shown as (distance,intensity) followed by a
                                    // space.
                                    sb.Append("(");
                                    this.baseDistances[i] = (infoFrame.Data[3 + 2 * i] << 8) + infoFrame.Data[4 + 2 * i];
                                    sb.Append(this.baseDistances[i]);
                                    sb.Append(",");
                                    this.baseIntensitys[i] = (infoFrame.Data[3 + 2 * this.baseCount + 2 * i] << 8) + infoFrame.Data[4 + 2 * this.baseCount + 2 * i];
                                    sb.Append(this.baseIntensitys[i]);
                                    sb.Append(")");
                                    sb.Append(" ");
                                }

                                cmdMode = (int)CMDMODE.CMD_FREE_LIBRARY;
                                myDelegate = delegate ()
                                {
                                    tbBaseDistIntensity.Text = sb.ToString();
                                    InitTools();
                                    MessageBox.Show("读取基准完成！");
                                };
                                this.Dispatcher.Invoke(myDelegate);
                            }
                            else
                            {
                                ReadBaseInfo();
                            }
                            infoFrame.Initialize();
                            break;
                        // Disconnect request. A DISCONNECT reply of type CMD_TYPE_CONNECT sets
                        // bBreak and tells the user. Any other complete frame sends
                        // CommunicationConnect(2) again.
                        case (int)CMDMODE.CMD_BREAK://断开连接
                            while (nRecvBytes < recvBytesCount && count < 10)   //读完接受到的字符串
                            {
                                Thread.Sleep(10);
                                nRecvBytes = serialPort.BytesToRead;
                                count++;
                            }
                            count = 0;

                            try
                            {
                                nRecvBytes = serialPort.Read(arrRecvMsg, nAccBytes, 10000 - nAccBytes);
                                nAccBytes += nRecvBytes;
                            }
                            catch (Exception)
                            {
                                serialPort.Write(bsnd, 0, sendBytesCount);
                                break;
                            }
                            infoFrame.Parse(arrRecvMsg, ref nAccBytes);

                            if (!infoFrame.RecvAll)
                            {
                                break;
                            }
                            if (infoFrame.CmdType == (int)CMDType.CMD_TYPE_CONNECT && 
                                infoFrame.SubType == (int)RadarDataSubType.SUBTYPE_DISCONNECT)     //断开连接
                            {
                                // Ends the loop after this pass; the port is closed in the finally
                                // block.
                                bBreak = true;
                                myDelegate = delegate ()
                                {
                                    MessageBox.Show("连接断开！");
                                };
                                this.Dispatcher.Invoke(myDelegate);

                            }
                            else
                            {
                                CommunicationConnect(2);
                            }
                            infoFrame.Initialize();
                            break;
                        // CMD_DISCONNECT and any mode without a case land here and do nothing.
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception during the upload or download preparation sets usbOut and returns
                // without a message. The finally block still runs.
                if (cmdMode == (int)CMDMODE.CMD_PREPARE_UPLOAD_ASC ||
                    cmdMode == (int)CMDMODE.CMD_PREPARE_DOWNLOAD_ASC)
                {
                    usbOut = true;
                    return;
                }
                // Any other exception message is shown on the UI thread, and this thread waits for
                // it before the finally block runs.
                myDelegate = delegate ()
                {
                    MessageBox.Show(e.Message);
                };
                this.Dispatcher.Invoke(myDelegate);
            }
            finally
            {
                // Runs on every exit, including the return above. The mode becomes CMD_DISCONNECT,
                // and the port is closed if it is still open. The tools are reset through Invoke,
                // which waits for the UI thread.
                cmdMode = (int)CMDMODE.CMD_DISCONNECT;
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                }

                myDelegate = delegate ()
                {
                    InitTools();
                };
                this.Dispatcher.Invoke(myDelegate);
            }
        }
        #endregion
    }
}
