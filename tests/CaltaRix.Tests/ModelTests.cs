/*
 * Exercises model and helper code: the XOR and frame checksums on a fit-time table that is read
 * back, the mapping of input switches to field-set options and back, copying of the trail filter
 * level, and angle-to-index conversion. Project objects are made without running their
 * constructor, so each test fills in only what the called code touches.
 */
using System.Linq;
using System.Runtime.CompilerServices;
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
            // Bytes 7 and 8 are XORed: 0x01 ^ 0x01 gives 0, and once byte 8 is 0xA0 the result is
            // 0xA1.
            Assert.Equal(0x00, DataCheck.XorCheckSum(frame, 7, 2));
            frame[8] = 0xA0;
            Assert.Equal(0xA1, DataCheck.XorCheckSum(frame, 7, 2));
        }

        /// <summary>
        /// Builds a little-endian frame of count, 0x55 0xAA, max width, end width and times, and
        /// takes its two check bytes. It then feeds the same values to a model, followed by the
        /// packed check; corrupt adds 1 to the second time only on the model side.
        /// </summary>
        private static SamplePointsModel ReadBack(int[] times, int endWidth, int maxWidth, bool corrupt)
        {
            byte[] frame = new byte[8 + times.Length * 2];
            frame[0] = (byte)times.Length; frame[2] = 0x55; frame[3] = 0xAA;
            frame[4] = (byte)maxWidth; frame[5] = (byte)(maxWidth >> 8);
            frame[6] = (byte)endWidth; frame[7] = (byte)(endWidth >> 8);
            for (int i = 0; i < times.Length; i++)
            {
                frame[8 + 2 * i] = (byte)times[i];
                frame[9 + 2 * i] = (byte)(times[i] >> 8);
            }
            byte[] check = DataCheck.DoCheckSum(frame);

            SamplePointsModel model = new SamplePointsModel();
            model.Initialize();
            model.RechoMaxFitIndex = times.Length - 1;
            model.RechoMaxWidth = maxWidth;
            model.RechoEndSamplingWidth = endWidth;
            int index = 0;
            // For four times the loop should stop with index 4, where the check value is then
            // written.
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
        public void InputChoicesReadBackAsEnableInputsSetThem()
        {
            // ProjectSerialize's constructor builds FieldSets (WPF points), so only the options are set up.
            ProjectSerialize ps = (ProjectSerialize)RuntimeHelpers.GetUninitializedObject(typeof(ProjectSerialize));
            // Sixteen blank options are used, and the second pattern turns every input off.
            ps.FieldSetOptions = Enumerable.Range(0, 16).Select(i => new FieldSetOption()).ToArray();
            foreach (bool[] enables in new[] { new[] { true, false, true, false }, new bool[4] })
            {
                ps.EnableInputs(enables);
                for (int i = 0; i < 4; i++)
                {
                    Assert.Equal(enables[i], ps.IsInputEnabled(i));
                }
                for (int i = 0; i < 16; i++)
                {
                    FieldSetOption readBack = new FieldSetOption();
                    for (int j = 0; j < 4; j++)
                    {
                        readBack[j] = ps.FieldSetOptions[i][j];
                    }
                    // InferEnabled rebuilds IsEnabled from the four raw entries and the set index
                    // alone, and must agree with EnableInputs.
                    readBack.InferEnabled(i);
                    Assert.Equal(ps.FieldSetOptions[i].IsEnabled, readBack.IsEnabled);
                }
            }
            Assert.True(ps.FieldSetOptions[0].IsEnabled);
        }

        [Fact]
        public void OpenedProjectKeepsTrailFilterLevel()
        {
            // A CE project copies no field sets, so no WPF type is reached.
            ProjectSerialize[] pair = new ProjectSerialize[2];
            for (int k = 0; k < 2; k++)
            {
                // Copy reads these arrays, so they are sized here since no constructor ran.
                pair[k] = (ProjectSerialize)RuntimeHelpers.GetUninitializedObject(typeof(ProjectSerialize));
                pair[k].MN = new byte[40]; pair[k].SN = new byte[32];
                pair[k].FirmVersion = new byte[4]; pair[k].HardVersion = new byte[4];
            }
            pair[1].ModelNumber = "YB27-15CE";
            pair[1].TrailOptimizeLevel = 5;
            // Copying the CE project must carry level 5 over.
            pair[0].Copy(pair[1]);
            Assert.Equal(5, pair[0].TrailOptimizeLevel);
        }

        [Fact]
        public void AngleIndexRoundsAndWraps()
        {
            // (10.3 + 45) / 0.5 = 110.6 rounds to 111; 314.9 gives 719.8, which rounds to 720, a
            // full turn, and wraps to 0.
            Assert.Equal(111, MathHelper.GetAngleIndex(10.3, 0.5, -45));
            Assert.Equal(0, MathHelper.GetAngleIndex(314.9, 0.5, -45));
        }

        [Fact]
        public void ValidIndexClampsToNearerEdge()
        {
            // 10 maps to 110. 250 is past 225 and clamps to 540. 300 is 15 degrees from -45 but 75
            // from 225, so it clamps to 0.
            Assert.Equal(110, MathHelper.GetValidIndexOfAngle(10, 0.5, -45, 225));
            Assert.Equal(540, MathHelper.GetValidIndexOfAngle(250, 0.5, -45, 225));
            Assert.Equal(0, MathHelper.GetValidIndexOfAngle(300, 0.5, -45, 225));
            // 269.8 / 0.5 = 539.6, yet the end angle itself stays at 539 rather than 540.
            Assert.Equal(539, MathHelper.GetValidIndexOfAngle(224.8, 0.5, -45, 224.8));
        }

        [Fact]
        public void NormolizeAngleKeepsRange()
        {
            // Results fall in a 360-degree window from 0, or from the second argument: -100 gains
            // 360, 400 loses 360.
            Assert.Equal(330, MathHelper.NormolizeAngle(-30));
            Assert.Equal(0, MathHelper.NormolizeAngle(720));
            Assert.Equal(260, MathHelper.NormolizeAngle(-100, -45));
            Assert.Equal(40, MathHelper.NormolizeAngle(400, -45));
        }
    }
}
