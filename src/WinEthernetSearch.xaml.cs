/*
 * Lets the user find devices by UDP broadcast on each local IPv4 network, pick one, and change its
 * IP, subnet mask, gateway and port, either typed in or chosen automatically. A background search
 * thread pings each IPv4 address of the PC's Ethernet and Wi-Fi interfaces that are up. For each
 * address that answers, it binds a UdpClient, broadcasts a search frame and adds the parsed
 * replies to deviceInfos through the Dispatcher. The modify and auto-match handlers build
 * modifiedRadarInfo from the selected device and send a settings frame through a new UdpClient.
 * They then start a thread that waits for an acknowledgement, searches again after ten seconds,
 * and swaps in the device that now shows the same MAC and the new IP. The udpClient, bsnd,
 * infoFrame and currentRadarInfo fields are shared by these paths, and bDoing stops a second
 * operation from starting while one is still running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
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
    /// Interaction logic for WinEthernetSearch.xaml
    /// </summary>
    public partial class WinEthernetSearch : Window
    {
        /// <summary>
        /// Signature of the parameterless lambdas that the worker threads pass to Dispatcher.Invoke
        /// to reach UI controls.
        /// </summary>
        public delegate void DelegateWithoutParameter();
        /// <summary>
        /// Bound as the list's ItemsSource, so the worker threads change it only inside
        /// Dispatcher.Invoke and never directly.
        /// </summary>
        ObservableCollection<DeviceInfo> deviceInfos = new ObservableCollection<DeviceInfo>();
        /// <summary>
        /// Local IPv4 addresses that answered a ping to themselves; the search thread rebuilds this
        /// list on every run and binds one UdpClient per entry.
        /// </summary>
        List<IPAddress> localIpAddrs = new List<IPAddress>();

        /// <summary>
        /// Scratch record, replaced for each received datagram; the lambdas handed to
        /// Dispatcher.Invoke capture this field rather than a local.
        /// </summary>
        DeviceInfo currentRadarInfo = null;
        /// <summary>
        /// Public so the window's owner can read the chosen device after BtnConnect_Click sets
        /// DialogResult to true.
        /// </summary>
        public DeviceInfo selectRadarInfo = null;
        /// <summary>
        /// Target settings sent in the modify frame; ModifyThreadFunc compares rediscovered devices
        /// against its MAC and IP.
        /// </summary>
        DeviceInfo modifiedRadarInfo = null;

        /// <summary>
        /// Frame parser shared by both threads; Initialize is called before each Parse so no state
        /// carries over from the previous datagram.
        /// </summary>
        InfoFrame infoFrame = new InfoFrame();

        Thread findThead = null;
        Thread modifyThread = null;
        Stopwatch runWatch = new Stopwatch();

        /// <summary>
        /// Requests go to UDP port 2001 of the address set by DeviceSearchAddress in App.config. The
        /// default, the limited broadcast address, reaches devices even when their IP lies outside
        /// the PC's subnet.
        /// </summary>
        IPEndPoint broadEndPoint = new IPEndPoint(IPAddress.Parse(ConfigurationManager.AppSettings["DeviceSearchAddress"] ?? "255.255.255.255"), 2001);

        UdpClient udpClient = null;

        byte[] CMD_Radar_Find = new byte[] { 0xFA, 0x5A, 0xA5, 0xAA, 0x04, 0, 0x81, 0, 0x80, 0x01 };
        /// <summary>
        /// Transmit buffer reused by FindDevices and ModifyDevicePars; each writes every byte it
        /// sends before calling Send.
        /// </summary>
        byte[] bsnd = new byte[128];

        /// <summary>
        /// Reused to hold whichever lambda is about to go to Dispatcher.Invoke; it is reassigned
        /// before every call.
        /// </summary>
        public DelegateWithoutParameter myDelegateWithoutParameter = null;
        /// <summary>
        /// Busy flag: set by the handlers that start a search or modify and cleared by the worker
        /// threads, so the find, modify and auto-match buttons do nothing while it is true.
        /// </summary>
        bool bDoing = false;
        /// <summary>
        /// True only for the automatic search started on load, which keeps the completion message
        /// box from appearing at startup; BtnFind_Click clears it.
        /// </summary>
        bool bInitialing = true;
        public WinEthernetSearch()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Items must be empty before ItemsSource is assigned, otherwise WPF throws.
            deviceView.Items.Clear();
            deviceView.ItemsSource = deviceInfos;
            bInitialing = true;
            bDoing = true;
            progressBarFind.Value = 0;
            progressBarFind.IsIndeterminate = true;
            findThead = new Thread(FindThreadFunc);
            findThead.IsBackground = true;
            findThead.Start();
        }

        private void FindThreadFunc()
        {
            try
            {
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

                IPInterfaceProperties property;
                UnicastIPAddressInformationCollection unicastAddrs;
                Ping ping = new Ping();
                localIpAddrs.Clear();

                // The worker thread does not own the collection, so it is cleared on the UI
                // thread; Invoke blocks until the clear is done.
                myDelegateWithoutParameter = () => { deviceInfos.Clear(); };
                Dispatcher.Invoke(myDelegateWithoutParameter);
                for (int i = 0; i < nics.Length; i++)
                {
                    // Only interfaces that are up and are Ethernet or 802.11 are searched;
                    // loopback, tunnels and disabled adapters are skipped.
                    if ((nics[i].NetworkInterfaceType == NetworkInterfaceType.Ethernet || nics[i].NetworkInterfaceType == NetworkInterfaceType.Wireless80211) && nics[i].OperationalStatus == OperationalStatus.Up)
                    {
                        property = nics[i].GetIPProperties();
                        var macAddr = nics[i].GetPhysicalAddress();
                        string macAddrToString = macAddr.ToString();
                        string name = nics[i].Id;
                        unicastAddrs = property.UnicastAddresses;

                        for (int j = 0; j < unicastAddrs.Count; j++)
                        {
                            if (unicastAddrs[j].Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                // The PC pings its own address with a 1000 ms timeout; only
                                // addresses that answer are kept for binding in the next loop.
                                var reply = ping.Send(unicastAddrs[j].Address, 1000);
                                if (reply.Status == IPStatus.Success)
                                {
                                    localIpAddrs.Add(unicastAddrs[j].Address);
                                }
                            }
                        }
                    }
                }

                // Receive overwrites this endpoint with each sender's address; the value is never
                // used afterwards.
                IPEndPoint recEndPoint = new IPEndPoint(IPAddress.Any, 0);

                runWatch = new Stopwatch();
                for (int i = 0; i < localIpAddrs.Count; i++)
                {
                    // Binding to the specific local address on port 0 (any free port) keeps the
                    // broadcast on that interface's network, so each reply is tied to
                    // localIpAddrs[i].
                    udpClient = new UdpClient(new IPEndPoint(localIpAddrs[i], 0));
                    udpClient.EnableBroadcast = true;
                    // Each Receive call waits at most 1000 ms, so the inner loop ends after one
                    // second with no datagram. Any steady traffic, matching or not, keeps the loop
                    // running.
                    udpClient.Client.ReceiveTimeout = 1000;
                    // The search frame goes out through the udpClient just created, so that client
                    // must be assigned first.
                    FindDevices();
                    runWatch.Restart();
                    while (true)
                    {
                        infoFrame.Initialize();
                        currentRadarInfo = new DeviceInfo();
                        try
                        {
                            var recBytes = udpClient.Receive(ref recEndPoint);
                            int recLen = recBytes.Length;
                            infoFrame.Parse(recBytes, ref recLen);
                            // Only complete frames with command 0xB0, subtype 0x01 count as search
                            // replies; anything else is read and dropped.
                            if (infoFrame.RecvAll && infoFrame.CmdType == 0xB0 && infoFrame.SubType == 0x01)
                            {
                                ParseDeviceInfo(infoFrame, currentRadarInfo, localIpAddrs[i]);
                                currentRadarInfo.GenerateInfos();
                                // Replies with a model number that App.IsValidModelNumber rejects
                                // are left out of the list.
                                if (App.IsValidModelNumber(currentRadarInfo.ModelNumber))
                                {
                                    currentRadarInfo.DisplayModelNumber = App.GetDisplayModelNumber(currentRadarInfo.ModelNumber);
                                    // Invoke is synchronous, so the lambda adds this reply's
                                    // object before the next loop pass replaces currentRadarInfo.
                                    myDelegateWithoutParameter = () => { deviceInfos.Add(currentRadarInfo); };
                                    Dispatcher.Invoke(myDelegateWithoutParameter);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // A receive timeout, a socket error or an exception from parsing all
                            // end the search on this address and move on to the next local
                            // address.
                            break;
                        }
                    }
                    udpClient.Close();
                }
                bDoing = false;
                myDelegateWithoutParameter = () => 
                {
                    progressBarFind.IsIndeterminate = false;
                    progressBarFind.Value = 100;
                    // The completion message is shown only for searches started by the Find
                    // button.
                    if(!bInitialing)
                    {
                        System.Windows.MessageBox.Show("搜素完成！");
                    }
                };
                Dispatcher.Invoke(myDelegateWithoutParameter);
            }
            catch (Exception)
            {
                bDoing = false;
            }
        }

        private void ModifyThreadFunc()
        {
            try
            {
                bool hasRec = false;
                int recLen;
                byte[] bRec;
                IPEndPoint recEndPoint = new IPEndPoint(IPAddress.Any, 0);
                // hasRec is never set, so this loop ends only through a break: either the
                // 0xB0/0x02 acknowledgement arrives or a receive fails after the 3000 ms timeout.
                // In both cases the thread carries on to the rediscovery step.
                while (!hasRec)
                {
                    try
                    {
                        infoFrame.Initialize();
                        bRec = udpClient.Receive(ref recEndPoint);
                        recLen = bRec.Length;
                        infoFrame.Parse(bRec, ref recLen);
                        if (infoFrame.RecvAll && infoFrame.CmdType == 0xB0 && infoFrame.SubType == 0x02)
                        {
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
                // Waits ten seconds before searching again, so the success check below depends
                // only on what the device reports after that pause.
                Thread.Sleep(10000);
                // Sends the search frame through the udpClient that carried the modify frame, so
                // replies arrive on the same local address.
                FindDevices();
                bool findDevice = false;
                while (true)
                {
                    infoFrame.Initialize();
                    currentRadarInfo = new DeviceInfo();
                    try
                    {
                        bRec = udpClient.Receive(ref recEndPoint);
                        recLen = bRec.Length;
                        infoFrame.Parse(bRec, ref recLen);
                        if (infoFrame.RecvAll && infoFrame.CmdType == 0xB0 && infoFrame.SubType == 0x01)
                        {
                            // Replies are tied to the local address the selected device was found
                            // through, since only that address's client is open here.
                            ParseDeviceInfo(infoFrame, currentRadarInfo, selectRadarInfo.LocalIP);
                            currentRadarInfo.GenerateInfos();
                            currentRadarInfo.DisplayModelNumber = App.GetDisplayModelNumber(currentRadarInfo.ModelNumber);
                            // Success requires the same MAC and all four bytes of the requested
                            // IP. Replies from other devices, or from this device still on its old
                            // IP, are ignored and the loop reads on.
                            if (currentRadarInfo.MacKey == modifiedRadarInfo.MacKey && currentRadarInfo.IP[0] == modifiedRadarInfo.IP[0] && currentRadarInfo.IP[1] == modifiedRadarInfo.IP[1] && currentRadarInfo.IP[2] == modifiedRadarInfo.IP[2] && currentRadarInfo.IP[3] == modifiedRadarInfo.IP[3])
                            {
                                findDevice = true;

                                for (int i = 0; i < deviceInfos.Count; i++)
                                {
                                    // The device is located in the list by MacKey; if it is no
                                    // longer there, the list is left alone but findDevice still
                                    // stays true.
                                    if (deviceInfos[i].MacKey == currentRadarInfo.MacKey)
                                    {
                                        // The lambda gets its own copy of the index, so it never
                                        // sees a later value of the loop variable.
                                        int j = i;
                                        // Replaces both the list entry and the selection with the
                                        // rediscovered record, so later modifications start from
                                        // the new settings.
                                        myDelegateWithoutParameter = () => { deviceInfos[j] = currentRadarInfo; selectRadarInfo = currentRadarInfo; };
                                        Dispatcher.Invoke(myDelegateWithoutParameter);
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }
                    catch
                    {
                        // A receive timeout here means the device was not seen with the new
                        // settings, so findDevice stays false.
                        runWatch.Stop();
                        break;
                    }
                }
                udpClient.Close();
                if (findDevice)
                {
                    myDelegateWithoutParameter = () =>
                    {
                        // The fields are refilled from the device's own reply, not from the values
                        // that were typed in.
                        tbIP1.Text = currentRadarInfo.IP[0].ToString();
                        tbIP2.Text = currentRadarInfo.IP[1].ToString();
                        tbIP3.Text = currentRadarInfo.IP[2].ToString();
                        tbIP4.Text = currentRadarInfo.IP[3].ToString();
                        tbSubNetMask1.Text = currentRadarInfo.SubNetMask[0].ToString();
                        tbSubNetMask2.Text = currentRadarInfo.SubNetMask[1].ToString();
                        tbSubNetMask3.Text = currentRadarInfo.SubNetMask[2].ToString();
                        tbSubNetMask4.Text = currentRadarInfo.SubNetMask[3].ToString();
                        tbNetGate1.Text = currentRadarInfo.NetGate[0].ToString();
                        tbNetGate2.Text = currentRadarInfo.NetGate[1].ToString();
                        tbNetGate3.Text = currentRadarInfo.NetGate[2].ToString();
                        tbNetGate4.Text = currentRadarInfo.NetGate[3].ToString();
                        tbPort.Text = currentRadarInfo.PortInfo;
                        progressBarFind.IsIndeterminate = false;
                        MessageBox.Show("修改成功");
                    };
                }
                else
                {
                    myDelegateWithoutParameter = () => 
                    {
                        progressBarFind.IsIndeterminate = false;
                        MessageBox.Show("修改失败");
                    };
                }
                Dispatcher.Invoke(myDelegateWithoutParameter);
                // bDoing is cleared only after the result message box has been closed, because
                // Invoke blocks until the lambda returns.
                bDoing = false;
            }
            catch
            {
                // Any exception outside the inner receive handlers ends up here: the socket is
                // closed, a failure message is shown, and the busy flag is cleared.
                udpClient.Close();
                myDelegateWithoutParameter = () =>
                {
                    progressBarFind.IsIndeterminate = false;
                    MessageBox.Show("修改失败");
                };
                Dispatcher.Invoke(myDelegateWithoutParameter);
                bDoing = false;
            }
        }

        private void ParseDeviceInfo(InfoFrame infoFrame, DeviceInfo deviceInfo, IPAddress localIP)
        {
            try
            {

                // The payload is read at fixed offsets: model 0–39, serial 40–71, MAC 72–77, IP
                // 78–81, mask 82–85, gateway 86–89, port 90–91, firmware 92–95, hardware 96–99,
                // 100 bytes in all.
                Array.Copy(infoFrame.Data, 0, deviceInfo.MN, 0, 40);
                Array.Copy(infoFrame.Data, 40, deviceInfo.SN, 0, 32);
                Array.Copy(infoFrame.Data, 72, deviceInfo.Mac, 0, 6);
                Array.Copy(infoFrame.Data, 78, deviceInfo.IP, 0, 4);
                Array.Copy(infoFrame.Data, 82, deviceInfo.SubNetMask, 0, 4);
                Array.Copy(infoFrame.Data, 86, deviceInfo.NetGate, 0, 4);
                Array.Copy(infoFrame.Data, 90, deviceInfo.Port, 0, 2);
                Array.Copy(infoFrame.Data, 92, deviceInfo.FirmVersion, 0, 4);
                Array.Copy(infoFrame.Data, 96, deviceInfo.HardVersion, 0, 4);
                // Records which local address the reply came through; the modify and auto-match
                // paths later bind their socket to this address.
                deviceInfo.LocalIP = localIP;
            }
            catch
            {

            }

        }

        private void FindDevices()
        {
            // Bytes 0–3 are a fixed header; bytes 4–5 hold the count of bytes from index 6 to the
            // end, here 3, so the frame is 6 + 3 = 9 bytes.
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0x00;
            bsnd[5] = 0x03;
            bsnd[7] = 0xB0;
            bsnd[8] = 0x01;
            // The checksum slot at index 6 is filled last, from the two bytes after it (offset 7,
            // count 2): command 0xB0 and subtype 0x01.
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 2);
            udpClient.Send(bsnd, 9, broadEndPoint);
        }

        private void ModifyDevicePars()
        {
            bsnd[0] = 0xFE;
            bsnd[1] = 0x5A;
            bsnd[2] = 0xA5;
            bsnd[3] = 0x55;
            bsnd[4] = 0;
            // Length 25 covers indexes 6 to 30, so the frame is 6 + 25 = 31 bytes, the count
            // passed to Send.
            bsnd[5] = 25;
            // Index 6 is zeroed first and overwritten by the checksum once the payload is in
            // place.
            bsnd[6] = 0;
            bsnd[7] = 0xB0;
            bsnd[8] = 0x02;
            // Payload layout: MAC at 9–14, IP at 15–18, mask at 19–22, gateway at 23–26, then the
            // same two port bytes at 27–28 and again at 29–30.
            Array.Copy(modifiedRadarInfo.Mac, 0, bsnd, 9, 6);
            Array.Copy(modifiedRadarInfo.IP, 0, bsnd, 15, 4);
            Array.Copy(modifiedRadarInfo.SubNetMask, 0, bsnd, 19, 4);
            Array.Copy(modifiedRadarInfo.NetGate, 0, bsnd, 23, 4);
            Array.Copy(modifiedRadarInfo.Port, 0, bsnd, 27, 2);
            Array.Copy(modifiedRadarInfo.Port, 0, bsnd, 29, 2);
            // The checksum is computed from offset 7 with count 24, that is indexes 7 to 30,
            // everything after the checksum slot.
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 24);
            // Sent to the broadcast endpoint rather than to the device's IP, so it reaches the
            // device even when its IP is outside the PC's subnet.
            udpClient.Send(bsnd, 31, broadEndPoint);
        }

        private void BtnFind_Click(object sender, RoutedEventArgs e)
        {
            if(bDoing)
            {
                return;
            }
            bDoing = true;
            bInitialing = false;
            // The handler runs on the UI thread, so it can clear the bound collection directly.
            deviceInfos.Clear();
            progressBarFind.Value = 0;
            progressBarFind.IsIndeterminate = true;
            findThead = new Thread(FindThreadFunc);
            findThead.IsBackground = true;
            findThead.Start();
        }

        private void BtnModify_Click(object sender, RoutedEventArgs e)
        {
            if (bDoing)
                return;
            if (selectRadarInfo == null)
            {
                System.Windows.MessageBox.Show("请选择设备！");
                return;
            }
            // The selection is copied into a new record so selectRadarInfo keeps the old values
            // until the device is rediscovered with the new ones.
            modifiedRadarInfo = new DeviceInfo();
            Array.Copy(selectRadarInfo.MN, modifiedRadarInfo.MN, 40);
            Array.Copy(selectRadarInfo.SN, modifiedRadarInfo.SN, 32);
            Array.Copy(selectRadarInfo.Mac, modifiedRadarInfo.Mac, 6);
            Array.Copy(selectRadarInfo.IP, modifiedRadarInfo.IP, 4);
            Array.Copy(selectRadarInfo.SubNetMask, modifiedRadarInfo.SubNetMask, 4);
            Array.Copy(selectRadarInfo.NetGate, modifiedRadarInfo.NetGate, 4);
            Array.Copy(selectRadarInfo.Port, modifiedRadarInfo.Port, 2);
            Array.Copy(selectRadarInfo.FirmVersion, modifiedRadarInfo.FirmVersion, 4);
            Array.Copy(selectRadarInfo.HardVersion, modifiedRadarInfo.HardVersion, 4);
            modifiedRadarInfo.LocalIP = selectRadarInfo.LocalIP;
            // Each octet is parsed straight into the copy's arrays; only 0–255 are accepted, so
            // "256" or an empty box stops the handler before anything is sent.
            if (!Byte.TryParse(tbIP1.Text, out modifiedRadarInfo.IP[0]))
            {
                System.Windows.MessageBox.Show("IP参数异常！");
                return;
            }
            if (!Byte.TryParse(tbIP2.Text, out modifiedRadarInfo.IP[1]))
            {
                System.Windows.MessageBox.Show("IP参数异常！");
                return;
            }
            if (!Byte.TryParse(tbIP3.Text, out modifiedRadarInfo.IP[2]))
            {
                System.Windows.MessageBox.Show("IP参数异常！");
                return;
            }
            if (!Byte.TryParse(tbIP4.Text, out modifiedRadarInfo.IP[3]))
            {
                System.Windows.MessageBox.Show("IP参数异常！");
                return;
            }
            if (!Byte.TryParse(tbSubNetMask1.Text, out modifiedRadarInfo.SubNetMask[0]))
            {
                System.Windows.MessageBox.Show("子网掩码参数异常！");
                return;
            }
            if (!Byte.TryParse(tbSubNetMask2.Text, out modifiedRadarInfo.SubNetMask[1]))
            {
                System.Windows.MessageBox.Show("子网掩码参数异常！");
                return;
            }
            if (!Byte.TryParse(tbSubNetMask3.Text, out modifiedRadarInfo.SubNetMask[2]))
            {
                System.Windows.MessageBox.Show("子网掩码参数异常！");
                return;
            }
            if (!Byte.TryParse(tbSubNetMask4.Text, out modifiedRadarInfo.SubNetMask[3]))
            {
                System.Windows.MessageBox.Show("子网掩码参数异常！");
                return;
            }
            if (!Byte.TryParse(tbNetGate1.Text, out modifiedRadarInfo.NetGate[0]))
            {
                System.Windows.MessageBox.Show("网关参数异常！");
                return;
            }
            if (!Byte.TryParse(tbNetGate2.Text, out modifiedRadarInfo.NetGate[1]))
            {
                System.Windows.MessageBox.Show("网关参数异常！");
                return;
            }
            if (!Byte.TryParse(tbNetGate3.Text, out modifiedRadarInfo.NetGate[2]))
            {
                System.Windows.MessageBox.Show("网关参数异常！");
                return;
            }
            if (!Byte.TryParse(tbNetGate4.Text, out modifiedRadarInfo.NetGate[3]))
            {
                System.Windows.MessageBox.Show("网关参数异常！");
                return;
            }
            UInt16 tempport;
            // The port must be 0–65535.
            if (!UInt16.TryParse(tbPort.Text, out tempport))
            {
                System.Windows.MessageBox.Show("端口参数异常！");
                return;
            }
            // Stored high byte first: port 5000 (0x1388) becomes Port[0] = 0x13 and Port[1] =
            // 0x88.
            modifiedRadarInfo.Port[0] = (byte)(tempport >> 8);
            modifiedRadarInfo.Port[1] = (byte)(tempport);
            modifiedRadarInfo.GenerateInfos();

            // The socket binds to the local address the device was found through; ModifyDevicePars
            // sends through this field, so it must be assigned first.
            udpClient = new UdpClient(new IPEndPoint(modifiedRadarInfo.LocalIP, 0));
            udpClient.Client.ReceiveTimeout = 3000;
            udpClient.EnableBroadcast = true;
            ModifyDevicePars();
            progressBarFind.IsIndeterminate = true;
            modifyThread = new Thread(ModifyThreadFunc);
            modifyThread.IsBackground = true;
            modifyThread.Start();
            // The flag is set after the thread starts; both run from this UI-thread handler, so no
            // other button handler can run in between.
            bDoing = true;
        }

        private void DeviceView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselection events carry no added items and are ignored, so selectRadarInfo keeps
            // the last chosen device.
            if (e.AddedItems == null || e.AddedItems.Count == 0)
            {
                return;
            }
            selectRadarInfo = e.AddedItems[0] as DeviceInfo;
            if (selectRadarInfo != null)
            {
                tbMac.Text = selectRadarInfo.MacKey;
                tbModelNumber.Text = App.GetDisplayModelNumber(selectRadarInfo.ModelNumber);
                tbSerialNumber.Text = selectRadarInfo.SerialNumber;
                tbIP1.Text = selectRadarInfo.IP[0].ToString();
                tbIP2.Text = selectRadarInfo.IP[1].ToString();
                tbIP3.Text = selectRadarInfo.IP[2].ToString();
                tbIP4.Text = selectRadarInfo.IP[3].ToString();
                tbSubNetMask1.Text = selectRadarInfo.SubNetMask[0].ToString();
                tbSubNetMask2.Text = selectRadarInfo.SubNetMask[1].ToString();
                tbSubNetMask3.Text = selectRadarInfo.SubNetMask[2].ToString();
                tbSubNetMask4.Text = selectRadarInfo.SubNetMask[3].ToString();
                tbNetGate1.Text = selectRadarInfo.NetGate[0].ToString();
                tbNetGate2.Text = selectRadarInfo.NetGate[1].ToString();
                tbNetGate3.Text = selectRadarInfo.NetGate[2].ToString();
                tbNetGate4.Text = selectRadarInfo.NetGate[3].ToString();
                tbPort.Text = selectRadarInfo.PortInfo;
                // LocalIP holds one of the IPv4 addresses from the search, so GetAddressBytes
                // returns four bytes here.
                byte[] localIpBytes = selectRadarInfo.LocalIP.GetAddressBytes();
                tbLocalIP1.Text = localIpBytes[0].ToString();
                tbLocalIP2.Text = localIpBytes[1].ToString();
                tbLocalIP3.Text = localIpBytes[2].ToString();
                tbLocalIP4.Text = localIpBytes[3].ToString();
            }
        }

        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            if(selectRadarInfo!=null)
            {
                // Setting DialogResult closes a window shown with ShowDialog; the caller then
                // reads selectRadarInfo.
                this.DialogResult = true;
            }
            else
            {
                System.Windows.MessageBox.Show("请选择设备！");
            }
        }
        private void BtnQuit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnAutoMatch_Click(object sender, RoutedEventArgs e)
        {
            if (bDoing)
                return;
            if (selectRadarInfo == null)
            {
                System.Windows.MessageBox.Show("请选择设备！");
                return;
            }
            // If IsInSameNetSegment reports true, nothing is changed.
            if(selectRadarInfo.IsInSameNetSegment())
            {
                System.Windows.MessageBox.Show("设备已在同一网段");
                return;
            }
            byte[] ipAddr = selectRadarInfo.LocalIP.GetAddressBytes();
            byte[] subNetMask = new byte[4];
            Array.Copy(selectRadarInfo.SubNetMask, subNetMask, 4);
            // The rank chooses how many leading octets of the PC's address are kept; only ranks 0,
            // 1 and 2 are handled, and any other value reports failure.
            int localRank = selectRadarInfo.GetLocalIPRank();

            // An address counts as free only when ping reports DestinationHostUnreachable;
            // successes and timeouts move on to the next host, and with no free host the match
            // fails. These pings run synchronously on the UI thread.
            Ping ping = new Ping();
            PingReply pingReply;
            int maxIP = 0;
            bool isFree = false;
            if (localRank == 0)
            {
                // Rank 0 keeps only the first octet and counts the other three up from 2: i =
                // 0x010203 gives x.1.2.3. The last candidate is x.255.255.253, and the mask
                // becomes 255.0.0.0.
                maxIP = 0x00FFFFFE;
                for (int i = 2; i < maxIP; i++)
                {
                    ipAddr[1] = (byte)(i >> 16);
                    ipAddr[2] = (byte)(i >> 8);
                    ipAddr[3] = (byte)(i);
                    pingReply = ping.Send(new IPAddress(ipAddr));
                    if (pingReply.Status == IPStatus.DestinationHostUnreachable)
                    {
                        isFree = true;
                        break;
                    }
                }
                subNetMask[0] = 255;
                subNetMask[1] = 0;
                subNetMask[2] = 0;
                subNetMask[3] = 0;
            }
            else if (localRank == 1)
            {
                // Rank 1 keeps two octets: i = 258 (0x0102) gives x.y.1.2, the last candidate is
                // x.y.255.253, and the mask becomes 255.255.0.0.
                maxIP = 0x0000FFFE;
                for (int i = 2; i < maxIP; i++)
                {
                    ipAddr[2] = (byte)(i >> 8);
                    ipAddr[3] = (byte)(i);
                    pingReply = ping.Send(new IPAddress(ipAddr));
                    if (pingReply.Status == IPStatus.DestinationHostUnreachable)
                    {
                        isFree = true;
                        break;
                    }
                }
                subNetMask[0] = 255;
                subNetMask[1] = 255;
                subNetMask[2] = 0;
                subNetMask[3] = 0;
            }
            else if (localRank == 2)
            {
                // Rank 2 keeps three octets and tries x.y.z.2 through x.y.z.253, with mask
                // 255.255.255.0.
                maxIP = 0x000000FE;
                for (int i = 2; i < maxIP; i++)
                {
                    ipAddr[3] = (byte)i;
                    pingReply = ping.Send(new IPAddress(ipAddr));
                    if (pingReply.Status == IPStatus.DestinationHostUnreachable)
                    {
                        isFree = true;
                        break;
                    }
                }
                subNetMask[0] = 255;
                subNetMask[1] = 255;
                subNetMask[2] = 255;
                subNetMask[3] = 0;
            }
            else
            {
                System.Windows.MessageBox.Show("自动修改IP失败");
                return;
            }
            if (!isFree)
            {
                System.Windows.MessageBox.Show("自动修改IP失败");
                return;
            }

            modifiedRadarInfo = new DeviceInfo();
            Array.Copy(selectRadarInfo.MN, modifiedRadarInfo.MN, 40);
            Array.Copy(selectRadarInfo.SN, modifiedRadarInfo.SN, 32);
            Array.Copy(selectRadarInfo.Mac, modifiedRadarInfo.Mac, 6);
            // The new IP and mask come from the address search; gateway and port keep the selected
            // device's values.
            Array.Copy(ipAddr, modifiedRadarInfo.IP, 4);
            Array.Copy(subNetMask, modifiedRadarInfo.SubNetMask, 4);
            Array.Copy(selectRadarInfo.NetGate, modifiedRadarInfo.NetGate, 4);
            Array.Copy(selectRadarInfo.Port, modifiedRadarInfo.Port, 2);
            Array.Copy(selectRadarInfo.FirmVersion, modifiedRadarInfo.FirmVersion, 4);
            Array.Copy(selectRadarInfo.HardVersion, modifiedRadarInfo.HardVersion, 4);
            modifiedRadarInfo.LocalIP = selectRadarInfo.LocalIP;
            modifiedRadarInfo.GenerateInfos();
            // From here the steps match BtnModify_Click: bind to the device's local address with a
            // 3000 ms timeout, send the modify frame, then start ModifyThreadFunc to confirm the
            // change.
            udpClient = new UdpClient(new IPEndPoint(modifiedRadarInfo.LocalIP, 0));
            udpClient.Client.ReceiveTimeout = 3000;
            udpClient.EnableBroadcast = true;
            ModifyDevicePars();
            progressBarFind.IsIndeterminate = true;
            modifyThread = new Thread(ModifyThreadFunc);
            modifyThread.IsBackground = true;
            modifyThread.Start();
            bDoing = true;
        }
    }
}
