/*
 * Checks that application settings survive a write and a read through FileIO. It also checks that
 * a damaged, unreadable or missing settings file is reported and replaced by defaults. Writes and
 * reads are called directly on the test thread, and each result is copied from
 * Main.applicationSettingStruct under the settings lock, with messages collected through AppHost.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ArchiveViewer;
using Xunit;

namespace ArchiveViewer.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so AppHost.Start runs before every test.
        /// </summary>
        public SettingsTests()
        {
            AppHost.Start();
        }

        /// <summary>
        /// Runs the read on the test thread, then copies the struct under the lock; the copy still
        /// shares its arrays and lists with the live settings.
        /// </summary>
        private static Main.ApplicationSettingStruct ReadBack()
        {
            FileIO.ReadApplicationSettingThread();
            lock (Main.lockApplicationSetting)
            {
                return Main.applicationSettingStruct;
            }
        }

        [Fact]
        public void SettingsAreWrittenAndReadBack()
        {
            Main.ApplicationSettingStruct setting;
            lock (Main.lockApplicationSetting)
            {
                setting = Main.applicationSettingStruct;
            }
            setting.FormWidth = 900;
            setting.MainFormLocationX = 37;
            setting.PreviewFormLocationY = 41;
            setting.PreviewPrintFormLocationX = 43;
            setting.CursorMode = 2;
            setting.FindEvent = 5;
            // Cloned so that changing colour 23 alters only the copy being written, not the live
            // settings array.
            setting.ChannelColor = (Color[])setting.ChannelColor.Clone();
            setting.ChannelColor[23] = Color.FromArgb(1, 2, 3);
            setting.UserProtocolElementList = new List<Print.UserProtocolElementStruct> {
                new Print.UserProtocolElementStruct { ElementType = Print.ElementType.Rectangle, ElementName = "Поле", Text = "текст", X = 1, Y = 2, Width = 30, Height = 40 } };
            // Written synchronously, so the file exists before ReadBack.
            FileIO.WriteApplicationSettingThread(setting);

            Main.ApplicationSettingStruct read = ReadBack();
            // A successful read leaves no message.
            Assert.Empty(AppHost.TakeMessages());
            Assert.Equal(900, read.FormWidth);
            Assert.Equal(37, read.MainFormLocationX);
            Assert.Equal(41, read.PreviewFormLocationY);
            Assert.Equal(43, read.PreviewPrintFormLocationX);
            Assert.Equal(2, read.CursorMode);
            Assert.Equal(5, read.FindEvent);
            Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), read.ChannelColor[23].ToArgb());
            // Assert.Equal compares the two lists element by element.
            Assert.Equal(setting.UserProtocolElementList, read.UserProtocolElementList);
        }

        [Fact]
        public void DamagedSettingsFallBackToDefaults()
        {
            Main.ApplicationSettingStruct setting;
            lock (Main.lockApplicationSetting)
            {
                setting = Main.applicationSettingStruct;
            }
            setting.PreviewPrintFormLocationX = 43;
            setting.FindType = 0;
            setting.UserProtocolElementList = new List<Print.UserProtocolElementStruct>();
            FileIO.WriteApplicationSettingThread(setting);
            string[] lines = File.ReadAllLines(AppHost.SettingsPath);
            lines[60] = ((char)(lines[60][0] ^ 3)).ToString(); // an invalid find type, late in the file, that leaves the CRC as it was
            File.WriteAllLines(AppHost.SettingsPath, lines);
            // The 43 written is not returned once the bad value is found.
            Assert.Equal(0, ReadBack().PreviewPrintFormLocationX);
            Assert.Contains("некорректное значение", AppHost.WaitMessages()[0]);

            // Text that is not a settings file gives the structure message and the defaults, among
            // them form width 1021 and channel 0 colour (148, 0, 211).
            File.WriteAllText(AppHost.SettingsPath, "garbage");
            Main.ApplicationSettingStruct read = ReadBack();
            Assert.Contains("нарушение структуры", AppHost.WaitMessages()[0]);
            Assert.Equal(1021, read.FormWidth);
            Assert.Equal(Color.FromArgb(148, 0, 211).ToArgb(), read.ChannelColor[0].ToArgb());

            // A missing file is reported as a read error.
            File.Delete(AppHost.SettingsPath);
            ReadBack();
            Assert.Contains("Ошибка чтения файла настроек", AppHost.WaitMessages()[0]);
            ReadBack();
            Assert.Empty(AppHost.TakeMessages()); // the defaults were written
        }
    }
}
