/*
 * Drives the user protocol element editor end to end. Elements are entered through Form7 into the
 * list that Form8 shows, then exported to a file and imported back. They are also drawn as a strip
 * by Print.UserProtocolElementSetting and placed on a printed page. Every check reads the shared
 * Main.applicationSettingStruct.UserProtocolElementList through the snapshot Elements takes under
 * the settings lock. A second test feeds in bad entries and damaged or missing files, and checks
 * both the messages shown and that the list keeps its earlier contents.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArchiveViewer;
using Xunit;

namespace ArchiveViewer.Tests
{
    public class ProtocolElementTests
    {
        /// <summary>
        /// Returns a copy, so assertions compare a fixed snapshot rather than the list the editor
        /// keeps changing.
        /// </summary>
        private static List<Print.UserProtocolElementStruct> Elements()
        {
            lock (Main.lockApplicationSetting)
            {
                return new List<Print.UserProtocolElementStruct>(Main.applicationSettingStruct.UserProtocolElementList);
            }
        }

        /// <summary>
        /// Clears the element list first, so list-box rows and counters depend only on what each
        /// test adds.
        /// </summary>
        private static void OpenEditor()
        {
            AppHost.Start();
            AppHost.OnUi(delegate
            {
                Main.applicationSettingStruct.UserProtocolElementList.Clear();
                new Form8(Elements()).Show();
            });
        }

        /// <summary>
        /// Adds an element through Form7 as the user fills it in; returns the messages it gave
        /// </summary>
        private static List<string> Add(int kind, string name, string text, params string[] numbers)
        {
            Form7 form7 = AppHost.OnUi(() => new Form7(Elements(), 0));
            AppHost.OnUi(delegate
            {
                form7.Show();
                // The kind is the combo box index: 0 is listed as Label, 1 is listed as TextBox
                // and counted by Form8 as a rectangle.
                form7.Controls.OfType<ComboBox>().First().SelectedIndex = kind;
                TextBox[] boxes = form7.Controls.OfType<TextBox>().ToArray(); // X, Y, width, height, name, text
                // numbers needs at least four entries: X, Y, width and height, in that order.
                for (int i = 0; i < 4; i++)
                {
                    boxes[i].Text = numbers[i];
                }
                boxes[4].Text = name;
                boxes[5].Text = text;
                // The OK click is queued with BeginInvoke so this OnUi call returns before the
                // handler runs; the handler may show a message.
                form7.BeginInvoke((Action)(() => form7.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick()));
            });
            List<string> messages = new List<string>();
            DateTime stop = DateTime.Now.AddSeconds(10);
            // Polls until a message is captured, Form7 is disposed or ten seconds pass; if no
            // message arrives in that time, the returned list is empty.
            while (messages.Count == 0 && AppHost.OnUi(() => !form7.IsDisposed) && DateTime.Now < stop)
            {
                messages.AddRange(AppHost.TakeMessages());
            }
            // Closes Form7 in case a refused entry left it open.
            AppHost.OnUi(() => form7.Close());
            return messages;
        }

        [Fact]
        public void ElementsAreAddedExportedImportedAndPrinted()
        {
            OpenEditor();
            Add(0, "Заголовок", "Протокол", "10", "5", "300", "15");
            Add(1, "Оператор", "Иванов", "10", "30", "200", "20");
            // Each row pads the kind to seven characters and right-aligns X, Y, width and height
            // in five characters each, with the name last; '|' separates the fields.
            Assert.Equal(new[] { "Label  |   10|    5|  300|   15|Заголовок", "TextBox|   10|   30|  200|   20|Оператор" },
                AppHost.OnUi(() => Form8.SelfRef.listBox1.Items.Cast<string>().ToArray()));
            // One label and one field were added, so each counter is 1.
            Assert.Equal(new[] { 1, 1 }, new[] { Form8.SelfRef.labelCount, Form8.SelfRef.rectangleCount });

            string path = AppHost.TempFile("elements.sch");
            AppHost.Run(FileIO.UserProtocolElementExportThread, new FileIO.UserProtocolElementExportStruct { FilePath = path, UList = Elements() },
                FileIO.userProtocolElementExportThreadClose);
            // Keeps the exported elements to compare with what the import brings back after the
            // list is cleared.
            List<Print.UserProtocolElementStruct> added = Elements();
            AppHost.Click(Form8.SelfRef, "Очистить");
            Assert.Empty(Elements());
            AppHost.Run(FileIO.UserProtocolElementImportThread, path, FileIO.userProtocolElementImportThreadClose);
            Assert.Equal(added, Elements());
            // The list box is filled after the import, so the test waits for both rows.
            AppHost.WaitFor(() => Form8.SelfRef.listBox1.Items.Count == 2, "the imported list");

            Bitmap strip;
            // With -1, no element is drawn in red; (110, 30) lies on the top edge of the second
            // element at (10, 30) with width 200 and height 20, and (110, 45) lies inside it.
            Print.UserProtocolElementSetting(Elements(), -1, 0, out strip);
            Assert.Equal(Color.Black.ToArgb(), strip.GetPixel(110, 30).ToArgb()); // the field's frame
            Assert.Equal(Color.White.ToArgb(), strip.GetPixel(110, 45).ToArgb());
            // With the arguments 1, 1, the element at index 1 gets a red frame one pixel above its
            // black one, and (500, 45), which lies outside both elements, is no longer white.
            Print.UserProtocolElementSetting(Elements(), 1, 1, out strip);
            Assert.Equal(Color.Red.ToArgb(), strip.GetPixel(110, 29).ToArgb()); // the selected one
            Assert.NotEqual(Color.White.ToArgb(), strip.GetPixel(500, 45).ToArgb()); // the grid

            // The 20-packet archive supplies the time range used for the page.
            AppHost.Chart(ArchiveFile.Write("elements.arc", ArchiveFile.Packets(20)));
            lock (Main.lockApplicationSetting)
            {
                // Element printing is switched on for this page only and switched off again below,
                // since the settings are shared.
                Main.applicationSettingStruct.UserProtocolElementEnabled = 1;
            }
            // No channel is chosen and the value lists are empty, so the pixel checked below
            // belongs to the element strip.
            Print.PrintArchiveStruct p = new Print.PrintArchiveStruct { viewXMin = Main.archiveStruct.DateTime[0], viewXMax = Main.archiveStruct.DateTime[19], viewYMax = 1,
                channelEnabled = new byte[24], channelNumber = new byte[] { 0, 2 }, setpointEnabled = new byte[24][], printRectangle = new Rectangle(354, 177, 1949, 3154) };
            var values = new[] { new List<Graph.ValuePointStruct>(), new List<Graph.ValuePointStruct>() };
            var setpoints = new List<Graph.SetpointPointStruct>[2];
            var flags = new List<Graph.FlagStruct>();
            Bitmap page;
            Assert.Equal(0, Print.PrintArchive(ref values, ref setpoints, ref flags, p, out page));
            // The strip is scaled to the print width: template x 110 lands at 354 + 110 × scale,
            // and the top edge at y 30 lands at 177 + 30 × scale, with the check made one pixel
            // lower.
            float scale = 1949f / Print.TEMPLATE_WIDTH;
            Assert.Equal(Color.Black.ToArgb(), page.GetPixel(354 + (int)(110 * scale), 177 + (int)(30 * scale) + 1).ToArgb()); // the field's frame, scaled
            lock (Main.lockApplicationSetting)
            {
                Main.applicationSettingStruct.UserProtocolElementEnabled = 0;
            }
            AppHost.OnUi(() => Form8.SelfRef.Close());
        }

        [Fact]
        public void WrongEntriesAndFilesAreRefused()
        {
            OpenEditor();
            // "x" is not an integer, so the entry is refused with the integer message and not the
            // bounds message.
            Assert.Equal(new[] { "Введите целые неотрицательные значения X, Y, ширины и высоты" }, Add(0, "a", "b", "x", "0", "1", "1"));
            // X 900 plus width 52 ends at 952, one past the 951 template width named in the
            // message.
            Assert.Equal(new[] { "Элемент выходит за границы шаблона (951 x 61)" }, Add(1, "a", "b", "900", "0", "52", "10"));
            // 4294967295 is the largest 32-bit unsigned value, so adding width 2 would wrap to 1
            // in unsigned arithmetic; the entry must still be refused as out of bounds.
            Assert.Equal(new[] { "Элемент выходит за границы шаблона (951 x 61)" }, Add(1, "a", "b", "4294967295", "0", "2", "10"));
            // None of the three refused entries reached the list.
            Assert.Empty(Elements());

            // One valid label gives the exported file that the cases below damage.
            Add(0, "Label", "текст", "10", "5", "30", "15");
            string path = AppHost.TempFile("wrong.sch");
            AppHost.Run(FileIO.UserProtocolElementExportThread, new FileIO.UserProtocolElementExportStruct { FilePath = path, UList = Elements() },
                FileIO.userProtocolElementExportThreadClose);
            // The damaged copies are built by editing the exported lines by index.
            string[] lines = File.ReadAllLines(path);
            string[][] wrongFiles = new[]
            {
                lines.Select((l, i) => i == 4 ? "14" : l).ToArray(),          // X changed: the CRC no longer matches
                lines.Take(5).Concat(lines.Skip(8)).ToArray(),                 // too few lines for one element
                lines.Select((l, i) => i == 1 ? "Lbbel" : l).ToArray(),        // an unknown kind with the same CRC
            };
            // Each damaged copy overwrites the same path before it is imported, and messages are
            // collected in order.
            List<string> messages = new List<string>();
            foreach (string[] wrong in wrongFiles)
            {
                File.WriteAllLines(path, wrong);
                AppHost.Run(FileIO.UserProtocolElementImportThread, path, FileIO.userProtocolElementImportThreadClose);
                messages.AddRange(AppHost.WaitMessages());
            }
            // A path that does not exist must give the read-error message.
            AppHost.Run(FileIO.UserProtocolElementImportThread, path + ".missing", FileIO.userProtocolElementImportThreadClose);
            messages.AddRange(AppHost.WaitMessages());
            Assert.Equal(new[] { "Нарушение структуры файла", "Нарушение структуры файла", "Обнаружено некорректное содержимое файла", "Ошибка чтения файла" }, messages);
            // The failed imports leave the label added earlier in place.
            Assert.Single(Elements());
            AppHost.OnUi(() => Form8.SelfRef.Close());
        }
    }
}
