/*
 * Builds the request frames the window sends to the device and parses the replies it gets back.
 * Every request goes through the shared buffer bsnd and has the same layout: the 0xFE 5A A5 55
 * marker, a big-endian length at bytes 4–5 that counts from byte 6 to the end, an XOR checksum at
 * byte 6 over byte 7 onward, then a two-byte command at bytes 7–8 and any payload. Each sender
 * sets sendBytesCount and recvBytesCount, then transmits over UDP when cmuMode is 0 and over the
 * serial port otherwise. The Parse methods unpack InfoFrame payloads into ps, diagState,
 * samplePoints and the calibration fields. The configuration transfer keeps its state in
 * cfgStream, cfgLenth, addressOffset and rwLenth, and each new request overwrites the buffer and
 * counters left by the previous one.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using CaltaRix.Models;
using CaltaRix.Utility;
using RadarSampling;
using Timer = System.Timers.Timer;

namespace CaltaRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region private method


        /// <summary>
        /// 字段读取数据的处理
        /// </summary>
        /// <param name="fieldData">字段载荷</param>
        /// <param name="psPar">保存读回数据的对象</param>
        private void ParseField3(FieldData fieldData,  ProjectSerialize psPar)
        {
            // FsIndex is 1-based, so field set 1 is FieldSets[0]. Both distance arrays are looked
            // up on psPar, not on ps.
            var Field3DefinedDistances = psPar.FieldSets[fieldData.FsIndex - 1].Field3DefinedDistances;
            var Field3AllDistances = psPar.FieldSets[fieldData.FsIndex - 1].Field3AllDistances;

            // Both arrays get the same first DataCount values from the payload. Elements past
            // DataCount keep whatever they held before.
            Array.Copy(fieldData.Data, Field3DefinedDistances, fieldData.DataCount);
            Array.Copy(fieldData.Data, Field3AllDistances, fieldData.DataCount);
        }

        /// <summary>
        /// 向字段3发送写字段数据帧
        /// </summary>
        /// <param name="fsIndex">字段索引</param>
        /// <param name="pkgCount">总包数</param>
        /// <param name="pkgIndex">当前包</param>
        /// <param name="pkgDataIndex">数据索引(由0开始)</param>
        /// <param name="pkgDataCount">数据个数</param>
        private void WriteField3(int fsIndex, int pkgIndex, int pkgCount,int pkgDataIndex,int pkgDataCount)
        {
            // The angle resolution is scaled by 100000 and truncated to an int before it is sent
            // as a 32-bit big-endian value; for example, 0.25 becomes 25000.
            int angleResolution = (int)(App.AngleResolution * 100000);

            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            // Each distance takes two bytes after a 26-byte header, so the length field is 20 +
            // 2n. For n = 100 that is 220 (0x00DC), and the frame is 226 bytes long.
            bsnd[4] = (byte)((20 + pkgDataCount * 2) >> 8);
            bsnd[5] = (byte)(20 + pkgDataCount * 2);

            bsnd[7] = 9;
            bsnd[8] = 0x27;

            // The field-set index, the package index and the package count are each cut to a
            // single byte, so only values 0–255 go through unchanged.
            bsnd[9] = (byte)fsIndex;
            bsnd[10] = (byte)pkgIndex;
            bsnd[11] = (byte)pkgCount;


            // The total point count, the first point index of this package and the package point
            // count follow in big-endian order (4, 4 and 2 bytes). This lets the device place each
            // package within the whole field.
            bsnd[12] = (byte)(App.PointCount >> 24);
            bsnd[13] = (byte)(App.PointCount >> 16);
            bsnd[14] = (byte)(App.PointCount >> 8);
            bsnd[15] = (byte)(App.PointCount >> 0);

            bsnd[16] = (byte)(pkgDataIndex >> 24);
            bsnd[17] = (byte)(pkgDataIndex >> 16);
            bsnd[18] = (byte)(pkgDataIndex >> 8);
            bsnd[19] = (byte)(pkgDataIndex >> 0);

            bsnd[20] = (byte)(pkgDataCount >> 8);
            bsnd[21] = (byte)(pkgDataCount >> 0);

            bsnd[22] = (byte)(angleResolution >> 24);
            bsnd[23] = (byte)(angleResolution >> 16);
            bsnd[24] = (byte)(angleResolution >> 8);
            bsnd[25] = (byte)(angleResolution >> 0);

            // Points pkgDataIndex up to pkgDataIndex + pkgDataCount − 1 of Field3AllDistances in
            // ps are written as 16-bit big-endian values starting at byte 26. Any higher bits of a
            // distance are dropped.
            for(int i = pkgDataIndex; i < pkgDataIndex + pkgDataCount;i++)
            {
                bsnd[26 + 2 * (i - pkgDataIndex)] = (byte)( ps.FieldSets[fsIndex - 1].Field3AllDistances[i] >> 8);
                bsnd[27 + 2 * (i - pkgDataIndex)] = (byte)(ps.FieldSets[fsIndex - 1].Field3AllDistances[i]);
            }

            //XOR校验码
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 19 + 2 * pkgDataCount);

            // The expected reply has the same length as the request frame.
            sendBytesCount = 26 + pkgDataCount * 2;
            recvBytesCount = 26 + pkgDataCount * 2;//回显数据应为收到的长度

            //发送
            if (cmuMode == 0)
            {
                // UDP sends the whole frame as one datagram to radarEndPoint. The serial path
                // writes the same bytes to the port.
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        /// <summary>
        /// 开始读取诊断状态信息
        /// </summary>
        private void ReadDiagState()
        {
            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            // The length is 3, covering the checksum and the two command bytes, so the frame is 9
            // bytes and the checksum covers 2 bytes.
            bsnd[4] = 0;
            bsnd[5] = 3;

            bsnd[7] = 0x09;
            bsnd[8] = 0x1a;

            //XOR校验码
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 2);

            // A 25-byte reply is expected for this request.
            sendBytesCount = 9;
            recvBytesCount = 25;
    
            //发送
            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }


        /// <summary>
        /// 解析设备当前状态
        /// </summary>
        /// <param name="infoFrame">解析的载荷信息</param>
        private void ParseDiagState(InfoFrame infoFrame)
        {
            // A reported field-set index above 16 is replaced by 0, so diagState.FsIndex always
            // stays within 0–16.
            diagState.FsIndex = infoFrame.Data[0];
            if (diagState.FsIndex > 16)
            {
                diagState.FsIndex = 0;
            }
            // Data[1]–[4] are the inputs and Data[5]–[7] the outputs, one byte each. Data[8] is
            // the fault output, Data[9] is not read, and Data[10] is the fault state.
            diagState.Input1 = infoFrame.Data[1];
            diagState.Input2 = infoFrame.Data[2];
            diagState.Input3 = infoFrame.Data[3];
            diagState.Input4 = infoFrame.Data[4];
            diagState.Out1 = infoFrame.Data[5];
            diagState.Out2 = infoFrame.Data[6];
            diagState.Out3 = infoFrame.Data[7];
            diagState.FaultOut = infoFrame.Data[8];
            diagState.FaultState = infoFrame.Data[10];
        }

        /// <summary>
        /// 开始读取诊断概要信息
        /// </summary>
        private void ReadDiagProfile(int pkgIndex)
        {
            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            bsnd[4] = 0;
            bsnd[5] = 4;

            bsnd[7] = 0x09;
            bsnd[8] = 0x10;

            // The single byte after the command picks which package to fetch, so only package
            // indexes 0–255 can be requested.
            bsnd[9] = (byte)pkgIndex;

            //XOR校验码
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 3);

            sendBytesCount = 10;
            // This value is used as a 1024-byte receive allowance instead of an exact reply
            // length, because profile packages can vary in size.
            recvBytesCount = 1024;
    
            //发送
            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        #region 配置读写功能
        /// <summary>
        /// 初始化内存流
        /// </summary>
        private void InitCfgStream()
        {
            //新建缓存流
            if (cfgStream == null || !cfgStream.CanWrite)
            {
                // A closed MemoryStream reports CanWrite as false. That happens after a GZipStream
                // opened without leaveOpen has been closed over it, as in
                // DeserializeProjectSerializeFromStream, so a new stream is made in that case.
                cfgStream?.Close();

                cfgStream = new MemoryStream();
            }
            else
            {
                // An open stream is emptied and rewound so that a read-back starts at offset 0.
                // addressOffset is then reset and rwLenth set to 4, so the first flash read
                // fetches the 4-byte length header at startAddress.
                cfgStream.SetLength(0);
                cfgStream.Seek(0, System.IO.SeekOrigin.Begin);
            }

            //指针复位为0
            addressOffset = 0;

            //标记一个字长
            rwLenth = 4;
        }

        /// <summary>
        /// 得到初始化的工程配置内存流
        /// </summary>
        private void GenerateCfgStream()
        {
            //新建缓存流
            if (cfgStream == null || !cfgStream.CanWrite)
            {
                // Same reuse rule as InitCfgStream: only a closed or missing stream is replaced.
                cfgStream?.Close();

                cfgStream = new MemoryStream();
            }
            else 
            {
                cfgStream.SetLength(0);
            }

            // leaveOpen is true, so closing the compressor flushes the last GZip block without
            // also closing cfgStream. The stream is then read in chunks by ReadCfgToBuffer.
            GZipStream zipStream = new GZipStream(cfgStream, CompressionMode.Compress,true);

            //初始化序列化对象
            BinaryFormatter formatter = new BinaryFormatter();

            //初始化工程配置数据的压缩存储器
            formatter.Serialize(zipStream, ps);

            //在这里一定要先关闭压缩流，否则把缓存流写完了，GZip还有东西没写完
            zipStream.Close();

            //得到配置流的长度
            cfgLenth = (int)cfgStream.Length;//内存流的偏移指针已经到了末端

            //指针抻回到开头
            cfgStream.Seek(0, System.IO.SeekOrigin.Begin);

            // The flash offset starts at 0 with a 4-byte length. This matches the header word at
            // startAddress, which WriteFlashCfgHeader fills with cfgLenth.
            addressOffset = 0;
            rwLenth = 4;

            //读写次数
            if(cfgLenth + 4 <= 1024*1024)
            {
                // The chunk count rounds up. If maxRWLenth were 1000, a cfgLenth of 5000 gives 5
                // chunks and 5001 gives 6. The 51 added afterwards brings these to 56 and 57.
                maxProgressValue = cfgLenth / maxRWLenth;

                if (cfgLenth % maxRWLenth != 0)
                {
                    // Rounding up adds one extra chunk when the last piece is shorter than
                    // maxRWLenth.
                    maxProgressValue += 1;
                }
            }

            //加上其余读写操作占用的次数
            maxProgressValue += 51;
        }

        //压缩解压过程
        private void CompressTest()
        {
            // Only a missing stream is created here. An existing one is written at its current
            // position.
            if (cfgStream == null)
            {
                cfgStream = new MemoryStream();
            }

            // Round-trips ps through BinaryFormatter and GZip in memory. The deserialized result
            // replaces ps, so afterwards ps refers to a new object graph.
            GZipStream zipStream = new GZipStream(cfgStream, CompressionMode.Compress,true);

            BinaryFormatter formatter = new BinaryFormatter();

            formatter.Serialize(zipStream, ps);
            zipStream.Close();//写完东西必要的，关闭压缩流
            cfgStream.Position = 0;
            // This decompressor is opened without leaveOpen and is not closed here.
            GZipStream unZipStream = new GZipStream(cfgStream, CompressionMode.Decompress);

            // The cast assumes the stream holds a ProjectSerialize graph; any other type throws
            // InvalidCastException.
            ps = (ProjectSerialize)formatter.Deserialize(unZipStream);
        }

        /// <summary>
        /// 反序列化工程配置
        /// </summary>
        private void DeserializeProjectSerializeFromStream()
        {
            // Rewinding is needed because ParseFlashCfg leaves the position at the end after
            // writing each chunk.
            if (cfgStream != null && cfgStream.CanRead)
            {
                cfgStream.Seek(0, System.IO.SeekOrigin.Begin);

                //已经写入了数据，要解压他
                GZipStream zipStream = new GZipStream(cfgStream, CompressionMode.Decompress);

                //主机配置容器的反序列化转换器
                BinaryFormatter formatter = new BinaryFormatter();
                // ProjectSerializeBinder decides which types the formatter maps the serialized
                // type names to while rebuilding mrPs.
                formatter.Binder = new ProjectSerializeBinder();

                //生成的工程配置收集
                mrPs = (ProjectSerialize)formatter.Deserialize(zipStream);

                // This close also closes cfgStream, because the decompressor was not opened with
                // leaveOpen. InitCfgStream and GenerateCfgStream detect this through CanWrite and
                // create a new stream.
                zipStream.Close();//关闭压缩流

                //配置的读回
                ps.CopyDefinePoints(mrPs);
            }
        }

        /// <summary>
        /// 读取cfg在flash中的头部信息
        /// </summary>
        private void ReadFlashCfgHeader()
        {
            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            bsnd[4] = 0;
            bsnd[5] = 11;

            bsnd[7] = 0x09;    
            bsnd[8] = 0x0a;

            // Reads rwLenth bytes at startAddress, with both values big-endian. After
            // InitCfgStream rwLenth is 4, so this fetches the stored configuration length.
            bsnd[9] = (byte)(startAddress >> 24);
            bsnd[10] = (byte)(startAddress >> 16);
            bsnd[11] = (byte)(startAddress >> 8);
            bsnd[12] = (byte)(startAddress & 0xff);

            bsnd[13] = (byte)(rwLenth >> 24);
            bsnd[14] = (byte)(rwLenth >> 16);
            bsnd[15] = (byte)(rwLenth >> 8);
            bsnd[16] = (byte)(rwLenth & 0xff);

            //XOR校验码
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 10);

            sendBytesCount = 17;
            // The reply echoes the 8-byte address and length after the 9-byte head, followed by
            // rwLenth data bytes.
            recvBytesCount = 17 + rwLenth;
    
            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                //发送
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        /// <summary>
        /// 解析cfg在flash中的头部信息
        /// </summary>
        private void ParseFlashCfgHeader(InfoFrame infoFrame)
        {
            // The header's data bytes follow the echoed address (Data[0–3]) and length
            // (Data[4–7]). For example, 00 00 12 34 gives a cfgLenth of 4660.
            cfgLenth = (infoFrame.Data[8] << 24) + (infoFrame.Data[9] << 16) + (infoFrame.Data[10] << 8) + infoFrame.Data[11];
        }

        /// <summary>
        /// 写入Cfg在flash中的头部信息
        /// </summary>
        private void WriteFlashCfgHeader()
        {
            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            bsnd[4] = 0;
            bsnd[5] = 15;

            bsnd[7] = 0x09;    
            bsnd[8] = 0x0b;

            bsnd[9] = (byte)(startAddress >> 24);
            bsnd[10] = (byte)(startAddress >> 16);
            bsnd[11] = (byte)(startAddress >> 8);
            bsnd[12] = (byte)(startAddress & 0xff);

            // A fixed length of 4 makes this write the single header word at startAddress. The
            // configuration data itself starts 4 bytes further on.
            bsnd[13] = 0;
            bsnd[14] = 0;
            bsnd[15] = 0;
            bsnd[16] = 4;

            // cfgLenth is written big-endian, the same byte order ParseFlashCfgHeader uses to read
            // it back.
            bsnd[17] = (byte)(cfgLenth >> 24);
            bsnd[18] = (byte)(cfgLenth >> 16);
            bsnd[19] = (byte)(cfgLenth >> 8);
            bsnd[20] = (byte)(cfgLenth & 0xff);

            //XOR校验码
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 14);

            sendBytesCount = 17 + 4;
            recvBytesCount = 17 + 4;
    
            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                //发送
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        /// <summary>
        /// 读取Cfg信息
        /// </summary>
        private void ReadFlashCfg(int addressOffset,int lenth)
        {
            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            bsnd[4] = 0;
            bsnd[5] = 11;

            bsnd[7] = 0x09;    
            bsnd[8] = 0x0a;

            // The parameter addressOffset hides the field of the same name. ParseFlashCfg only
            // accepts the reply when startAddress plus the field matches, so callers should pass
            // the field's current value.
            bsnd[9] = (byte)((startAddress + addressOffset) >> 24);
            bsnd[10] = (byte)((startAddress + addressOffset) >> 16);
            bsnd[11] = (byte)((startAddress + addressOffset) >> 8);
            bsnd[12] = (byte)((startAddress + addressOffset) & 0xff);

            bsnd[13] = (byte)(lenth >> 24);
            bsnd[14] = (byte)(lenth >> 16);
            bsnd[15] = (byte)(lenth >> 8);
            bsnd[16] = (byte)(lenth & 0xff);

            //XOR校验码
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 10);

            sendBytesCount = 17;
            // The reply is 17 bytes of head and echoed address/length plus lenth payload bytes.
            recvBytesCount = 17 + lenth;
    
            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                //发送
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        /// <summary>
        /// 解析读到的设备数据
        /// </summary>
        /// <param name="infoFrame"></param>
        private void ParseFlashCfg(InfoFrame infoFrame)
        {
            // The echoed address and length are big-endian in Data[0–7], and the payload starts at
            // Data[8].
            int addr = (infoFrame.Data[0] << 24) + (infoFrame.Data[1] << 16) + (infoFrame.Data[2] << 8) + infoFrame.Data[3];
            int lenth = (infoFrame.Data[4] << 24) + (infoFrame.Data[5] << 16) + (infoFrame.Data[6] << 8) + infoFrame.Data[7];

            // A reply is kept only if it echoes the address and length that were last asked for. A
            // stale or mismatched reply is ignored, addressOffset stays where it was, and the same
            // chunk can be requested again.
            if (startAddress + addressOffset == addr && rwLenth == lenth)
            {
                cfgStream.Write(infoFrame.Data, 8, rwLenth);//将获得的数据载荷写入到流中

                // Moving the offset forward only after a successful write keeps the stream
                // contents and the flash offset in step.
                addressOffset += rwLenth;
            }
        }

        /// <summary>
        /// 写入Cfg
        /// </summary>
        private void WriteFlashCfg(int addressOffset, int lenth, byte[] cfgBuffer)
        {
            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            // The length field is 11 + lenth, split over two bytes, so lenth must keep 11 + lenth
            // below 65536. For a chunk of 1000 bytes the field is 1011 and the frame is 1017
            // bytes.
            bsnd[4] = (byte)((11 + lenth) >> 8);
            bsnd[5] = (byte)(11 + lenth); ;

            bsnd[7] = 0x09;
            bsnd[8] = 0x0b;


            bsnd[9] = (byte)((startAddress + addressOffset) >> 24);
            bsnd[10] = (byte)((startAddress + addressOffset) >> 16);
            bsnd[11] = (byte)((startAddress + addressOffset) >> 8);
            bsnd[12] = (byte)((startAddress + addressOffset) & 0xff);

            bsnd[13] = (byte)(lenth >> 24);
            bsnd[14] = (byte)(lenth >> 16);
            bsnd[15] = (byte)(lenth >> 8);
            bsnd[16] = (byte)(lenth & 0xff);

            //生成载荷
            Array.Copy(cfgBuffer, 0, bsnd, 0 + 17, lenth);

            //XOR校验码
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 10 + lenth);

            // The payload from cfgBuffer is copied into place before the checksum is computed, so
            // the checksum covers it. The device's echo is expected to be the same size as the
            // frame.
            sendBytesCount = 17 + lenth;
            recvBytesCount = 17 + lenth;

            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                //发送
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        /// <summary>
        /// 读取一次cfg的流量
        /// </summary>
        private void ReadCfgToBuffer()
        {
            // The addressOffset − 4 term turns the flash offset into a stream position, because
            // flash data starts after the 4-byte header. For example, with cfgLenth 2500,
            // maxRWLenth 1024 and addressOffset 2052, the position is 2048 and only 452 bytes are
            // left.
            if (addressOffset - 4 + maxRWLenth > cfgLenth)
            {
                // The final chunk is shortened to the bytes still left in the compressed
                // configuration.
                rwLenth = cfgLenth - addressOffset + 4;
            }
            else
            {
                rwLenth = maxRWLenth;
            }
            // This method fills cfgBuffer and sets rwLenth but does not change addressOffset. The
            // offset advances through ParseFlashCfg.
            cfgStream.Read(cfgBuffer, 0, rwLenth);
        }
        #endregion

        /// <summary>
        /// 读取网控参数
        /// </summary>
        private void ReadNetPars()
        {
            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            // This request has no payload: the length is 3, the frame is 9 bytes, and a 16-byte
            // reply is expected.
            bsnd[4] = 0;
            bsnd[5] = 3;

            bsnd[7] = 0x03;
            bsnd[8] = 0x01;

            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 2);

            sendBytesCount = 9;
            recvBytesCount = 16;

            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                //发送
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        /// <summary>
        /// 解析设备网络参数
        /// </summary>
        /// <param name="infoFrame">解析的载荷信息</param>
        private void ParseNetInfo(InfoFrame infoFrame)
        {
            // The payload is 4 bytes of IP address, 4 of subnet mask, 4 of gateway and 2 of port,
            // copied in that order into the arrays ps already holds.
            Array.Copy(infoFrame.Data, 0, ps.IP, 0, 4);
            Array.Copy(infoFrame.Data, 4, ps.SubNetMask, 0, 4);
            Array.Copy(infoFrame.Data, 8, ps.NetGate, 0, 4);
            Array.Copy(infoFrame.Data, 12, ps.Port, 0, 2);
        }

        /// <summary>
        /// 设置网控参数
        /// </summary>
        private void WriteNetPars()
        {
            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            bsnd[4] = 0;
            bsnd[5] = 19;

            bsnd[7] = 0x03;
            bsnd[8] = 0x02;

            // Fills the payload in the same order ParseNetInfo reads it.
            Array.Copy(ps.IP, 0, bsnd, 9, 4);
            Array.Copy(ps.SubNetMask, 0, bsnd, 13, 4);
            Array.Copy(ps.NetGate, 0, bsnd, 17, 4);
            Array.Copy(ps.Port, 0, bsnd, 21, 2);
            // The same two port bytes fill both bytes 21–22 and bytes 23–24, which makes the
            // length field 19 and the frame 25 bytes.
            Array.Copy(ps.Port, 0, bsnd, 23, 2);

            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 18);

            sendBytesCount = 25;
            recvBytesCount = 25;

            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                //发送
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        /// <summary>
        /// 设置抑制的断线的高反射率数目
        /// </summary>
        private void SupressHeighReflectPar()
        {
            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            // This is a command with no payload: a 9-byte frame with a 9-byte reply expected.
            bsnd[4] = 0;
            bsnd[5] = 3;

            bsnd[7] = 0x04;
            bsnd[8] = 0x01;

            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 2);

            sendBytesCount = 9;
            recvBytesCount = 9;

            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                //发送
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        /// <summary>
        /// 读取扫描拟合对的头部信息
        /// </summary>
        private void ReadFitTimesInfo()
        {
            // 262144 is 0x00040000, the same base ParseFitTimes uses. This reads the 8-byte header
            // stored there.
            int addr = 262144;
            int lenth = 8;

            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            bsnd[4] = 0;
            bsnd[5] = 11;

            bsnd[7] = 0x02;
            bsnd[8] = 0x01;

            bsnd[9] = (byte)(addr >> 24);
            bsnd[10] = (byte)(addr >> 16);
            bsnd[11] = (byte)(addr >> 8);
            bsnd[12] = (byte)(addr >> 0);

            bsnd[13] = (byte)(lenth >> 24);
            bsnd[14] = (byte)(lenth >> 16);
            bsnd[15] = (byte)(lenth >> 8);
            bsnd[16] = (byte)(lenth >> 0);

            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 10);

            sendBytesCount = 17;
            recvBytesCount = 17 + lenth;

            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                //发送
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        /// <summary>
        /// 解析读到的扫描样本头部信息
        /// </summary>
        /// <param name="infoFrame"></param>
        private void ParseFitTimesInfo(InfoFrame infoFrame)
        {
            samplePoints.Initialize();
            // Unlike the big-endian addresses, the header fields are little-endian. Bytes 0x10
            // 0x01 give 0x0110 = 272 entries, so RechoMaxFitIndex becomes 271.
            samplePoints.RechoMaxFitIndex = infoFrame.Data[8] + (infoFrame.Data[9] << 8) - 1;
            // The 0x55 0xAA marker at Data[10–11] selects the longer header layout, in which two
            // widths follow at Data[12–15].
            if ((infoFrame.Data[10] == 0x55) && (infoFrame.Data[11] == 0xaa))//Noise和EndSampling1到256个
            {
                samplePoints.RechoMaxWidth = infoFrame.Data[12] + (infoFrame.Data[13] << 8);
                samplePoints.RechoEndSamplingWidth = infoFrame.Data[14] + (infoFrame.Data[15] << 8);
            }
            else
            {
                // Without the marker, Data[10–11] holds the width itself. In that case
                // RechoEndSamplingWidth keeps the value set by Initialize.
                samplePoints.RechoMaxWidth = infoFrame.Data[10] + (infoFrame.Data[11] << 8);
            }
        }

        /// <summary>
        /// 读取扫描拟合对数据
        /// </summary>
        /// <param name="index">起始读取坐标序号</param>
        /// <param name="count">要读取的拟合对数目</param>
        private void ReadFitTimes(int index, int count)
        {
            // The count is trimmed so the read stops at entry RechoMaxFitIndex + 1. With
            // RechoMaxFitIndex 271, index 250 and count 50, the count becomes 23.
            if ((index + count) > (samplePoints.RechoMaxFitIndex + 2))
            {
                count = samplePoints.RechoMaxFitIndex + 2 - index;
            }
            // Entries are two bytes each and start after the 8-byte header, so index 250 maps to
            // 0x40008 + 500.
            int addr = 262144 + 8 + index * 2;
            int lenth = count * 2;

            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            bsnd[4] = 0;
            bsnd[5] = 11;

            bsnd[7] = 0x02;
            bsnd[8] = 0x01;

            bsnd[9] = (byte)(addr >> 24);
            bsnd[10] = (byte)(addr >> 16);
            bsnd[11] = (byte)(addr >> 8);
            bsnd[12] = (byte)(addr >> 0);

            bsnd[13] = (byte)(lenth >> 24);
            bsnd[14] = (byte)(lenth >> 16);
            bsnd[15] = (byte)(lenth >> 8);
            bsnd[16] = (byte)(lenth >> 0);

            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 10);

            sendBytesCount = 17;
            recvBytesCount = 17 + lenth;

            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                //发送
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        /// <summary>
        /// 解析读到的扫描拟合对数据
        /// </summary>
        /// <param name="infoFrame">载荷数据</param>
        private void ParseFitTimes(InfoFrame infoFrame)
        {
            // This is the same base address ReadFitTimes uses for entry 0.
            int fitTimesAddress = 0x00040000 + 8;

            int addr = (infoFrame.Data[0] << 24) + (infoFrame.Data[1] << 16) + (infoFrame.Data[2] << 8) + infoFrame.Data[3];

            int lenth = (infoFrame.Data[4] << 24) + (infoFrame.Data[5] << 16) + (infoFrame.Data[6] << 8) + infoFrame.Data[7];

            // The echoed address is turned back into an entry index. For example, 0x40008 + 500
            // gives 250.
            int startIndex = (addr - fitTimesAddress)/2;

            int fitValue;

            // The loop stops at the echoed length or at entry RechoMaxFitIndex + 1, whichever
            // comes first, so a longer reply cannot write past the sample range.
            for(int i = 0; i < (lenth/2) && (startIndex + i) < (samplePoints.RechoMaxFitIndex+2); i++)
            {
                // Each value is two little-endian bytes taken from the payload after the echoed
                // address and length.
                fitValue = infoFrame.Data[8 + 2 * i] + (infoFrame.Data[9 + 2*i] << 8);

                samplePoints.SetRechoFitTimesAt(startIndex + i, fitValue);
            }
        }

        /// <summary>
        /// 读取校准参数
        /// </summary>
        private void ReadCalibratePars()
        {
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            bsnd[4] = 0;
            bsnd[5] = 3;

            bsnd[7] = 0x04;
            bsnd[8] = 0x02;

            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 2);

            sendBytesCount = 9;
            // This is a command with no payload; a 17-byte reply carrying three 32-bit values is
            // expected.
            recvBytesCount = 17;

            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                //发送
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        /// <summary>
        /// 解析读取到的设备的校准信息
        /// </summary>
        /// <param name="infoFrame">解析的载荷信息</param>
        private void ParseCalibrateInfo(InfoFrame infoFrame)
        {
            // Each value is big-endian. Because the top byte is shifted into the sign bit, a first
            // byte of 0x80 or above gives a negative int.
            distanceCalibratePar = (infoFrame.Data[0] << 24) + (infoFrame.Data[1] << 16) + (infoFrame.Data[2] << 8) + infoFrame.Data[3];
            angleCalibratePar = (infoFrame.Data[4] << 24) + (infoFrame.Data[5] << 16) + (infoFrame.Data[6] << 8) + infoFrame.Data[7];
            intensityCalibratePar = (infoFrame.Data[8] << 24) + (infoFrame.Data[9] << 16) + (infoFrame.Data[10] << 8) + infoFrame.Data[11];
        }

        /// <summary>
        /// 设置距离和角度校准参数及反射率系数
        /// </summary>
        private void WriteCalibratePars(int distancePar,int anglePar,int intensityPar)
        {
            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            bsnd[4] = 0;
            bsnd[5] = 35;

            bsnd[7] = 0x04;
            bsnd[8] = 0x08;
            
            // The three parameters are written big-endian in the same order ParseCalibrateInfo
            // reads them.
            bsnd[9] = (byte)(distancePar >> 24);
            bsnd[10] = (byte)(distancePar >> 16);
            bsnd[11] = (byte)(distancePar >> 8);
            bsnd[12] = (byte)(distancePar & 0xff);

            bsnd[13] = (byte)(anglePar >> 24);
            bsnd[14] = (byte)(anglePar >> 16);
            bsnd[15] = (byte)(anglePar >> 8);
            bsnd[16] = (byte)(anglePar & 0xff);

            bsnd[17] = (byte)(intensityPar >> 24);
            bsnd[18] = (byte)(intensityPar >> 16);
            bsnd[19] = (byte)(intensityPar >> 8);
            bsnd[20] = (byte)(intensityPar & 0xff);

            // bsnd still holds bytes from earlier frames, so the 20 bytes after the parameters are
            // zeroed. This keeps both the payload and the checksum the same on every call.
            Array.Clear(bsnd, 21, 20);

            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 34);

            sendBytesCount = 41;
            recvBytesCount = 41;

            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                //发送
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        /// <summary>
        /// 还原校准参数
        /// </summary>
        private void RestoreCalibratePars()
        {
            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            // This command has no payload: a 9-byte frame with a 9-byte reply expected.
            bsnd[4] = 0;
            bsnd[5] = 3;

            bsnd[7] = 0x04;
            bsnd[8] = 0x03;

            //XOR校验码
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 2);

            sendBytesCount = 9;
            recvBytesCount = 9;

            //发送
            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        /// <summary>
        /// 开始读取扫描概要信息
        /// </summary>
        private void ReadScanProfile(int pkgIndex)
        {
            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            bsnd[4] = 0;
            bsnd[5] = 4;

            bsnd[7] = 0x06;
            bsnd[8] = 0x01;

            // The package index is one byte, and the 1024-byte allowance covers replies of varying
            // size.
            bsnd[9] = (byte)pkgIndex;

            //XOR校验码
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 3);

            sendBytesCount = 10;
            recvBytesCount = 1024;
    
            //发送
            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        /// <summary>
        /// 开始读取扫描反射率信息
        /// </summary>
        private void ReadScanIntensity(int pkgIndex)
        {
            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            bsnd[4] = 0;
            bsnd[5] = 4;

            bsnd[7] = 0x09;
            bsnd[8] = 0x11;

            // The same one-byte package request as ReadScanProfile, but with a different command
            // pair.
            bsnd[9] = (byte)pkgIndex;

            //XOR校验码
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 3);

            sendBytesCount = 10;
            recvBytesCount = 1024;
    
            //发送
            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }
        /// <summary>
        /// 从数组指定位置向两边寻找小于等于给定值
        /// </summary>
        /// <param name="values"></param>
        /// <param name="maxValue"></param>
        /// <param name="startIndex"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        private int FindIndexOfValueLessMaxValueFrom(double[] values, int maxValue, int startIndex, int direction)
        {
            // Scans from startIndex and returns the first index whose value is ≤ maxValue, or −1
            // if there is none. For values {5, 3, 9, 2}, maxValue 3 and start 2, an upward scan
            // returns 3 and a downward scan returns 1.
            int resultIndex = -1;
            int index = startIndex;
            // A direction of 0 or below scans downward. When scanning downward, startIndex must be
            // inside the array, because the loop only checks index ≥ 0 before reading
            // values[index].
            while(direction >0? index < values.Length : index >= 0)//方向为+1则向高序号找，否则向低序号外找
            {
                // The double values are compared directly with the integer limit, and equal values
                // count as a match.
                if (values[index] <= maxValue)
                {
                    resultIndex = index;
                    break;
                }

                if (direction > 0)
                {
                    index++;//做正向索引自增
                }
                else
                {
                    index--;//做逆向索引自减
                }
            }

            return resultIndex;
        }


        /// <summary>
        /// 开始读取配置存储的基础信息
        /// </summary>
        private void ReadBaseInfo()
        {
            //头部标识
            bsnd[0] = (byte)0xfe;
            bsnd[1] = (byte)0x5a;
            bsnd[2] = (byte)0xa5;
            bsnd[3] = (byte)0x55;

            // This request has no payload; the 9-byte frame asks for a 172-byte reply.
            bsnd[4] = 0;
            bsnd[5] = 3;

            bsnd[7] = 0x0e;
            bsnd[8] = 0x01;

            //XOR校验码
            bsnd[6] = DataCheck.XorCheckSum(bsnd, 7, 2);

            sendBytesCount = 9;
            recvBytesCount = 172;


            //发送
            if (cmuMode == 0)
            {
                udpClient.Send(bsnd, sendBytesCount, radarEndPoint);
            }
            else
            {
                serialPort.Write(bsnd, 0, sendBytesCount);
            }
        }

        #endregion

	}
}
