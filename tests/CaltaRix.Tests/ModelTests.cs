using CaltaRix.Models;
using CaltaRix.Utility;
using RadarSampling;
using Xunit;

namespace CaltaRix.Tests
{
    public class ModelTests
    {
        [Fact]
        public void XorCheckSumCoversCommandAndSubCommand()
        {
            byte[] frame = { 0xFE, 0x5A, 0xA5, 0x55, 0x00, 0x03, 0x00, 0x01, 0x01 };
            Assert.Equal(0x00, DataCheck.XorCheckSum(frame, 7, 2));
            frame[8] = 0xA0;
            Assert.Equal(0xA1, DataCheck.XorCheckSum(frame, 7, 2));
        }

        private static SamplePointsModel ReadBack(int[] times, int endWidth, int maxWidth, bool corrupt)
        {
            byte[] head = new byte[8 + times.Length * 2];
            head[0] = (byte)times.Length; head[2] = 0x55; head[3] = 0xAA;
            head[4] = (byte)maxWidth; head[5] = (byte)(maxWidth >> 8);
            head[6] = (byte)endWidth; head[7] = (byte)(endWidth >> 8);
            for (int i = 0; i < times.Length; i++)
            {
                head[8 + 2 * i] = (byte)times[i];
                head[9 + 2 * i] = (byte)(times[i] >> 8);
            }
            byte[] check = DataCheck.DoCheckSum(head);

            SamplePointsModel model = new SamplePointsModel();
            model.Initialize();
            model.RechoMaxFitIndex = times.Length - 1;
            model.RechoMaxWidth = maxWidth;
            model.RechoEndSamplingWidth = endWidth;
            int index = 0;
            while (!model.IsFinishReadFitTimes)
            {
                model.SetRechoFitTimesAt(index, times[index] + (corrupt && index == 1 ? 1 : 0));
                index++;
            }
            model.SetRechoFitTimesAt(index, check[0] | (check[1] << 8));
            return model;
        }

        [Fact]
        public void FitTimeReadBackChecksGoodAndChangedTables()
        {
            int[] times = { 1200, 1350, 1500, 1720 };
            Assert.True(ReadBack(times, 800, 6000, false).IsRechoFitTimesCorrect);
            Assert.False(ReadBack(times, 800, 6000, true).IsRechoFitTimesCorrect);
        }

        [Fact]
        public void FieldSetOptionIndexerAndInferEnabled()
        {
            FieldSetOption option = new FieldSetOption();
            option[2] = 2;
            Assert.Equal(2, option.Input3);
            option.InferEnabled();
            Assert.True(option.IsEnabled);

            option.Input3 = 0;
            Assert.Equal(0, option[2]);
            option.InferEnabled();
            Assert.False(option.IsEnabled);
        }

        [Fact]
        public void AngleIndexRoundsAndWraps()
        {
            Assert.Equal(111, MathHelper.GetAngleIndex(10.3, 0.5, -45));
            Assert.Equal(0, MathHelper.GetAngleIndex(314.9, 0.5, -45));
        }

        [Fact]
        public void ValidIndexClampsToNearerEdge()
        {
            Assert.Equal(110, MathHelper.GetValidIndexOfAngle(10, 0.5, -45, 225));
            Assert.Equal(540, MathHelper.GetValidIndexOfAngle(250, 0.5, -45, 225));
            Assert.Equal(0, MathHelper.GetValidIndexOfAngle(300, 0.5, -45, 225));
            Assert.Equal(539, MathHelper.GetValidIndexOfAngle(224.8, 0.5, -45, 224.8));
        }

        [Fact]
        public void NormolizeAngleKeepsRange()
        {
            Assert.Equal(330, MathHelper.NormolizeAngle(-30));
            Assert.Equal(0, MathHelper.NormolizeAngle(720));
            Assert.Equal(260, MathHelper.NormolizeAngle(-100, -45));
            Assert.Equal(40, MathHelper.NormolizeAngle(400, -45));
        }
    }
}
