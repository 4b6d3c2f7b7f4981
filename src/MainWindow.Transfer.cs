/*
 * Drives the device exchanges of the main window as frame-by-frame state machines. Each handler
 * receives one reply frame, branches on its CmdType and SubType, and updates shared fields such as
 * ps or psDiag, fieldData, fsIndex, fdIndex, pkgIndex, addressOffset, rwLenth, cfgLenth and
 * cmdMode. It then sends the next request, so a whole read or write advances one reply at a time.
 * A full upload runs device parameters, then configuration parameters, then field-set options,
 * then three fields for each of groups 1 to 16, then the flash configuration header and chunks.
 * The download runs the same steps in mirror. Any UI work at the end is marshalled through
 * Dispatcher.Invoke.
 */
using Microsoft.Win32;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using CaltaRix.Models;

namespace CaltaRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        // 更新Fpga参数视图
        private void UpdateFpgaInfoView()
        {
            // The 39 entries are created only on the first call. Later calls reuse them and
            // overwrite Value in place, so the indexing loop below always finds 39 items.
            if (pulseWidthInfos.Count == 0) 
            {
                for (int i = 0; i < 39; i++)
                {
                    pulseWidthInfos.Add(new PulseWidthInfo { Id = i, Value = 0 });
                }
            }
            for (int i = 0;i < 39; i++)
            {
                // Each pulse width is two bytes, most significant first. For example, bytes 0x01
                // and 0x2C give (1 << 8) + 44 = 300. This needs PulseWidths to hold at least 78
                // bytes.
                pulseWidthInfos[i].Value = (fpgaInfo.PulseWidths[2 * i] << 8) + fpgaInfo.PulseWidths[2 * i + 1];
            }

            this.tbHardVersion.Text = ((char)fpgaInfo.HardVersion[0]).ToString() + "." + ((char)fpgaInfo.HardVersion[1]).ToString() + "." + 
                ((char)fpgaInfo.HardVersion[2]).ToString() + "." + ((char)fpgaInfo.HardVersion[3]).ToString();
            this.tbSoftVersion.Text = ((char)fpgaInfo.SoftVersion[0]).ToString() + "." + ((char)fpgaInfo.SoftVersion[1]).ToString() + "." +
                ((char)fpgaInfo.SoftVersion[2]).ToString() + "." + ((char)fpgaInfo.SoftVersion[3]).ToString();
            // Four bytes are combined most significant first. For example, 00 00 01 2C gives 256 +
            // 44 = 300.
            this.tbTimeStamp.Text = ((fpgaInfo.TimeStamp[0] << 24) + (fpgaInfo.TimeStamp[1] << 16) + (fpgaInfo.TimeStamp[2] << 8) + fpgaInfo.TimeStamp[3]).ToString();
            this.tbContainIntensity.Text = fpgaInfo.ContainIntensity.ToString();
            // This and the following counters are two-byte big-endian values in the range 0 to
            // 65535, decoded the same way as the pulse widths.
            this.tbMotorSpeed.Text = ((fpgaInfo.MotorSpeed[0] << 8) + fpgaInfo.MotorSpeed[1]).ToString();
            this.tbMeasurePointCount.Text = ((fpgaInfo.MeasurePointCount[0] << 8) + fpgaInfo.MeasurePointCount[1]).ToString();
            this.tbMergedPointCount.Text = ((fpgaInfo.MergedPointCount[0] << 8) + fpgaInfo.MergedPointCount[1]).ToString();
            this.tbMergedPointCount1.Text = ((fpgaInfo.MergedPointCount1[0] << 8) + fpgaInfo.MergedPointCount1[1]).ToString();
            this.tbDistancePrecision.Text = fpgaInfo.DistancePricision.ToString();
            // Each fault byte becomes two uppercase hex digits, giving eight digits in all. For
            // example, 0x00, 0x0A, 0xFF, 0x01 gives "000AFF01".
            this.tbFaultCodes.Text = fpgaInfo.FaultCodes[0].ToString("X2") + fpgaInfo.FaultCodes[1].ToString("X2") +
                fpgaInfo.FaultCodes[2].ToString("X2") + fpgaInfo.FaultCodes[3].ToString("X2");
            this.tbMeasureMotorSpeed.Text = ((fpgaInfo.MeasureMotorSpeed[0] << 8) + fpgaInfo.MeasureMotorSpeed[1]).ToString();
            this.tbContainSample.Text = fpgaInfo.ContainSample.ToString();
        }
        // 读取串口数据
        private int RecvDataFromSerialPort(SerialPort serialPort, int byteCountToRead, byte[] buffer)
        {
            return 0;
        }
        // 上载ER指令处理
        private void UpLoadER(InfoFrame infoFrame)
        {
            // Only a CmdType 7 / SubType 1 reply carries the device parameters. Any other frame
            // makes this handler request them, so the read is started by calling it with a frame
            // that does not match.
            if (infoFrame.CmdType == 7 && infoFrame.SubType == 1)
            {
                ParseDevicePars(infoFrame);

                angleResolution = ps.AngleResolution;
                // The point count spans 270 degrees at the given step, inclusive of both ends. For
                // example, a resolution of 0.5 gives 270 / 0.5 + 1 = 541 points, and 0.25 gives
                // 1081.
                pointCount = (int)(270 / angleResolution + 1);

                cmdMode = 2;
                myDelegate = delegate ()
                {
                    // The flag stays true while the controls are filled from ps and is cleared
                    // before the message box, so code that checks isInitializing sees these
                    // assignments as initialization.
                    isInitializing = true;

                    tbModelNumber.Text = App.GetDisplayModelNumber(ps.ModelNumber);
                    tbSerialNumber.Text = ps.SerialNumber;
                    tbFirmVersion.Text = ps.FirmWareVersion;
                    this.cmbMotorSpeed.SelectedValue = MotorSpeedPar.GetIdFromValue(ps.MotorSpeed);
                    AngleResolutionModify();
                    this.cmbAngleResolution.SelectedValue = AngleResolutionPar.GetIdFromValue(ps.AngleResolution);
                    this.cmbTrailOptizeLevel.SelectedValue = ps.TrailOptimizeLevel;
                    this.cmbFrontJumpOptizeLevel.SelectedValue = ps.FrontJumpOptimizeLevel;
                    InitTools();

                    isInitializing = false;
                    MessageBox.Show("读取成功！");
                };
                // Dispatcher.Invoke runs the delegate on the window's thread and blocks the caller
                // until it returns, including until the modal message box is closed.
                this.Dispatcher.Invoke(myDelegate);
            }
            else
            {
                ReadDevicePars();
            }
        }
        // 下载ER指令处理
        private void DownLoadER(InfoFrame infoFrame)
        {
            // A CmdType 7 / SubType 2 frame acknowledges the parameter write. Any other frame
            // starts the write. Resolution and point count are then recomputed from ps, which
            // holds the values that were sent.
            if (infoFrame.CmdType == 7 && infoFrame.SubType == 2)
            {
                angleResolution = ps.AngleResolution;
                pointCount = (int)(270 / angleResolution + 1);

                cmdMode = 2;
                myDelegate = delegate ()
                {
                    UpdateScanView();
                    InitTools();

                    MessageBox.Show("配置成功！");
                };
                this.Dispatcher.Invoke(myDelegate);
            }
            else
            {
                WriteDevicePars();
            }
        }
        // 上载SD指令处理
        private void UpLoadSD(InfoFrame infoFrame)
        {
            // Each SubType below is the reply to the request sent in the previous branch. Together
            // they form the upload chain, which ends either at the not-configured message or after
            // the flash configuration is read.
            if (infoFrame.CmdType == 9)
            {
                if (infoFrame.SubType == 1)
                {
                    // 通讯结果
                    if (infoFrame.Data[0] == 1)
                    {
                        // The reply's first byte equal to 1 is followed by the "device not
                        // configured" message. The views are refreshed from whatever ps currently
                        // holds and nothing more is requested.
                        cmdMode = 2;
                        myDelegate = delegate ()
                        {
                            isInitializing = true;

                            UpdateViews();
                            InitTools();

                            isInitializing = false;
                            MessageBox.Show("设备没有配置！");
                        };
                        this.Dispatcher.Invoke(myDelegate);
                    }
                    else
                    {
                        // 读取设备参数
                        ReadDevicePars();
                    }

                }
                else if (infoFrame.SubType == 3)
                {
                    // Configuration parameters are parsed into ps before the field-set options are
                    // requested, so the parse must come first.
                    ParseCfgPars(infoFrame);

                    // 读取区域组参数
                    ReadFieldSetOptions();
                }
                else if (infoFrame.SubType == 32)
                {
                    ParseFieldSetOptions(infoFrame);

                    // fsIndex counts groups from 1, fdIndex selects field 0 to 2 within a group,
                    // and pkgIndex numbers packets within a field. Initilize is passed true only
                    // at the start of the whole sweep and false between fields.
                    fsIndex = 1;
                    fdIndex = 0;
                    pkgIndex = 0;
                    fieldData.Initilize(true);

                    // 读取第1组第1防区数据
                    ReadField1(fsIndex, pkgIndex);
                }
                else if (infoFrame.SubType == 34)
                {
                    // pkgIndex is advanced before parsing so that it already names the next
                    // packet. If fieldData reports that packets are still missing, that packet is
                    // requested again with the same field reader.
                    pkgIndex++;
                    fieldData.Parse(infoFrame);
                    if (!fieldData.RecvAll)
                    {
                        ReadField1(fsIndex, pkgIndex);
                    }
                    else
                    {
                        // 解析区域组1防区1
                        ParseField1(fieldData);

                        // 读取第1组第2防区数据
                        fdIndex = 1;
                        // Moving to the next field resets the packet counter and fieldData, but
                        // fsIndex is kept.
                        pkgIndex = 0;
                        fieldData.Initilize(false);
                        ReadField2(fsIndex, pkgIndex);
                    }
                }
                else if (infoFrame.SubType == 35)
                {
                    pkgIndex++;
                    fieldData.Parse(infoFrame);
                    if (!fieldData.RecvAll)
                    {
                        ReadField2(fsIndex, pkgIndex);
                    }
                    else
                    {
                        // 解析区域组1防区2
                        ParseField2(fieldData);

                        // 读取第1组第3防区数据
                        fdIndex = 2;
                        pkgIndex = 0;
                        fieldData.Initilize(false);
                        ReadField3(fsIndex, pkgIndex);
                    }
                }
                else if (infoFrame.SubType == 36)
                {
                    pkgIndex++;
                    fieldData.Parse(infoFrame);
                    if (!fieldData.RecvAll)
                    {
                        ReadField3(fsIndex, pkgIndex);
                    }
                    else
                    {
                        // 解析区域组1防区3
                        ParseField3(fieldData);

                        // After the third field of a group, both fsIndex and fieldData's own group
                        // index advance together. With 16 groups, the value 17 means every group
                        // has been read.
                        fsIndex++;
                        fieldData.FsIndexPlusOne();

                        if (fsIndex >= 17)
                        {                            
                            // The stream is prepared before the header request, because the
                            // SubType 10 replies that follow write their chunks into cfgStream.
                            InitCfgStream();
                            ReadFlashCfgHeader();                              
                        }
                        else
                        {
                            fdIndex = 0;
                            pkgIndex = 0;
                            fieldData.Initilize(false);
                            ReadField1(fsIndex, pkgIndex);
                        }
                    }
                }
                else if (infoFrame.SubType == 10)
                {
                    // Every flash reply starts with a 4-byte address and a 4-byte length, both
                    // big-endian, in Data[0..7].
                    int addr = (infoFrame.Data[0] << 24) + (infoFrame.Data[1] << 16) + (infoFrame.Data[2] << 8) + infoFrame.Data[3];
                    int len = (infoFrame.Data[4] << 24) + (infoFrame.Data[5] << 16) + (infoFrame.Data[6] << 8) + infoFrame.Data[7];
                    if (addr == MainWindow.startAddress)
                    {
                        // The header reply also carries the total configuration length in
                        // Data[8..11]. If that length plus its 4-byte header exceeds 1 MiB
                        // (1048576), nothing is read from flash and the upload finishes with the
                        // parsed fields only.
                        cfgLenth = (infoFrame.Data[8] << 24) + (infoFrame.Data[9] << 16) + (infoFrame.Data[10] << 8) + infoFrame.Data[11];
                        if (cfgLenth + 4 > 1048576)
                        {
                            cmdMode = 2;
                            ps.GenerateFieldSetsPoints();

                            myDelegate = delegate ()
                            {
                                isInitializing = true;

                                UpdateViews();
                                InitTools();

                                isInitializing = false;
                                MessageBox.Show("读取配置完成！");
                            };
                            this.Dispatcher.Invoke(myDelegate);
                        }
                        else
                        {
                            // Offsets are measured from startAddress and include the 4-byte
                            // header, hence the -4 and +4 terms. For example, with cfgLenth 1000,
                            // a chunk limit of 256, and addressOffset at 772, 768 + 256 exceeds
                            // 1000, so rwLenth becomes 1000 - 772 + 4 = 232.
                            addressOffset += len;

                            if (addressOffset - 4 + maxRWLenth > cfgLenth)
                            {
                                rwLenth = cfgLenth - addressOffset + 4;
                            }
                            else
                            {
                                rwLenth = maxRWLenth;
                            }

                            ReadFlashCfg(addressOffset, rwLenth);
                        }
                    }
                    else
                    {
                        // A chunk is accepted only when its address and length match the
                        // outstanding request. Any other reply causes the same chunk to be
                        // requested again, with addressOffset and rwLenth unchanged.
                        if (MainWindow.startAddress + addressOffset == addr && this.rwLenth == len)
                        {
                            // The payload starts after the 8-byte address and length prefix.
                            cfgStream.Write(infoFrame.Data, 8, rwLenth);
                            addressOffset += rwLenth;
                            // Continuing the example, after the 232-byte chunk addressOffset is
                            // 1004, and 1004 - 4 >= 1000 ends the read.
                            if (addressOffset - 4 >= cfgLenth)
                            {
                                cmdMode = 2;
                                ps.GenerateFieldSetsPoints();
                                // Points are generated from the field data first, then the
                                // collected stream is deserialized, and only then are the views
                                // refreshed on the UI thread.
                                DeserializeProjectSerializeFromStream();

                                myDelegate = delegate ()
                                {
                                    isInitializing = true;

                                    UpdateViews();
                                    InitTools();

                                    isInitializing = false;
                                    MessageBox.Show("读取配置完成！");
                                };
                                this.Dispatcher.Invoke(myDelegate);
                            }
                            else
                            {
                                if (addressOffset - 4 + maxRWLenth > cfgLenth)
                                {
                                    rwLenth = cfgLenth - addressOffset + 4;
                                }
                                else
                                {
                                    rwLenth = maxRWLenth;
                                }

                                ReadFlashCfg(addressOffset, rwLenth);
                            }
                        }
                        else
                        {
                            ReadFlashCfg(addressOffset, rwLenth);
                        }
                        
                    }                    
                }
            }
            else if (infoFrame.CmdType == 7)
            {
                // A device parameter reply inside the SD chain is its second step. It is parsed
                // into ps and followed by the request for the working mode and scan time.
                ParseDevicePars(infoFrame);

                // 读取工作模式、扫描时间
                ReadCfgPars();
            }
        }
        // 下载SD指令处理
        private void DownLoadSD(InfoFrame infoFrame)
        {
            // Each SubType below is the acknowledgement of the previous write and triggers the
            // next one. progressValue is advanced once per step and displayInfo names the current
            // step.
            if (infoFrame.CmdType == 9)
            {
                if (infoFrame.SubType == 2)
                {
                    // 通讯结果
                    if (infoFrame.Data[0] == 1)
                    {
                        // An acknowledgement byte of 1 continues with the device parameter write.
                        // Any other value stops the chain after only re-initialising the tools.
                        displayInfo = "下载电机转速配置！";
                        this.progressValue++;
                        WriteDevicePars();
                    }
                    else
                    {
                        cmdMode = 2;
                        myDelegate = delegate ()
                        {
                            InitTools();
                        };
                        this.Dispatcher.Invoke(myDelegate);
                    }

                }
                else if (infoFrame.SubType == 4)
                {
                    this.progressValue++;
                    WriteFieldSetOptions();
                }
                else if (infoFrame.SubType == 33)
                {
                    fsIndex = 1;
                    fdIndex = 0;
                    pkgIndex = 0;

                    // The packet count is PointCount divided by msPointCount, rounded up. For
                    // example, 541 points at 100 per packet gives 5 + 1 = 6 packets, with 41
                    // points in the last one.
                    this.pkgCount = App.PointCount / msPointCount;
                    if (App.PointCount % msPointCount != 0) pkgCount += 1;

                    pkgDataIndex = 0;
                    // Each packet carries msPointCount points, or whatever remains when fewer are
                    // left. Starting at index 0, the first packet holds min(msPointCount,
                    // PointCount) points.
                    if (pkgDataIndex + msPointCount > App.PointCount)
                    {
                        pkgDataCount = App.PointCount - pkgDataIndex;
                    }
                    else
                    {
                        pkgDataCount = msPointCount;
                    }

                    WriteField1(fsIndex, pkgIndex, pkgCount, pkgDataIndex, pkgDataCount);

                    this.displayInfo = "下载区域组" + fsIndex + "防区1";
                    this.progressValue++;
                }
                else if (infoFrame.SubType == 37)
                {

                    // The acknowledged packet is counted and its points are skipped. Sending
                    // continues while either the packet counter or the point index says more
                    // remain. In the 541/100 example, the sixth acknowledgement leaves pkgIndex at
                    // 6 and pkgDataIndex at 541, which moves on to field 2.
                    pkgIndex++;
                    pkgDataIndex += pkgDataCount;
                    if (pkgIndex < pkgCount || pkgDataIndex < App.PointCount)
                    {
                        if (pkgDataIndex + msPointCount > App.PointCount)
                        {
                            pkgDataCount = App.PointCount - pkgDataIndex;
                        }
                        else
                        {
                            pkgDataCount = msPointCount;
                        }

                        WriteField1(fsIndex, pkgIndex, pkgCount, pkgDataIndex, pkgDataCount);
                    }
                    else
                    {
                        // Moving to the next field resets the packet and point counters. pkgCount
                        // is reused because every field has the same number of points.
                        fdIndex = 1;
                        pkgIndex = 0;
                        pkgDataIndex = 0;
                        if (pkgDataIndex + msPointCount > App.PointCount)
                        {
                            pkgDataCount = App.PointCount - pkgDataIndex;
                        }
                        else
                        {
                            pkgDataCount = msPointCount;
                        }

                        WriteField2(fsIndex, pkgIndex, pkgCount, pkgDataIndex, pkgDataCount);

                        this.displayInfo = "下载区域组" + fsIndex + "防区2";
                        this.progressValue++;
                    }
                }
                else if (infoFrame.SubType == 38)
                {

                    pkgIndex++;
                    pkgDataIndex += pkgDataCount;
                    if (pkgIndex < pkgCount || pkgDataIndex < App.PointCount)
                    {
                        if (pkgDataIndex + msPointCount > App.PointCount)
                        {
                            pkgDataCount = App.PointCount - pkgDataIndex;
                        }
                        else
                        {
                            pkgDataCount = msPointCount;
                        }

                        WriteField2(fsIndex, pkgIndex, pkgCount, pkgDataIndex, pkgDataCount);
                    }
                    else
                    {
                        fdIndex = 2;
                        pkgIndex = 0;
                        pkgDataIndex = 0;
                        if (pkgDataIndex + msPointCount > App.PointCount)
                        {
                            pkgDataCount = App.PointCount - pkgDataIndex;
                        }
                        else
                        {
                            pkgDataCount = msPointCount;
                        }

                        WriteField3(fsIndex, pkgIndex, pkgCount, pkgDataIndex, pkgDataCount);

                        this.displayInfo = "下载区域组" + fsIndex + "防区3";
                        this.progressValue++;
                    }
                }
                else if (infoFrame.SubType == 39)
                {

                    pkgIndex++;
                    pkgDataIndex += pkgDataCount;
                    if (pkgIndex < pkgCount || pkgDataIndex < App.PointCount)
                    {
                        if (pkgDataIndex + msPointCount > App.PointCount)
                        {
                            pkgDataCount = App.PointCount - pkgDataIndex;
                        }
                        else
                        {
                            pkgDataCount = msPointCount;
                        }

                        WriteField3(fsIndex, pkgIndex, pkgCount, pkgDataIndex, pkgDataCount);
                    }
                    else
                    {
                        // After a group's third field, the next group starts at field 1. The first
                        // packet size is computed before the check, even though the header branch
                        // does not use it.
                        fsIndex++;
                        fdIndex = 0;
                        pkgIndex = 0;
                        pkgDataIndex = 0;
                        if (pkgDataIndex + msPointCount > App.PointCount)
                        {
                            pkgDataCount = App.PointCount - pkgDataIndex;
                        }
                        else
                        {
                            pkgDataCount = msPointCount;
                        }

                        // Once groups 1 to 16 are written, the flash configuration header follows.
                        if (fsIndex >= 17)
                        {
                            WriteFlashCfgHeader();

                            this.displayInfo = "下载配置！";
                            this.progressValue++;
                        }
                        else
                        {
                            WriteField1(fsIndex, pkgIndex, pkgCount, pkgDataIndex, pkgDataCount);

                            this.displayInfo = "下载区域组" + fsIndex + "防区1";
                            this.progressValue++;
                        }                        
                    }
                }
                else if (infoFrame.SubType == 11)
                {
                    // Flash write acknowledgements use the same address and length prefix as the
                    // read replies.
                    int addr = (infoFrame.Data[0] << 24) + (infoFrame.Data[1] << 16) + (infoFrame.Data[2] << 8) + infoFrame.Data[3];
                    int len = (infoFrame.Data[4] << 24) + (infoFrame.Data[5] << 16) + (infoFrame.Data[6] << 8) + infoFrame.Data[7];
                    if (addr == MainWindow.startAddress)
                    {
                        // When the header is acknowledged and the configuration plus header
                        // exceeds 1 MiB, no body is written. The state is set to 2 and the
                        // download is marked done.
                        if (cfgLenth + 4 > 1048576)
                        {
                            WriteCfgState(2);
                            displayInfo = "下载完成！";
                            this.done = true;
                        }
                        else
                        {
                            // The offset skips the 4-byte header. cfgBuffer is filled before each
                            // write, so the chunk sent matches addressOffset.
                            addressOffset += 4;
                            ReadCfgToBuffer();
                            
                            WriteFlashCfg(addressOffset, rwLenth, cfgBuffer);                            
                            this.progressValue++;
                        }
                    }
                    else
                    {
                        // Only a matching acknowledgement advances the offset. A mismatch resends
                        // the same buffer at the same offset and length.
                        if (addr == startAddress + addressOffset && this.rwLenth == len)
                        {
                            addressOffset += rwLenth;
                            // Completion needs an exact match with header plus body. progressValue
                            // is then set to 50 rather than incremented.
                            if (addressOffset == 4 + cfgLenth)
                            {
                                WriteCfgState(2);
                                displayInfo = "下载完成！";
                                this.progressValue = 50;
                                this.done = true;
                            }
                            else
                            {
                                ReadCfgToBuffer();

                                WriteFlashCfg(addressOffset, rwLenth, cfgBuffer);
                                this.progressValue++;
                            }
                        }
                        else
                        {
                            WriteFlashCfg(addressOffset, rwLenth, cfgBuffer);
                        }
                    }
                }              
            }
            else if (infoFrame.CmdType == 7)
            {
                // Acknowledgement of the device parameters leads to writing the working mode and
                // scan time.
                this.displayInfo = "下载工作模式、扫描时间配置！";
                this.progressValue++;
                WriteCfgPars();
            }
        }
        // 上载诊断指令处理
        private void UpLoadDiag(InfoFrame infoFrame)
        {
            // Follows the same upload chain as the SD handler, but parses into psDiag instead of
            // ps and skips the flash configuration.
            if (infoFrame.CmdType == 9)
            {
                if (infoFrame.SubType == 1)
                {
                    // 通讯结果
                    if (infoFrame.Data[0] == 1)
                    {
                        // Here a reply byte of 1 goes straight to reading the diagnostic state
                        // with cmdMode 36, without reading any parameters.
                        cmdMode = 36;
                        ReadDiagState();
                    }
                    else
                    {
                        // 读取设备参数
                        ReadDevicePars();
                    }
                }
                else if (infoFrame.SubType == 3)
                {
                    ParseCfgPars(infoFrame, psDiag);

                    // 读取区域组参数
                    ReadFieldSetOptions();
                }
                else if (infoFrame.SubType == 32)
                {
                    ParseFieldSetOptions(infoFrame, psDiag);

                    fsIndex = 1;
                    fdIndex = 0;
                    pkgIndex = 0;
                    fieldData.Initilize(true);

                    // 读取第1组第1防区数据
                    ReadField1(fsIndex, pkgIndex);
                }
                else if (infoFrame.SubType == 34)
                {
                    pkgIndex++;
                    fieldData.Parse(infoFrame);
                    if (!fieldData.RecvAll)
                    {
                        ReadField1(fsIndex, pkgIndex);
                    }
                    else
                    {
                        // 解析区域组1防区1
                        ParseField1(fieldData, psDiag);

                        // 读取第1组第2防区数据
                        fdIndex = 1;
                        pkgIndex = 0;
                        fieldData.Initilize(false);
                        ReadField2(fsIndex, pkgIndex);
                    }
                }
                else if (infoFrame.SubType == 35)
                {
                    pkgIndex++;
                    fieldData.Parse(infoFrame);
                    if (!fieldData.RecvAll)
                    {
                        ReadField2(fsIndex, pkgIndex);
                    }
                    else
                    {
                        // 解析区域组1防区2
                        ParseField2(fieldData, psDiag);

                        // 读取第1组第3防区数据
                        fdIndex = 2;
                        pkgIndex = 0;
                        fieldData.Initilize(false);
                        ReadField3(fsIndex, pkgIndex);
                    }
                }
                else if (infoFrame.SubType == 36)
                {
                    pkgIndex++;
                    fieldData.Parse(infoFrame);
                    if (!fieldData.RecvAll)
                    {
                        ReadField3(fsIndex, pkgIndex);
                    }
                    else
                    {
                        // 解析区域组1防区3
                        ParseField3(fieldData, psDiag);

                        fsIndex++;
                        fieldData.FsIndexPlusOne();

                        if (fsIndex >= 17)
                        {
                            // After all 16 groups, psDiag's points are generated and the
                            // diagnostic view is refreshed on the UI thread. Because Invoke is
                            // synchronous, this finishes before the diagnostic state is requested.
                            cmdMode = 36;

                            this.psDiag.GenerateFieldSetsPoints();
                            myDelegate = delegate ()
                            {
                                this.diagControl.UpdateView();
                            };
                            this.Dispatcher.Invoke(myDelegate);

                            ReadDiagState();
                        }
                        else
                        {
                            fdIndex = 0;
                            pkgIndex = 0;
                            fieldData.Initilize(false);
                            ReadField1(fsIndex, pkgIndex);
                        }
                    }
                }
            }
            else if (infoFrame.CmdType == 7)
            {
                // Device parameters go into psDiag, so ps is left as it was.
                ParseDevicePars(infoFrame, psDiag);

                // 读取工作模式、扫描时间
                ReadCfgPars();
            }
        }
        // 更新角分辨率信息
        private void UpdateAngleResolutionInfo()
        {
            // This branch leaves angleResolution and pointCount unchanged.
            if (ps.IsCSModel || ps.IsHSModel)
            {
                
            }
            else if (ps.IsCDModel)
            {
                // For this model the values are fixed rather than read from ps, and 901 equals 270
                // / 0.3 + 1.
                angleResolution = 0.3;
                pointCount = 901;
            }
            else if (ps.IsHDModel)
            {
                angleResolution = ps.AngleResolution;
                pointCount = (int)(270 / angleResolution + 1);
            }
            else if (ps.IsXEModel)
            {
                angleResolution = ps.AngleResolution;
                pointCount = (int)(270 / angleResolution + 1);
            }
            else if (ps.IsXRModel)
            {
                angleResolution = ps.AngleResolution;
                pointCount = (int)(270 / angleResolution + 1);

                // This model also keeps a second resolution and point count, derived from
                // AngleResolution232 with the same 270-degree formula.
                angleResolution232 = ps.AngleResolution232;
                pointCount232 = (int)(270 / angleResolution232 + 1);
            }
            else
            {
                // Models not matched above fall back to the resolution in ps.
                angleResolution = ps.AngleResolution;
                pointCount = (int)(270 / angleResolution + 1);
            }
        }
    }
}
