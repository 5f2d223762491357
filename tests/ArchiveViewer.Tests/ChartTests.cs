/*
 * Checks the chart's zoom, the point processing behind it, and the cursor readouts. MemoryArchive
 * fills Main.archiveStruct directly, without parsing a file, so Proccessing, CheckChannelParametrs
 * and CursorValue get hand-picked values, statuses and a time gap. ZoomInAndBackToOriginalScale
 * instead charts a generated file and drives the toolbar and mouse handlers. New chart limits are
 * read only after AppHost.WaitFor sees Main.currentXMin change. Processed values are divided by
 * the channel range, so with Min 0 and Max 100 a value of 30 appears as 0.3.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ArchiveViewer;
using Xunit;

namespace ArchiveViewer.Tests
{
    public class ChartTests
    {
        /// <summary>
        /// One channel (range 0..100) with a point a second, values and statuses given
        /// </summary>
        private static void MemoryArchive(float[] values, byte[] status, int gapAfter = -1)
        {
            Main.archiveStruct = new Main.ArchiveStruct();
            Main.archiveStruct.Interval = 1;
            Main.archiveStruct.ChannelCount = 1;
            Main.archiveStruct.StartStopFlagStructs = new Main.StartStopFlagStruct[0];
            // With gapAfter = 3 the six times are 0, 1, 2, 3, 14 and 15 s from the start, because
            // every index after gapAfter moves 10 s later. The default of -1 leaves no gap.
            Main.archiveStruct.DateTime = values.Select((v, i) => ArchiveFile.Start.AddSeconds(i > gapAfter && gapAfter >= 0 ? i + 10 : i)).ToArray();
            Main.archiveStruct.ChannelStructs = new[] { new Main.ChannelStruct { Min = 0, Max = 100, ValueName = "°C", Value = values,
                Status = status, SetpointValue = new byte[values.Length] } };
        }

        [Fact]
        public void ZoomInAndBackToOriginalScale()
        {
            AppHost.Chart(ArchiveFile.Write("zoom.arc", ArchiveFile.Packets(3000)));
            DateTime first = Main.currentXMin, last = Main.currentXMax;
            Assert.Equal(ArchiveFile.Start, first);

            AppHost.OnUi(() => Form1.SelfRef.toolStripButton7.PerformClick());
            AppHost.WaitFor(() => Main.currentXMin != first, "the zoom");
            // 3000 points span 2999 s, so the zoom moves the left edge in by a quarter of that, to
            // 749.75 s. The value axis runs 0..1, so 0.25 is a quarter of the channel range.
            Assert.Equal(first.AddSeconds((last - first).TotalSeconds / 4), Main.currentXMin);
            Assert.Equal(0.25f, Main.currentYMin);
            Assert.True(AppHost.OnUi(() => Form1.SelfRef.toolStripButton8.Enabled && Form1.SelfRef.toolStripButton12.Enabled));

            AppHost.OnUi(() => Form1.SelfRef.toolStripButton12.PerformClick());
            AppHost.WaitFor(() => Main.currentXMin == first, "the original scale");
            Assert.Equal(last, Main.currentXMax);
            Assert.Equal(1f, Main.currentYMax);
            Assert.Empty(Main.zoomHistoryList);
            Assert.False(AppHost.OnUi(() => Form1.SelfRef.toolStripButton8.Enabled || Form1.SelfRef.toolStripButton12.Enabled));

            // a zoom rectangle wide in time and shallow in value keeps its time span, and "+" stays on
            Rectangle area = Graph.chartAreaRectangle;
            AppHost.OnUi(delegate
            {
                Form1.SelfRef.toolStripButton5.PerformClick();
                // The drag spans the middle half of the plot width but only five pixels of height.
                // Half of the 2999 s span is about 1500 s, hence the accepted range of 1400..1600.
                Graph.graphChart_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, area.X + area.Width / 4, area.Y + 20, 0));
                Graph.graphChart_MouseMove(null, new MouseEventArgs(MouseButtons.Left, 1, area.X + area.Width * 3 / 4, area.Y + 25, 0));
                Graph.graphChart_MouseUp(null, new MouseEventArgs(MouseButtons.Left, 1, area.X + area.Width * 3 / 4, area.Y + 25, 0));
            });
            AppHost.WaitFor(() => Main.currentXMin != first, "the rectangle zoom");
            Assert.InRange((Main.currentXMax - Main.currentXMin).TotalSeconds, 1400, 1600);
            Assert.True(AppHost.OnUi(() => Form1.SelfRef.toolStripButton7.Enabled));
            AppHost.OnUi(delegate
            {
                Form1.SelfRef.toolStripButton12.PerformClick();
                Form1.SelfRef.toolStripButton1.PerformClick();
            });

            Main.ChannelCursorData[] cursorData;
            Main.CursorIntervalData intervalData;
            // Channel 1 holds i % 50, so the cursors at 10 s and 20 s read 10 and 20. The points
            // from 10 to 20 between them average 15.
            Main.CursorValue(new[] { first.AddSeconds(10), first.AddSeconds(20) }, 2, 1, Main.channelEnabled, out cursorData, out intervalData);
            Assert.Equal(new[] { 10f, 20f }, cursorData.Select(c => c.Value[0]).ToArray());
            Assert.Equal(15.0, intervalData.Mean[0]);
            Assert.Equal(new[] { 10f, 20f }, new[] { intervalData.Min[0], intervalData.Max[0] });

            // zoomed in near its end, an archive of a little more than the chart's least width keeps that width
            AppHost.Chart(ArchiveFile.Write("zoomend.arc", ArchiveFile.Packets(1000)));
            first = Main.currentXMin;
            last = Main.currentXMax;
            AppHost.OnUi(() => Form1.SelfRef.toolStripButton7.PerformClick());
            AppHost.WaitFor(() => Main.currentXMin != first, "the zoom near the end");
            // For 1000 points the zoomed window cannot shrink below CHARTAREA_MIN_WIDTH, so its
            // left edge lands exactly that many seconds before the last point.
            Assert.Equal(last.AddSeconds(-Graph.CHARTAREA_MIN_WIDTH), Main.currentXMin);
            AppHost.OnUi(() => Form1.SelfRef.toolStripButton12.PerformClick());
        }

        [Fact]
        public void ProcessingKeepsPointsBreaksAndCompressedExtremes()
        {
            MemoryArchive(new float[] { 10, 20, 30, 40, 50, 60 }, new byte[] { 0, 0, 3, 0, 0, 0 }, 3);
            List<Graph.ValuePointStruct>[] values;
            List<Graph.SetpointPointStruct>[] setpoints;
            List<Graph.FlagStruct> flags;
            int start, stop;
            DateTime[] t = Main.archiveStruct.DateTime;

            // The status-3 sample at index 2 becomes 0 with EmptyFlag 1. The 11 s gap after index
            // 3 adds one more empty point, placed half an interval (500 ms) after t[3]. Six
            // samples therefore yield seven entries.
            Main.Proccessing(t[0], t[5], 0, 1, out start, out stop, out values, out setpoints, out flags);
            Assert.Equal(new[] { 0, 5 }, new[] { start, stop });
            Assert.Equal(new float[] { 0.1f, 0.2f, 0, 0.4f, 0, 0.5f, 0.6f }, values[0].Select(v => (float)Math.Round(v.Value, 3)).ToArray());
            Assert.Equal(new byte[] { 0, 0, 1, 0, 1, 0, 0 }, values[0].Select(v => v.EmptyFlag).ToArray()); // the break and the gap
            Assert.Equal(t[3].AddMilliseconds(500), values[0][4].DateTime);

            Main.Proccessing(t[0], t[5], 1, 3, out start, out stop, out values, out setpoints, out flags);
            // With these arguments points are compressed, and each compressed interval lists its
            // maximum (20 → 0.2) before its minimum (10 → 0.1).
            Assert.Equal(new float[] { 0.2f, 0.1f }, values[0].Take(2).Select(v => (float)Math.Round(v.Value, 3)).ToArray()); // max then min
            Assert.Contains(values[0], v => v.EmptyFlag == 1); // a pixel interval in the gap

            Main.archiveStruct.ChannelStructs[0].ValueName = "°F"; // the axis title of one unit
            byte[] enabled = new byte[24];
            enabled[0] = 1;
            byte normalization;
            string yTitle;
            float axisMax, axisMin;
            Main.CheckChannelParametrs(enabled, out normalization, out yTitle, out axisMax, out axisMin);
            Assert.Equal("T, °F", yTitle);
        }

        [Fact]
        public void CursorValuesInEachMode()
        {
            MemoryArchive(new float[] { 10, 40, 20, 30, 50 }, new byte[] { 0, 0, 0, 4, 0 });
            DateTime[] t = Main.archiveStruct.DateTime;
            byte[] enabled = new byte[24];
            enabled[0] = 1;
            Main.ChannelCursorData[] data;
            Main.CursorIntervalData interval;

            DateTime[] around = new[] { t[1], t[4] };
            // Cursors at t[1] and t[4]. Mode 0 reads the raw samples there, 40 and 50.
            Main.CursorValue(around, 0, 2, enabled, out data, out interval);
            Assert.Equal(new[] { 40f, 50f }, data.Select(d => d.Value[0]).ToArray());
            Main.CursorValue(around, 1, 2, enabled, out data, out interval);
            Assert.Equal(new[] { 10f, 50f }, data.Select(d => d.Value[0]).ToArray());
            // Mode 1 gives 10 and mode 2 gives 70/3 at t[1], matching the minimum and the mean of
            // the samples 10, 40 and 20 from t[0] to t[2]. At t[4] both modes give 50.
            Main.CursorValue(around, 2, 2, enabled, out data, out interval);
            Assert.Equal(new[] { 70f / 3, 50f }, data.Select(d => d.Value[0]).ToArray());
            Assert.Equal(new[] { 36.667, 20, 50 }, new[] { Math.Round(interval.Mean[0], 3), interval.Min[0], interval.Max[0] }); // 40, 20, 50: the lost point left out

            DateTime[] moved;
            // This overload snaps each cursor to a sample time: t[1] + 300 ms moves back to t[1].
            // The cursor on t[3] carries the description for status 4.
            Main.CursorValue(new[] { t[1].AddMilliseconds(300), t[3] }, enabled, out data, out interval, out moved);
            Assert.Equal(new[] { t[1], t[3] }, moved);
            Assert.Equal(40f, data[0].Value[0]);
            Assert.Equal("потеря связи", data[1].Description[0]);

            // the cursors' window: the second cursor before the first, over a day apart, at one time
            AppHost.Start();
            // With the cursors swapped, differences run second minus first: time t[1] − t[4] = −3
            // s, value 40 − 50 = −10, and derivative −10 / −3 = 3.333.
            Main.CursorValue(new[] { t[4], t[1] }, enabled, out data, out interval, out moved);
            string[] shown = AppHost.OnUi(delegate
            {
                Form4 form = new Form4(data, moved, interval);
                List<string> texts = new List<string> { form.valueDateTimeTextBox[2].Text, form.substractTextBox[0].Text, form.derivativeTextBox[0].Text };
                // Refreshing with new times: a span of two days and 3 s prints as 48:00:03, since
                // hours do not wrap at 24. Two equal times leave the derivative empty rather than
                // dividing by zero.
                Interface.CursorDataInterface(data, new[] { t[0], t[0].AddDays(2).AddSeconds(3) }, interval);
                texts.Add(form.valueDateTimeTextBox[2].Text);
                Interface.CursorDataInterface(data, new[] { t[1], t[1] }, interval);
                texts.Add(form.derivativeTextBox[0].Text);
                form.Dispose();
                return texts.ToArray();
            });
            Assert.Equal(new[] { "-00:00:03", "-10.000", "3.333", "48:00:03", "" }, shown);
            // The cursor 5 s before the first sample reads "пустота" even though every channel is
            // disabled. The cursor on t[4] reads "выключен".
            Main.CursorValue(new[] { t[0].AddSeconds(-5), t[4] }, new byte[24], out data, out interval, out moved);
            Assert.Equal(new[] { "пустота", "выключен" }, data.Select(d => d.Description[0]).ToArray());
        }
    }
}
