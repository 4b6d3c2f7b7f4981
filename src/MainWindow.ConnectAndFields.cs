/*
 * Connects the window to a radar over UDP or a serial port, and builds the command frames used to
 * read and write its device info, parameters, configuration and field data. BtnConnect_Click picks
 * the transport by model flag, opens a socket or port, sends a handshake and starts a background
 * receive/send thread. Each request method fills the shared bsnd buffer in the same way: the
 * header bytes, a big-endian length at bytes 4–5, a command at 7 and a sub-command at 8, with the
 * checksum in byte 6 written last. It then sets sendBytesCount and recvBytesCount and sends
 * through udpClient when cmuMode is 0, or through serialPort otherwise. The Parse methods copy
 * reply bytes from an InfoFrame or FieldData into ps or into a given ProjectSerialize, in the same
 * field order the Write methods send.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CaltaRix.Models;
using CaltaRix.Utility;

namespace CaltaRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 雷达连接相关
        /// <summary>
        /// Opens a link to the radar according to which model flag on ps is set. The flags are
        /// checked in the order XE, XS, XD, XR, so only the first true flag counts. Each branch
        /// ends by starting recvSendThread on the matching loop. If a dialog is cancelled or no
        /// port is picked, nothing is opened and no thread starts.
        /// </summary>
        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from the dialogs, the socket bind, the port open or the first send
            // lands in the catch and is shown as a message. Objects created before the failure are
            // left as they are.
            try
            {
                //以太网
                if (ps.IsXEModel)
                {
                    // The search dialog supplies selectRadarInfo only when it closes with true.
                    WinEthernetSearch wes = new WinEthernetSearch();
                    if (wes.ShowDialog() == true)
                    {
                        curRadarInfo = wes.selectRadarInfo;

                        // curRadarInfo.IP is passed to the IPAddress constructor, so it must be a
                        // form that constructor accepts. The radar endpoint uses the class-level
                        // port. The local endpoint uses port 0, which lets the OS pick a free
                        // local port on the chosen interface.
                        IPAddress remoteIp = new IPAddress(curRadarInfo.IP);
                        radarEndPoint = new IPEndPoint(remoteIp, port);
                        localEndPoint = new IPEndPoint(curRadarInfo.LocalIP, 0);
                        Ping ping = new Ping();
                        PingReply reply;
                        // Sends at most five pings of 500 ms each and stops at the first success.
                        // Nothing below checks the reply, so the connect steps run even when all
                        // five fail.
                        for (int i = 0; i < 5; i++)
                        {
                            reply = ping.Send(remoteIp, 500);
                            if (reply.Status == IPStatus.Success)
                            {
                                break;
                            }
                        }


                        // Binding to localEndPoint fixes which local address the datagrams leave
                        // from. The 100 ms receive timeout keeps a blocking receive from stalling
                        // for long when no reply arrives.
                        udpClient = new UdpClient(localEndPoint);
                        udpClient.Client.ReceiveTimeout = 100;

                        // cmuMode must be 0 before the handshake, because CommunicationConnect
                        // reads it to choose udpClient over serialPort. cmdMode is raised to 1
                        // only after the handshake frame has gone out.
                        cmuMode = 0;
                        CommunicationConnect(0x01);
                        cmdMode = 1;

                        // IsBackground lets the process exit without waiting for this loop to end.
                        recvSendThread = new Thread(RecvAndSendThreadFuncEthernet);
                        recvSendThread.IsBackground = true;
                        recvSendThread.Start();
                    }

                }
                //xss
                else if(ps.IsXSModel)
                {
                    // On XS the dialog is built with false. The port opens at a fixed 115200 baud,
                    // and the 1000 ms ReadTimeout is set after Open.
                    PortSelectWindow psw = new PortSelectWindow(false);

                    if (psw.ShowDialog() == true)
                    {
                        if (psw.cmbPortNames.SelectedItem != null)
                        {
                            string portName = psw.cmbPortNames.SelectedItem.ToString();

                            serialPort = new SerialPort(portName,115200);
                            serialPort.Open();
                            serialPort.ReadTimeout = 1000;

                            // Setting cmuMode to 1 routes CommunicationConnect and every later
                            // request through serialPort.
                            cmuMode = 1;
                            CommunicationConnect(0x01);
                            cmdMode = 1;

                            recvSendThread = new Thread(RecvAndSendThreadFuncFront);
                            recvSendThread.IsBackground = true;
                            recvSendThread.Start();
                          
                        }
                    }
                }
                else if(ps.IsXDModel)
                {
                    // XD reads cmuMode as it was left elsewhere and does not assign it. A value of
                    // 0 takes the same UDP steps as XE; any other value takes the same serial
                    // steps as XS.
                    if(cmuMode==0)
                    {
                        WinEthernetSearch wes = new WinEthernetSearch();
                        if (wes.ShowDialog() == true)
                        {
                            curRadarInfo = wes.selectRadarInfo;

                            IPAddress remoteIp = new IPAddress(curRadarInfo.IP);
                            radarEndPoint = new IPEndPoint(remoteIp, port);
                            localEndPoint = new IPEndPoint(curRadarInfo.LocalIP, 0);

                            Ping ping = new Ping();
                            PingReply reply;
                            for (int i = 0; i < 5; i++)
                            {
                                reply = ping.Send(remoteIp, 500);
                                if (reply.Status == IPStatus.Success)
                                {
                                    break;
                                }
                            }


                            udpClient = new UdpClient(localEndPoint);
                            udpClient.Client.ReceiveTimeout = 100;

                            // cmuMode is already 0 on this path, so the handshake goes over UDP.
                            CommunicationConnect(0x01);
                            cmdMode = 1;

                            recvSendThread = new Thread(RecvAndSendThreadFuncEthernet);
                            recvSendThread.IsBackground = true;
                            recvSendThread.Start();

                        }
                    }
                    else
                    {
                        PortSelectWindow psw = new PortSelectWindow(false);

                        if (psw.ShowDialog() == true)
                        {
                            if (psw.cmbPortNames.SelectedItem != null)
                            {
                                string portName = psw.cmbPortNames.SelectedItem.ToString();

                                serialPort = new SerialPort(portName, 115200);
                                serialPort.Open();
                                serialPort.ReadTimeout = 1000;

                                // cmuMode is nonzero on this path, so the handshake goes over
                                // serialPort.
                                CommunicationConnect(0x01);
                                cmdMode = 1;

                                recvSendThread = new Thread(RecvAndSendThreadFuncFront);
                                recvSendThread.IsBackground = true;
                                recvSendThread.Start();

                            }
                        }
                    }

                }
                else if(ps.IsXRModel)
                {
                    // XR uses its own port field, serialPort232, and its own flag, cmdMode232. No
                    // CommunicationConnect handshake is sent on this path; ReadDeviceInfoBack is
                    // called instead, before the thread starts.
                    PortSelectWindow psw = new PortSelectWindow(true);

                    if (psw.ShowDialog() == true)
                    {
                        if (psw.cmbPortNames.SelectedItem != null)
                        {
                            string portName = psw.cmbPortNames.SelectedItem.ToString();
                            // The cast throws if SelectedItem is not a BaudRatePar232, and the
                            // catch reports it. A null selection falls back to 460800 baud.
                            BaudRatePar232 bd = (BaudRatePar232)psw.cmbBaudrate.SelectedItem;
                            serialPort232 = new SerialPort();
                            serialPort232.PortName = portName;
                            serialPort232.BaudRate = bd != null ? bd.Value : 460800;
                            // ReadBufferSize and ReadTimeout are set before Open, because
                            // SerialPort rejects a buffer-size change once the port is open.
                            serialPort232.ReadBufferSize = 204800;
                            serialPort232.ReadTimeout = 100;
                            serialPort232.Open();

                            cmdMode232 = 1;
                            ReadDeviceInfoBack();
                            recvSendThread = new Thread(RecvAndSendThreadFunc232);
                            recvSendThread.IsBackground = true;
                            recvSendThread.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        #endregion

        #region 雷达通信握手函数
        /// <summary>
        /// Sends the handshake frame: command 0x00 with the given sub-command (0x01 in both calls).
        /// The frame total is always 6 plus the length field, here 6 + 3 = 9 bytes. The last
        /// checksum argument is always one less than the length field, here 2.
        /// </summary>
        private void CommunicationConnect(byte subCmd)
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x03;
            bsnd[7] = 0x00;
            bsnd[8] = subCmd;
            // The checksum is computed only after bytes 7 and 8 are set, because the call is given
            // the buffer from index 7.
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 2);

            // Every request builder overwrites both counters, so they describe only the most
            // recent request; here both are 9.
            sendBytesCount = 9;
            recvBytesCount = 9;
            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        #endregion

        #region 雷达信息(XIC获取，XIS，XSS获取，XIR，XIL，XID获取)
        /// <summary>
        /// Device info request with command 0x01, sub 0x01. Only 9 bytes go out, while
        /// recvBytesCount is set to 101.
        /// </summary>
        private void ReadDeviceInfo()
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x03;
            bsnd[7] = 0x01;
            bsnd[8] = 0x01;
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 2);

            sendBytesCount = 9;
            recvBytesCount = 101;


            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        /// <summary>
        /// Data layout: bytes 0–39 are MN, 40–71 SN, 72–75 the firmware version and 76–79 the
        /// hardware version. Bytes 80–81 hold a big-endian 16-bit limitDistance; for example, 0x01,
        /// 0x2C gives 1*256+44 = 300. Array.Copy throws if Data or a destination array is shorter
        /// than these spans.
        /// </summary>
        private void ParseDeviceInfo(InfoFrame infoFrame)
        {
            Array.Copy(infoFrame.Data, 0, ps.MN, 0, 40);
            Array.Copy(infoFrame.Data, 40, ps.SN, 0, 32);
            Array.Copy(infoFrame.Data, 72, ps.FirmVersion, 0, 4);
            Array.Copy(infoFrame.Data, 76, ps.HardVersion, 0, 4);
            limitDistance = infoFrame.Data[80] * 256 + infoFrame.Data[81];
        }
        /// <summary>
        /// Makes the same copies into the given ProjectSerialize instead of ps. This overload
        /// neither reads nor changes limitDistance.
        /// </summary>
        private void ParseDeviceInfo(InfoFrame infoFrame, ProjectSerialize psPar)
        {
            Array.Copy(infoFrame.Data, 0, psPar.MN, 0, 40);
            Array.Copy(infoFrame.Data, 40, psPar.SN, 0, 32);
            Array.Copy(infoFrame.Data, 72, psPar.FirmVersion, 0, 4);
            Array.Copy(infoFrame.Data, 76, psPar.HardVersion, 0, 4);

        }
        #endregion
        #region xic
        /// <summary>
        /// FPGA info request with command 0x01, sub 0xA0, and recvBytesCount set to 116.
        /// </summary>
        private void ReadFpgaInfo()
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x03;
            bsnd[7] = 0x01;
            bsnd[8] = 0xA0;
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 2);

            sendBytesCount = 9;
            recvBytesCount = 116;


            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        /// <summary>
        /// Reads fixed offsets in Data: 4-byte hardware, software and time-stamp fields at 0, 4 and
        /// 8, and single bytes at 12, 21 and 28. There are also 2-byte fields at 13, 15, 17, 19 and
        /// 26, four fault-code bytes at 22, and 78 pulse-width bytes from 29, so Data must hold at
        /// least 107 bytes. Multi-byte fields are copied raw, with no change of byte order.
        /// </summary>
        private void ParseFpgaInfo(InfoFrame infoFrame)
        {
            Array.Copy(infoFrame.Data,     0,  fpgaInfo.HardVersion, 0, 4);
            Array.Copy(infoFrame.Data,     4,  fpgaInfo.SoftVersion, 0, 4);
            Array.Copy(infoFrame.Data,     8,  fpgaInfo.TimeStamp, 0, 4);
            fpgaInfo.ContainIntensity = infoFrame.Data[12];
            Array.Copy(infoFrame.Data,    13 , fpgaInfo.MotorSpeed , 0 , 2);
            Array.Copy(infoFrame.Data,    15 , fpgaInfo.MeasurePointCount , 0 , 2);
            Array.Copy(infoFrame.Data,    17 , fpgaInfo.MergedPointCount , 0 , 2);
            Array.Copy(infoFrame.Data,    19 , fpgaInfo.MergedPointCount1 , 0 , 2);
            fpgaInfo.DistancePricision = infoFrame.Data[21];
            Array.Copy(infoFrame.Data,    22 , fpgaInfo.FaultCodes , 0 ,4 );
            Array.Copy(infoFrame.Data,    26 , fpgaInfo.MeasureMotorSpeed , 0 ,2 );
            fpgaInfo.ContainSample = infoFrame.Data[28];
            Array.Copy(infoFrame.Data,    29 ,fpgaInfo.PulseWidths , 0 , 78 );
        }
         #endregion

        #region XIC
        /// <summary>
        /// Writes device info with command 0x01, sub 0x02; the length is 0x57 = 87, so the total is
        /// 93. MN fills bytes 9–48 and SN 49–80, limitDistance goes big-endian into 81–82 (300
        /// becomes 0x01, 0x2C), and 83–92 are zeroed. Firmware and hardware versions are not sent.
        /// </summary>
        private void WriteDeviceInfo()
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x57;
            bsnd[7] = 0x01;
            bsnd[8] = 0x02;
            Array.Copy(ps.MN, 0, bsnd, 9, 40);
            Array.Copy(ps.SN, 0, bsnd, 49, 32);
            bsnd[81] = (byte)(limitDistance >> 8);
            bsnd[82] = (byte)limitDistance;
            // Clearing the tail keeps bytes left in the shared buffer by an earlier, longer frame
            // out of this frame and its checksum.
            Array.Clear(bsnd,83,10);

            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 86);

            sendBytesCount = 93;
            recvBytesCount = 93;
            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        /// <summary>
        /// Device parameters request with command 0x07, sub 0x01. The reply size is 33, the same as
        /// the frame WriteDevicePars sends.
        /// </summary>
        private void ReadDevicePars()
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x03;
            bsnd[7] = 0x07;
            bsnd[8] = 0x01;
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 2);
            sendBytesCount = 9;
            recvBytesCount = 33;

            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        /// <summary>
        /// Bytes 0–3 and 4–7 are big-endian 32-bit ids (for example, 00 00 00 02 gives 2), turned
        /// into values through MotorSpeedPar and AngleResolutionPar. Byte 9 is a one-byte id for
        /// AngleResolution232, decoded through the same AngleResolutionPar. Bytes 8, 10 and 11 are
        /// stored as they are.
        /// </summary>
        private void ParseDevicePars(InfoFrame infoFrame)
        {
            int motorSpeedId = (infoFrame.Data[0] << 24) + (infoFrame.Data[1] << 16) + (infoFrame.Data[2] << 8) + infoFrame.Data[3];
            ps.MotorSpeed = new MotorSpeedPar(motorSpeedId).Value;
            int angleResolutionId = (infoFrame.Data[4] << 24) + (infoFrame.Data[5] << 16) + (infoFrame.Data[6] << 8) + infoFrame.Data[7];
            ps.AngleResolution = new AngleResolutionPar(angleResolutionId).Value;
            ps.BaudRate = infoFrame.Data[8];
            int angleResolution232Id = infoFrame.Data[9];
            ps.AngleResolution232 = new AngleResolutionPar(angleResolution232Id).Value;
            ps.TrailOptimizeLevel = infoFrame.Data[10];
            ps.FrontJumpOptimizeLevel = infoFrame.Data[11];
        }
        /// <summary>
        /// Same decoding as the overload above, stored into the given ProjectSerialize rather than
        /// ps.
        /// </summary>
        private void ParseDevicePars(InfoFrame infoFrame,ProjectSerialize psPar)
        {
            int motorSpeedId = (infoFrame.Data[0] << 24) + (infoFrame.Data[1] << 16) + (infoFrame.Data[2] << 8) + infoFrame.Data[3];
            psPar.MotorSpeed = new MotorSpeedPar(motorSpeedId).Value;
            int angleResolutionId = (infoFrame.Data[4] << 24) + (infoFrame.Data[5] << 16) + (infoFrame.Data[6] << 8) + infoFrame.Data[7];
            psPar.AngleResolution = new AngleResolutionPar(angleResolutionId).Value;
            psPar.BaudRate = infoFrame.Data[8];
            int angleResolution232Id = infoFrame.Data[9];
            psPar.AngleResolution232 = new AngleResolutionPar(angleResolution232Id).Value;
            psPar.TrailOptimizeLevel = infoFrame.Data[10];
            psPar.FrontJumpOptimizeLevel = infoFrame.Data[11];

        }



        /// <summary>
        /// Reverses ParseDevicePars: values become ids again through GetIdFromValue and are packed
        /// big-endian at 9–12 and 13–16. Baud rate, the 232 resolution id and the two optimize
        /// levels take one byte each at 17–20, so only the low 8 bits of each survive. Bytes 21–32
        /// are zeroed to make up 33 bytes, which matches length 0x1B = 27.
        /// </summary>
        private void WriteDevicePars()
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x1B;
            bsnd[7] = 0x07;
            bsnd[8] = 0x02;
            int motorSpeedId = MotorSpeedPar.GetIdFromValue(ps.MotorSpeed);
            bsnd[9] = (byte)(motorSpeedId >>24);
            bsnd[10] = (byte)(motorSpeedId >> 16);
            bsnd[11] = (byte)(motorSpeedId >> 8);
            bsnd[12] = (byte)motorSpeedId;
            int angleResolutionId = AngleResolutionPar.GetIdFromValue(ps.AngleResolution);
            bsnd[13] = (byte)(angleResolutionId >> 24);
            bsnd[14] = (byte)(angleResolutionId >> 16);
            bsnd[15] = (byte)(angleResolutionId >> 8);
            bsnd[16] = (byte)angleResolutionId;

            bsnd[17] = (byte)(ps.BaudRate);
            bsnd[18] = (byte)(AngleResolutionPar.GetIdFromValue(ps.AngleResolution232));
            bsnd[19] = (byte)(ps.TrailOptimizeLevel);
            bsnd[20] = (byte)(ps.FrontJumpOptimizeLevel);
            Array.Clear(bsnd, 21, 12);
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 26);

            sendBytesCount = 33;
            recvBytesCount = 33;
            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        /// <summary>
        /// Config state request with command 0x09, sub 0x01, and a reply size of 10.
        /// </summary>
        private void ReadCfgState()
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x03;
            bsnd[7] = 0x09;
            bsnd[8] = 0x01;
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 2);

            sendBytesCount = 9;
            recvBytesCount = 10;

            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        /// <summary>
        /// Writes the config state with command 0x09, sub 0x02, and one payload byte at index 9, so
        /// the length is 4 and the total is 10. Only the low byte of state is sent; for example,
        /// 257 goes out as 1.
        /// </summary>
        private void WriteCfgState(int state)
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x04;
            bsnd[7] = 0x09;
            bsnd[8] = 0x02;
            bsnd[9] = (byte)state;
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 3);
            sendBytesCount = 10;
            recvBytesCount = 10;

            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        /// <summary>
        /// Config parameters request with command 0x09, sub 0x03, and a reply size of 41.
        /// </summary>
        private void ReadCfgPars()
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x03;
            bsnd[7] = 0x09;
            bsnd[8] = 0x03;
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 2);
            sendBytesCount = 9;
            recvBytesCount = 41;

            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        /// <summary>
        /// Data[0] is stored as the work mode and Data[1] as the scan count; the rest of the reply
        /// is not read.
        /// </summary>
        private void ParseCfgPars(InfoFrame infoFrame)
        {
            ps.WorkMode = infoFrame.Data[0];
            ps.ScanTimes = infoFrame.Data[1];

        }
        private void ParseCfgPars(InfoFrame infoFrame, ProjectSerialize psPar)
        {
            psPar.WorkMode = infoFrame.Data[0];
            psPar.ScanTimes = infoFrame.Data[1];
        }
        /// <summary>
        /// Work mode and scan count go into bytes 9 and 10, low byte only. Bytes 11–40 are zeroed
        /// so the frame reaches 41 bytes, which matches length 0x23 = 35.
        /// </summary>
        private void WriteCfgPars()
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x23;
            bsnd[7] = 0x09;
            bsnd[8] = 0x04;
            bsnd[9] = (byte)ps.WorkMode;
            bsnd[10] = (byte)ps.ScanTimes;
            for (int i = 11; i < 41; i++)
            {
                bsnd[i] = 0;
            }

            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 34);

            sendBytesCount = 41;
            recvBytesCount = 41;
            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        /// <summary>
        /// Field-set options request with command 0x09, sub 0x20, and a reply size of 73.
        /// </summary>
        private void ReadFieldSetOptions()
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x03;
            bsnd[7] = 0x09;
            bsnd[8] = 0x20;
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 2);
            sendBytesCount = 9;
            recvBytesCount = 73;
            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        /// <summary>
        /// Data holds 16 groups of four bytes, one group per field set: set i reads Data[4i] to
        /// Data[4i+3], so set 2 reads bytes 8–11. InferEnabled runs only after all four inputs of
        /// that set are stored.
        /// </summary>
        private void ParseFieldSetOptions(InfoFrame infoFrame)
        {
            for (int i = 0; i < 16; i++)
            {
                ps.FieldSetOptions[i].Input1 = infoFrame.Data[4 * i];
                ps.FieldSetOptions[i].Input2 = infoFrame.Data[4 * i + 1];
                ps.FieldSetOptions[i].Input3 = infoFrame.Data[4 * i + 2];
                ps.FieldSetOptions[i].Input4 = infoFrame.Data[4 * i + 3];
                ps.FieldSetOptions[i].InferEnabled(i);
            }
            // Runs after the loop so that IsInputEnabled sees all 16 updated sets; it fills the
            // four inputEnables entries.
            for (int i = 0; i < 4; i++)
            {
                inputEnables[i] = ps.IsInputEnabled(i);
            }
        }
        /// <summary>
        /// Same 16-group decode into the given ProjectSerialize; this overload leaves inputEnables
        /// untouched.
        /// </summary>
        private void ParseFieldSetOptions(InfoFrame infoFrame, ProjectSerialize psPar)
        {
            for (int i = 0; i < 16; i++)
            {
                psPar.FieldSetOptions[i].Input1 = infoFrame.Data[4 * i];
                psPar.FieldSetOptions[i].Input2 = infoFrame.Data[4 * i + 1];
                psPar.FieldSetOptions[i].Input3 = infoFrame.Data[4 * i + 2];
                psPar.FieldSetOptions[i].Input4 = infoFrame.Data[4 * i + 3];
                psPar.FieldSetOptions[i].InferEnabled(i);
            }
        }
        /// <summary>
        /// Packs the same 16×4 layout that ParseFieldSetOptions reads, starting at byte 9: set i
        /// goes to bytes 9+4i through 12+4i. That gives 9 + 64 = 73 bytes, which matches length
        /// 0x43 = 67.
        /// </summary>
        private void WriteFieldSetOptions()
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x43;
            bsnd[7] = 0x09;
            bsnd[8] = 0x21;
            for (int i = 0; i < 16; i++) //输入0值，表示该字段不启用
            {
                bsnd[9 + 4 * i] = ps.FieldSetOptions[i].Input1;
                bsnd[10 + 4 * i] = ps.FieldSetOptions[i].Input2;
                bsnd[11 + 4 * i] = ps.FieldSetOptions[i].Input3;
                bsnd[12 + 4 * i] = ps.FieldSetOptions[i].Input4;
            }
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 66);

            sendBytesCount = 73;
            recvBytesCount = 73;
            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        /// <summary>
        /// Requests one package of field 1 for field set fsIndex, with command 0x09, sub 0x22, and
        /// fsIndex and pkgIndex sent as one byte each. The reply size is 26 plus 2 bytes per point;
        /// for example, an App.PointCount of 100 gives 226.
        /// </summary>
        private void ReadField1(int fsIndex, int pkgIndex)
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x05;
            bsnd[7] = 0x09;
            bsnd[8] = 0x22;
            bsnd[9] = (byte)fsIndex;
            bsnd[10] = (byte)pkgIndex;
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 4);

            sendBytesCount = 11;
            recvBytesCount = 26 + App.PointCount * 2;
            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        /// <summary>
        /// FsIndex is 1-based: 1 selects FieldSets[0], and 0 throws. The first DataCount values are
        /// copied into both the defined-distance and all-distance arrays of that set. These are the
        /// arrays ps holds, so ps is updated in place. Array.Copy throws if either array is shorter
        /// than DataCount.
        /// </summary>
        private void ParseField1(FieldData fieldData)
        {
            int[] Field1DefinedDistances = ps.FieldSets[fieldData.FsIndex - 1].Field1DefinedDistances;
            int[] Field1AllDistances = ps.FieldSets[fieldData.FsIndex - 1].Field1AllDistances;

            Array.Copy(fieldData.Data, Field1DefinedDistances, fieldData.DataCount);
            Array.Copy(fieldData.Data, Field1AllDistances, fieldData.DataCount);
        }
        /// <summary>
        /// Same copy as above, into the given ProjectSerialize.
        /// </summary>
        private void ParseField1(FieldData fieldData, ProjectSerialize psPar)
        {
            int[] Field1DefinedDistances = psPar.FieldSets[fieldData.FsIndex - 1].Field1DefinedDistances;
            int[] Field1AllDistances = psPar.FieldSets[fieldData.FsIndex - 1].Field1AllDistances;

            Array.Copy(fieldData.Data, Field1DefinedDistances, fieldData.DataCount);
            Array.Copy(fieldData.Data, Field1AllDistances, fieldData.DataCount);
        }
        /// <summary>
        /// Sends one package of field 1 distances: pkgDataCount points taken from
        /// Field1AllDistances, starting at pkgDataIndex. The payload header puts fsIndex at byte 9,
        /// pkgIndex at 10 and pkgCount at 11. Bytes 12–15 hold App.PointCount, 16–19 pkgDataIndex,
        /// 20–21 pkgDataCount and 22–25 the scaled angle resolution, all big-endian. With
        /// pkgDataCount 100, the length is 220 (0x00, 0xDC), the checksum span is 219, and 226
        /// bytes are sent.
        /// </summary>
        private void WriteField1(int fsIndex, int pkgIndex, int pkgCount, int pkgDataIndex, int pkgDataCount)
        {
            // The angle resolution is sent as an integer in units of 1/100000, truncated; for
            // example, 0.25 becomes 25000.
            int angleResolution = (int)(App.AngleResolution * 100000);

            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            // The length field is 20 plus 2 per point, stored high byte first.
            bsnd[4] = (byte)((20 + pkgDataCount * 2) >> 8);
            bsnd[5] = (byte)(20 + pkgDataCount * 2);

            bsnd[7] = 0x09;
            bsnd[8] = 0x25;
            bsnd[9] = (byte)fsIndex;
            bsnd[10] = (byte)pkgIndex;
            bsnd[11] = (byte)pkgCount;
            bsnd[12] = (byte)(App.PointCount >> 24);
            bsnd[13] = (byte)(App.PointCount >> 16);
            bsnd[14] = (byte)(App.PointCount >> 8);
            bsnd[15] = (byte)(App.PointCount);
            bsnd[16] = (byte)(pkgDataIndex >> 24);
            bsnd[17] = (byte)(pkgDataIndex >> 16);
            bsnd[18] = (byte)(pkgDataIndex >> 8);
            bsnd[19] = (byte)(pkgDataIndex);
            bsnd[20] = (byte)(pkgDataCount >> 8);
            bsnd[21] = (byte)(pkgDataCount);
            bsnd[22] = (byte)(angleResolution >> 24);
            bsnd[23] = (byte)(angleResolution >> 16);
            bsnd[24] = (byte)(angleResolution >> 8);
            bsnd[25] = (byte)(angleResolution);

            // Each distance is written as a big-endian 16-bit value packed from byte 26, with the
            // source index shifted down by pkgDataIndex. Values above 65535 lose their high bits.
            // fsIndex is 1-based here as well.
            for (int i = pkgDataIndex; i < pkgDataIndex + pkgDataCount; i++)
            {
                bsnd[26 + 2 * (i - pkgDataIndex)] = (byte)(ps.FieldSets[fsIndex-1].Field1AllDistances[i] >> 8);
                bsnd[27 + 2 * (i - pkgDataIndex)] = (byte)(ps.FieldSets[fsIndex - 1].Field1AllDistances[i]);
            }

            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 19 + 2 * pkgDataCount);

            sendBytesCount = 26 + pkgDataCount * 2;
            recvBytesCount = 26 + pkgDataCount * 2;
            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        /// <summary>
        /// Same request as ReadField1, for field 2 with sub 0x23.
        /// </summary>
        private void ReadField2(int fsIndex, int pkgIndex)
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x05;
            bsnd[7] = 0x09;
            bsnd[8] = 0x23;
            bsnd[9] = (byte)fsIndex;
            bsnd[10] = (byte)pkgIndex;
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 4);

            sendBytesCount = 11;
            recvBytesCount = 26 + App.PointCount * 2;
            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }

        /// <summary>
        /// Field 2 counterpart of ParseField1: FsIndex is 1-based, and the first DataCount values
        /// are copied into both field 2 arrays of ps.
        /// </summary>
        private void ParseField2(FieldData fieldData)
        {
            int[] Field2DefinedDistances = ps.FieldSets[fieldData.FsIndex - 1].Field2DefinedDistances;
            int[] Field2AllDistances = ps.FieldSets[fieldData.FsIndex - 1].Field2AllDistances;

            Array.Copy(fieldData.Data, Field2DefinedDistances, fieldData.DataCount);
            Array.Copy(fieldData.Data, Field2AllDistances, fieldData.DataCount);
        }
        /// <summary>
        /// Same copy as above, into the given ProjectSerialize.
        /// </summary>
        private void ParseField2(FieldData fieldData, ProjectSerialize psPar)
        {
            int[] Field2DefinedDistances = psPar.FieldSets[fieldData.FsIndex - 1].Field2DefinedDistances;
            int[] Field2AllDistances = psPar.FieldSets[fieldData.FsIndex - 1].Field2AllDistances;

            Array.Copy(fieldData.Data, Field2DefinedDistances, fieldData.DataCount);
            Array.Copy(fieldData.Data, Field2AllDistances, fieldData.DataCount);
        }
        /// <summary>
        /// Same package layout as WriteField1, with sub 0x26, reading from Field2AllDistances.
        /// </summary>
        private void WriteField2(int fsIndex, int pkgIndex, int pkgCount, int pkgDataIndex, int pkgDataCount)
        {
            int angleResolution = (int)(App.AngleResolution * 100000);
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = (byte)((20 + pkgDataCount * 2) >> 8);
            bsnd[5] = (byte)(20 + pkgDataCount * 2);

            bsnd[7] = 0x09;
            bsnd[8] = 0x26;
            bsnd[9] = (byte)fsIndex;
            bsnd[10] = (byte)pkgIndex;
            bsnd[11] = (byte)pkgCount;
            bsnd[12] = (byte)(App.PointCount >> 24);
            bsnd[13] = (byte)(App.PointCount >> 16);
            bsnd[14] = (byte)(App.PointCount >> 8);
            bsnd[15] = (byte)(App.PointCount);

            bsnd[16] = (byte)(pkgDataIndex >> 24);
            bsnd[17] = (byte)(pkgDataIndex >> 16);
            bsnd[18] = (byte)(pkgDataIndex >> 8);
            bsnd[19] = (byte)(pkgDataIndex);
            bsnd[20] = (byte)(pkgDataCount >> 8);
            bsnd[21] = (byte)(pkgDataCount);
            bsnd[22] = (byte)(angleResolution >> 24);
            bsnd[23] = (byte)(angleResolution >> 16);
            bsnd[24] = (byte)(angleResolution >> 8);
            bsnd[25] = (byte)(angleResolution);

            for (int i = pkgDataIndex; i < pkgDataIndex + pkgDataCount; i++)
            {
                bsnd[26 + 2 * (i - pkgDataIndex)] = (byte)(ps.FieldSets[fsIndex - 1].Field2AllDistances[i] >> 8);
                bsnd[27 + 2 * (i - pkgDataIndex)] = (byte)(ps.FieldSets[fsIndex - 1].Field2AllDistances[i]);
            }

            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 19 + 2 * pkgDataCount);

            sendBytesCount = 26 + pkgDataCount * 2;
            recvBytesCount = 26 + pkgDataCount * 2;
            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        /// <summary>
        /// Field 3 request with sub 0x24; the reply size follows the same rule, 26 + 2 ×
        /// App.PointCount.
        /// </summary>
        private void ReadField3(int fsIndex, int pkgIndex)
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x05;
            bsnd[7] = 0x09;
            bsnd[8] = 0x24;
            bsnd[9] = (byte)fsIndex;
            bsnd[10] = (byte)pkgIndex;
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 4);

            sendBytesCount = 11;
            recvBytesCount = 26 + App.PointCount * 2;
            if (cmuMode == 0)
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            else
                serialPort.Write(bsnd, 0, sendBytesCount);
        }
        /// <summary>
        /// Field 3 counterpart of ParseField1: FsIndex is 1-based, and the first DataCount values
        /// are copied into both field 3 arrays of ps.
        /// </summary>
        private void ParseField3(FieldData fieldData)
        {
            int[] Field3DefinedDistances = ps.FieldSets[fieldData.FsIndex - 1].Field3DefinedDistances;
            int[] Field3AllDistances = ps.FieldSets[fieldData.FsIndex - 1].Field3AllDistances;

            Array.Copy(fieldData.Data, Field3DefinedDistances, fieldData.DataCount);
            Array.Copy(fieldData.Data, Field3AllDistances, fieldData.DataCount);
        }
        #endregion
    }
}
