/*
 * Runs the full open path: an ArchiveFile archive is written, opened through AppHost, and then
 * checked in Main.archiveStruct, in the main form's grids and labels, and in the preview window's
 * error list. Controls are read through AppHost.OnUi so they are touched on the thread that owns
 * them. The second test spoils a generated archive in three different ways and expects one error
 * code for each. It then checks that an archive with a single data point cannot be charted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArchiveViewer;
using Xunit;

namespace ArchiveViewer.Tests
{
    public class ArchiveTests
    {
        [Fact]
        public void OpenedArchiveIsChartedWithItsTables()
        {
            List<byte[]> packets = ArchiveFile.Packets(100);
            // Index 52 directly follows the data packet of point 49 (index 2 + 49), so the stop
            // flag takes that point's time, 49 s after the start. The point count stays 100
            // because setting packets add no points.
            packets.Insert(52, ArchiveFile.Setting(new byte[] { 0, 2 }, 2));
            packets.Insert(53, ArchiveFile.Setting(new byte[] { 0, 2 }, 1));
            string path = ArchiveFile.Write("chart.arc", packets);

            AppHost.Chart(path);

            Assert.Equal(100, Main.archiveStruct.DateTime.Length);
            Assert.Equal(ArchiveFile.Start.AddSeconds(99), Main.archiveStruct.DateTime[99]);
            Assert.Equal(new byte[] { 0, 2 }, Main.archiveStruct.ChannelStructs.Select(c => c.ChannelNumber).ToArray());
            Assert.Equal(49f, Main.archiveStruct.ChannelStructs[0].Value[49]);
            // One setting packet at the head, plus the inserted stop and start packets.
            Assert.Equal(3, Main.archiveStruct.PacketSettingCount);
            Assert.Equal(new byte[] { 1, 2, 1 }, Main.archiveStruct.StartStopFlagStructs.Select(f => f.Code).ToArray());
            Assert.Equal(ArchiveFile.Start.AddSeconds(49), Main.archiveStruct.StartStopFlagStructs[1].DateTime);

            string[][] channels = AppHost.OnUi(() => Form1.SelfRef.dataGridView2.Rows.Cast<DataGridViewRow>()
                .Select(r => new[] { r.Cells[1].Value, r.Cells[3].Value, r.Cells[4].Value, r.Cells[5].Value, r.Cells[7].Value, r.Cells[9].Value }
                .Select(v => v.ToString()).ToArray()).ToArray());
            Assert.Equal(new[] { "Канал 3", "Pt100", "°C", "100.000", "20.000", "×" }, channels[1]);
            string[] events = AppHost.OnUi(() => Form1.SelfRef.dataGridView1.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value).ToArray());
            Assert.Equal(new[] { "Нажатие \"Старт\"", "Нажатие \"Стоп\"", "Нажатие \"Старт\"" }, events);
            Assert.Equal(path, AppHost.OnUi(() => Form1.SelfRef.label4.Text));
            Assert.StartsWith("Такт архива: 1 сек", AppHost.OnUi(() => Form1.SelfRef.label3.Text));
            Assert.NotNull(AppHost.OnUi(() => Form1.SelfRef.pictureBox1.BackgroundImage));

            AppHost.OnUi(() => Form1.SelfRef.dataGridView2.Rows[1].Cells[0].Selected = true);
            AppHost.OnUi(() => ((ToolStripItem)Form1.SelfRef.toolStripButton14).PerformClick());
            Assert.Equal(new byte[] { 0, 0 }, new[] { Main.channelEnabled[0], Main.channelEnabled[2] });
            Assert.False(AppHost.OnUi(() => (bool)Form1.SelfRef.dataGridView2.Rows[0].Cells[0].Value));
        }

        [Fact]
        public void ReadingErrorsAreReported()
        {
            List<byte[]> packets = ArchiveFile.Packets(50);
            // Inverting the last byte of point 3's packet spoils only its checksum, which gives
            // E002.
            packets[5] = packets[5].Take(packets[5].Length - 1).Concat(new byte[] { (byte)~packets[5].Last() }).ToArray();
            // Three stray bytes between packets give E005. A setpoint packet naming one channel,
            // in an archive of two channels, gives E004.
            packets.Insert(8, new byte[] { 1, 2, 3 });
            packets.Insert(12, ArchiveFile.SetPoints(new byte[] { 0 }));
            string path = ArchiveFile.Write("errors.arc", packets);
            List<string> errors = AppHost.OpenArchive(path);
            Assert.EndsWith(" (" + (new FileInfo(path).Length / 1024.0).ToString("F2", CultureInfo.InvariantCulture) + " Кб)", AppHost.OnUi(() => Form2.SelfRef.Controls.OfType<Label>().First(l => l.Text.StartsWith("Файл: ")).Text)); // between 1 and 2 Кб
            AppHost.OnUi(() => Form2.SelfRef.Close());

            Assert.Contains(errors, e => e.StartsWith("E002|") && e.EndsWith("Некорректный пакет данных"));
            Assert.Contains(errors, e => e.StartsWith("E005|") && e.EndsWith("Неопределенная последовательность байт"));
            Assert.Contains(errors, e => e.StartsWith("E004|") && e.EndsWith("Обнаружено несоотвествие числа каналов"));
            // With these errors the status is still 1. An archive holding one data packet instead
            // gives 0, E011 and a disabled chart button.
            Assert.Equal(1, Preview.status);

            errors = AppHost.OpenArchive(ArchiveFile.Write("short.arc", ArchiveFile.Packets(1)));
            Assert.Equal(0, Preview.status);
            Assert.Contains("E011|Недостаточное количество пакетов в архиве для отображения", errors);
            Assert.False(AppHost.OnUi(() => Form2.SelfRef.Controls.OfType<Button>().First(b => b.Text == "Построить график").Enabled));
            AppHost.OnUi(() => Form2.SelfRef.Close());
        }
    }
}
