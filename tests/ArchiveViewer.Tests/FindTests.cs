/*
 * Exercises the search threads on a 3000-point archive with planted marks. Channel 3 has a
 * setpoint flag at point 100, channel 1 has status 2 at point 1500, and there is a 10 s gap before
 * the last point. Find resets Main.findThreadExit and runs the given thread through AppHost.Run.
 * It then reads Main.findParametrsStruct under Main.lockFindParametrs, the same lock the test
 * takes when writing that struct. A repeated value search continues from the previous result, so
 * the order of calls within a test matters.
 */
using System;
using System.Collections.Generic;
using ArchiveViewer;
using Xunit;

namespace ArchiveViewer.Tests
{
    public class FindTests
    {
        private static void Chart()
        {
            List<byte[]> packets = ArchiveFile.Packets(3000);
            packets[2 + 100] = ArchiveFile.Data(ArchiveFile.Start.AddSeconds(100), new float[] { 0, 100 }, null, new byte[] { 0, 1 });
            packets[2 + 1500] = ArchiveFile.Data(ArchiveFile.Start.AddSeconds(1500), new float[] { 0, 100 }, new byte[] { 2, 0 });
            packets[2 + 2999] = ArchiveFile.Data(ArchiveFile.Start.AddSeconds(3009), new float[] { 0, 100 }); // a gap of 10 s before the last point
            AppHost.Chart(ArchiveFile.Write("find.arc", packets));
            AppHost.OnUi(() => Form1.SelfRef.toolStripButton7.PerformClick()); // a zoomed chart scrolls to what is found
            AppHost.WaitFor(() => Main.currentXMin != ArchiveFile.Start, "the zoom");
        }

        private static Main.FindParametrsStruct Find(System.Threading.ParameterizedThreadStart thread, object parameter)
        {
            Main.findThreadExit.Reset();
            AppHost.Run(thread, parameter, Main.findThreadClose);
            lock (Main.lockFindParametrs)
            {
                return Main.findParametrsStruct;
            }
        }

        [Fact]
        public void DateValueAndEventAreFoundAndShown()
        {
            Chart();
            // 2800.4 s resolves to the sample at 2800 s.
            Main.FindParametrsStruct found = Find(Main.FindDateTimeThread, ArchiveFile.Start.AddSeconds(2800.4));
            Assert.Equal(1, found.SuccessFindFlag);
            Assert.Equal(ArchiveFile.Start.AddSeconds(2800), found.FindDateTime);
            AppHost.WaitFor(() => Main.currentXMin < found.FindDateTime && found.FindDateTime < Main.currentXMax && Main.currentXMax > ArchiveFile.Start.AddSeconds(2800), "the scroll");

            Main.FindValueOrEventStruct value = new Main.FindValueOrEventStruct { Value = 10, Deviation = 0.5f, ChannelIndex = 0 };
            lock (Main.lockFindParametrs)
            {
                Main.findParametrsStruct.Value = value.Value;
                Main.findParametrsStruct.Deviation = value.Deviation;
            }
            // Channel 1 holds i % 50, so with a deviation of 0.5 the value 10 first matches at
            // point 10, then at point 60. Searching backwards, the last match is 2960, because
            // point 2999 was replaced by 0.
            Assert.Equal(10, Find(Main.FindValueThread, value).FindValueResultOffset);
            Assert.Equal(60, Find(Main.FindValueThread, value).FindValueResultOffset); // the next match
            value.Direction = 1;
            Assert.Equal(2960, Find(Main.FindValueThread, value).FindValueResultOffset); // backwards from the end

            Main.FindValueOrEventStruct stop = new Main.FindValueOrEventStruct { Event = 0, ChannelIndex = 0 };
            found = Find(Main.FindEventThread, stop);
            // The status 2 planted at point 1500 is found, with result type 2.
            Assert.Equal(new[] { 1, 2, 1500 }, new[] { found.SuccessFindFlag, found.FindResultType, found.FindEventResultOffset });
            Main.FindValueOrEventStruct setpoint = new Main.FindValueOrEventStruct { Event = 4, ChannelIndex = 1 };
            // ChannelIndex 1 is the second channel in the data packets, channel number 2, whose
            // point 100 has setpoint flag 1.
            Assert.Equal(100, Find(Main.FindEventThread, setpoint).FindEventResultOffset);
            Assert.Empty(AppHost.TakeMessages());
        }

        [Fact]
        public void NotFoundSearchesSayWhereTheyStopped()
        {
            Chart();
            Main.FindParametrsStruct found = Find(Main.FindDateTimeThread, ArchiveFile.Start.AddSeconds(3004));
            // 3004 s falls between the points at 2998 s and 3009 s.
            Assert.Equal(ArchiveFile.Start.AddSeconds(3004), found.FindDateTime); // inside the gap: no point near enough
            Find(Main.FindDateTimeThread, ArchiveFile.Start.AddHours(1));
            Assert.Equal(new[] { "Значение даты/времени не найдено" }, AppHost.WaitMessages());

            Main.FindValueOrEventStruct value = new Main.FindValueOrEventStruct { Value = 500, ChannelIndex = 1 };
            Assert.Equal(0, Find(Main.FindValueThread, value).SuccessFindFlag);
            Assert.Equal(new[] { "Поиск достиг конца архива" }, AppHost.WaitMessages());
            value.Direction = 1;
            // 500 is above every value channel 3 holds (100 − i % 50, at most 100), so both
            // directions run off the archive. The backward search reports offset 2999.
            Assert.Equal(2999, Find(Main.FindValueThread, value).FindValueResultOffset);
            Assert.Equal(new[] { "Поиск достиг начала архива" }, AppHost.WaitMessages());

            Main.FindValueOrEventStruct lost = new Main.FindValueOrEventStruct { Event = 3, ChannelIndex = 0 };
            // No point in this archive has status 3, so the search reaches the end.
            Assert.Equal(0, Find(Main.FindEventThread, lost).SuccessFindFlag);
            Assert.Equal(new[] { "Поиск достиг конца архива" }, AppHost.WaitMessages());
        }
    }
}
