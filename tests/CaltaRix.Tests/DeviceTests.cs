/*
 * Unit tests that build protocol frames by hand and check the program's parsers and helpers
 * against them with xUnit. Frame builds the FE 5A A5 55 format with an XOR checksum, Frame232
 * builds the 0x02 … 0x03 format with an additive checksum, and Concat joins byte arrays so a test
 * can put junk before a frame or a second frame behind it. Package wraps profile or field data in
 * a 09/22 frame and parses it with InfoFrame, so the FieldData and MeasureData tests receive
 * parsed frames. The Parse tests pass the buffer and its count by ref, and expect the count
 * afterwards to be the number of unconsumed bytes, left at the front of the buffer. The other
 * tests check parameter id/value round trips, DeviceInfo texts and network checks, and the repeat
 * precision statistics.
 */
using System;
using System.Net;
using CaltaRix.Models;
using CaltaRix.Utility;
using Xunit;

namespace CaltaRix.Tests
{
    public class DeviceTests
    {
        // FE 5A A5 55 frame with a correct XOR over command, subcommand and payload
        private static byte[] Frame(byte cmd, byte sub, params byte[] payload)
        {
            // Four header bytes, two length bytes, then checksum, command and subcommand before
            // the payload. The length field counts the payload plus those last three bytes, so a
            // two-byte payload gives 00 05 and an 11-byte frame.
            byte[] frame = new byte[9 + payload.Length];
            frame[0] = 0xFE; frame[1] = 0x5A; frame[2] = 0xA5; frame[3] = 0x55;
            frame[4] = (byte)((payload.Length + 3) >> 8);
            frame[5] = (byte)(payload.Length + 3);
            frame[7] = cmd; frame[8] = sub;
            Array.Copy(payload, 0, frame, 9, payload.Length);
            // The XOR covers command, subcommand and payload but not the checksum byte itself, so
            // it is computed after every other byte is filled in.
            frame[6] = DataCheck.XorCheckSum(frame, 7, payload.Length + 2);
            return frame;
        }

        // 0x02 ... 0x03 frame with the low byte of the sum from the control code to the end
        private static byte[] Frame232(byte ctrl, params byte[] payload)
        {
            // Byte 1 stays zero, byte 2 holds the payload length plus 3, byte 3 is the checksum,
            // byte 4 the control code, and the payload starts at 5.
            byte[] frame = new byte[6 + payload.Length];
            frame[0] = 0x02;
            frame[2] = (byte)(payload.Length + 3);
            frame[4] = ctrl;
            Array.Copy(payload, 0, frame, 5, payload.Length);
            frame[frame.Length - 1] = 0x03;
            // Sums from the control code through the trailing 0x03 into frame[3], which starts at
            // zero and wraps as a byte. For Frame232(0x04, 12, 2, 25) that is 4+12+2+25+3 = 46, or
            // 0x2E.
            for (int i = 4; i < frame.Length; i++)
                frame[3] += frame[i];
            return frame;
        }

        // Profile/field package: set, package, count, total, first index, n, resolution, distances
        private static InfoFrame Package(int pkg, int pkgCount, int total, int first, params int[] distances)
        {
            // 17 fixed bytes and then two big-endian bytes per distance. The bytes not set here
            // stay zero, and 0x7530 at 14–15 is 30000.
            byte[] p = new byte[17 + 2 * distances.Length];
            p[0] = 1; p[1] = (byte)pkg; p[2] = (byte)pkgCount;
            p[5] = (byte)(total >> 8); p[6] = (byte)total;
            p[9] = (byte)(first >> 8); p[10] = (byte)first;
            p[12] = (byte)distances.Length;
            p[14] = 0x75; p[15] = 0x30;
            for (int i = 0; i < distances.Length; i++)
            {
                p[17 + 2 * i] = (byte)(distances[i] >> 8);
                p[18 + 2 * i] = (byte)distances[i];
            }
            // The package is sent as command 9, subcommand 0x22 and parsed at once, so the tests
            // hand FieldData and MeasureData an InfoFrame rather than raw bytes.
            byte[] frame = Frame(9, 0x22, p);
            InfoFrame infoFrame = new InfoFrame();
            int count = frame.Length;
            infoFrame.Parse(frame, ref count);
            return infoFrame;
        }

        private static byte[] Concat(params byte[][] parts)
        {
            byte[] all = new byte[0];
            foreach (byte[] part in parts)
            {
                int n = all.Length;
                Array.Resize(ref all, n + part.Length);
                Array.Copy(part, 0, all, n, part.Length);
            }
            return all;
        }

        [Fact]
        public void InfoFrameSkipsBytesBeforeHeaderAndKeepsNextFrame()
        {
            byte[] next = Frame(0, 2);
            // 0x11 and a partial header FE 5A that is not followed by A5 55 come first, so the
            // parser has to skip three bytes before the real frame.
            byte[] buffer = Concat(new byte[] { 0x11, 0xFE, 0x5A }, Frame(1, 1, 0x41, 0x42), next);
            int count = buffer.Length;

            InfoFrame infoFrame = new InfoFrame();
            infoFrame.Parse(buffer, ref count);

            Assert.True(infoFrame.RecvAll);
            Assert.True(infoFrame.IsDataCheckSumCorrect);
            Assert.Equal(1, infoFrame.CmdType);
            Assert.Equal(1, infoFrame.SubType);
            Assert.Equal(new byte[] { 0x41, 0x42 }, infoFrame.Data);
            // The second frame is expected to be left unparsed and moved to the start of the
            // buffer, with count equal to its length.
            Assert.Equal(next.Length, count);
            Assert.Equal(next, buffer[..count]);
        }

        [Fact]
        public void InfoFrameJoinsFrameSplitOverTwoCalls()
        {
            byte[] frame = Frame(7, 1, 0, 0, 0, 3);
            byte[] buffer = new byte[100];
            // Only the header and the first length byte arrive, so the frame size is still
            // unknown.
            Array.Copy(frame, buffer, 5);
            int count = 5;

            InfoFrame infoFrame = new InfoFrame();
            infoFrame.Parse(buffer, ref count);
            Assert.False(infoFrame.RecvAll);
            // A count of 0 means InfoFrame kept the five bytes in its own state. The rest of the
            // frame is therefore copied to the start of the buffer, not after the first part.
            Assert.Equal(0, count);

            Array.Copy(frame, 5, buffer, count, frame.Length - 5);
            count += frame.Length - 5;
            infoFrame.Parse(buffer, ref count);
            Assert.True(infoFrame.RecvAll);
            Assert.Equal(7, infoFrame.CmdType);
            Assert.Equal(new byte[] { 0, 0, 0, 3 }, infoFrame.Data);
            Assert.Equal(0, count);
        }

        [Fact]
        public void InfoFrameBadChecksumStillCompletesAndInitializeClears()
        {
            byte[] frame = Frame(6, 1, 5, 6);
            // One payload byte is flipped while the length stays valid. Parsing is expected to
            // finish the frame but report a wrong checksum.
            frame[10] ^= 0xFF;
            int count = frame.Length;

            InfoFrame infoFrame = new InfoFrame();
            infoFrame.Parse(frame, ref count);
            Assert.True(infoFrame.RecvAll);
            Assert.False(infoFrame.IsDataCheckSumCorrect);

            // Initialize has to clear the finished frame so the same object can parse the next
            // one.
            infoFrame.Initialize();
            Assert.False(infoFrame.RecvAll);
            Assert.Empty(infoFrame.Data);
            byte[] good = Frame(4, 2);
            count = good.Length;
            infoFrame.Parse(good, ref count);
            Assert.True(infoFrame.RecvAll);
            Assert.True(infoFrame.IsDataCheckSumCorrect);
            Assert.Equal(2, infoFrame.SubType);
        }

        [Fact]
        public void InfoFrame232ParsesFramesBackToBack()
        {
            // Control code 0x22 is expected to equal HostCmd.GET_DIST_INTEN_PACK_REPEAT.
            byte[] second = Frame232(0x22, 0, 0x03, 0xE8, 0x40);
            byte[] buffer = Concat(Frame232(0x04, 12, 2, 25), second);
            int count = buffer.Length;

            InfoFrame232 infoFrame = new InfoFrame232();
            infoFrame.Parse(buffer, ref count);
            Assert.True(infoFrame.RecvAll);
            Assert.True(infoFrame.IsDataCheckSumCorrect);
            Assert.Equal(4, infoFrame.CmdType);
            Assert.Equal(new byte[] { 12, 2, 25 }, infoFrame.Data);
            Assert.Equal(second.Length, count);

            infoFrame.Initialize();
            // This works only because the first Parse moved the leftover second frame to the front
            // of the buffer and set count to its length.
            infoFrame.Parse(buffer, ref count);
            Assert.True(infoFrame.RecvAll);
            Assert.True(infoFrame.IsDataCheckSumCorrect);
            Assert.Equal((int)HostCmd.GET_DIST_INTEN_PACK_REPEAT, infoFrame.CmdType);
            Assert.Equal(new byte[] { 0, 0x03, 0xE8, 0x40 }, infoFrame.Data);
            Assert.Equal(0, count);
        }

        [Fact]
        public void FieldDataCollectsPackagesAndCountsFieldSets()
        {
            FieldData fieldData = new FieldData();
            // The first package carries points 0–2 of 5 and the second carries points 3–4. The
            // test expects both to land in order in Data and RecvAll to turn true only after the
            // last one.
            fieldData.Initilize(true);
            fieldData.Parse(Package(0, 2, 5, 0, 100, 200, 300));
            Assert.False(fieldData.RecvAll);
            fieldData.Parse(Package(1, 2, 5, 3, 400, 500));
            Assert.True(fieldData.RecvAll);
            Assert.Equal(5, fieldData.DataCount);
            Assert.Equal(new[] { 100, 200, 300, 400, 500 }, fieldData.Data[..5]);

            Assert.Equal(1, fieldData.FsIndex);
            // Initilize(false) is expected to keep the advanced field set index while clearing the
            // data, and Initilize(true) to reset it to 1.
            fieldData.FsIndexPlusOne();
            fieldData.Initilize(false);
            Assert.Equal(2, fieldData.FsIndex);
            Assert.False(fieldData.RecvAll);
            Assert.Equal(0, fieldData.DataCount);
            fieldData.Initilize(true);
            Assert.Equal(1, fieldData.FsIndex);
        }

        [Fact]
        public void MeasureDataAsksForNextPackageUntilLast()
        {
            MeasureData profile = new MeasureData();
            profile.Parse(Package(0, 2, 4, 0, 1000, 1001));
            Assert.False(profile.RecvAll);
            // After package 0 of 2, PkgIndex points at the next package to request, 1. Initilize
            // puts it back to 0.
            Assert.Equal(1, profile.PkgIndex);
            profile.Parse(Package(1, 2, 4, 2, 1002, 1003));
            Assert.True(profile.RecvAll);
            Assert.Equal(new[] { 1000, 1001, 1002, 1003 }, profile.Data[..4]);

            profile.Initilize();
            Assert.False(profile.RecvAll);
            Assert.Equal(0, profile.PkgIndex);
        }

        [Fact]
        public void ParameterTablesMapIdsBackFromValues()
        {
            // Each table must map an id to its value and back. The valid ids are 1–8 for motor
            // speed, 3–9 for resolution, 1–3 for the 232 resolution, and the listed values for the
            // 232 motor speed.
            for (int id = 1; id <= 8; id++)
                Assert.Equal(id, MotorSpeedPar.GetIdFromValue(new MotorSpeedPar(id).Value));
            for (int id = 3; id <= 9; id++)
                Assert.Equal(id, AngleResolutionPar.GetIdFromValue(new AngleResolutionPar(id).Value));
            for (int id = 1; id <= 3; id++)
                Assert.Equal(id, AngleResolutionPar232.GetIdFromValue(new AngleResolutionPar232(id).Value));
            foreach (int id in new[] { 20, 25, 28, 30, 40, 50 })
                Assert.Equal(id, MotorSpeedPar232.GetIdFromValue(new MotorSpeedPar232(id).Value));

            // a resolution computed rather than typed
            Assert.Equal(4, AngleResolutionPar.GetIdFromValue(0.05 * 3));
        }

        [Fact]
        public void DeviceInfoTextsAndNetworkChecks()
        {
            DeviceInfo info = new DeviceInfo();
            for (int i = 0; i < 9; i++)
                info.MN[i] = (byte)"YB27-25CS"[i];
            info.SN[0] = (byte)'7';
            info.Mac[0] = 0x00; info.Mac[1] = 0x1A; info.Mac[5] = 0xFF;
            info.IP[0] = 192; info.IP[1] = 168; info.IP[2] = 1; info.IP[3] = 20;
            info.SubNetMask[0] = 255; info.SubNetMask[1] = 255; info.SubNetMask[2] = 255;
            info.Port[0] = 0x13; info.Port[1] = 0x88;
            info.GenerateInfos();

            Assert.Equal("YB27-25CS", info.ModelNumber);
            Assert.Equal("7", info.SerialNumber);
            // The MAC is expected as six two-digit uppercase hex bytes joined by '-', with unset
            // bytes shown as 00. The port bytes 0x13 0x88 read big-endian are 5000.
            Assert.Equal("00-1A-00-00-00-FF", info.MacKey);
            Assert.Equal("5000", info.PortInfo);
            Assert.Equal("192.168.1.20", info.IpInfo);

            info.LocalIP = IPAddress.Parse("192.168.1.7");
            Assert.True(info.IsInSameNetSegment());
            Assert.Equal(2, info.GetLocalIPRank());
            info.LocalIP = IPAddress.Parse("172.16.1.7");
            Assert.False(info.IsInSameNetSegment());
            Assert.Equal(1, info.GetLocalIPRank());
            info.LocalIP = IPAddress.Parse("10.0.0.7");
            Assert.Equal(0, info.GetLocalIPRank());
            info.LocalIP = IPAddress.Parse("224.0.0.1");
            Assert.Equal(-1, info.GetLocalIPRank());
        }

        [Fact]
        public void RepeatPrecisionUsesOneSigmaBand()
        {
            // 64 x 1000 and 36 x 1050: mean 1018, variance (64*18^2 + 36*32^2)/100 = 576, sigma 24
            PrecisionInfo precision = new PrecisionInfo(1122, 0);
            for (int i = 0; i < 100; i++)
                precision.Distances[i] = i < 64 ? 1000 : 1050;
            precision.CalcRepeatPrecision();

            // The third argument is the number of decimal places compared. The one-sigma band is
            // 1018 ± 24, or 994 to 1042. Only the 1000 readings fall inside it, so their average,
            // AvDistance68, is 1000.
            Assert.Equal(1018, precision.AvDistance, 6);
            Assert.Equal(994, precision.DownDistance68, 6);
            Assert.Equal(1042, precision.UpDistance68, 6);
            Assert.Equal(1000, precision.AvDistance68, 6);
        }
    }
}
