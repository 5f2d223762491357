/*
 * Checks the two export threads on a charted generated archive: the CSV of every archive point and
 * the text summary, each run through AppHost.Run after its exit signal is reset. The second test
 * aims both at a file inside a folder that does not exist. It expects each thread's own message,
 * no file written, and the Form3 wait window already closed.
 */
using System.IO;
using System.Linq;
using ArchiveViewer;
using Xunit;

namespace ArchiveViewer.Tests
{
    public class ExportTests
    {
        [Fact]
        public void CsvAndSummaryAreWritten()
        {
            var packets = ArchiveFile.Packets(10);
            // Point 7 (packet index 2 + 7) gets distinct values, statuses and setpoint flags on
            // both channels.
            packets[2 + 7] = ArchiveFile.Data(ArchiveFile.Start.AddSeconds(7), new float[] { 12.5f, 99f }, new byte[] { 0, 3 }, new byte[] { 3, 2 });
            AppHost.Chart(ArchiveFile.Write("export.arc", packets));

            string csv = AppHost.TempFile("export.csv");
            FileIO.exportArchiveCSVThreadExit.Reset();
            AppHost.Run(FileIO.ExportArchiveCSVThread, csv, FileIO.exportArchiveCSVThreadClose);
            string[] lines = File.ReadAllLines(csv);
            Assert.Equal(11, lines.Length);
            string[] head = lines[0].Split(';');
            // One time column, then seven columns for each of 24 channels: enabled, value, status
            // and four setpoint columns.
            Assert.Equal(1 + 24 * 7, head.Length);
            Assert.Equal(new[] { "dateTime", "enabled1", "value1", "status1", "setpoint1-1" }, head.Take(5).ToArray());
            // lines[8] is point 7, coming after the header. Channel 1's flag 3 shows as 1;1;0;0,
            // disabled channel 2 is all zeros, and channel 3 has status 3 with flag 2 shown as
            // 0;1;0;0.
            Assert.Equal("01.03.2026 08:00:07;1;12.500;0;1;1;0;0;0;0.000;0;0;0;0;0;1;99.000;3;0;1;0;0;0;0.000", string.Join(";", lines[8].Split(';').Take(24)));

            string summary = AppHost.TempFile("export.txt");
            AppHost.Run(FileIO.SaveArchiveInfoThread, summary, FileIO.saveArchiveInfoThreadClose);
            lines = File.ReadAllLines(summary);
            Assert.Equal("Имя файла:                   export.arc", lines[1]);
            Assert.Equal("Серийный номер регистратора: 7654321", lines[2]);
            Assert.Equal("Такт архива:                 1 с", lines[3]);
            Assert.Equal(new[] { "---- Канал 3", "Тип ПД:            ТС Pt100 W=1,3850 Ptb1 -50...+600 °C", "ВПИ:               100.000",
                "НПИ:               0.000", "Единицы измерения: °C", "Активные уставки:  №1 - 20.000, №2 - 40.000" }, lines.Skip(12).ToArray());
        }

        [Fact]
        public void UnwritablePathsGiveTheProgramsMessage()
        {
            AppHost.Chart(ArchiveFile.Write("export.arc", ArchiveFile.Packets(10)));
            string path = Path.Combine(AppHost.TempFile("missing-folder"), "export.csv");
            FileIO.exportArchiveCSVThreadExit.Reset();
            AppHost.Run(FileIO.ExportArchiveCSVThread, path, FileIO.exportArchiveCSVThreadClose);
            Assert.Equal(new[] { "Ошибка экспорта архива" }, AppHost.WaitMessages());
            AppHost.Run(FileIO.SaveArchiveInfoThread, path, FileIO.saveArchiveInfoThreadClose);
            Assert.Equal(new[] { "Ошибка сохранения сводки архива" }, AppHost.WaitMessages());
            Assert.False(File.Exists(path));
            Assert.Null(AppHost.OpenForm<Form3>()); // the wait screen closed before the message
        }
    }
}
