/*
 * Draws the archive printout page and the user header template. PrintArchive renders a whole page
 * into a 300-dpi bitmap in order: optional header elements scaled from the template size, archive
 * details, a 10x10 grid chart with time and value labels, start/stop flag lines, channel curves
 * with setpoint lines, and a three-column legend. PrintPageEvent stretches printBitmap over one
 * printed page under lockPrint. UserProtocolElementSetting draws the same header at scale 1 with
 * an optional grid for the editing dialogs. Both drawings go through DrawUserElements, so the
 * preview and the printed header match.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Globalization;

namespace ArchiveViewer
{
    /// <summary>
    /// Класс печати архива (протокол) и пользовательских элементов протокола
    /// </summary>
    public static class Print
    {
        #region Вложенные типы

        /// <summary>
        /// Тип пользовательского элемента протокола
        /// </summary>
        public enum ElementType
        {
            Label,
            /// <summary>
            /// A Rectangle draws a frame with the text wrapped inside it; a Label draws only the
            /// text, at its top-left corner.
            /// </summary>
            Rectangle
        }

        /// <summary>
        /// Масштаб печати: 0 - весь архив, 1 - текущий
        /// </summary>
        public enum ScalePrint : byte
        {
            Single = 0,
            Double = 1
        }

        /// <summary>
        /// Ориентация страницы
        /// </summary>
        public enum PageOrientationPrint : byte
        {
            Portrait = 0,
            Landscape = 1
        }

        /// <summary>
        /// Сетка помощи в позиционировании шаблона протокола
        /// </summary>
        public enum ProtocolTemplate : byte
        {
            Invisible = 0,
            Visible = 1
        }

        /// <summary>
        /// Пользовательский элемент протокола
        /// </summary>
        public struct UserProtocolElementStruct
        {
            public ElementType ElementType;
            public string ElementName;
            public string Text;
            public uint X;
            public uint Y;
            public uint Width;
            public uint Height;
        }

        /// <summary>
        /// Параметры печати архива
        /// </summary>
        public struct PrintArchiveStruct
        {
            public DateTime xMin, xMax;
            public DateTime viewXMin, viewXMax;
            /// <summary>
            /// These are fractions of the axis range and are converted to units with
            /// axisMinValue/axisMaxValue; for example, 0 and 1 show the whole axis.
            /// </summary>
            public float viewYMin, viewYMax;
            /// <summary>
            /// channelEnabled is indexed by channel number, and channelNumber by the series
            /// position.
            /// </summary>
            public byte[] channelEnabled, channelNumber;
            /// <summary>
            /// Indexed as [channel number][setpoint 0..3]; a value of 1 means the setpoint is
            /// drawn.
            /// </summary>
            public byte[][] setpointEnabled;
            public byte orientationMode;
            /// <summary>
            /// X is the left margin, Y each of the other margins, and Width/Height the drawable
            /// area in page pixels.
            /// </summary>
            public Rectangle printRectangle;
            public string yTitle;
            public float axisMaxValue, axisMinValue;
        }

        #endregion

        #region Константы

        /// <summary>
        /// Разрешение страницы, точек на дюйм
        /// </summary>
        private const int PAGE_DPI = 300;

        /// <summary>
        /// Размер шаблона пользовательских элементов (pictureBox1 в Form8), пикс
        /// </summary>
        public const int TEMPLATE_WIDTH = 951;
        /// <summary>
        /// Also bounds the element checks and the preview bitmap size in Form7.
        /// </summary>
        public const int TEMPLATE_HEIGHT = 61;

        #endregion

        #region Данные печати

        /// <summary>
        /// Serializes PrintPageEvent's use of printBitmap with other code that takes the same lock.
        /// </summary>
        public static object lockPrint = new object();
        public static byte[] channelEnabled;
        public static byte[][] setpointEnabled;
        public static byte[] channelNumber;
        public static int setpointPrintCount;
        public static Rectangle printRectangle;
        public static Bitmap printBitmap;
        public static PrinterSettings printerSettings = new PrinterSettings();

        #endregion

        /// <summary>
        /// Список установленных принтеров
        /// </summary>
        /// <returns>0 - список получен, 1 - ошибка</returns>
        public static int GetPrinterList(out string[] printerName)
        {
            List<string> names = new List<string>();
            try
            {
                foreach (string name in PrinterSettings.InstalledPrinters)
                {
                    names.Add(name);
                }
            }
            catch
            {
                // Any exception during enumeration gives an empty array and code 1.
                printerName = new string[0];
                return 1;
            }
            printerName = names.ToArray();
            return 0;
        }

        /// <summary>
        /// Вывод подготовленной страницы протокола на принтер (Form6.printDocument1)
        /// </summary>
        public static void PrintPageEvent(object sender, PrintPageEventArgs e)
        {
            lock (lockPrint)
            {
                // The bitmap already holds the whole page including the margins, so it is
                // stretched over PageBounds rather than MarginBounds.
                e.Graphics.DrawImage(printBitmap, e.PageBounds);
            }
            e.HasMorePages = false;
        }

        /// <summary>
        /// Рисование страницы протокола
        /// </summary>
        /// <returns>0 - страница нарисована, 1 - не удалось создать рисунок страницы</returns>
        public static byte PrintArchive(ref List<Graph.ValuePointStruct>[] valuePointSeries, ref List<Graph.SetpointPointStruct>[] setpointPointSeries,
            ref List<Graph.FlagStruct> flagSeries, PrintArchiveStruct pStruct, out Bitmap bitmap)
        {
            Main.ApplicationSettingStruct appSetting;
            // The settings are read once so that the whole page uses one consistent set.
            lock (Main.lockApplicationSetting)
            {
                appSetting = Main.applicationSettingStruct;
            }
            Rectangle area = pStruct.printRectangle;
            Graphics g;
            try
            {
                // страница A4 целиком, поля: слева area.X, остальные area.Y
                bitmap = new Bitmap(area.X + area.Width + area.Y, area.Y * 2 + area.Height);
                // At 300 dpi a point size converts to pixels as size*300/72, so the 9 pt font is
                // 37.5 px and the 12 pt font 50 px.
                bitmap.SetResolution(PAGE_DPI, PAGE_DPI);
                g = Graphics.FromImage(bitmap);
            }
            catch
            {
                // Bitmap creation fails, for example, on a zero or negative size; the caller then
                // receives null and code 1.
                bitmap = null;
                return 1;
            }
            byte monochrome = appSetting.MonochromeModeEnabled;
            Font font = new Font(FontFamily.GenericSansSerif, 9f * PAGE_DPI / 72, GraphicsUnit.Pixel);
            Font titleFont = new Font(FontFamily.GenericSansSerif, 12f * PAGE_DPI / 72, FontStyle.Bold, GraphicsUnit.Pixel);
            Brush black = Brushes.Black;
            g.Clear(Color.White);
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Пользовательские элементы протокола в шапке страницы
            int top = area.Y;
            if (appSetting.UserProtocolElementEnabled == 1)
            {
                // The header is scaled to fill the area width: for a width of 2000, scale ≈ 2.103,
                // and the header takes about 128 px plus a 20 px gap.
                float scale = (float)area.Width / TEMPLATE_WIDTH;
                DrawUserElements(g, appSetting.UserProtocolElementList, -1, scale, area.X, top);
                top += (int)(TEMPLATE_HEIGHT * scale) + 20;
            }

            // Реквизиты архива
            int lineHeight = (int)g.MeasureString("Ag", font).Height;
            g.DrawString("Протокол архива регистратора", titleFont, black, area.X, top);
            top += (int)g.MeasureString("Ag", titleFont).Height + 10;
            string[] info = new string[]
            {
                "Файл архива: " + Main.archiveStruct.FileName,
                "Серийный номер регистратора: " + Main.archiveStruct.SerialNumber.ToString("0000000", CultureInfo.InvariantCulture) +
                    "    Такт архива: " + Main.archiveStruct.Interval.ToString(CultureInfo.InvariantCulture) + " с",
                "Период: " + pStruct.viewXMin.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) + " - " +
                    pStruct.viewXMax.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture)
            };
            for (int i = 0; i < info.Length; i++)
            {
                g.DrawString(info[i], font, black, area.X, top);
                top += lineHeight;
            }
            top += 20;

            // Каналы, выводимые на печать
            List<int> printChannels = new List<int>();
            // c indexes both valuePointSeries and channelNumber, so the loop is bounded by both
            // lengths.
            for (int c = 0; c < pStruct.channelNumber.Length && c < valuePointSeries.Length; c++)
            {
                if (pStruct.channelEnabled[pStruct.channelNumber[c]] == 1)
                {
                    printChannels.Add(c);
                }
            }

            // Область графика и легенда под ним
            int legendHeight = lineHeight * ((printChannels.Count + 2) / 3) + 20;
            // The 230 px left offset leaves room for the value labels and the rotated title. The
            // height leaves room for the legend, the two-line date labels and a 60 px gap.
            Rectangle chart = new Rectangle(area.X + 230, top, area.Width - 250, area.Y + area.Height - top - legendHeight - 2 * lineHeight - 60);
            Pen axisPen = new Pen(Color.Black, 3);
            Pen gridPen = new Pen(Color.LightGray, 1);
            // seconds and yRange are the denominators that map time and value onto the chart
            // pixels.
            double seconds = (pStruct.viewXMax - pStruct.viewXMin).TotalSeconds;
            float yRange = pStruct.viewYMax - pStruct.viewYMin;
            for (int i = 0; i <= 10; i++)
            {
                // Multiplying before dividing keeps the integer grid positions exact to the pixel.
                int x = chart.X + chart.Width * i / 10;
                int y = chart.Bottom - chart.Height * i / 10;
                g.DrawLine(gridPen, x, chart.Y, x, chart.Bottom);
                g.DrawLine(gridPen, chart.X, y, chart.Right, y);
                // Dates are printed on every second grid line, giving six two-line labels, so that
                // they do not overlap.
                if (i % 2 == 0)
                {
                    string date = pStruct.viewXMin.AddSeconds(seconds / 10 * i).ToString("dd.MM.yy\nHH:mm:ss", CultureInfo.InvariantCulture);
                    g.DrawString(date, font, black, x - g.MeasureString(date, font).Width / 2, chart.Bottom + 8);
                }
                // Converts a grid fraction to units: with a view of 0..1 and an axis of 0..100, i
                // = 5 gives (0 + 0.1*5)*100 + 0 = 50.
                double value = (pStruct.viewYMin + yRange / 10 * i) * (pStruct.axisMaxValue - pStruct.axisMinValue) + pStruct.axisMinValue;
                string valueText = value.ToString("F3", CultureInfo.InvariantCulture);
                SizeF valueSize = g.MeasureString(valueText, font);
                g.DrawString(valueText, font, black, chart.X - valueSize.Width - 8, y - valueSize.Height / 2);
            }
            g.DrawRectangle(axisPen, chart);
            g.DrawString("Дата/Время", font, black, chart.X + chart.Width / 2 - g.MeasureString("Дата/Время", font).Width / 2, chart.Bottom + 8 + 2 * lineHeight);
            GraphicsState state = g.Save();
            SizeF yTitleSize = g.MeasureString(pStruct.yTitle, font);
            // After the -90° rotation the text runs upward from the origin, so half its width is
            // added below the chart centre to centre it vertically.
            g.TranslateTransform(area.X, chart.Y + chart.Height / 2 + yTitleSize.Width / 2);
            g.RotateTransform(-90);
            g.DrawString(pStruct.yTitle, font, black, 0, 0);
            g.Restore(state);

            // The clip keeps flags, curves and setpoints outside the visible window inside the
            // chart frame.
            g.SetClip(chart);
            // Флаги СТАРТ/ОСТАНОВ
            if (appSetting.FlagPrintEnabled == 1 && flagSeries != null)
            {
                for (int i = 0; i < flagSeries.Count; i++)
                {
                    // Only codes 1..4 have a colour, taken from Graph.flagColor[Code - 1].
                    if (flagSeries[i].Code < 1 || flagSeries[i].Code > 4)
                    {
                        continue;
                    }
                    Pen flagPen = new Pen(monochrome == 1 ? Color.Black : Graph.flagColor[flagSeries[i].Code - 1], 3);
                    flagPen.DashStyle = DashStyle.Dot;
                    float x = (float)(chart.X + chart.Width * (flagSeries[i].DateTime - pStruct.viewXMin).TotalSeconds / seconds);
                    g.DrawLine(flagPen, x, chart.Y, x, chart.Bottom);
                    flagPen.Dispose();
                }
            }

            // Каналы и их уставки
            for (int k = 0; k < printChannels.Count; k++)
            {
                int c = printChannels[k];
                byte number = pStruct.channelNumber[c];
                Pen pen = ChannelPen(appSetting, number, k, monochrome);
                List<PointF> line = new List<PointF>();
                foreach (Graph.ValuePointStruct point in valuePointSeries[c])
                {
                    // An empty point breaks the curve: the collected points are drawn and the list
                    // is cleared, so data gaps are not bridged.
                    if (point.EmptyFlag != 0)
                    {
                        DrawLine(g, pen, line);
                        continue;
                    }
                    line.Add(new PointF((float)(chart.X + chart.Width * (point.DateTime - pStruct.viewXMin).TotalSeconds / seconds),
                        chart.Y + chart.Height * (pStruct.viewYMax - point.Value) / yRange));
                }
                // Draws the last segment collected after the final empty point.
                DrawLine(g, pen, line);

                // ChannelStructs is indexed by series position, while setpointEnabled and the pen
                // use the channel number.
                Main.ChannelStruct channel = Main.archiveStruct.ChannelStructs[c];
                for (int s = 0; s < 4; s++)
                {
                    if (pStruct.setpointEnabled[number][s] != 1)
                    {
                        continue;
                    }
                    // The setpoint is first turned into a fraction of the channel Min..Max range
                    // (Min 0, Max 200, limit 150 gives 0.75) and then mapped like the curve
                    // values.
                    float y = chart.Y + chart.Height * (pStruct.viewYMax - (channel.SetpointLimits[s] - channel.Min) / (channel.Max - channel.Min)) / yRange;
                    Pen setpointPen = new Pen(pen.Color, 2);
                    setpointPen.DashStyle = DashStyle.DashDotDot;
                    g.DrawLine(setpointPen, chart.X, y, chart.Right, y);
                    g.DrawString("У" + (s + 1).ToString(CultureInfo.InvariantCulture), font, black, chart.Right - 80, y - lineHeight);
                    setpointPen.Dispose();
                }
                pen.Dispose();
            }
            g.ResetClip();

            // Легенда: канал, цвет/штрих, единицы измерения
            int legendTop = area.Y + area.Height - legendHeight;
            int columnWidth = area.Width / 3;
            for (int k = 0; k < printChannels.Count; k++)
            {
                int c = printChannels[k];
                // Column k % 3, row k / 3: for example, k = 4 goes to column 1, row 1.
                int x = area.X + columnWidth * (k % 3);
                int y = legendTop + lineHeight * (k / 3);
                // The arguments match the curve call, so each legend sample has its curve's colour
                // or dash pattern.
                Pen pen = ChannelPen(appSetting, pStruct.channelNumber[c], k, monochrome);
                g.DrawLine(pen, x, y + lineHeight / 2, x + 150, y + lineHeight / 2);
                g.DrawString("Канал " + (pStruct.channelNumber[c] + 1).ToString(CultureInfo.InvariantCulture) + ", " +
                    Main.archiveStruct.ChannelStructs[c].ValueName, font, black, x + 170, y);
                pen.Dispose();
            }

            axisPen.Dispose();
            gridPen.Dispose();
            font.Dispose();
            titleFont.Dispose();
            g.Dispose();
            return 0;
        }

        /// <summary>
        /// Перо канала: его цвет или, в режиме Ч/Б печати, чёрный со своим штрихом
        /// </summary>
        private static Pen ChannelPen(Main.ApplicationSettingStruct appSetting, byte channelNumber, int printIndex, byte monochrome)
        {
            if (monochrome != 1)
            {
                // In colour mode the pen takes the channel's colour from the settings, indexed by
                // channel number.
                return new Pen(appSetting.ChannelColor[channelNumber], 4);
            }
            Pen pen = new Pen(Color.Black, 4);
            // In black-and-white mode the first printed channel is solid. Later ones get longer
            // dashes: k = 1 gives {2, 2} and k = 2 gives {3, 2}, in multiples of the pen width.
            if (printIndex > 0)
            {
                pen.DashPattern = new float[] { printIndex + 1, 2 };
            }
            return pen;
        }

        private static void DrawLine(Graphics g, Pen pen, List<PointF> line)
        {
            // DrawLines needs at least two points, so a lone point is skipped. The list is cleared
            // either way so the next segment starts empty.
            if (line.Count > 1)
            {
                g.DrawLines(pen, line.ToArray());
            }
            line.Clear();
        }

        /// <summary>
        /// Рисование пользовательских элементов протокола
        /// </summary>
        /// <param name="selectedIndex">Выделяемый элемент, -1 - нет</param>
        /// <param name="scale">Масштаб относительно шаблона</param>
        private static void DrawUserElements(Graphics g, List<UserProtocolElementStruct> uList, int selectedIndex, float scale, float left, float top)
        {
            // The font size and pen widths scale with the header, so the printed header keeps the
            // template proportions; at scale 1 the font is 11 px.
            Font font = new Font(FontFamily.GenericSansSerif, 11f * scale, GraphicsUnit.Pixel);
            Pen framePen = new Pen(Color.Black, scale);
            Pen selectedPen = new Pen(Color.Red, 2 * scale);
            for (int i = 0; i < uList.Count; i++)
            {
                RectangleF r = new RectangleF(left + uList[i].X * scale, top + uList[i].Y * scale, uList[i].Width * scale, uList[i].Height * scale);
                if (uList[i].ElementType == ElementType.Rectangle)
                {
                    g.DrawRectangle(framePen, r.X, r.Y, r.Width, r.Height);
                    // The text is inset by one scaled pixel and wrapped inside the frame.
                    g.DrawString(uList[i].Text, font, Brushes.Black, new RectangleF(r.X + scale, r.Y + scale, r.Width, r.Height));
                }
                else
                {
                    g.DrawString(uList[i].Text, font, Brushes.Black, r.X, r.Y);
                }
                if (i == selectedIndex)
                {
                    // The outline extends one scaled unit past each side and is at least 4 units
                    // in size, so zero-size elements remain visible.
                    g.DrawRectangle(selectedPen, r.X - scale, r.Y - scale, Math.Max(r.Width, 4 * scale) + 2 * scale, Math.Max(r.Height, 4 * scale) + 2 * scale);
                }
            }
            font.Dispose();
            framePen.Dispose();
            selectedPen.Dispose();
        }

        /// <summary>
        /// Рисование шаблона пользовательских элементов протокола (pictureBox1 в Form8, Form7)
        /// </summary>
        /// <param name="selectedIndex">Выделяемый элемент, -1 - нет</param>
        /// <param name="positionHelp">1 - сетка помощи в позиционировании</param>
        public static void UserProtocolElementSetting(List<UserProtocolElementStruct> uList, int selectedIndex, byte positionHelp, out Bitmap bitmap)
        {
            // The caller receives and owns this bitmap; Form7 disposes the previous one.
            bitmap = new Bitmap(TEMPLATE_WIDTH, TEMPLATE_HEIGHT);
            Graphics g = Graphics.FromImage(bitmap);
            g.Clear(Color.White);
            if (positionHelp == (byte)ProtocolTemplate.Visible)
            {
                Pen gridPen = new Pen(Color.Gainsboro, 1);
                Font scaleFont = new Font(FontFamily.GenericSansSerif, 6f, GraphicsUnit.Pixel);
                // Vertical lines fall every 10 px; every 50 px the line is darker and labelled
                // with its x.
                for (int x = 0; x < TEMPLATE_WIDTH; x += 10)
                {
                    g.DrawLine(x % 50 == 0 ? Pens.DarkGray : gridPen, x, 0, x, TEMPLATE_HEIGHT);
                    if (x % 50 == 0)
                    {
                        g.DrawString(x.ToString(CultureInfo.InvariantCulture), scaleFont, Brushes.Gray, x + 1, 0);
                    }
                }
                for (int y = 0; y < TEMPLATE_HEIGHT; y += 10)
                {
                    g.DrawLine(y % 50 == 0 ? Pens.DarkGray : gridPen, 0, y, TEMPLATE_WIDTH, y);
                    // Each horizontal line is labelled, since the 61 px height has only seven of
                    // them (0..60).
                    g.DrawString(y.ToString(CultureInfo.InvariantCulture), scaleFont, Brushes.Gray, 0, y + 1);
                }
                gridPen.Dispose();
                scaleFont.Dispose();
            }
            // Scale 1 at the origin makes the template pixels equal the element coordinates that
            // Form7 checks.
            DrawUserElements(g, uList, selectedIndex, 1f, 0, 0);
            g.Dispose();
        }
    }
}
