/*
 * Checks data helpers on hand-built input: profile averaging, averaging window ends, gate block
 * decoding, wind roses and the HeightRange label. Gate leaves vertical flow and SNR at 0 unless
 * they are given.
 */
using System;
using System.Linq;
using ProfileCsv;
using Wind.Data;
using Wind.DSP;
using WindDataLoader;
using Xunit;

namespace WindDataVisual.Tests
{
    public class DataCoreTests
    {
        static WindRawData Gate(float range, float direction, float speed, float vertical = 0, float snr = 0)
        {
            return new WindRawData { Range = range, WindDirection = direction, WindSpeed = speed, VerticalAirFlow = vertical, WindSNR = snr };
        }

        [Fact]
        public void AveragingIsAVectorMeanAndNaNGatesStayNaN()
        {
            var avg = new WindDataAvgGennerator();
            var t = new DateTime(2026, 12, 1, 12, 5, 0);
            // Gate 60 has directions 350 and 30 at speed 5. As vectors these average to direction
            // 10, and the 20 degree half-angle shrinks the speed to 5 cos 20°, about 4.698; a
            // plain mean would give 5. Vertical (1+3)/2 = 2 and SNR (10+20)/2 = 15 are plain
            // means.
            avg.Add(new WindData { Datas = new[] { Gate(60, 350, 5, 1, 10), Gate(90, 0, float.NaN) } });
            avg.Add(new WindData { Datas = new[] { Gate(60, 30, 5, 3, 20), Gate(90, 0, float.NaN) } });

            var ret = avg.Generate(t);

            Assert.Equal(10, ret[0].WindDirection, 3);
            Assert.Equal(5 * Math.Cos(20 * Math.PI / 180), ret[0].WindSpeed, 4);
            Assert.Equal(2f, ret[0].VerticalWindSpeed);
            Assert.Equal(15f, ret[0].WindSNR);
            Assert.Equal(t, ret[0].AcquiredAt);
            Assert.Equal(90f, ret[1].Height);
            Assert.True(float.IsNaN(ret[1].WindSpeed) && float.IsNaN(ret[1].WindDirection) && float.IsNaN(ret[1].WindSNR));
            // A second Generate gives the same result, so generating does not consume the added
            // profiles. After ClearToCaculating, Generate gives null.
            ret = avg.Generate(t);
            Assert.Equal(new[] { 2f, 15f }, new[] { ret[0].VerticalWindSpeed, ret[0].WindSNR });

            avg.ClearToCaculating();
            Assert.Null(avg.Generate(t));
        }

        [Fact]
        public void AveragingWindowsEndOnWholePeriodsFromMidnight()
        {
            // From 23:37:10, a 15-minute window ends at the next quarter hour, 23:45. Next steps
            // across midnight, and Current then stays there.
            var gen = new AvgTimeGennerator { AvgType = AverageType.Minute15, StartTime = new DateTime(2026, 12, 1, 23, 37, 10) };
            Assert.Equal(new DateTime(2026, 12, 1, 23, 45, 0), gen.Current);
            Assert.Equal(new DateTime(2026, 12, 2, 0, 0, 0), gen.Next);
            Assert.Equal(new DateTime(2026, 12, 2, 0, 0, 0), gen.Current);

            // A start already on a whole hour is its own window end, not the hour after.
            gen = new AvgTimeGennerator { AvgType = AverageType.Minute60, StartTime = new DateTime(2026, 12, 1, 13, 0, 0) };
            Assert.Equal(new DateTime(2026, 12, 1, 13, 0, 0), gen.Current);

            var start = new DateTime(2026, 12, 1, 13, 2, 3);
            // Realtime keeps the start as given, seconds included.
            gen = new AvgTimeGennerator { AvgType = AverageType.Realtime, StartTime = start };
            Assert.Equal(start, gen.Current);
        }

        [Fact]
        public void DataBlockDecodesIntoGatesAndPoints()
        {
            byte[] block = ProfileFile.Encode(new[] { new float[] { 60, 45, 3.5f, -0.25f, 12 }, new float[] { 90, 180, 4, 0.5f, 9 } });

            // Columns map in encoding order to range, direction, speed, vertical flow and SNR. The
            // point form renames range to Height and vertical flow to VerticalWindSpeed.
            var gates = block.ToWindRawDataArray();
            var points = gates.ToPointWindData();

            Assert.Equal(2, gates.Length);
            Assert.Equal(new[] { 60f, 45f, 3.5f, -0.25f, 12f }, new[] { gates[0].Range, gates[0].WindDirection, gates[0].WindSpeed, gates[0].VerticalAirFlow, gates[0].WindSNR });
            Assert.Equal(90f, points[1].Height);
            Assert.Equal(180f, points[1].WindDirection);
            Assert.Equal(0.5f, points[1].VerticalWindSpeed);
            Assert.Equal(9f, points[1].WindSNR);
        }

        [Fact]
        public void WindRosesCountSectorsSkipCalmsAndWrapNear360()
        {
            // With 8 sectors of 45 degrees, 350 and 5 both land at 0 and 90 lands at 90. The gate
            // at speed 0.1 is skipped as calm but still counts in the total: 2/4 = 0.5 and 1/4 =
            // 0.25. The speed rose holds sector means: (4+2)/2 = 3, and 6.
            var data = new[] { Gate(0, 350, 4), Gate(0, 5, 2), Gate(0, 90, 6), Gate(0, 200, 0.1f) };
            double[] dir = new double[8], freq = new double[8], speed = new double[8];

            WindDSP.ComputeWindFrequencyRose(data, 8, dir, freq);
            Assert.Equal(new double[] { 0, 45, 90, 135, 180, 225, 270, 315 }, dir);
            Assert.Equal(new[] { 0.5, 0, 0.25, 0, 0, 0, 0, 0 }, freq);

            WindDSP.ComputeWindSpeedRose(data, 8, dir, speed);
            Assert.Equal(new double[] { 3, 0, 6, 0, 0, 0, 0, 0 }, speed);
        }

        [Fact]
        public void HeightRangeOfZeroToZeroMeansAllHeights()
        {
            // (0, 0) gives the fixed all-heights label, while a real range prints both bounds
            // joined by a dash.
            Assert.Equal("全部高度", new HeightRange(0, 0).ToString());
            Assert.Equal("100米 - 300米", new HeightRange(100, 300).ToString());
        }
    }
}
