/*
 * Checks the printed archive page in two ways. One way goes through the UI: it clicks the print
 * button, confirms the settings dialog and reads the bitmap behind the print preview. The other
 * builds the print request in Page and calls Print.PrintArchive directly. Both paths take channel
 * colours and monochrome mode from the shared Main.applicationSettingStruct under
 * Main.lockApplicationSetting, so SetMonochrome must run before a page is drawn. The second test
 * switches colour mode back on at its end.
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
    public class PrintTests
    {
        /// <summary>
        /// Reads under the settings lock because the struct is shared with the application; the
        /// argument is the zero-based channel slot.
        /// </summary>
        private static Color ChannelColor(int number)
        {
            lock (Main.lockApplicationSetting)
            {
                return Main.applicationSettingStruct.ChannelColor[number];
            }
        }

        /// <summary>
        /// Samples every second column and row, so it looks at about a quarter of the pixels, and
        /// thresholds such as "&gt; 100" count sampled pixels only.
        /// </summary>
        private static int Count(Bitmap bitmap, Func<Color, bool> match)
        {
            int count = 0;
            for (int x = 0; x < bitmap.Width; x += 2)
            {
                for (int y = 0; y < bitmap.Height; y += 2)
                {
                    if (match(bitmap.GetPixel(x, y)))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Compares packed ARGB values, because Color equality also weighs whether a colour is
        /// named, so Color.White would not equal a white pixel read back from a bitmap.
        /// </summary>
        private static bool Same(Color a, Color b)
        {
            return a.ToArgb() == b.ToArgb();
        }

        private static void SetMonochrome(byte monochrome)
        {
            lock (Main.lockApplicationSetting)
            {
                Main.applicationSettingStruct.MonochromeModeEnabled = monochrome;
                // Also turns the user protocol elements off, so no element strip is added to these
                // pages.
                Main.applicationSettingStruct.UserProtocolElementEnabled = 0;
            }
        }

        /// <summary>
        /// The page for the chosen channel numbers, drawn by Print.PrintArchive as Main's print branch calls it
        /// </summary>
        private static Bitmap Page(byte orientation, params byte[] channels)
        {
            Print.PrintArchiveStruct p = new Print.PrintArchiveStruct();
            p.xMin = p.viewXMin = Main.archiveStruct.DateTime[0];
            p.xMax = p.viewXMax = Main.archiveStruct.DateTime[Main.archiveStruct.DateTime.Length - 1];
            p.viewYMax = 1;
            // Every channel starts off and only the slots passed in channels are set to 1; each
            // channel gets the same setpoint flags.
            p.channelEnabled = new byte[24];
            p.setpointEnabled = Enumerable.Range(0, 24).Select(i => new byte[] { 1, 0, 0, 0 }).ToArray();
            foreach (byte channel in channels)
            {
                p.channelEnabled[channel] = 1;
            }
            p.channelNumber = Main.archiveStruct.ChannelStructs.Select(c => c.ChannelNumber).ToArray();
            p.orientationMode = orientation;
            // Portrait ends at x 2303 and y 3331, landscape at x 3331 and y 2303, so both
            // rectangles stay inside the page sizes asserted in the tests.
            p.printRectangle = orientation == 0 ? new Rectangle(354, 177, 1949, 3154) : new Rectangle(354, 177, 2977, 2126);
            byte normalization;
            // Fills the axis title and limits from the chosen channels before drawing.
            Main.CheckChannelParametrs(p.channelEnabled, out normalization, out p.yTitle, out p.axisMaxValue, out p.axisMinValue);
            int start, stop;
            List<Graph.ValuePointStruct>[] values;
            List<Graph.SetpointPointStruct>[] setpoints;
            List<Graph.FlagStruct> flags;
            Main.Proccessing(p.xMin, p.xMax, 0, 1, out start, out stop, out values, out setpoints, out flags);
            Bitmap bitmap;
            // Any result other than 0 fails the test before the bitmap is used.
            Assert.Equal(0, Print.PrintArchive(ref values, ref setpoints, ref flags, p, out bitmap));
            return bitmap;
        }

        [Fact]
        public void ChosenChannelsArePrintedOnThePage()
        {
            AppHost.Chart(ArchiveFile.Write("print.arc", ArchiveFile.Packets(300)));
            SetMonochrome(0);
            // BeginInvoke only queues the click, so OnUi returns before the button's handler runs
            // and the test thread is free to wait for the settings dialog.
            AppHost.OnUi(() => Form1.SelfRef.BeginInvoke((Action)(() => Form1.SelfRef.toolStripButton3.PerformClick())));
            AppHost.WaitFor(() => Form6.SelfRef != null && Form6.SelfRef.Visible, "the print settings");
            AppHost.Click(Form6.SelfRef, "Печать");
            AppHost.WaitFor(() => AppHost.OpenForm<Form10>() != null, "the print preview");

            // Read only after the preview has opened, so the page has been drawn.
            Bitmap page = Print.printBitmap;
            Assert.Equal(new Size(2480, 3508), page.Size);
            Assert.True(Count(page, c => Same(c, ChannelColor(0))) > 100);
            Assert.True(Count(page, c => Same(c, ChannelColor(2))) > 100);
            // (100, 100) lies left of and above the print area starting at (354, 177), and (2400,
            // 3400) lies past its right edge 2303 and bottom 3331, so both are margin and must
            // stay white.
            Assert.True(Same(Color.White, page.GetPixel(100, 100)));
            Assert.True(Same(Color.White, page.GetPixel(2400, 3400)));
            AppHost.OnUi(() => AppHost.OpenForm<Form10>().Close());
            AppHost.OnUi(() => Form6.SelfRef.Close());
        }

        [Fact]
        public void PageFollowsTheChoicesOfTheSettings()
        {
            AppHost.Chart(ArchiveFile.Write("print.arc", ArchiveFile.Packets(300)));
            SetMonochrome(0);
            // The first argument is the orientation: landscape with channel 2 alone, so the page
            // size is the portrait size with width and height swapped.
            Bitmap page = Page(1, 2);
            Assert.Equal(new Size(3508, 2480), page.Size);
            Assert.Equal(0, Count(page, c => Same(c, ChannelColor(0)))); // channel 1 not chosen
            Assert.True(Count(page, c => Same(c, ChannelColor(2))) > 100);

            SetMonochrome(1);
            page = Page(0, 0, 2);
            // A pixel counts as coloured when its R-G or G-B difference exceeds 8; for example
            // (148, 0, 211) gives 148 and would fail, while (90, 90, 90) gives 0.
            Assert.Equal(0, Count(page, c => Math.Max(Math.Abs(c.R - c.G), Math.Abs(c.G - c.B)) > 8)); // no colour at all
            // Dark pixels must still be plentiful, so the curves are drawn without colour rather
            // than left out.
            Assert.True(Count(page, c => c.R < 60) > 1000);
            // Switches colour mode back on, since later tests read the same shared settings.
            SetMonochrome(0);
        }
    }
}
