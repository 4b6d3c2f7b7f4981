/*
 * Builds request frames for a scanning device on an RS-232 serial port and runs the worker loop
 * that reads and acts on its replies. Each request builder fills the shared bsndBack frame, sets
 * how many bytes to send and how many to expect back, flushes both port buffers and writes. The
 * loop's resend paths reuse whatever frame is in bsndBack. cmdMode232 tells the loop which reply
 * it is waiting for. Received bytes collect in a local buffer and go to infoFrame232. A complete,
 * verified frame updates ps or the point arrays, and the results reach the window through
 * Dispatcher calls. The remaining methods rebuild or refill the point lists shown in the UI, and
 * the two combo-box handlers copy the user's choice into ps.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CaltaRix.Models;

namespace CaltaRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region R2


        #region 获取数据
        /// <summary>
        /// Requests one scan of distances for points startIndex..endIndex with control code 0x01.
        /// The reply is awaited in the loop, which handles it as a single distance pack (case 40).
        /// </summary>
        private void SingleDistanceScanBack()
        {
            // Each point takes two bytes, plus 7 framing bytes. For example, startIndex 0 and
            // endIndex 540 give 541 points, so 541 * 2 + 7 = 1089 bytes are expected.
            recvBytesCountBack = (endIndex - startIndex + 1) * 2 + 7; //两位数据位为一个点，加起始，控制位两位，和校验位一位，终止0x03位
            sendBytesCountBack = 10; //发送字符串条数，固定10条
            bsndBack[0] = 0x02;   //起始位
            bsndBack[1] = 0x00;
            // Numerically this equals the frame length minus 3. It covers bytes 3 through 9, that
            // is, checksum, control code, four index bytes and terminator: 10 - 3 = 7.
            bsndBack[2] = 0x07;   //控制码至数据域共多少位
            bsndBack[4] = 0x01;    //控制码 
            bsndBack[5] = (byte)(startIndex >> 8);  //起始点的高八位
            bsndBack[6] = (byte)startIndex;         //起始点的低八位
            bsndBack[7] = (byte)(endIndex >> 8);   //终止点的高八位
            bsndBack[8] = (byte)endIndex;          //终止点的低八位
            bsndBack[9] = 0x03;                    //终止位
            // Computed last, because it sums bytes 4..9 (terminator included) and keeps only the
            // low 8 bits. Example: startIndex 0, endIndex 540 (0x021C) gives 0x01 + 0x00 + 0x00 +
            // 0x02 + 0x1C + 0x03 = 0x22.
            bsndBack[3] = (byte)(bsndBack[4] + bsndBack[5] + bsndBack[6] + bsndBack[7] + bsndBack[8] + bsndBack[9]);  //控制位至数据域的总和
            // Flushing before the write means the loop's next Read sees only bytes that arrived
            // after this request, not leftovers from an earlier reply.
            serialPort232.DiscardInBuffer();                                  //清空输入缓存区
            serialPort232.DiscardOutBuffer();                                  //清空输出缓存区
            // Every builder sets sendBytesCountBack before writing. The loop's resend paths send
            // the same count from bsndBack, so the two must always match the frame last built.
            serialPort232.Write(bsndBack, 0, sendBytesCountBack);                   //写入COM口
        }

        /// <summary>
        /// Same frame as the single distance request but with control code 0x02, which asks for
        /// distance and intensity per point. The reply is handled by loop case 41 or 45.
        /// </summary>
        private void SingleDistIntenScanBack()
        {
            // Three bytes per point (distance high, distance low, intensity) plus 7 framing bytes.
            // For 541 points this is 541 * 3 + 7 = 1630 bytes.
            recvBytesCountBack = (endIndex - startIndex + 1) * 3 + 7;
            sendBytesCountBack = 10; //发送字符串条数，固定10条
            bsndBack[0] = 0x02;   //起始位
            bsndBack[1] = 0x00;
            bsndBack[2] = 0x07;   //控制码至数据域共多少位
            bsndBack[4] = 0x02;    //控制码
            bsndBack[5] = (byte)(startIndex >> 8);  //起始点的高八位
            bsndBack[6] = (byte)startIndex;         //起始点的低八位
            bsndBack[7] = (byte)(endIndex >> 8);   //终止点的高八位
            bsndBack[8] = (byte)endIndex;          //终止点的低八位
            bsndBack[9] = 0x03;                    //终止位
            bsndBack[3] = (byte)(bsndBack[4] + bsndBack[5] + bsndBack[6] + bsndBack[7] + bsndBack[8] + bsndBack[9]);  //控制位至数据域的总和
            serialPort232.DiscardInBuffer();                                  //清空输入缓存区
            serialPort232.DiscardOutBuffer();                                  //清空输出缓存区
            serialPort232.Write(bsndBack, 0, sendBytesCountBack);
        }

        /// <summary>
        /// Starts a repeated distance stream with control code 0x11 for points
        /// startIndex..endIndex. The loop keeps decoding frames in case 42 until a stop is sent.
        /// </summary>
        private void RepeatDistanceScanBack()
        {
            recvBytesCountBack = (endIndex - startIndex + 1) * 2 + 7; //两位数据位为一个点，加起始，控制位两位，和校验位一位，终止0x03位
            sendBytesCountBack = 10; //发送字符串条数，固定10条
            bsndBack[0] = 0x02;   //起始位
            bsndBack[1] = 0x00;
            bsndBack[2] = 0x07;   //控制码至数据域共多少位
            bsndBack[4] = 0x11;    //控制码 17
            bsndBack[5] = (byte)(startIndex >> 8);  //起始点的高八位
            bsndBack[6] = (byte)startIndex;         //起始点的低八位
            bsndBack[7] = (byte)(endIndex >> 8);   //终止点的高八位
            bsndBack[8] = (byte)endIndex;          //终止点的低八位
            bsndBack[9] = 0x03;                    //终止位
            bsndBack[3] = (byte)(bsndBack[4] + bsndBack[5] + bsndBack[6] + bsndBack[7] + bsndBack[8] + bsndBack[9]);  //控制位至数据域的总和
            serialPort232.DiscardInBuffer();                                  //清空输入缓存区
            serialPort232.DiscardOutBuffer();                                  //清空输出缓存区
            serialPort232.Write(bsndBack, 0, sendBytesCountBack);                   //写入COM口
        }

        /// <summary>
        /// Starts a repeated distance-and-intensity stream with control code 0x22. The loop's case
        /// 43 times and counts each frame of this stream.
        /// </summary>
        private void RepeatDistIntenScanBack()
        {
            recvBytesCountBack = (endIndex - startIndex + 1) * 3 + 7;
            sendBytesCountBack = 10; //发送字符串条数，固定10条
            bsndBack[0] = 0x02;   //起始位
            bsndBack[1] = 0x00;
            bsndBack[2] = 0x07;   //控制码至数据域共多少位
            bsndBack[4] = 0x22;    //控制码 34
            bsndBack[5] = (byte)(startIndex >> 8);  //起始点的高八位
            bsndBack[6] = (byte)startIndex;         //起始点的低八位
            bsndBack[7] = (byte)(endIndex >> 8);   //终止点的高八位
            bsndBack[8] = (byte)endIndex;          //终止点的低八位
            bsndBack[9] = 0x03;                    //终止位
            bsndBack[3] = (byte)(bsndBack[4] + bsndBack[5] + bsndBack[6] + bsndBack[7] + bsndBack[8] + bsndBack[9]);  //控制位至数据域的总和
            serialPort232.DiscardInBuffer();                                  //清空输入缓存区
            serialPort232.DiscardOutBuffer();                                  //清空输出缓存区
            serialPort232.Write(bsndBack, 0, sendBytesCountBack);                   //写入COM口
        }

        /// <summary>
        /// Sends the 6-byte stop frame (control 0xAA). Any exception from building or writing is
        /// swallowed, so calling this on a port that is failing does not throw.
        /// </summary>
        private void StopRepeatScanBack()
        {
            try
            {
                bsndBack[0] = 0x02;   //起始位
                bsndBack[1] = 0x00;
                // Frame length 6 minus 3: checksum, control code and terminator.
                bsndBack[2] = 0x03;   //控制码至数据域共多少位
                bsndBack[4] = 0xAA;    //控制码 170
                bsndBack[5] = 0x03;                    //终止位
                // With no data bytes the checksum is just 0xAA + 0x03 = 0xAD.
                bsndBack[3] = (byte)(bsndBack[4] + bsndBack[5]);  //控制位至数据域的总和
                // The acknowledgement is also 6 bytes; loop case 44, or case 1 during connection,
                // waits for it.
                sendBytesCountBack = 6; //发送字符串条数
                recvBytesCountBack = 6;
                serialPort232.DiscardInBuffer();                                  //清空输入缓存区
                serialPort232.DiscardOutBuffer();                                  //清空输出缓存区
                serialPort232.Write(bsndBack, 0, sendBytesCountBack);                   //写入COM口
            }
            catch { }
        }
        #endregion

        #region 获取参数

        /// <summary>
        /// Asks for the device identity block with control code 6. In case 1 the reply is checked
        /// for compatibility and then parsed by ParseDeviceInfoBack.
        /// </summary>
        private void ReadDeviceInfoBack()
        {
            bsndBack[0] = 0x02;   //起始位
            bsndBack[1] = 0x00;
            bsndBack[2] = 0x03;   //控制码至数据域共多少位
            bsndBack[4] = 0x06;    //控制码 6
            bsndBack[5] = 0x03;                    //终止位
            bsndBack[3] = (byte)(bsndBack[4] + bsndBack[5]);  //控制位至数据域的总和
            sendBytesCountBack = 6; //发送字符串条数
            // 98 bytes expected back; ParseDeviceInfoBack reads the first 80 data bytes of that
            // reply.
            recvBytesCountBack = 98;
            serialPort232.DiscardInBuffer();                                  //清空输入缓存区
            serialPort232.DiscardOutBuffer();                                  //清空输出缓存区
            serialPort232.Write(bsndBack, 0, sendBytesCountBack);                   //写入COM口
        }

        /// <summary>
        /// Splits the identity data by fixed offsets: bytes 0-39, 40-71, 72-75 and 76-79 go to four
        /// ps arrays. The Data array must hold at least 80 bytes, and each target array must be
        /// large enough for its slice, or Array.Copy throws.
        /// </summary>
        private void ParseDeviceInfoBack(InfoFrame232 infoFrame232)
        {
            Array.Copy(infoFrame232.Data, 0, ps.MN, 0, 40);
            Array.Copy(infoFrame232.Data, 40, ps.SN, 0, 32);
            Array.Copy(infoFrame232.Data, 72, ps.FirmVersion, 0, 4);
            Array.Copy(infoFrame232.Data, 76, ps.HardVersion, 0, 4);
        }

        /// <summary>
        /// Control code 4 with three zero parameter bytes. The 9-byte reply is parsed by
        /// ParseDeviceParsBack in case 1 or case 5.
        /// </summary>
        private void ReadDeviceParsBack()   //读取扫描参数  全部
        {
            bsndBack[0] = 0x02;   //起始位
            bsndBack[1] = 0x00;
            // 6 = 9-byte frame minus 3 (checksum, control code, three parameter bytes,
            // terminator).
            bsndBack[2] = 0x06;   //控制码至数据域共多少位
            bsndBack[4] = 0x04;    //控制码 4
            bsndBack[5] = 0x00;    //参数区
            bsndBack[6] = 0x00;
            bsndBack[7] = 0x00;
            bsndBack[8] = 0x03;
            // Sum of control code, the three zero bytes and terminator: 0x04 + 0x03 = 0x07.
            bsndBack[3] = (byte)(bsndBack[4] + bsndBack[5] + bsndBack[6] + bsndBack[7] + bsndBack[8]);  //控制位至数据域的总和
            sendBytesCountBack = 9; //发送字符串条数
            recvBytesCountBack = 9;
            serialPort232.DiscardInBuffer();                                  //清空输入缓存区
            serialPort232.DiscardOutBuffer();                                  //清空输出缓存区
            serialPort232.Write(bsndBack, 0, sendBytesCountBack);                   //写入COM口
        }

        /// <summary>
        /// Data holds three parameter bytes in the same order that WriteDeviceParsBack sends them:
        /// baud rate, angle resolution and motor speed.
        /// </summary>
        private void ParseDeviceParsBack(InfoFrame232 infoFrame232)
        {
            // Stored as the raw id byte. Case 6 later turns it into an actual rate with
            // BaudRatePar232 before comparing it with the port.
            ps.BaudRate = infoFrame232.Data[0];
            int angleResolutionId = infoFrame232.Data[1];
            // Only the angle resolution is converted from its id to a value here. Case 1 then
            // derives the point count from it.
            ps.AngleResolution232 = new AngleResolutionPar232(angleResolutionId).Value;
            // Stored unconverted as the raw byte; case 1 passes it to MotorSpeedPar232 to get
            // scanFrequency.
            ps.MotorSpeed = infoFrame232.Data[2];
        }

        #endregion
        #region 设置参数

        /// <summary>
        /// Writes baud-rate id, angle-resolution id and motor-speed id from ps (control code 3).
        /// Loop case 6 waits for the 9-byte acknowledgement.
        /// </summary>
        private void WriteDeviceParsBack()
        {
            bsndBack[0] = 0x02;   //起始位
            bsndBack[1] = 0x00;
            bsndBack[2] = 0x06;   //控制码至数据域共多少位
            bsndBack[4] = 0x03;    //控制码 
            // Sent as stored, so ps.BaudRate must already be an id that fits in one byte.
            bsndBack[5] = (byte)(ps.BaudRate);    //参数区
            // Converted back to the device id; the cast keeps only the low 8 bits of the returned
            // id.
            bsndBack[6] = (byte)(AngleResolutionPar232.GetIdFromValue(ps.AngleResolution232));
            bsndBack[7] = (byte)(MotorSpeedPar232.GetIdFromValue(ps.MotorSpeed));
            bsndBack[8] = 0x03;
            bsndBack[3] = (byte)(bsndBack[4] + bsndBack[5] + bsndBack[6] + bsndBack[7] + bsndBack[8]);  //控制位至数据域的总和
            sendBytesCountBack = 9; //发送字符串条数
            recvBytesCountBack = 9;
            serialPort232.DiscardInBuffer();                                  //清空输入缓存区
            serialPort232.DiscardOutBuffer();                                  //清空输出缓存区
            serialPort232.Write(bsndBack, 0, sendBytesCountBack);                   //写入COM口
        }

        #endregion

        /// <summary>
        /// The worker loop runs one state per pass, selected by cmdMode232, until backBreak is set.
        /// Any exception ends the loop and is shown, and finally always closes the port and resets
        /// the tool buttons.
        /// </summary>
        private void RecvAndSendThreadFunc232()
        {

            // Cleared on entry so a loop started after an earlier one ended (which left backBreak
            // true) actually runs.
            backBreak = false;
            // Sized 1500 so indexes up to pointCount232 - 1 fit. Both arrays live for the whole
            // thread, so points a frame does not fill keep earlier values.
            int[] Distances = new int[1500];
            int[] Intensitys = new int[1500];
            // Despite its name, this becomes true after the first good frame of the case 43
            // stream. Case 2 clears it, so the first frame after each idle period is left out of
            // the overtime and maximum checks.
            bool firstTime = false;
            // Bytes are appended at tmpCount across passes until infoFrame232 reports a whole
            // frame. Each Read is limited to the space left, 10000 - tmpCount.
            byte[] recvBuffer = new byte[10000];
            int tmpCount = 0;
            int counter = 0;
            int receivedCount = 0;
            // Holds the first 40 identity bytes handed to ps.IsCompatibleTo during connection.
            byte[] tmpParseDeviceInfo = new byte[40];

            try
            {
                // One pass handles at most one read for the current cmdMode232. Cases set
                // backBreak to end the thread, and the finally block below then closes the port.
                while (!backBreak)
                {
                    // Counts passes since the last complete frame. Case 1 treats 5 or more,
                    // together with a failed read, as a failed connection; it is reset to 0
                    // whenever a frame completes there.
                    sendCountBack++;
                    receivedCount = serialPort232.BytesToRead;
                    // If the port closed, the mode is forced to 0. The switch below then has no
                    // matching case for this pass, and the loop stops because backBreak is set.
                    if (!serialPort232.IsOpen)
                    {
                        cmdMode232 = 0;
                        backBreak = true;
                        myDelegate = delegate
                        {
                            MessageBox.Show("通信异常！");
                        };
                        Dispatcher.Invoke(myDelegate);
                    }
                    // Modes 2 (idle) and 40-45 are the live ones here; many other labels are empty
                    // and just end the pass.
                    switch (cmdMode232)
                    {
                        // Connection handshake: replies are chained so that a stop acknowledgement
                        // leads to the identity request, identity leads to the parameter request,
                        // and the parameters complete the connection.
                        case 1:
                            #region 建立连接
                            // Waits in 10 ms steps, up to 5 times (about 50 ms), for the expected
                            // reply length. It stops early once enough bytes are present.
                            while (receivedCount < recvBytesCountBack && countBack < 5)
                            {
                                Thread.Sleep(10);
                                receivedCount = serialPort232.BytesToRead;
                                countBack++;
                            }
                            // countBack is a field, so it must be cleared here or the next wait
                            // would start partly used up.
                            countBack = 0;
                            try
                            {
                                // Appends after bytes kept from earlier passes; tmpCount grows by
                                // what was read.
                                receivedCount = serialPort232.Read(recvBuffer, tmpCount, 10000 - tmpCount);  //数据读入缓存区
                                tmpCount += receivedCount;
                            }
                            catch
                            {
                                // A read failure after 5 passes without a complete frame ends the
                                // thread. This break leaves only the switch, and the while
                                // condition then ends the loop.
                                if (sendCountBack >= 5)
                                {
                                    backBreak = true;
                                    myDelegate = delegate
                                    {
                                        MessageBox.Show("连接失败");
                                    };
                                    Dispatcher.Invoke(myDelegate);
                                    break;
                                }

                                // With nothing read and fewer than 5 bytes buffered, the request
                                // is sent again and the partial frame is dropped. Otherwise the
                                // bytes already held go on to parsing.
                                if (receivedCount == 0 && tmpCount < 5)
                                {
                                    serialPort232.Write(bsndBack, 0, sendBytesCountBack);  //再次发送
                                    infoFrame232.Initialize();
                                    tmpCount = 0;
                                    break;
                                }
                            }
                            // Parse receives tmpCount by reference, so it can change how many
                            // buffered bytes remain for the next pass.
                            infoFrame232.Parse(recvBuffer, ref tmpCount);
                            // Nothing below runs until a whole frame is present; partial data
                            // waits for later passes.
                            if (infoFrame232.RecvAll)
                            {

                                if (infoFrame232.IsDataCheckSumCorrect)     //检验和正确
                                {
                                    // Identity reply: the first 40 data bytes decide whether this
                                    // device is accepted.
                                    if (infoFrame232.CmdType == 6)
                                    {
                                        Array.Copy(infoFrame232.Data, tmpParseDeviceInfo, 40);
                                        if (ps.IsCompatibleTo(tmpParseDeviceInfo))
                                        {
                                            ParseDeviceInfoBack(infoFrame232);
                                            // Chains straight to the parameter request; its reply
                                            // comes back into this same case with CmdType 4.
                                            ReadDeviceParsBack();
                                        }
                                        else
                                        {
                                            // An incompatible device ends the thread with mode 0,
                                            // and the finally block closes the port.
                                            backBreak = true;
                                            cmdMode232 = 0;
                                            myDelegate = delegate
                                            {
                                                InitTools();
                                                MessageBox.Show("设别类型不匹配，建立连接失败！");
                                            };
                                            Dispatcher.Invoke(myDelegate);
                                        }
                                    }
                                    else if (infoFrame232.CmdType == 4)
                                    {
                                        // Final step of the connection: the parameters fix scan
                                        // timing and geometry before switching to idle mode.
                                        ParseDeviceParsBack(infoFrame232);
                                        scanFrequency = (new MotorSpeedPar232(ps.MotorSpeed)).Value;
                                        // Scan period in milliseconds from the frequency. Case 43
                                        // compares frame intervals against 1.6 times this value.
                                        scanPeriod = 1000 / scanFrequency;
                                        angleResolution232 = ps.AngleResolution232;
                                        // 270 degrees divided by the resolution plus one end
                                        // point. For example, 0.5 degrees gives 270 / 0.5 + 1 =
                                        // 541 points, and 0.25 gives 1081.
                                        pointCount232 = (int)(270 / angleResolution232 + 1);
                                        // Mode 2 is the idle state the loop sits in until another
                                        // request changes the mode.
                                        cmdMode232 = 2;
                                        myDelegate = delegate
                                        {
                                            // Set while the combo boxes are filled so that
                                            // CmbMotorSpeed_SelectionChanged and
                                            // CmbAngleResolution_SelectionChanged return early
                                            // instead of writing back into ps.
                                            isInitializing = true;
                                            tbModelNumber.Text = App.GetDisplayModelNumber(ps.ModelNumber);
                                            tbSerialNumber.Text = ps.SerialNumber;
                                            tbFirmVersion.Text = ps.FirmWareVersion;
                                            cmbBaudRate.SelectedValue = ps.BaudRate;
                                            cmbMotorSpeed.SelectedValue = MotorSpeedPar232.GetIdFromValue(ps.MotorSpeed);
                                            cmbAngleResolution.SelectedValue = AngleResolutionPar232.GetIdFromValue(ps.AngleResolution232);
                                            UpdateScanViewR232();
                                            // Angles start at -45 and step by the resolution. With
                                            // 541 points at 0.5 degrees the last angle is -45 +
                                            // 540 * 0.5 = 225.
                                            InitScanPointInfos(-45, 225, angleResolution232, pointCount232);
                                            InitTools();
                                            isInitializing = false;
                                            MessageBox.Show("连接成功！");
                                        };
                                        Dispatcher.Invoke(myDelegate);
                                    }
                                    else if (infoFrame232.CmdType == (int)HostCmd.GET_SCAN_PAR_REPEAT || infoFrame232.CmdType == (int)HostCmd.GET_DIST_INTEN_PACK_REPEAT)
                                    {
                                        // A repeat-scan frame during connection means the device
                                        // is still streaming, so a stop is sent. Its
                                        // acknowledgement is handled in the next branch.
                                        StopRepeatScanBack();
                                    }
                                    else if (infoFrame232.CmdType == (int)HostCmd.STOP_MEASURE)
                                    {
                                        // Once the stop is acknowledged, the handshake continues
                                        // with the identity request.
                                        ReadDeviceInfoBack();
                                    }
                                }
                                else                           //检验和错误重发
                                {
                                    // On a checksum error the last frame built in bsndBack is sent
                                    // again unchanged.
                                    serialPort232.Write(bsndBack, 0, sendBytesCountBack);  //再次发送
                                }
                                // The frame state is reset after every complete frame, good or
                                // bad, so the next bytes start a new frame.
                                infoFrame232.Initialize();
                                sendCountBack = 0;
                            }

                            #endregion
                            break;
                        // Idle: clears the buffered count and the first-frame flag, then sleeps 20
                        // ms so the loop does not spin.
                        case 2:
                            firstTime = false;
                            tmpCount = 0;
                            Thread.Sleep(20);
                            break;
                        case 3:
                            break;
                        case 4:
                            break;
                        // Reply to a parameter read made after connection; it must carry
                        // GET_SCAN_PAR and a correct checksum.
                        case 5:                                         //读出
                            // Same wait as in case 1 but up to 10 steps of 10 ms (about 100 ms).
                            while (receivedCount < recvBytesCountBack && countBack < 10)
                            {
                                Thread.Sleep(10);
                                receivedCount = serialPort232.BytesToRead;
                                countBack++;
                            }
                            countBack = 0;
                            try
                            {
                                receivedCount = serialPort232.Read(recvBuffer, tmpCount, 10000 - tmpCount);  //数据读入缓存区
                                tmpCount += receivedCount;
                            }
                            catch
                            {
                                if (receivedCount == 0 && tmpCount < 5)
                                {
                                    serialPort232.Write(bsndBack, 0, sendBytesCountBack);  //再次发送
                                    infoFrame232.Initialize();
                                    tmpCount = 0;
                                    break;
                                }
                            }
                            infoFrame232.Parse(recvBuffer, ref tmpCount);
                            if (infoFrame232.RecvAll)
                            {

                                // Both checks must pass; a wrong command type is treated like a
                                // checksum error and the request is resent.
                                if (infoFrame232.IsDataCheckSumCorrect && infoFrame232.CmdType == (int)HostCmd.GET_SCAN_PAR)     //检验和正确
                                {
                                    ParseDeviceParsBack(infoFrame232);
                                    // Back to idle before the UI update, so the next pass does not
                                    // read again.
                                    cmdMode232 = 2;
                                    myDelegate = delegate
                                    {
                                        cmbBaudRate.SelectedValue = ps.BaudRate;
                                        cmbMotorSpeed.SelectedValue = MotorSpeedPar232.GetIdFromValue(ps.MotorSpeed);
                                        cmbAngleResolution.SelectedValue = AngleResolutionPar232.GetIdFromValue(ps.AngleResolution232);
                                        InitTools();
                                        MessageBox.Show("读取成功！");
                                    };
                                    Dispatcher.Invoke(myDelegate);
                                }
                                else                           //检验和错误重发
                                {
                                    serialPort232.Write(bsndBack, 0, sendBytesCountBack);  //再次发送
                                }
                                infoFrame232.Initialize();
                            }

                            break;

                        // Reply to WriteDeviceParsBack. After it the device may already be using
                        // new parameters, including a new baud rate.
                        case 6:
                            #region 参数设置

                            while (receivedCount < recvBytesCountBack && countBack < 10)
                            {
                                Thread.Sleep(10);
                                receivedCount = serialPort232.BytesToRead;
                                countBack++;
                            }
                            countBack = 0;
                            try
                            {
                                receivedCount = serialPort232.Read(recvBuffer, tmpCount, 10000 - tmpCount);  //数据读入缓存区
                                tmpCount += receivedCount;
                            }
                            catch
                            {
                                if (receivedCount == 0 && tmpCount < 5)
                                {
                                    serialPort232.Write(bsndBack, 0, sendBytesCountBack);  //再次发送
                                    infoFrame232.Initialize();
                                    tmpCount = 0;
                                    break;
                                }
                            }
                            infoFrame232.Parse(recvBuffer, ref tmpCount);
                            if (infoFrame232.RecvAll)
                            {
                                if (infoFrame232.IsDataCheckSumCorrect && infoFrame232.CmdType == (int)HostCmd.SET_SCAN_PAR)     //检验和正确
                                {
                                    // Converts the baud-rate id in ps to an actual rate so it can
                                    // be compared with the open port.
                                    int bRate = (new BaudRatePar232(ps.BaudRate)).Value;
                                    // If the rate changed, this port can no longer talk to the
                                    // device, so the thread ends with mode 0 and the port is
                                    // closed in finally.
                                    if (serialPort232.BaudRate != bRate)
                                    {
                                        cmdMode232 = 0;
                                        backBreak = true;
                                        myDelegate = delegate
                                        {
                                            InitTools();
                                            MessageBox.Show("配置成功,连接断开");
                                        };
                                        Dispatcher.Invoke(myDelegate);
                                    }
                                    else
                                    {
                                        // Same rate: the geometry is recomputed from the new
                                        // resolution, as in the connection step, and the scan view
                                        // is rebuilt.
                                        angleResolution232 = ps.AngleResolution232;
                                        pointCount232 = (int)(270 / angleResolution232 + 1);
                                        cmdMode232 = 2;
                                        myDelegate = delegate
                                        {
                                            UpdateScanViewR232();
                                            InitScanPointInfos(-45, 225, angleResolution232, pointCount232);
                                            InitTools();
                                            MessageBox.Show("配置成功！");
                                        };
                                        Dispatcher.Invoke(myDelegate);
                                    }
                                }
                                else                           //检验和错误重发
                                {
                                    serialPort232.Write(bsndBack, 0, sendBytesCountBack);  //再次发送
                                }
                                infoFrame232.Initialize();
                            }
                            #endregion
                            break;
                        case 7:

                            break;
                        case 8:

                            break;
                        case 9:

                            break;
                        case 10:

                            break;

                        // Reply to SingleDistanceScanBack: a single distance pack, after which the
                        // loop goes idle.
                        case 40:                                         //单组距离值获取
                            #region 单组距离值获取

                            while (receivedCount < recvBytesCountBack && countBack < 10)
                            {
                                Thread.Sleep(10);
                                receivedCount = serialPort232.BytesToRead;
                                countBack++;
                            }
                            countBack = 0;
                            try
                            {
                                receivedCount = serialPort232.Read(recvBuffer, tmpCount, 10000 - tmpCount);  //数据读入缓存区
                                tmpCount += receivedCount;
                            }
                            catch
                            {
                                if (receivedCount == 0 && tmpCount < 5)
                                {
                                    serialPort232.Write(bsndBack, 0, sendBytesCountBack);  //再次发送
                                    infoFrame232.Initialize();
                                    tmpCount = 0;
                                    break;
                                }
                            }
                            infoFrame232.Parse(recvBuffer, ref tmpCount);
                            if (infoFrame232.RecvAll)
                            {

                                // The command type must be GET_ONE_PACK; anything else, or a
                                // checksum error, resends the request.
                                if (infoFrame232.IsDataCheckSumCorrect && infoFrame232.CmdType == (int)HostCmd.GET_ONE_PACK)     //检验和正确
                                {
                                    // Walks the whole point range; points outside
                                    // startIndex..endIndex are set to 0 so they show no distance.
                                    for (int i = 0; i < pointCount232; i++)
                                    {
                                        if (i < startIndex || i > endIndex)
                                        {
                                            Distances[i] = 0;
                                            continue;
                                        }
                                        // Two bytes per point, high byte first, starting at
                                        // Data[1]. For example, with startIndex 10 the point i =
                                        // 12 uses Data[5] and Data[6].
                                        Distances[i] = (infoFrame232.Data[1 + (i - startIndex) * 2] << 8) + infoFrame232.Data[2 + (i - startIndex) * 2];
                                    }
                                    // The canvas point data is filled here on the worker thread;
                                    // only UpdateView and the table refresh below run on the UI
                                    // thread.
                                    scanCanvas.UpdateScanPointInfos(Distances, Intensitys, pointCount232);

                                    // Set before Invoke so the next pass idles instead of reading
                                    // again.
                                    cmdMode232 = 2;
                                    myDelegate = delegate
                                    {
                                        scanCanvas.UpdateView();
                                        UpdateScanPointInfos(Distances, Intensitys, pointCount232);
                                        InitTools();
                                    };
                                    Dispatcher.Invoke(myDelegate);
                                }
                                else                           //检验和错误重发
                                {
                                    serialPort232.Write(bsndBack, 0, sendBytesCountBack);  //再次发送
                                }
                                infoFrame232.Initialize();
                            }

                            #endregion
                            break;
                        // Reply to SingleDistIntenScanBack: like case 40 but with three bytes per
                        // point.
                        case 41:

                            #region 单组距离和反射强度值获取

                            while (receivedCount < recvBytesCountBack && countBack < 10)
                            {
                                Thread.Sleep(10);
                                receivedCount = serialPort232.BytesToRead;
                                countBack++;
                            }
                            countBack = 0;
                            try
                            {
                                receivedCount = serialPort232.Read(recvBuffer, tmpCount, 10000 - tmpCount);  //数据读入缓存区
                                tmpCount += receivedCount;
                            }
                            catch
                            {
                                if (receivedCount == 0 && tmpCount < 5)
                                {
                                    serialPort232.Write(bsndBack, 0, sendBytesCountBack);  //再次发送
                                    infoFrame232.Initialize();
                                    tmpCount = 0;
                                    break;
                                }
                            }
                            infoFrame232.Parse(recvBuffer, ref tmpCount);
                            if (infoFrame232.RecvAll)
                            {

                                if (infoFrame232.IsDataCheckSumCorrect && infoFrame232.CmdType == (int)HostCmd.GET_DIST_INTEN_PACK)     //检验和正确
                                {
                                    for (int i = 0; i < pointCount232; i++)
                                    {
                                        if (i < startIndex || i > endIndex)
                                        {
                                            Distances[i] = 0;
                                            Intensitys[i] = 0;
                                            continue;
                                        }
                                        // Distance bytes for point i start at Data[1 + (i -
                                        // startIndex) * 3]. For example, startIndex 0 and i = 2
                                        // use Data[7] and Data[8], and the intensity is Data[9].
                                        Distances[i] = (infoFrame232.Data[1 + (i - startIndex) * 3] << 8) + infoFrame232.Data[2 + (i - startIndex) * 3];
                                        Intensitys[i] = infoFrame232.Data[3 + (i - startIndex) * 3];
                                    }

                                    // The extra true argument marks this as data with intensity,
                                    // unlike the distance-only call in case 40.
                                    scanCanvas.UpdateScanPointInfos(Distances, Intensitys, pointCount232, true);

                                    cmdMode232 = 2;
                                    myDelegate = delegate
                                    {
                                        scanCanvas.UpdateView();
                                        UpdateScanPointInfos(Distances, Intensitys, pointCount232);
                                        InitTools();
                                    };
                                    Dispatcher.Invoke(myDelegate);
                                }
                                else                           //检验和错误重发
                                {
                                    serialPort232.Write(bsndBack, 0, sendBytesCountBack);  //再次发送
                                }
                                infoFrame232.Initialize();
                            }
                            #endregion
                            break;
                        // Repeated distance stream: the mode stays 42, so every pass decodes the
                        // next frame until the mode is changed.
                        case 42:

                            #region 多组距离值（重复）

                            while (receivedCount < recvBytesCountBack && countBack < 10)
                            {
                                Thread.Sleep(10);
                                receivedCount = serialPort232.BytesToRead;
                                countBack++;
                            }
                            countBack = 0;
                            try
                            {
                                receivedCount = serialPort232.Read(recvBuffer, tmpCount, 10000 - tmpCount);  //数据读入缓存区
                                tmpCount += receivedCount;
                            }
                            catch
                            {
                                if (receivedCount == 0 && tmpCount < 5)
                                {
                                    serialPort232.Write(bsndBack, 0, sendBytesCountBack);  //再次发送
                                    infoFrame232.Initialize();
                                    tmpCount = 0;
                                    break;
                                }
                            }
                            infoFrame232.Parse(recvBuffer, ref tmpCount);
                            if (infoFrame232.RecvAll)
                            {

                                // Frames with a bad checksum or another command type are only
                                // dropped here; nothing is resent while streaming.
                                if (infoFrame232.IsDataCheckSumCorrect && infoFrame232.CmdType == (int)HostCmd.GET_SCAN_PAR_REPEAT)     //检验和正确
                                {
                                    for (int i = 0; i < pointCount232; i++)
                                    {
                                        if (i < startIndex || i > endIndex)
                                        {
                                            Distances[i] = 0;
                                            continue;
                                        }
                                        Distances[i] = (infoFrame232.Data[1 + (i - startIndex) * 2] << 8) + infoFrame232.Data[2 + (i - startIndex) * 2];
                                    }
                                    scanCanvas.UpdateScanPointInfos(Distances, Intensitys, pointCount232);

                                    // Counts decoded frames; the table below is refreshed only
                                    // when this is a multiple of scanFrequency.
                                    counter++;
                                    myDelegate = delegate
                                    {
                                        scanCanvas.UpdateView();
                                        // For example, with scanFrequency 20 the point table is
                                        // refreshed on frames 20, 40, 60, and so on, while the
                                        // canvas redraws every frame.
                                        if (counter % scanFrequency == 0)
                                        {
                                            UpdateScanPointInfos(Distances, Intensitys, pointCount232);
                                        }
                                    };
                                    Dispatcher.Invoke(myDelegate);
                                }

                                // Reset after each full frame so the stream's next frame starts
                                // clean.
                                infoFrame232.Initialize();
                            }
                            #endregion
                            break;
                        // Repeated distance-and-intensity stream with timing statistics. The mode
                        // stays 43 until it is changed.
                        case 43:
                            // Unlike the other cases, this wait does not sleep: it checks
                            // BytesToRead up to 5 times back to back, keeping frame latency low.
                            while (receivedCount < recvBytesCountBack && countBack < 5)
                            {
                                receivedCount = serialPort232.BytesToRead;
                                countBack++;
                            }
                            countBack = 0;
                            // Read errors are ignored here; whatever was buffered is still parsed.
                            try
                            {
                                receivedCount = serialPort232.Read(recvBuffer, tmpCount, 10000 - tmpCount);  //数据读入缓存区
                                tmpCount += receivedCount;
                            }
                            catch
                            {
                            }
                            // No resend in this case: a frame that fails the checks is counted and
                            // dropped.
                            infoFrame232.Parse(recvBuffer, ref tmpCount);
                            if (infoFrame232.RecvAll)
                            {
                                // Only frames of the repeat stream are timed; other frames are
                                // discarded without touching the counters.
                                if (infoFrame232.CmdType == (int)HostCmd.GET_DIST_INTEN_PACK_REPEAT)
                                {
                                    // The stopwatch measures the gap between consecutive stream
                                    // frames; it is stopped here and restarted after the UI update
                                    // is queued.
                                    swTimer.Stop();

                                    if (infoFrame232.IsDataCheckSumCorrect)     //检验和正确
                                    {
                                        for (int i = 0; i < pointCount232; i++)
                                        {
                                            if (i < startIndex || i > endIndex)
                                            {
                                                Distances[i] = 0;
                                                Intensitys[i] = 0;
                                                continue;
                                            }
                                            Distances[i] = (infoFrame232.Data[1 + (i - startIndex) * 3] << 8) + infoFrame232.Data[2 + (i - startIndex) * 3];
                                            Intensitys[i] = infoFrame232.Data[3 + (i - startIndex) * 3];
                                        }

                                        scanCanvas.UpdateScanPointInfos(Distances, Intensitys, pointCount232, true);
                                        scanTime = swTimer.ElapsedMilliseconds;
                                        // A frame counts as late when its gap exceeds 1.6 times
                                        // the scan period, but not for the first frame after idle.
                                        // For example, a 40 ms period gives a 64 ms limit.
                                        if (scanTime > scanPeriod * 1.6 & firstTime)
                                        {
                                            overtimeCount232 += 1;
                                        }

                                        if (firstTime)
                                        {
                                            if (scanTime > maxScantime)
                                            {
                                                maxScantime = scanTime;
                                            }
                                        }
                                        // Set after the first good frame, so timing checks apply
                                        // from the second frame on.
                                        firstTime = true;
                                    }
                                    else                           //检验和错误
                                    {
                                        // Bad-checksum frames are counted but their data is not
                                        // decoded; the arrays keep the previous frame's values.
                                        checkFailCount232 += 1;
                                    }

                                    counter++;
                                    recvCount232++;
                                    myDelegate = delegate
                                    {
                                        scanCanvas.UpdateView();
                                        if (counter % scanFrequency == 0)
                                        {
                                            UpdateScanPointInfos(Distances, Intensitys, pointCount232);
                                        }
                                        tbScanTime232.Text = scanTime.ToString("F2");
                                        tb232RecvPkgCount.Text = recvCount232.ToString();
                                        tb232CheckFailCount.Text = checkFailCount232.ToString();
                                        tb232OverTimeCount.Text = overtimeCount232.ToString();
                                        tbMaxScanTime.Text = maxScantime.ToString("F2");
                                    };

                                    // Queued without waiting, so the worker can read the next
                                    // frame at once. The delegate reads the arrays and counters
                                    // when it runs, which may be after the worker has changed
                                    // them.
                                    Dispatcher.BeginInvoke(myDelegate);
                                    // Restarted after queuing the update so the next interval also
                                    // includes this pass's processing time.
                                    swTimer.Restart();
                                }

                                infoFrame232.Initialize();
                            }
                            break;
                        // Waits for the acknowledgement of StopRepeatScanBack; on success the loop
                        // goes idle.
                        case 44:

                            #region 停止重复扫描值（重复）

                            while (receivedCount < recvBytesCountBack && countBack < 10)
                            {
                                Thread.Sleep(10);
                                receivedCount = serialPort232.BytesToRead;
                                countBack++;
                            }
                            countBack = 0;
                            try
                            {
                                receivedCount = serialPort232.Read(recvBuffer, tmpCount, 10000 - tmpCount);  //数据读入缓存区
                                tmpCount += receivedCount;
                            }
                            catch
                            {
                                if (receivedCount == 0 && tmpCount < 5)
                                {
                                    serialPort232.Write(bsndBack, 0, sendBytesCountBack);  //再次发送
                                    infoFrame232.Initialize();
                                    tmpCount = 0;
                                    break;
                                }
                            }
                            infoFrame232.Parse(recvBuffer, ref tmpCount);
                            if (infoFrame232.RecvAll)
                            {

                                // Stream frames can still arrive after the stop, so anything other
                                // than a valid STOP_MEASURE goes to the else branch.
                                if (infoFrame232.IsDataCheckSumCorrect && infoFrame232.CmdType == (int)HostCmd.STOP_MEASURE)     //检验和正确
                                {
                                    cmdMode232 = 2;
                                    myDelegate = delegate
                                    {
                                        InitTools();
                                    };
                                    Dispatcher.Invoke(myDelegate);
                                }
                                else                           //检验和错误重发
                                {
                                    // Both the buffered count and the port's input buffer are
                                    // cleared before resending, so leftover stream bytes are not
                                    // mistaken for the acknowledgement.
                                    tmpCount = 0;
                                    serialPort232.DiscardInBuffer();
                                    serialPort232.Write(bsndBack, 0, sendBytesCountBack);  //再次发送
                                }
                                infoFrame232.Initialize();
                            }
                            #endregion
                            break;
                        // Single distance-and-intensity pack whose values are added to running
                        // totals. The waiting side is signalled through smpBack.
                        case 45:
                            #region 多组距离和反射强度值（重复）

                            while (receivedCount < recvBytesCountBack && countBack < 10)
                            {
                                Thread.Sleep(10);
                                receivedCount = serialPort232.BytesToRead;
                                countBack++;
                            }
                            countBack = 0;
                            try
                            {
                                receivedCount = serialPort232.Read(recvBuffer, tmpCount, 10000 - tmpCount);  //数据读入缓存区
                                tmpCount += receivedCount;
                            }
                            catch
                            {
                                if (receivedCount == 0 && tmpCount < 5)
                                {
                                    serialPort232.Write(bsndBack, 0, sendBytesCountBack);  //再次发送
                                    infoFrame232.Initialize();
                                    tmpCount = 0;
                                    break;
                                }
                            }
                            infoFrame232.Parse(recvBuffer, ref tmpCount);
                            if (infoFrame232.RecvAll)
                            {

                                if (infoFrame232.IsDataCheckSumCorrect && infoFrame232.CmdType == (int)HostCmd.GET_DIST_INTEN_PACK)     //检验和正确
                                {
                                    // Only points startIndex..endIndex are written; entries
                                    // outside that range keep their earlier values in both arrays
                                    // and totals.
                                    int intensity = 0;
                                    for (int i = startIndex; i <= endIndex; i++)
                                    {
                                        Distances[i] = (infoFrame232.Data[1 + (i - startIndex) * 3] << 8) + infoFrame232.Data[2 + (i - startIndex) * 3];
                                        intensity = infoFrame232.Data[3 + (i - startIndex) * 3];
                                        // Raw intensity is scaled in two ranges. 0..200 is
                                        // multiplied by 25, so 200 gives 5000. Above 200 each step
                                        // adds 1200 to 5000, so 201 gives 6200 and 255 gives
                                        // 71000.
                                        if (intensity <= 200)
                                        {
                                            intensity = intensity * 25;
                                        }
                                        else
                                        {
                                            intensity = ((intensity - 200) * 1200) + 5000;
                                        }
                                        Intensitys[i] = intensity;

                                        // The totals grow with every good frame; the code that
                                        // reads them takes care of dividing and clearing.
                                        totalDistance[i] += Distances[i];
                                        totalIntensity[i] += Intensitys[i];
                                    }

                                    // Released once per decoded frame, after the totals are
                                    // updated, so a waiter on smpBack sees this frame's sums.
                                    smpBack.Release();

                                    // Goes idle after one frame; another request must set the mode
                                    // again for the next sample.
                                    cmdMode232 = 2;
                                }
                                else                           //检验和错误重发
                                {
                                    serialPort232.Write(bsndBack, 0, sendBytesCountBack);  //再次发送
                                }
                                infoFrame232.Initialize();
                            }
                            #endregion
                            break;
                        case 50:

                            break;
                        case 51:

                            break;
                        case 52:

                            break;
                        case 53:

                            break;
                        case 54:

                            break;
                        case 55:

                            break;
                        case 56:

                            break;
                        case 57:

                            break;
                        case 58:

                            break;
                        case 59:

                            break;
                        case 60:

                            break;
                        case 100:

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
            catch (Exception ex)
            {
                myDelegate = delegate
                {
                    MessageBox.Show(ex.Message);
                };
                Dispatcher.Invoke(myDelegate);
            }
            finally
            {
                #region 关闭串口
                // Runs on every exit, including normal stops, connection failures and exceptions.
                // It leaves the mode at 0 and the port closed.
                cmdMode232 = 0;
                if (serialPort232.IsOpen)
                {
                    serialPort232.Close();
                }
                // Buttons are reset on the UI thread through a synchronous Invoke, so the thread
                // ends only after the window has been updated.
                myDelegate = delegate
                {
                    InitTools();
                };
                Dispatcher.Invoke(myDelegate);
                #endregion
            }
        }
        #endregion
        #region 方法
        /// <summary>
        /// Rebuilds the list from scratch with 1-based indexes. The angle of entry i is startAngle
        /// + i * angleResolution, so with -45 and 0.5 the third entry has index 3 and angle -44.
        /// </summary>
        private void InitScanPointInfos(double startAngle, double endAngle, double angleResolution, int count)
        {
            scanPointInfos.Clear();
            ScanPointInfoNpc tmp;

            for (int i = 0; i < count; i++)
            {
                tmp = new ScanPointInfoNpc() { Index = i + 1, Angle = i * angleResolution + startAngle };
                scanPointInfos.Add(tmp);
            }
        }

        /// <summary>
        /// Same layout as InitScanPointInfos for the diagnostic list, but with no end angle; count
        /// alone sets the span.
        /// </summary>
        private void InitDiagPointInfos(double startAngle, double angleResolution, int count)
        {
            diagPointInfos.Clear();
            DPoint tmp;

            for (int i = 0; i < count; i++)
            {
                tmp = new DPoint() { Index = i + 1, Angle = i * angleResolution + startAngle };
                diagPointInfos.Add(tmp);
            }
        }

        /// <summary>
        /// Writes into existing entries, so scanPointInfos must already hold at least count items,
        /// as InitScanPointInfos ensures. Both arrays must be at least count long.
        /// </summary>
        private void UpdateScanPointInfos(int[] distances, int[] intensitys, int count)
        {
            ScanPointInfoNpc tmp;
            // A null intensity array sets every intensity to 0 instead of failing.
            if (intensitys != null)
            {
                for (int i = 0; i < count; i++)
                {
                    tmp = scanPointInfos[i];
                    tmp.Distance = distances[i];
                    tmp.Intensity = intensitys[i];
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    tmp = scanPointInfos[i];
                    tmp.Distance = distances[i];
                    tmp.Intensity = 0;
                }
            }
        }

        /// <summary>
        /// Rebuilds the diagnostic list from the App angle settings when its size differs from
        /// count, then copies only distances.
        /// </summary>
        private void UpdateDiagPointInfos(int[] distances, int[] intensitys, int count)
        {
            // After the rebuild the list has App.PointCount entries; the loop below still runs to
            // count.
            if (diagPointInfos.Count != count)
            {
                InitDiagPointInfos(App.StartAngle, App.AngleResolution, App.PointCount);
            }
            DPoint tmp;

            for (int i = 0; i < count; i++)
            {
                tmp = diagPointInfos[i];
                tmp.Distance = distances[i];
            }
        }

        /// <summary>
        /// Same as the overload above, but also copies three field distance arrays, each of which
        /// must be at least count long.
        /// </summary>
        private void UpdateDiagPointInfos(int[] distances, int[] intensitys, int count, int[] field1Distances, int[] field2Distances, int[] field3Distances)
        {
            if (diagPointInfos.Count != count)
            {
                InitDiagPointInfos(App.StartAngle, App.AngleResolution, App.PointCount);
            }
            DPoint tmp;

            for (int i = 0; i < count; i++)
            {
                tmp = diagPointInfos[i];
                tmp.Distance = distances[i];
                tmp.Field1Distance = field1Distances[i];
                tmp.Field2Distance = field2Distances[i];
                tmp.Field3Distance = field3Distances[i];
            }
        }
        #endregion

        /// <summary>
        /// Stores the selected motor speed in ps. The combo box can hold either of two item types,
        /// and each is cast to the matching type.
        /// </summary>
        private void CmbMotorSpeed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips programmatic changes made while the window fills the boxes after connecting.
            if (isInitializing)
            {
                return;
            }
            if (cmbMotorSpeed.SelectedItem != null)
            {
                // For MotorSpeedPar items the angle-resolution choices are adjusted and verified
                // first, and only then is the speed stored.
                if (cmbMotorSpeed.SelectedItem is MotorSpeedPar)
                {
                    AngleResolutionModify((MotorSpeedPar)cmbMotorSpeed.SelectedItem);
                    VerifyAngleResolutionPar();
                    ps.MotorSpeed = ((MotorSpeedPar)cmbMotorSpeed.SelectedItem).Value;
                }
                else
                {
                    // Any other non-null item is cast to MotorSpeedPar232; an item of another type
                    // would throw here.
                    ps.MotorSpeed = ((MotorSpeedPar232)cmbMotorSpeed.SelectedItem).Value;
                }
            }
        }

        /// <summary>
        /// Stores the selected angle resolution and redraws the scan preview when no exchange is
        /// running.
        /// </summary>
        private void CmbAngleResolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isInitializing)
            {
                return;
            }
            if (cmbAngleResolution.SelectedItem != null)
            {
                if (cmbAngleResolution.SelectedItem is AngleResolutionPar)
                {
                    ps.AngleResolution = ((AngleResolutionPar)cmbAngleResolution.SelectedItem).Value;
                    // A mode of 0 or below means no exchange is active, so the preview can be
                    // rebuilt without racing the worker.
                    if (cmdMode <= 0)
                    {
                        UpdateScanView();
                    }
                }
                else
                {
                    ps.AngleResolution232 = ((AngleResolutionPar232)cmbAngleResolution.SelectedItem).Value;
                    // cmdMode232 is left at 0 by the worker's finally block. While connected it is
                    // 2 or higher, so this redraw only happens when disconnected.
                    if (cmdMode232 <= 0)
                    {
                        UpdateScanViewR232();
                        UpdateR232FrontView();
                    }
                }
            }
        }
    }
}
