/*
 * Reads and writes the program's own text files and the binary recorder archive. Each long job
 * runs as a thread body that other code starts with a path or a settings object. Settings and
 * exported protocol elements are text files with one value per line, ending in an XOR checksum
 * line from GetCRC. Their readers reject a file whose layout or checksum does not match before
 * parsing any value. ReadArchiveThread scans the archive bytes twice: first to count packets, pick
 * the channel count and collect error lines, then to fill the static Main.archiveStruct from
 * arrays sized by those counts. The CSV export and the text summary later read that same archive,
 * and the threads signal start and end through the ManualResetEvent fields at the bottom.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Text;
using System.Drawing;

namespace ArchiveViewer
{
    /// <summary>
    /// Класс работы с файлами программы
    /// </summary>
    public static class FileIO
    {
        #region Вложенные структуры

        /// <summary>
        /// Carries the target path and the element list together, so both fit through the single
        /// object argument of UserProtocolElementExportThread; UserProtocolElementExport writes
        /// UList to FilePath.
        /// </summary>
        public struct UserProtocolElementExportStruct
        {
            /// <summary>
            /// Полное имя файла
            /// </summary>
            public string FilePath;
            /// <summary>
            /// Список элементов протокола
            /// </summary>
            public List<Print.UserProtocolElementStruct> UList;
        }

        #endregion

        #region Константы

        /// <summary>
        /// Максимальное число ошибок при разборке архива
        /// </summary>
        private const int MAX_ERROR_COUNT = 50;

        #endregion

        #region Закрытые методы

        /// <summary>
        /// Возвращает контрольную сумму
        /// </summary>
        /// <param name="data">Массив строк, в последней строке массива, контрольная сумма не вычисляется</param>
        /// <returns>Значение контрольной суммы</returns>
        private static int GetCRC(string[] data)
        {
            // XOR-folds every UTF-16 character of every line except the last into crc. The last
            // slot is skipped because it holds, or is about to hold, the checksum itself, so
            // writers can call this while that slot is still null.
            int crc = 0;
            // The bound data.Length - 1 skips the final array element; with a single-element array
            // nothing is folded and the result is 0.
            for (int i = 0; i < (data.Length - 1); i++)
            {
                for (int j = 0; j < data[i].Length; j++)
                {
                    // Example: lines "AB" and "C" followed by a checksum line give 65 ^ 66 = 3,
                    // then 3 ^ 67 = 64.
                    crc ^= data[i][j];
                }
            }
            // The shift drops the two low bits, so the example's 64 becomes 16; since each char is
            // at most 0xFFFF, the result stays within 0..16383 and is never negative.
            crc = crc >> 2;
            return crc;
        }

        /// <summary>
        /// Конвертация цвета в строку
        /// </summary>
        /// <param name="color">Цвет</param>
        private static string ColorToString(Color color)
        {
            // Each component becomes exactly three digits with alpha first, so every color is a
            // fixed 12-character string; e.g. Color.FromArgb(148, 0, 211) is opaque and gives
            // "255148000211", which StringToColor reads back by position.
            return (color.A.ToString("000", CultureInfo.InvariantCulture) +
                color.R.ToString("000", CultureInfo.InvariantCulture) +
                color.G.ToString("000", CultureInfo.InvariantCulture) +
                color.B.ToString("000", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Конвертация строки в цвет
        /// </summary>
        /// <param name="data">Строка с цветом</param>
        private static bool StringToColor(string data, out Color color)
        {
            // All four components must parse before any Color is built; a failure at any slice
            // returns false at once.
            byte a, r, g, b;
            string sBuf = string.Empty;
            // color stays a default Color on every false return, so callers must check the return
            // value rather than the out value.
            color = new Color();
            // Each length check guards the next fixed 3-character slice: a string shorter than 12
            // characters fails at the first slice it lacks, and characters after the twelfth are
            // ignored.
            if (data.Length >= 3)
            {
                for (byte i = 0; i < 3; i++)
                {
                    // Characters 0..2 hold alpha.
                    sBuf += data[i];
                }
                try
                {
                    // Byte.Parse throws for non-digits or values above 255, e.g. "300", and the
                    // catch turns that into a false return instead of an exception.
                    a = Byte.Parse(sBuf, CultureInfo.InvariantCulture);
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            if (data.Length >= 6)
            {
                sBuf = string.Empty;
                for (byte i = 0; i < 3; i++)
                {
                    // Characters 3..5 hold red.
                    sBuf += data[i + 3];
                }
                try
                {
                    r = Byte.Parse(sBuf, CultureInfo.InvariantCulture);
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            if (data.Length >= 9)
            {
                sBuf = string.Empty;
                for (byte i = 0; i < 3; i++)
                {
                    // Characters 6..8 hold green.
                    sBuf += data[i + 6];
                }
                try
                {
                    g = Byte.Parse(sBuf, CultureInfo.InvariantCulture);
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            if (data.Length >= 12)
            {
                sBuf = string.Empty;
                for (byte i = 0; i < 3; i++)
                {
                    // Characters 9..11 hold blue.
                    sBuf += data[i + 9];
                }
                try
                {
                    b = Byte.Parse(sBuf, CultureInfo.InvariantCulture);
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            // Reached only when all four slices parsed.
            color = Color.FromArgb(a, r, g, b);
            return true;
        }

        #endregion

        #region Класс конвертации единиц измерения

        /// <summary>
        /// Преобразование размера файла в строку
        /// </summary>
        /// <param name="fileSize">Размер файла</param>
        public static string FileSizeToString(long fileSize)
        {
            // The thresholds are binary: 1024, 1048576 = 1024² and 1073741824 = 1024³. Integer
            // division means 1023 stays in bytes while 1024 already gives "1.00 Кб".
            if ((fileSize / 1024) >= 1)
            {
                if ((fileSize / 1048576) >= 1)
                {
                    if ((fileSize / 1073741824) >= 1)
                    {
                        // F2 with the invariant culture always prints a dot and two decimals; e.g.
                        // 1610612736 bytes gives "1.50 Гб".
                        return (((double)fileSize / 1073741824)).ToString("F2", CultureInfo.InvariantCulture) + " Гб";
                    }
                    else
                    {
                        // Example: 5242880 bytes gives "5.00 Мб".
                        return (((double)fileSize / 1048576)).ToString("F2", CultureInfo.InvariantCulture) + " Мб";
                    }
                }
                else
                {
                    // Example: 1536 bytes gives "1.50 Кб".
                    return ((double)fileSize / 1024).ToString("F2", CultureInfo.InvariantCulture) + " Кб";
                }
            }
            // Reached for 0..1023 and also for any negative size, since e.g. -2048 / 1024 = -2
            // fails the >= 1 test; the raw count is printed without decimals.
            return fileSize.ToString(CultureInfo.InvariantCulture) + " байт";
        }

        #endregion

        #region Работа с файлом настроек программы

        /// <summary>
        /// Serializes the settings into the fixed line layout that ReadApplicationSetting expects
        /// and returns false only when the file write throws. With n protocol elements the file has
        /// 66 + 7n lines. Marker lines sit at indexes 0, 10 + 7n, 36 + 7n and 64 + 7n, and
        /// seven-line element blocks start at index 7. The 24 color lines start at 12 + 7n, and the
        /// checksum comes last at 65 + 7n.
        /// </summary>
        private static bool WriteApplicationSetting(Main.ApplicationSettingStruct applicationSettingStruct)
        {
            // n is the number of protocol elements; every offset after the element blocks is
            // shifted by 7n.
            int pktElemCount = applicationSettingStruct.UserProtocolElementList.Count;
            // The array size must equal the highest index written below plus one, 65 + 7n + 1;
            // e.g. two elements give 80 lines, the last at index 79.
            string[] pList = new string[66 + pktElemCount * 7];
            // Marker lines are compared literally by ReadApplicationSetting, so changing their
            // text makes existing files fail as structure errors.
            pList[0] = "Print settings:";
            pList[1] = applicationSettingStruct.CurrentPrinter;
            pList[2] = applicationSettingStruct.OrientationMode.ToString(CultureInfo.InvariantCulture);
            pList[3] = applicationSettingStruct.ScaleMode.ToString(CultureInfo.InvariantCulture);
            pList[4] = applicationSettingStruct.FlagPrintEnabled.ToString(CultureInfo.InvariantCulture);
            pList[5] = applicationSettingStruct.MonochromeModeEnabled.ToString(CultureInfo.InvariantCulture);
            // The element count is written before the blocks so the reader can compute every later
            // offset from it alone.
            pList[6] = pktElemCount.ToString(CultureInfo.InvariantCulture);
            for (int i = 0; i < pktElemCount; i++)
            {
                // ElementType is stored by enum name; the reader accepts only the names of
                // Rectangle and Label.
                pList[7 + 7 * i] = applicationSettingStruct.UserProtocolElementList[i].ElementType.ToString();
                pList[8 + 7 * i] = applicationSettingStruct.UserProtocolElementList[i].ElementName;
                pList[9 + 7 * i] = applicationSettingStruct.UserProtocolElementList[i].Text;
                pList[10 + 7 * i] = applicationSettingStruct.UserProtocolElementList[i].X.ToString(CultureInfo.InvariantCulture);
                pList[11 + 7 * i] = applicationSettingStruct.UserProtocolElementList[i].Y.ToString(CultureInfo.InvariantCulture);
                pList[12 + 7 * i] = applicationSettingStruct.UserProtocolElementList[i].Width.ToString(CultureInfo.InvariantCulture);
                pList[13 + 7 * i] = applicationSettingStruct.UserProtocolElementList[i].Height.ToString(CultureInfo.InvariantCulture);
            }
            // From here pktElemCount holds 7n, the total length of the element blocks, and the
            // fixed offsets below are added to it.
            pktElemCount *= 7;
            pList[7 + pktElemCount] = applicationSettingStruct.PositionHelpEnabled.ToString(CultureInfo.InvariantCulture);
            pList[8 + pktElemCount] = applicationSettingStruct.UserProtocolElementDirectory;
            pList[9 + pktElemCount] = applicationSettingStruct.UserProtocolElementEnabled.ToString(CultureInfo.InvariantCulture);
            // Second section marker; the reader checks it at index 10 + 7n.
            pList[10 + pktElemCount] = "Draw settings:";
            pList[11 + pktElemCount] = applicationSettingStruct.CursorMode.ToString(CultureInfo.InvariantCulture);
            // Exactly 24 color lines, one per possible channel, each 12 digits from ColorToString;
            // ChannelColor must have at least 24 entries or this loop throws.
            for (byte i = 0; i < 24; i++)
            {
                pList[12 + i + pktElemCount] = ColorToString(applicationSettingStruct.ChannelColor[i]);
            }
            // Third section marker; the reader checks it at index 36 + 7n.
            pList[36 + pktElemCount] = "Other settings:";
            pList[37 + pktElemCount] = applicationSettingStruct.ArchiveDirectory;
            pList[38 + pktElemCount] = applicationSettingStruct.ExportCSVDirectory;
            pList[39 + pktElemCount] = applicationSettingStruct.ReportDirectory;
            pList[40 + pktElemCount] = applicationSettingStruct.FormWidth.ToString(CultureInfo.InvariantCulture);
            pList[41 + pktElemCount] = applicationSettingStruct.FormHeight.ToString(CultureInfo.InvariantCulture);
            pList[42 + pktElemCount] = applicationSettingStruct.SplitterDistance.ToString(CultureInfo.InvariantCulture);
            pList[43 + pktElemCount] = applicationSettingStruct.MainFormLocationX.ToString(CultureInfo.InvariantCulture);
            pList[44 + pktElemCount] = applicationSettingStruct.MainFormLocationY.ToString(CultureInfo.InvariantCulture);
            pList[45 + pktElemCount] = applicationSettingStruct.PreviewFormLocationX.ToString(CultureInfo.InvariantCulture);
            pList[46 + pktElemCount] = applicationSettingStruct.PreviewFormLocationY.ToString(CultureInfo.InvariantCulture);
            pList[47 + pktElemCount] = applicationSettingStruct.CursorFormLocationX.ToString(CultureInfo.InvariantCulture);
            pList[48 + pktElemCount] = applicationSettingStruct.CursorFormLocationY.ToString(CultureInfo.InvariantCulture);
            pList[49 + pktElemCount] = applicationSettingStruct.MaximizeFlag.ToString(CultureInfo.InvariantCulture);
            pList[50 + pktElemCount] = applicationSettingStruct.PrintFormLocationX.ToString(CultureInfo.InvariantCulture);
            pList[51 + pktElemCount] = applicationSettingStruct.PrintFormLocationY.ToString(CultureInfo.InvariantCulture);
            pList[52 + pktElemCount] = applicationSettingStruct.PreviewPrintFormLocationX.ToString(CultureInfo.InvariantCulture);
            pList[53 + pktElemCount] = applicationSettingStruct.PreviewPrintFormLocationY.ToString(CultureInfo.InvariantCulture);
            pList[54 + pktElemCount] = applicationSettingStruct.UserElementsFormLocationX.ToString(CultureInfo.InvariantCulture);
            pList[55 + pktElemCount] = applicationSettingStruct.UserElementsFormLocationY.ToString(CultureInfo.InvariantCulture);
            pList[56 + pktElemCount] = applicationSettingStruct.FindFormLocationX.ToString(CultureInfo.InvariantCulture);
            pList[57 + pktElemCount] = applicationSettingStruct.FindFormLocationY.ToString(CultureInfo.InvariantCulture);
            pList[58 + pktElemCount] = applicationSettingStruct.PreviewPrintFormWidth.ToString(CultureInfo.InvariantCulture);
            pList[59 + pktElemCount] = applicationSettingStruct.PreviewPrintFormHeight.ToString(CultureInfo.InvariantCulture);
            pList[60 + pktElemCount] = applicationSettingStruct.FindType.ToString(CultureInfo.InvariantCulture);
            pList[61 + pktElemCount] = applicationSettingStruct.FindValueDirect.ToString(CultureInfo.InvariantCulture);
            pList[62 + pktElemCount] = applicationSettingStruct.FindEventDirect.ToString(CultureInfo.InvariantCulture);
            pList[63 + pktElemCount] = applicationSettingStruct.FindEvent.ToString(CultureInfo.InvariantCulture);
            // Fourth marker, directly before the checksum; it is itself included in the checksum.
            pList[64 + pktElemCount] = "CRC:";
            // GetCRC runs while this last slot is still null and skips it, so the checksum covers
            // every line before it.
            pList[65 + pktElemCount] = GetCRC(pList).ToString(CultureInfo.InvariantCulture);
            // The lock keeps this write from overlapping ReadApplicationSetting or another writer,
            // since WriteApplicationSettingFunc starts a new thread on each call.
            lock (lockWriteReadApplicationSettingFile)
            {
                try
                {
                    // File.WriteAllLines replaces the whole file in UTF-8; any IO exception
                    // becomes false, and the calling thread shows the message.
                    File.WriteAllLines(AppDomain.CurrentDomain.BaseDirectory + "Data\\\\settings.dat", pList, Encoding.UTF8);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Parses settings.dat back into the struct and reports the outcome as a byte: 0 success, 1
        /// when the file cannot be read, 2 when line count, markers or checksum do not match, 3
        /// when a value fails to parse or is out of range. On 1 and 2 the out value is a fresh
        /// struct. On 3 it may be partly filled, and ReadApplicationSettingThread then assigns
        /// defaults to every field.
        /// </summary>
        private static byte ReadApplicationSetting(out Main.ApplicationSettingStruct applicationSettingStruct)
        {
            applicationSettingStruct = new Main.ApplicationSettingStruct();
            Color color;
            string[] pList;
            // Only the file read is locked; parsing works on the local copy of the lines.
            lock (lockWriteReadApplicationSettingFile)
            {
                try
                {
                    pList = File.ReadAllLines(AppDomain.CurrentDomain.BaseDirectory + "Data\\\\settings.dat", Encoding.UTF8);
                }
                catch
                {
                    applicationSettingStruct = new Main.ApplicationSettingStruct();
                    return 1;
                }
            }
            int pktElemCount;
            // Index 6 holds the element count, which every other offset depends on, so a file with
            // fewer than seven lines is a structure error.
            if (pList.Length >= 7)
            {
                try
                {
                    // A non-numeric count throws into the catch below and also yields code 2.
                    pktElemCount = Int32.Parse(pList[6], CultureInfo.InvariantCulture);
                    // A negative count is rejected here because it would make the computed offsets
                    // point before the element blocks.
                    if (pktElemCount < 0)
                    {
                        applicationSettingStruct = new Main.ApplicationSettingStruct();
                        return 2;
                    }
                }
                catch
                {
                    applicationSettingStruct = new Main.ApplicationSettingStruct();
                    return 2;
                }
            }
            else
            {
                applicationSettingStruct = new Main.ApplicationSettingStruct();
                return 2;
            }
            // Example: n = 3 requires at least 87 lines; the markers are then at indexes 0, 31, 57
            // and 85 and the checksum at 86.
            if (pList.Length >= 66 + pktElemCount * 7)
            {
                // All four markers must match exactly; a shifted line anywhere, e.g. one element
                // line too many, misplaces them and gives code 2.
                if ((pList[0] == "Print settings:") && (pList[10 + pktElemCount * 7] == "Draw settings:") && (pList[36 + pktElemCount * 7] == "Other settings:") && (pList[64 + pktElemCount * 7] == "CRC:"))
                {
                    try
                    {
                        // GetCRC skips only the file's final line, so the stored value matches for
                        // a file written by WriteApplicationSetting, whose final line is this
                        // checksum. A parse failure and a mismatch both land in the catch and give
                        // code 2.
                        if (Int32.Parse(pList[65 + pktElemCount * 7], CultureInfo.InvariantCulture) != GetCRC(pList))
                        {
                            throw new Exception();
                        }
                    }
                    catch
                    {
                        applicationSettingStruct = new Main.ApplicationSettingStruct();
                        return 2;
                    }
                }
                else
                {
                    applicationSettingStruct = new Main.ApplicationSettingStruct();
                    return 2;
                }
            }
            else
            {
                applicationSettingStruct = new Main.ApplicationSettingStruct();
                return 2;
            }
            // From here any parse or range failure throws into the single catch below and yields
            // 3; fields already assigned stay in the out struct.
            try
            {
                applicationSettingStruct.CurrentPrinter = pList[1];
                // Orientation must equal the Portrait or Landscape value of
                // Print.PageOrientationPrint; any other byte is a bad value.
                applicationSettingStruct.OrientationMode = Byte.Parse(pList[2], CultureInfo.InvariantCulture);
                if ((applicationSettingStruct.OrientationMode != (Byte)Print.PageOrientationPrint.Portrait) &&
                    (applicationSettingStruct.OrientationMode != (Byte)Print.PageOrientationPrint.Landscape))
                {
                    throw new Exception();
                }
                // Scale must equal the Single or Double value of Print.ScalePrint.
                applicationSettingStruct.ScaleMode = Byte.Parse(pList[3], CultureInfo.InvariantCulture);
                if ((applicationSettingStruct.ScaleMode != (Byte)Print.ScalePrint.Single) &&
                    (applicationSettingStruct.ScaleMode != (Byte)Print.ScalePrint.Double))
                {
                    throw new Exception();
                }
                // Byte flags in this file are accepted only as 0 or 1.
                applicationSettingStruct.FlagPrintEnabled = Byte.Parse(pList[4], CultureInfo.InvariantCulture);
                if ((applicationSettingStruct.FlagPrintEnabled != 0) &&
                    (applicationSettingStruct.FlagPrintEnabled != 1))
                {
                    throw new Exception();
                }
                applicationSettingStruct.MonochromeModeEnabled = Byte.Parse(pList[5], CultureInfo.InvariantCulture);
                if ((applicationSettingStruct.MonochromeModeEnabled != 0) &&
                    (applicationSettingStruct.MonochromeModeEnabled != 1))
                {
                    throw new Exception();
                }
                // A new list is created even when n is 0, so callers always get a non-null list on
                // success.
                applicationSettingStruct.UserProtocolElementList = new List<Print.UserProtocolElementStruct>();
                for (int i = 0; i < pktElemCount; i++)
                {
                    Print.UserProtocolElementStruct uStruct = new Print.UserProtocolElementStruct();
                    // Type names are compared exactly with the enum names that
                    // WriteApplicationSetting writes; any other text throws and gives 3.
                    if (pList[7 + 7 * i] == Print.ElementType.Rectangle.ToString())
                    {
                        uStruct.ElementType = Print.ElementType.Rectangle;
                    }
                    else
                        if (pList[7 + 7 * i] == Print.ElementType.Label.ToString())
                    {
                        uStruct.ElementType = Print.ElementType.Label;
                    }
                    else
                    {
                        throw new Exception();
                    }
                    uStruct.ElementName = pList[8 + 7 * i];
                    uStruct.Text = pList[9 + 7 * i];
                    // UInt32.Parse rejects negative or fractional coordinates and sizes, which
                    // also end as code 3.
                    uStruct.X = UInt32.Parse(pList[10 + 7 * i], CultureInfo.InvariantCulture);
                    uStruct.Y = UInt32.Parse(pList[11 + 7 * i], CultureInfo.InvariantCulture);
                    uStruct.Width = UInt32.Parse(pList[12 + 7 * i], CultureInfo.InvariantCulture);
                    uStruct.Height = UInt32.Parse(pList[13 + 7 * i], CultureInfo.InvariantCulture);
                    applicationSettingStruct.UserProtocolElementList.Add(uStruct);
                }
                // pktElemCount becomes 7n here, matching the shift used when the file was written.
                pktElemCount *= 7;
                applicationSettingStruct.PositionHelpEnabled = Byte.Parse(pList[7 + pktElemCount], CultureInfo.InvariantCulture);
                if ((applicationSettingStruct.PositionHelpEnabled != 0) &&
                    (applicationSettingStruct.PositionHelpEnabled != 1))
                {
                    throw new Exception();
                }
                // A saved directory that no longer exists is not an error: it falls back to the
                // program's base directory.
                if (Directory.Exists(pList[8 + pktElemCount]))
                {
                    applicationSettingStruct.UserProtocolElementDirectory = pList[8 + pktElemCount];
                }
                else
                {
                    applicationSettingStruct.UserProtocolElementDirectory = AppDomain.CurrentDomain.BaseDirectory;
                }
                applicationSettingStruct.UserProtocolElementEnabled = Byte.Parse(pList[9 + pktElemCount], CultureInfo.InvariantCulture);
                if ((applicationSettingStruct.UserProtocolElementEnabled != 0) &&
                    (applicationSettingStruct.UserProtocolElementEnabled != 1))
                {
                    throw new Exception();
                }
                // CursorMode accepts 0..2; being a byte, it cannot be negative.
                applicationSettingStruct.CursorMode = Byte.Parse(pList[11 + pktElemCount], CultureInfo.InvariantCulture);
                if (applicationSettingStruct.CursorMode > 2)
                {
                    throw new Exception();
                }
                // All 24 color lines must parse through StringToColor, otherwise the whole read
                // gives 3.
                applicationSettingStruct.ChannelColor = new Color[24];
                for (byte i = 0; i < 24; i++)
                {
                    if (StringToColor(pList[12 + i + pktElemCount], out color))
                    {
                        applicationSettingStruct.ChannelColor[i] = color;
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                // The archive, CSV export and report directories use the same fallback to the base
                // directory as the element directory above.
                if (Directory.Exists(pList[37 + pktElemCount]))
                {
                    applicationSettingStruct.ArchiveDirectory = pList[37 + pktElemCount];
                }
                else
                {
                    applicationSettingStruct.ArchiveDirectory = AppDomain.CurrentDomain.BaseDirectory;
                }
                if (Directory.Exists(pList[38 + pktElemCount]))
                {
                    applicationSettingStruct.ExportCSVDirectory = pList[38 + pktElemCount];
                }
                else
                {
                    applicationSettingStruct.ExportCSVDirectory = AppDomain.CurrentDomain.BaseDirectory;
                }
                if (Directory.Exists(pList[39 + pktElemCount]))
                {
                    applicationSettingStruct.ReportDirectory = pList[39 + pktElemCount];
                }
                else
                {
                    applicationSettingStruct.ReportDirectory = AppDomain.CurrentDomain.BaseDirectory;
                }
                // Form width, height and splitter distance must be non-negative.
                applicationSettingStruct.FormWidth = Int32.Parse(pList[40 + pktElemCount], CultureInfo.InvariantCulture);
                if (applicationSettingStruct.FormWidth < 0)
                {
                    throw new Exception();
                }
                applicationSettingStruct.FormHeight = Int32.Parse(pList[41 + pktElemCount], CultureInfo.InvariantCulture);
                if (applicationSettingStruct.FormHeight < 0)
                {
                    throw new Exception();
                }
                applicationSettingStruct.SplitterDistance = Int32.Parse(pList[42 + pktElemCount], CultureInfo.InvariantCulture);
                if (applicationSettingStruct.SplitterDistance < 0)
                {
                    throw new Exception();
                }
                // Window location fields are only parsed, with no range check, so negative
                // coordinates are accepted.
                applicationSettingStruct.MainFormLocationX = Int32.Parse(pList[43 + pktElemCount], CultureInfo.InvariantCulture);
                applicationSettingStruct.MainFormLocationY = Int32.Parse(pList[44 + pktElemCount], CultureInfo.InvariantCulture);
                applicationSettingStruct.PreviewFormLocationX = Int32.Parse(pList[45 + pktElemCount], CultureInfo.InvariantCulture);
                applicationSettingStruct.PreviewFormLocationY = Int32.Parse(pList[46 + pktElemCount], CultureInfo.InvariantCulture);
                applicationSettingStruct.CursorFormLocationX = Int32.Parse(pList[47 + pktElemCount], CultureInfo.InvariantCulture);
                applicationSettingStruct.CursorFormLocationY = Int32.Parse(pList[48 + pktElemCount], CultureInfo.InvariantCulture);
                // MaximizeFlag is only parsed, so any 0..255 value is accepted.
                applicationSettingStruct.MaximizeFlag = Byte.Parse(pList[49 + pktElemCount], CultureInfo.InvariantCulture);
                applicationSettingStruct.PrintFormLocationX = Int32.Parse(pList[50 + pktElemCount], CultureInfo.InvariantCulture);
                applicationSettingStruct.PrintFormLocationY = Int32.Parse(pList[51 + pktElemCount], CultureInfo.InvariantCulture);
                applicationSettingStruct.PreviewPrintFormLocationX = Int32.Parse(pList[52 + pktElemCount], CultureInfo.InvariantCulture);
                applicationSettingStruct.PreviewPrintFormLocationY = Int32.Parse(pList[53 + pktElemCount], CultureInfo.InvariantCulture);
                applicationSettingStruct.UserElementsFormLocationX = Int32.Parse(pList[54 + pktElemCount], CultureInfo.InvariantCulture);
                applicationSettingStruct.UserElementsFormLocationY = Int32.Parse(pList[55 + pktElemCount], CultureInfo.InvariantCulture);
                applicationSettingStruct.FindFormLocationX = Int32.Parse(pList[56 + pktElemCount], CultureInfo.InvariantCulture);
                applicationSettingStruct.FindFormLocationY = Int32.Parse(pList[57 + pktElemCount], CultureInfo.InvariantCulture);
                applicationSettingStruct.PreviewPrintFormWidth = Int32.Parse(pList[58 + pktElemCount], CultureInfo.InvariantCulture);
                applicationSettingStruct.PreviewPrintFormHeight = Int32.Parse(pList[59 + pktElemCount], CultureInfo.InvariantCulture);
                // FindType accepts 0..2.
                applicationSettingStruct.FindType = Byte.Parse(pList[60 + pktElemCount], CultureInfo.InvariantCulture);
                if (applicationSettingStruct.FindType > 2)
                {
                    throw new Exception();
                }
                // The two direction flags accept only 0 or 1.
                applicationSettingStruct.FindValueDirect = Byte.Parse(pList[61 + pktElemCount], CultureInfo.InvariantCulture);
                if ((applicationSettingStruct.FindValueDirect != 0) &&
                    (applicationSettingStruct.FindValueDirect != 1))
                {
                    throw new Exception();
                }
                applicationSettingStruct.FindEventDirect = Byte.Parse(pList[62 + pktElemCount], CultureInfo.InvariantCulture);
                if ((applicationSettingStruct.FindEventDirect != 0) &&
                    (applicationSettingStruct.FindEventDirect != 1))
                {
                    throw new Exception();
                }
                // FindEvent accepts 0..7.
                applicationSettingStruct.FindEvent = Byte.Parse(pList[63 + pktElemCount], CultureInfo.InvariantCulture);
                if (applicationSettingStruct.FindEvent > 7)
                {
                    throw new Exception();
                }
            }
            catch
            {
                // Code 3; the struct keeps whatever was assigned before the failing field.
                return 3;
            }
            return 0;
        }

        #endregion

        #region Работа с файлом архива

        /// <summary>
        /// Экспорт пользовательских элементов протокола
        /// </summary>
        /// <param name="uStruct">Данные для экспорта</param>
        private static byte UserProtocolElementExport(UserProtocolElementExportStruct uStruct)
        {
            // Layout: index 0 holds the count n, then seven lines per element in the same order as
            // in settings.dat, then one checksum line; 7n + 2 lines in all, e.g. three elements
            // give 23.
            string[] pList = new string[uStruct.UList.Count * 7 + 2];
            pList[0] = uStruct.UList.Count.ToString(CultureInfo.InvariantCulture);
            for (int i = 0; i < uStruct.UList.Count; i++)
            {
                pList[1 + 7 * i] = uStruct.UList[i].ElementType.ToString();
                pList[2 + 7 * i] = uStruct.UList[i].ElementName;
                pList[3 + 7 * i] = uStruct.UList[i].Text;
                pList[4 + 7 * i] = uStruct.UList[i].X.ToString(CultureInfo.InvariantCulture);
                pList[5 + 7 * i] = uStruct.UList[i].Y.ToString(CultureInfo.InvariantCulture);
                pList[6 + 7 * i] = uStruct.UList[i].Width.ToString(CultureInfo.InvariantCulture);
                pList[7 + 7 * i] = uStruct.UList[i].Height.ToString(CultureInfo.InvariantCulture);
            }
            // The checksum is computed while its own slot is still null, which GetCRC skips.
            pList[pList.Length - 1] = GetCRC(pList).ToString(CultureInfo.InvariantCulture);
            try
            {
                // Returns 1 on any write failure and 0 otherwise; this file is written without
                // lockWriteReadApplicationSettingFile.
                File.WriteAllLines(uStruct.FilePath, pList, Encoding.UTF8);
            }
            catch
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Импорт пользовательских элементов протокола
        /// </summary>
        /// <param name="filePath">Полное имя файла</param>
        private static byte UserProtocolElementImport(string filePath, out List<Print.UserProtocolElementStruct> uList)
        {
            // uList is assigned first; it stays empty on codes 1 and 2, and on code 3 it holds the
            // elements parsed before the failure.
            uList = new List<Print.UserProtocolElementStruct>();
            string[] pList;
            try
            {
                // Any read failure gives code 1.
                pList = File.ReadAllLines(filePath, Encoding.UTF8);
            }
            catch
            {
                return 1;
            }
            int recordCount;
            try
            {
                // Fewer than two lines cannot hold both the count and the checksum; this and each
                // check below turn a structural problem into code 2.
                if (pList.Length < 2)
                {
                    throw new Exception();
                }
                // A non-numeric count also throws and gives code 2.
                recordCount = Int32.Parse(pList[0], CultureInfo.InvariantCulture);
                if (recordCount < 0)
                {
                    throw new Exception();
                }
                // Example: a count of 3 needs at least 23 lines; more lines pass this test, and
                // since GetCRC skips only the last line they enter the checksum.
                if (pList.Length < ((recordCount * 7) + 2))
                {
                    throw new Exception();
                }
                // The stored checksum is taken from the file's final line and compared with GetCRC
                // over all lines before it.
                if (Int32.Parse(pList[pList.Length - 1], CultureInfo.InvariantCulture) != GetCRC(pList))
                {
                    throw new Exception();
                }
            }
            catch
            {
                return 2;
            }
            try
            {
                // Any bad type name or failed UInt32.Parse inside the element blocks gives code 3.
                for (int i = 0; i < recordCount; i++)
                {
                    Print.UserProtocolElementStruct uStruct = new Print.UserProtocolElementStruct();
                    // The same exact enum-name match as in ReadApplicationSetting.
                    if (pList[1 + 7 * i] == Print.ElementType.Rectangle.ToString())
                    {
                        uStruct.ElementType = Print.ElementType.Rectangle;
                    }
                    else
                    if (pList[1 + 7 * i] == Print.ElementType.Label.ToString())
                    {
                        uStruct.ElementType = Print.ElementType.Label;
                    }
                    else
                    {
                        throw new Exception();
                    }
                    uStruct.ElementName = pList[2 + 7 * i];
                    uStruct.Text = pList[3 + 7 * i];
                    uStruct.X = UInt32.Parse(pList[4 + 7 * i], CultureInfo.InvariantCulture);
                    uStruct.Y = UInt32.Parse(pList[5 + 7 * i], CultureInfo.InvariantCulture);
                    uStruct.Width = UInt32.Parse(pList[6 + 7 * i], CultureInfo.InvariantCulture);
                    uStruct.Height = UInt32.Parse(pList[7 + 7 * i], CultureInfo.InvariantCulture);
                    uList.Add(uStruct);
                }
            }
            catch
            {
                return 3;
            }
            return 0;
        }

        /// <summary>
        /// Запуск потока записи файла настроек программы
        /// </summary>
        /// <param name="applicationSettingStruct">Настройки программы для сохранения</param>
        public static void WriteApplicationSettingFunc(Main.ApplicationSettingStruct applicationSettingStruct)
        {
            // Runs the write on a new thread so the caller does not wait for disk IO. Each call
            // starts a separate thread, and lockWriteReadApplicationSettingFile orders their file
            // writes.
            Thread thWriteApplicationSetting = new Thread(WriteApplicationSettingThread);
            // As a background thread it does not keep the process alive; a write still running
            // when the process ends is stopped with it.
            thWriteApplicationSetting.IsBackground = true;
            thWriteApplicationSetting.Name = "WriteApplicationSettingThread";
            thWriteApplicationSetting.Start(applicationSettingStruct);
        }

        /// <summary>
        /// Чтение файла архива
        /// </summary>
        /// <param name="obj">Полное имя файла архива</param>
        public static void ReadArchiveThread(object obj)
        {
            // Reset marks the reader as running; each return path below sets
            // readArchiveThreadClose again so other code waiting on it can continue.
            readArchiveThreadClose.Reset();
            byte[] eList;
            string fPath = (string)obj;
            // The index order matters: WaitAny returns 0 for Main.allThreadExit, meaning leave at
            // once and leave the wait screen alone, and 1 for readArchiveThreadExit, meaning
            // cancel and also close the wait screen. With zero timeout it returns
            // WaitHandle.WaitTimeout when neither is set, and parsing goes on.
            ManualResetEvent[] mrEvent = new ManualResetEvent[] { Main.allThreadExit, readArchiveThreadExit };
            int eFlag;
            byte eCode;
            // dCount, sCount and spCount count data, settings and setpoint packets in the first
            // pass; they are reset and reused as write indexes in the second.
            int dCount = 0;
            int sCount = 0;
            int spCount = 0;
            int fCount = 0;
            // The smallest channel count seen in any settings or setpoint packet; 0 means none
            // seen yet.
            byte channelCount = 0;
            // Placeholder only; the first settings packet of the second pass replaces it with a
            // channelCount-sized map.
            byte[] eNumber = new byte[1];
            // -1 in errListStart and errListEnd means no run of unrecognized bytes is open.
            int errListStart = -1;
            int errListEnd = -1;
            // 1 while a start/stop event is waiting for the next data packet to supply its time
            // and index.
            byte startFlag = 0;
            // Collects "Exxx|..." lines that DrawPreviewInterface receives with the result.
            List<string> strList = new List<string>();
            Main.PacketDataStruct dStruct;
            Main.PacketSettingStruct sStruct;
            Main.PacketSetPointStruct spStruct;
            // Перезапись формы архива
            Form1.SelfRef.BeginInvoke(new Interface.ReadArchiveDelegate(Interface.ReadArchiveInterface)).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
            Interface.WaitScreenStruct waitScreenParametrs = new Interface.WaitScreenStruct();
            waitScreenParametrs.DescriptionText = "Обработка";
            waitScreenParametrs.ProcentText = "0.0%";
            waitScreenParametrs.CancelButtonShow = (byte)ButtonStatus.Visible;
            waitScreenParametrs.FormHeight = 100;
            // Shows the wait screen with a cancel button; its closing is later requested through
            // Interface.waitScreenThreadExit.
            Interface.WaitScreenThreadFunc(waitScreenParametrs);
            // A zero-timeout WaitOne only tests the event: if drawEventThreadClose is not set, the
            // draw thread is still running. It is asked to exit and given up to a minute before
            // this reader replaces Main.archiveStruct.
            if (!Main.drawEventThreadClose.WaitOne(TimeSpan.Zero))
            {
                Main.drawEventThreadExit.Set();
                if (!Main.drawEventThreadClose.WaitOne(TimeSpan.FromMinutes(1)))
                {
                    // If the draw thread does not finish within a minute, the error flag is set
                    // and the user is asked to restart, and no file is read.
                    Main.threadStopErrorFlag = 1;
                    Interface.waitScreenThreadExit.Set();
                    Interface.MessageBoxFunc(Form1.SelfRef, "Ошибка, перезапустите программу", "Внимание");
                    readArchiveThreadClose.Set();
                    return;
                }
            }
            try
            {
                using (FileStream fStream = new FileStream(fPath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader bReader = new BinaryReader(fStream, Encoding.UTF8))
                    {
                        // The whole file is loaded into eList at once; both passes index into this
                        // array, and its length drives progress.
                        eList = bReader.ReadBytes((int)fStream.Length);
                        // A short read is logged as E001, but parsing goes on with the bytes
                        // actually received.
                        if (eList.Length != fStream.Length)
                        {
                            strList.Add("E001|Содержимое архива считано не полностью");
                        }
                        int dLength = eList.Length;
                        for (int i = 0; i < dLength; i++)
                        {
                            // Cancellation is polled once per scanned byte or packet.
                            eFlag = WaitHandle.WaitAny(mrEvent, TimeSpan.Zero);
                            if (eFlag == 0) // остановить чтение
                            {
                                readArchiveThreadClose.Set();
                                return;
                            }
                            if (eFlag == 1) // отменить чтение
                            {
                                Interface.waitScreenThreadExit.Set();
                                readArchiveThreadClose.Set();
                                return;
                            }
                            // Блок разбора
                            eCode = Main.ParseDataStruct(ref eList, i, out fCount);
                            // Any code showing that a packet was recognized at i, even a broken
                            // one, closes an open run of unknown bytes.
                            if ((eCode == (byte)ParsePacketCode.ParseOK) || (eCode == (byte)ParsePacketCode.PacketLengthError) || (eCode == (byte)ParsePacketCode.PacketDataError))
                            {
                                if (errListStart != -1)
                                {
                                    // The run is logged as one line with its first and last
                                    // offsets, e.g. "E005|120...135|...", and then cleared.
                                    strList.Add("E005|" + errListStart.ToString(CultureInfo.InvariantCulture) + "..." + errListEnd.ToString(CultureInfo.InvariantCulture) + "|Неопределенная последовательность байт");
                                    errListStart = errListEnd = -1;
                                    // The error list is checked after each added line; the 51st
                                    // line throws, and the outer catch ends the read with a
                                    // generic error message instead of a preview.
                                    if (strList.Count > MAX_ERROR_COUNT)
                                        throw new Exception();
                                }
                            }
                            if (eCode == (byte)ParsePacketCode.ParseOK)
                            {
                                // ParseDataStruct reports the packet length in fCount; adding it
                                // here, plus the loop's i++, moves the scan past the packet.
                                i += fCount;
                                dCount++;
                            }
                            else
                                if ((eCode == (byte)ParsePacketCode.PacketLengthError) || (eCode == (byte)ParsePacketCode.PacketDataError))
                            {
                                // A broken data packet is logged, but the scan moves on by only
                                // one byte, so the following bytes are tried again as possible
                                // packet starts.
                                strList.Add("E002|" + i.ToString() + "|Некорректный пакет данных");
                                if (strList.Count > MAX_ERROR_COUNT)
                                    throw new Exception();
                            }
                            else
                            {
                                eCode = Main.ParseSettingPacket(ref eList, i, out sStruct);
                                if ((eCode == (byte)ParsePacketCode.ParseOK) || (eCode == (byte)ParsePacketCode.PacketLengthError) || (eCode == (byte)ParsePacketCode.PacketDataError)
                                    || (eCode == (byte)ParsePacketCode.PacketEmpty))
                                {
                                    if (errListStart != -1)
                                    {
                                        strList.Add("E005|" + errListStart.ToString(CultureInfo.InvariantCulture) + "..." + errListEnd.ToString(CultureInfo.InvariantCulture) + "|Неопределенная последовательность байт");
                                        errListStart = errListEnd = -1;
                                        if (strList.Count > MAX_ERROR_COUNT)
                                            throw new Exception();
                                    }
                                }
                                if (eCode == (byte)ParsePacketCode.ParseOK)
                                {
                                    // The same skip as for data packets, using the length reported
                                    // in sStruct.
                                    i += sStruct.PacketLength;
                                    sCount++;
                                    // channelCount keeps the smallest count seen: the first packet
                                    // sets it, a smaller later count replaces it and logs E003, a
                                    // larger one is ignored. E.g. counts 8, 6, 8 end at 6 with one
                                    // E003 line.
                                    if (channelCount == 0)
                                    {
                                        channelCount = sStruct.ChannelCount;
                                    }
                                    else
                                        if (sStruct.ChannelCount < channelCount)
                                    {
                                        channelCount = sStruct.ChannelCount;
                                        strList.Add("E003|" + i.ToString() + "|Обнаружено несоотвествие числа каналов");
                                        if (strList.Count > MAX_ERROR_COUNT)
                                            throw new Exception();
                                    }
                                }
                                else
                                    if ((eCode == (byte)ParsePacketCode.PacketLengthError) || (eCode == (byte)ParsePacketCode.PacketDataError))
                                {
                                    // A broken or empty settings packet is logged, and again the
                                    // scan moves on by only one byte.
                                    strList.Add("E003|" + i.ToString() + "|Некорректный пакет настроек");
                                    if (strList.Count > MAX_ERROR_COUNT)
                                        throw new Exception();
                                }
                                else
                                    if (eCode == (byte)ParsePacketCode.PacketEmpty)
                                {
                                    strList.Add("E003|" + i.ToString() + "|Пустой пакет настроек");
                                    if (strList.Count > MAX_ERROR_COUNT)
                                        throw new Exception();
                                }
                                else
                                {
                                    // Tried only when neither the data nor the settings parser
                                    // recognized a packet at i.
                                    eCode = Main.ParseSetPointPacket(ref eList, i, out spStruct);
                                    if ((eCode == (byte)ParsePacketCode.ParseOK) || (eCode == (byte)ParsePacketCode.PacketLengthError) || (eCode == (byte)ParsePacketCode.PacketDataError))
                                    {
                                        if (errListStart != -1)
                                        {
                                            strList.Add("E005|" + errListStart.ToString(CultureInfo.InvariantCulture) + "..." + errListEnd.ToString(CultureInfo.InvariantCulture) + "|Неопределенная последовательность байт");
                                            errListStart = errListEnd = -1;
                                            if (strList.Count > MAX_ERROR_COUNT)
                                                throw new Exception();
                                        }
                                    }
                                    if (eCode == (byte)ParsePacketCode.ParseOK)
                                    {
                                        i += spStruct.PacketLength;
                                        spCount++;
                                        // The same smallest-count rule as for settings packets,
                                        // logged as E004.
                                        if (channelCount == 0)
                                        {
                                            channelCount = spStruct.ChannelCount;
                                        }
                                        else
                                            if (spStruct.ChannelCount < channelCount)
                                        {
                                            channelCount = spStruct.ChannelCount;
                                            strList.Add("E004|" + i.ToString() + "|Обнаружено несоотвествие числа каналов");
                                            if (strList.Count > MAX_ERROR_COUNT)
                                                throw new Exception();
                                        }
                                    }
                                    else
                                        if ((eCode == (byte)ParsePacketCode.PacketLengthError) || (eCode == (byte)ParsePacketCode.PacketDataError))
                                    {
                                        // A broken or empty setpoint packet is logged with its
                                        // offset.
                                        strList.Add("E004|" + i.ToString() + "|Некорректный пакет уставок");
                                        if (strList.Count > MAX_ERROR_COUNT)
                                            throw new Exception();
                                    }
                                    else
                                        if (eCode == (byte)ParsePacketCode.PacketEmpty)
                                    {
                                        strList.Add("E004|" + i.ToString() + "|Пустой пакет уставок");
                                        if (strList.Count > MAX_ERROR_COUNT)
                                            throw new Exception();
                                    }
                                    else
                                        if ((eCode == (byte)ParsePacketCode.NewPacketStart) || (eCode == (byte)ParsePacketCode.NewPacketEnd))
                                    {
                                        // Only when all three parsers report NewPacketStart or
                                        // NewPacketEnd is the byte counted as unknown: the first
                                        // such offset opens the run and each later one moves its
                                        // end.
                                        if (errListStart == -1)
                                        {
                                            errListStart = i;
                                        }
                                        errListEnd = i;
                                    }
                                }
                            }
                            // Конец блока разбора
                            lock (Interface.lockProgressBarValue)
                            {
                                // The first pass fills 0..50 of the bar; e.g. byte 500 of 1000
                                // shows 25.
                                Interface.progressBarValue = (float)i / dLength * 50f; // * 50 для дальнейших расчетов
                            }
                        }
                        // Closes a run of unknown bytes that reaches the end of the file.
                        if (errListStart != -1)
                        {
                            strList.Add("E005|" + errListStart.ToString(CultureInfo.InvariantCulture) + "..." + errListEnd.ToString(CultureInfo.InvariantCulture) + "|Неопределенная последовательность байт");
                            errListStart = errListEnd = -1;
                            if (strList.Count > MAX_ERROR_COUNT)
                                throw new Exception();
                        }
                        // Counts packets stored during the second pass, for the progress bar.
                        int stepCount = 0; // Этапов разбора
                        // allPacket is nonzero whenever the second pass runs, because that pass
                        // needs a nonzero channelCount, which only a settings or setpoint packet
                        // can supply.
                        int allPacket = dCount + sCount + spCount; // Всего пакетов
                        // Создание архива
                        Form3.SelfRef.BeginInvoke(new Interface.LabelTextDelegate(Interface.LabelTextInterface), Form3.SelfRef, Form3.SelfRef.label2, "50.0%").AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
                        // A file with no settings or setpoint packet, or only zero-channel ones,
                        // cannot be laid out, so it ends with E006 below.
                        if (channelCount != 0)
                        {
                            // Main.archiveStruct is replaced here, before the second pass checks
                            // anything, with arrays sized from first-pass counts: one slot per
                            // data packet in each channel array and one StartStopFlagStruct per
                            // settings packet.
                            Main.archiveStruct = new Main.ArchiveStruct();
                            Main.archiveStruct.ChannelCount = channelCount;
                            Main.archiveStruct.DateTime = new DateTime[dCount];
                            Main.archiveStruct.ChannelStructs = new Main.ChannelStruct[channelCount];
                            for (int i = 0; i < channelCount; i++)
                            {
                                Main.archiveStruct.ChannelStructs[i] = new Main.ChannelStruct();
                                Main.archiveStruct.ChannelStructs[i].Value = new float[dCount];
                                Main.archiveStruct.ChannelStructs[i].Status = new byte[dCount];
                                Main.archiveStruct.ChannelStructs[i].SetpointValue = new byte[dCount];
                            }
                            Main.archiveStruct.StartStopFlagStructs = new Main.StartStopFlagStruct[sCount];
                            for (int i = 0; i < sCount; i++)
                            {
                                Main.archiveStruct.StartStopFlagStructs[i] = new Main.StartStopFlagStruct();
                            }
                            Main.archiveStruct.FilePath = fPath;
                            Main.archiveStruct.FileName = Path.GetFileName(fPath);
                            // The counters now serve as write indexes into the arrays just
                            // allocated.
                            spCount = sCount = dCount = 0;
                        }
                        else
                        {
                            // E006 path: closes the wait screen, waits up to a minute for it, then
                            // hands flag 0, the path, the byte count and the error lines to
                            // DrawPreviewInterface.
                            strList.Add("E006|Минимальное значение количества каналов в архиве равно нулю");
                            Interface.waitScreenThreadExit.Set();
                            Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromMinutes(1));
                            Form1.SelfRef.BeginInvoke(new Interface.DrawPreviewDelegate(Interface.DrawPreviewInterface), 0, fPath, eList.Length, strList).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
                            readArchiveThreadClose.Set();
                            return;
                        }
                        // The second pass stores packets; it logs nothing new except the fatal
                        // E007..E010 errors, each of which ends the read.
                        for (int i = 0; i < dLength; i++)
                        {
                            eFlag = WaitHandle.WaitAny(mrEvent, TimeSpan.Zero);
                            if (eFlag == 0) // остановить чтение
                            {
                                readArchiveThreadClose.Set();
                                return;
                            }
                            if (eFlag == 1) // отменить чтение
                            {
                                Interface.waitScreenThreadExit.Set();
                                readArchiveThreadClose.Set();
                                return;
                            }
                            // Блок разбора
                            eCode = Main.ParseDataStruct(ref eList, i, out dStruct);
                            if (eCode == (byte)ParsePacketCode.ParseOK)
                            {
                                // The same skip as in the first pass, by the packet's own length.
                                i += dStruct.PacketLength;
                                // A data packet before any settings packet is an order error
                                // (E007) and ends the read, since channel parameters are not known
                                // yet.
                                if (sCount != 0)
                                {
                                    // Создание блока данных архива
                                    DateTime dT = new DateTime(dStruct.Year, dStruct.Month, dStruct.Day, dStruct.Hour, dStruct.Minute, dStruct.Second);
                                    Main.archiveStruct.DateTime[dCount] = dT;
                                    // Only the first channelCount entries of each packet are
                                    // stored, matching the smallest count found in the first pass.
                                    for (byte j = 0; j < channelCount; j++)
                                    {
                                        Main.archiveStruct.ChannelStructs[j].Status[dCount] = dStruct.Status[j];
                                        Main.archiveStruct.ChannelStructs[j].Value[dCount] = dStruct.Value[j];
                                        Main.archiveStruct.ChannelStructs[j].SetpointValue[dCount] = dStruct.SetPointFlag[j];
                                    }
                                    // Создание блока событий старт/стоп архива
                                    if (startFlag == 1)
                                    {
                                        Main.archiveStruct.StartStopFlagStructs[sCount - 1].DateTime = dT;
                                        Main.archiveStruct.StartStopFlagStructs[sCount - 1].Index = dCount;
                                        startFlag = 0;
                                    }
                                    dCount++;
                                    stepCount++;
                                }
                                else
                                {
                                    strList.Add("E007|Нарушение порядка следования пакетов архива");
                                    Interface.waitScreenThreadExit.Set();
                                    Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromMinutes(1));
                                    Form1.SelfRef.BeginInvoke(new Interface.DrawPreviewDelegate(Interface.DrawPreviewInterface), 0, fPath, eList.Length, strList).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
                                    readArchiveThreadClose.Set();
                                    return;
                                }
                            }
                            else
                                if ((eCode == (byte)ParsePacketCode.NewPacketStart) || (eCode == (byte)ParsePacketCode.NewPacketEnd))
                            {
                                eCode = Main.ParseSettingPacket(ref eList, i, out sStruct);
                                if (eCode == (byte)ParsePacketCode.ParseOK)
                                {
                                    i += sStruct.PacketLength;
                                    // The first settings packet defines archive-wide values that
                                    // every later settings and setpoint packet must match.
                                    if (sCount == 0)
                                    {
                                        // Создание общего блока настроек архива
                                        byte buffByte = 0;
                                        // eNumber maps a channel slot to a hardware channel
                                        // number: the first channelCount enabled flags among the
                                        // 24, in ascending order. Example: channels 1, 4 and 7
                                        // enabled with channelCount 2 give {1, 4}, so slot 0 is
                                        // channel 1.
                                        eNumber = new byte[channelCount];
                                        for (byte j = 0; j < 24; j++)
                                        {
                                            if (sStruct.ChannelEnabled[j] == 1)
                                            {
                                                eNumber[buffByte] = j;
                                                buffByte++;
                                                if (buffByte == channelCount)
                                                    break;
                                            }
                                        }
                                        // Serial number and interval are taken once here and
                                        // compared on later settings packets.
                                        Main.archiveStruct.SerialNumber = sStruct.SerialNumber;
                                        Main.archiveStruct.Interval = sStruct.Interval;
                                        for (byte j = 0; j < channelCount; j++)
                                        {
                                            Main.archiveStruct.ChannelStructs[j].TypePD = sStruct.ChannelParametrs[j].TypePD;
                                            Main.archiveStruct.ChannelStructs[j].Max = sStruct.ChannelParametrs[j].Max;
                                            Main.archiveStruct.ChannelStructs[j].Min = sStruct.ChannelParametrs[j].Min;
                                            Main.archiveStruct.ChannelStructs[j].ValueName = sStruct.ChannelParametrs[j].ValueName;
                                            Main.archiveStruct.ChannelStructs[j].ChannelNumber = eNumber[j];
                                        }
                                        // Создание блока события старт/стоп
                                        Main.archiveStruct.StartStopFlagStructs[sCount].Code = sStruct.StateFlag;
                                        // For these three states the event time is not known yet,
                                        // so startFlag lets the next data packet supply it. For
                                        // any other state the event is pinned to the last stored
                                        // data point, or also deferred when none exists.
                                        if ((sStruct.StateFlag == (byte)StartStopFlag.Start) ||
                                            (sStruct.StateFlag == (byte)StartStopFlag.Archived_with_configuration) ||
                                            (sStruct.StateFlag == (byte)StartStopFlag.Reserved))
                                        {
                                            startFlag = 1;
                                        }
                                        else
                                        if (dCount >= 1)
                                        {
                                            Main.archiveStruct.StartStopFlagStructs[sCount].DateTime = Main.archiveStruct.DateTime[dCount - 1];
                                            Main.archiveStruct.StartStopFlagStructs[sCount].Index = dCount - 1;
                                        }
                                        else
                                        {
                                            startFlag = 1;
                                        }
                                    }
                                    else
                                    {
                                        // A later settings packet must enable the same channels in
                                        // the same order; the first mismatch ends the read with
                                        // E008.
                                        byte buffByte = 0;
                                        for (byte j = 0; j < 24; j++)
                                        {
                                            if (sStruct.ChannelEnabled[j] == 1)
                                            {
                                                if (eNumber[buffByte] != j)
                                                {
                                                    strList.Add("E008|Несоответствие номеров каналов");
                                                    Interface.waitScreenThreadExit.Set();
                                                    Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromMinutes(1));
                                                    Form1.SelfRef.BeginInvoke(new Interface.DrawPreviewDelegate(Interface.DrawPreviewInterface), 0, fPath, eList.Length, strList).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
                                                    readArchiveThreadClose.Set();
                                                    return;
                                                }
                                                buffByte++;
                                                if (buffByte == channelCount)
                                                    break;
                                            }
                                        }
                                        // Serial number and interval must match the first settings
                                        // packet, else E009.
                                        if ((Main.archiveStruct.SerialNumber != sStruct.SerialNumber) ||
                                            (Main.archiveStruct.Interval != sStruct.Interval))
                                        {
                                            strList.Add("E009|Несоответствие общих параметров архива");
                                            Interface.waitScreenThreadExit.Set();
                                            Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromMinutes(1));
                                            Form1.SelfRef.BeginInvoke(new Interface.DrawPreviewDelegate(Interface.DrawPreviewInterface), 0, fPath, eList.Length, strList).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
                                            readArchiveThreadClose.Set();
                                            return;
                                        }
                                        // Sensor type, range and unit of each channel must match
                                        // too, else E010.
                                        for (byte j = 0; j < channelCount; j++)
                                        {
                                            if ((Main.archiveStruct.ChannelStructs[j].TypePD != sStruct.ChannelParametrs[j].TypePD) ||
                                                (Main.archiveStruct.ChannelStructs[j].Max != sStruct.ChannelParametrs[j].Max) ||
                                                (Main.archiveStruct.ChannelStructs[j].Min != sStruct.ChannelParametrs[j].Min) ||
                                                (Main.archiveStruct.ChannelStructs[j].ValueName != sStruct.ChannelParametrs[j].ValueName))
                                            {
                                                strList.Add("E010|Несоответствие параметров канала");
                                                Interface.waitScreenThreadExit.Set();
                                                Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromMinutes(1));
                                                Form1.SelfRef.BeginInvoke(new Interface.DrawPreviewDelegate(Interface.DrawPreviewInterface), 0, fPath, eList.Length, strList).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
                                                readArchiveThreadClose.Set();
                                                return;
                                            }
                                        }
                                        // Создание блока события старт/стоп
                                        Main.archiveStruct.StartStopFlagStructs[sCount].Code = sStruct.StateFlag;
                                        if ((sStruct.StateFlag == (byte)StartStopFlag.Start) ||
                                            (sStruct.StateFlag == (byte)StartStopFlag.Archived_with_configuration) ||
                                            (sStruct.StateFlag == (byte)StartStopFlag.Reserved))
                                        {
                                            startFlag = 1;
                                        }
                                        else
                                        if (dCount >= 1)
                                        {
                                            Main.archiveStruct.StartStopFlagStructs[sCount].DateTime = Main.archiveStruct.DateTime[dCount - 1];
                                            Main.archiveStruct.StartStopFlagStructs[sCount].Index = dCount - 1;
                                        }
                                        else
                                        {
                                            startFlag = 1;
                                        }
                                    }
                                    // sCount is advanced only after a settings packet is stored,
                                    // so an earlier settings packet always exists for data and
                                    // setpoint packets that pass the sCount check.
                                    sCount++;
                                    stepCount++;
                                }
                                else
                                    if ((eCode == (byte)ParsePacketCode.NewPacketStart) || (eCode == (byte)ParsePacketCode.NewPacketEnd))
                                {
                                    eCode = Main.ParseSetPointPacket(ref eList, i, out spStruct);
                                    if (eCode == (byte)ParsePacketCode.ParseOK)
                                    {
                                        i += spStruct.PacketLength;
                                        // A setpoint packet before any settings packet is an order
                                        // error (E007).
                                        if (sCount != 0)
                                        {
                                            // Создание блока уставок архива
                                            byte buffByte = 0;
                                            // Setpoint packets must enable the same channels as
                                            // the first settings packet, checked the same way as
                                            // for settings (E008).
                                            for (byte j = 0; j < 24; j++)
                                            {
                                                if (spStruct.ChannelEnabled[j] == 1)
                                                {
                                                    if (eNumber[buffByte] != j)
                                                    {
                                                        strList.Add("E008|Несоответствие номеров каналов");
                                                        Interface.waitScreenThreadExit.Set();
                                                        Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromMinutes(1));
                                                        Form1.SelfRef.BeginInvoke(new Interface.DrawPreviewDelegate(Interface.DrawPreviewInterface), 0, fPath, eList.Length, strList).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
                                                        readArchiveThreadClose.Set();
                                                        return;
                                                    }
                                                    buffByte++;
                                                    if (buffByte == channelCount)
                                                        break;
                                                }
                                            }
                                            // The first setpoint packet supplies four limits and
                                            // four enable flags per channel.
                                            if (spCount == 0)
                                            {
                                                for (int j = 0; j < channelCount; j++)
                                                {
                                                    Main.archiveStruct.ChannelStructs[j].SetpointLimits = new float[4];
                                                    Main.archiveStruct.ChannelStructs[j].SetpointEnabled = new byte[4];
                                                    for (int k = 0; k < 4; k++)
                                                    {
                                                        Main.archiveStruct.ChannelStructs[j].SetpointLimits[k] = spStruct.SetPointValue[j][k];
                                                        Main.archiveStruct.ChannelStructs[j].SetpointEnabled[k] = spStruct.SetPointEnabled[j][k];
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Later setpoint packets must repeat the same
                                                // limits; only SetpointLimits are compared, so a
                                                // change in the enable flags alone passes.
                                                for (int j = 0; j < channelCount; j++)
                                                {
                                                    for (int k = 0; k < 4; k++)
                                                    {
                                                        if (Main.archiveStruct.ChannelStructs[j].SetpointLimits[k] != spStruct.SetPointValue[j][k])
                                                        {
                                                            strList.Add("E010|Несоответствие параметров канала");
                                                            Interface.waitScreenThreadExit.Set();
                                                            Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromMinutes(1));
                                                            Form1.SelfRef.BeginInvoke(new Interface.DrawPreviewDelegate(Interface.DrawPreviewInterface), 0, fPath, eList.Length, strList).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
                                                            readArchiveThreadClose.Set();
                                                            return;
                                                        }
                                                    }
                                                }
                                            }
                                            spCount++;
                                            stepCount++;
                                        }
                                        else
                                        {
                                            strList.Add("E007|Нарушение порядка следования пакетов архива");
                                            Interface.waitScreenThreadExit.Set();
                                            Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromMinutes(1));
                                            Form1.SelfRef.BeginInvoke(new Interface.DrawPreviewDelegate(Interface.DrawPreviewInterface), 0, fPath, eList.Length, strList).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
                                            readArchiveThreadClose.Set();
                                            return;
                                        }
                                    }
                                }
                            }
                            // Конец блока разбора
                            lock (Interface.lockProgressBarValue)
                            {
                                // The second pass moves the bar from 50 to 100 by stored packets;
                                // e.g. 30 of 60 shows 75.
                                Interface.progressBarValue = (float)stepCount / allPacket * 50f + 50f; // * 50 для дальнейших расчетов
                            }
                        }
                    }
                }
            }
            catch
            {
                // Catches any exception inside the file block, including the throw on too many
                // error lines, closes the wait screen and shows a read error instead of a preview.
                Interface.waitScreenThreadExit.Set();
                Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromMinutes(1));
                Interface.MessageBoxFunc(Form1.SelfRef, "Ошибка чтения файла архива", "Внимание");
                readArchiveThreadClose.Set();
                return;
            }
            // Display needs at least two data points plus one settings and one setpoint packet;
            // these are second-pass counts, so only packets stored in the archive count.
            if ((dCount < 2) || (sCount == 0) || (spCount == 0))
            {
                strList.Add("E011|Недостаточное количество пакетов в архиве для отображения");
                Interface.waitScreenThreadExit.Set();
                Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromMinutes(1));
                Form1.SelfRef.BeginInvoke(new Interface.DrawPreviewDelegate(Interface.DrawPreviewInterface), 0, fPath, eList.Length, strList).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
                readArchiveThreadClose.Set();
                return;
            }
            // The counts are stored only after the archive passed every check.
            Main.archiveStruct.PacketDataCount = dCount;
            Main.archiveStruct.PacketSettingCount = sCount;
            Main.archiveStruct.PacketSetPointCount = spCount;
            // Перезапись превью архива
            lock (Preview.lockPreview)
            {
                // If the preview bitmap cannot be drawn, the thread closes the wait screen and
                // ends without a message and without waiting for the screen to close.
                if (Preview.DrawPreview(997, 408, out Preview.previewBitmap) != 0) // (997 x 408) пикс - размер PictureBox в Form1
                {
                    Interface.waitScreenThreadExit.Set();
                    readArchiveThreadClose.Set();
                    return;
                }
            }
            Interface.waitScreenThreadExit.Set();
            // The preview is handed over with flag 1 only after the wait screen confirms it
            // closed; otherwise the error flag is set and a restart is requested.
            if (Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromMinutes(1)))
            {
                Form1.SelfRef.BeginInvoke(new Interface.DrawPreviewDelegate(Interface.DrawPreviewInterface), 1, fPath, eList.Length, strList).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
            }
            else
            {
                Main.threadStopErrorFlag = 1;
                Interface.MessageBoxFunc(Form1.SelfRef, "Ошибка, перезапустите программу", "Внимание");
            }
            readArchiveThreadClose.Set();
        }

        /// <summary>
        /// Запись файла настроек программы
        /// </summary>
        /// <param name="obj">Настройки программы для сохранения</param>
        public static void WriteApplicationSettingThread(object obj)
        {
            // Marks the writer as running; it is set again when the write finishes, whether or not
            // it succeeded.
            writeApplicationSettingThreadClose.Reset();
            // The object argument must be a Main.ApplicationSettingStruct, as passed by
            // WriteApplicationSettingFunc.
            if (!WriteApplicationSetting((Main.ApplicationSettingStruct)obj))
            {
                Interface.MessageBoxFunc(Form1.SelfRef, "Ошибка сохранения настроек программы", "Внимание");
            }
            writeApplicationSettingThreadClose.Set();
        }

        /// <summary>
        /// Чтение файла настроек программы
        /// </summary>
        public static void ReadApplicationSettingThread()
        {
            // Marks the settings reader as running until the settings are published below.
            readApplicationSettingThreadClose.Reset();
            Main.ApplicationSettingStruct applicationSetting;
            // The three messages below are chosen by comparing the return code with members of
            // ReadApplicationSettingCode.
            byte rFlag = ReadApplicationSetting(out applicationSetting);
            if (rFlag == (byte)ReadApplicationSettingCode.FileReadError)
            {
                Interface.MessageBoxFunc(Form1.SelfRef, "Ошибка чтения файла настроек программы, будут использованы значения настроек по умолчанию", "Внимание");
            }
            else
            if (rFlag == (byte)ReadApplicationSettingCode.BadFileStructure)
            {
                Interface.MessageBoxFunc(Form1.SelfRef, "Обнаружено нарушение структуры файла настроек программы, будут использованы значения настроек по умолчанию", "Внимание");
            }
            else
            if (rFlag == (byte)ReadApplicationSettingCode.BadFileValue)
            {
                Interface.MessageBoxFunc(Form1.SelfRef, "Обнаружено некорректное значение в файле настроек программы, будут использованы значения настроек по умолчанию", "Внимание");
            }
            // Any nonzero code replaces every field with defaults, including fields a code-3 read
            // had already filled.
            if (rFlag != 0)
            {
                applicationSetting.CurrentPrinter = string.Empty;
                applicationSetting.OrientationMode = (byte)Print.PageOrientationPrint.Portrait;
                applicationSetting.ScaleMode = (byte)Print.ScalePrint.Single;
                applicationSetting.FlagPrintEnabled = 1;
                applicationSetting.MonochromeModeEnabled = 0;
                // The default has no protocol elements, but the list is non-null so later code can
                // add to it.
                applicationSetting.UserProtocolElementList = new List<Print.UserProtocolElementStruct>();
                applicationSetting.PositionHelpEnabled = 0;
                applicationSetting.UserProtocolElementDirectory = AppDomain.CurrentDomain.BaseDirectory;
                applicationSetting.UserProtocolElementEnabled = 0;
                applicationSetting.CursorMode = 0;
                // Defaults supply one color for each of the 24 channels, matching the 24 lines
                // WriteApplicationSetting writes.
                applicationSetting.ChannelColor = new Color[24];
                applicationSetting.ChannelColor[0] = Color.FromArgb(148, 0, 211);
                applicationSetting.ChannelColor[1] = Color.FromArgb(106, 90, 205);
                applicationSetting.ChannelColor[2] = Color.FromArgb(31, 31, 252);
                applicationSetting.ChannelColor[3] = Color.FromArgb(65, 105, 255);
                applicationSetting.ChannelColor[4] = Color.FromArgb(100, 149, 237);
                applicationSetting.ChannelColor[5] = Color.FromArgb(0, 206, 209);
                applicationSetting.ChannelColor[6] = Color.FromArgb(102, 205, 170);
                applicationSetting.ChannelColor[7] = Color.FromArgb(95, 158, 160);
                applicationSetting.ChannelColor[8] = Color.FromArgb(173, 255, 47);
                applicationSetting.ChannelColor[9] = Color.FromArgb(50, 205, 50);
                applicationSetting.ChannelColor[10] = Color.FromArgb(107, 142, 35);
                applicationSetting.ChannelColor[11] = Color.FromArgb(0, 100, 0);
                applicationSetting.ChannelColor[12] = Color.FromArgb(165, 23, 42);
                applicationSetting.ChannelColor[13] = Color.FromArgb(166, 108, 70);
                applicationSetting.ChannelColor[14] = Color.FromArgb(188, 143, 143);
                applicationSetting.ChannelColor[15] = Color.FromArgb(184, 134, 11);
                applicationSetting.ChannelColor[16] = Color.FromArgb(189, 183, 107);
                applicationSetting.ChannelColor[17] = Color.FromArgb(255, 222, 173);
                applicationSetting.ChannelColor[18] = Color.FromArgb(255, 215, 0);
                applicationSetting.ChannelColor[19] = Color.FromArgb(244, 155, 122);
                applicationSetting.ChannelColor[20] = Color.FromArgb(255, 165, 0);
                applicationSetting.ChannelColor[21] = Color.FromArgb(210, 105, 30);
                applicationSetting.ChannelColor[22] = Color.FromArgb(255, 181, 197);
                applicationSetting.ChannelColor[23] = Color.FromArgb(255, 20, 147);
                // All default directories are the program's base directory, the same fallback the
                // reader uses for missing directories.
                applicationSetting.ExportCSVDirectory = AppDomain.CurrentDomain.BaseDirectory;
                applicationSetting.ArchiveDirectory = AppDomain.CurrentDomain.BaseDirectory;
                applicationSetting.ReportDirectory = AppDomain.CurrentDomain.BaseDirectory;
                applicationSetting.FormWidth = 1021;
                applicationSetting.FormHeight = 705;
                applicationSetting.SplitterDistance = 0;
                applicationSetting.MainFormLocationX = 0;
                applicationSetting.MainFormLocationY = 0;
                applicationSetting.CursorFormLocationX = 0;
                applicationSetting.CursorFormLocationY = 0;
                applicationSetting.PreviewFormLocationX = 0;
                applicationSetting.PreviewFormLocationY = 0;
                applicationSetting.PrintFormLocationX = 0;
                applicationSetting.PrintFormLocationY = 0;
                applicationSetting.PreviewPrintFormLocationX = 0;
                applicationSetting.PreviewPrintFormLocationY = 0;
                applicationSetting.UserElementsFormLocationX = 0;
                applicationSetting.UserElementsFormLocationY = 0;
                applicationSetting.FindFormLocationX = 0;
                applicationSetting.FindFormLocationY = 0;
                applicationSetting.PreviewPrintFormWidth = 1000;
                applicationSetting.PreviewPrintFormHeight = 700;
                applicationSetting.FindValueDirect = 0;
                applicationSetting.FindEventDirect = 0;
                applicationSetting.FindType = 0;
                applicationSetting.FindEvent = 0;
                applicationSetting.MaximizeFlag = 0;
                // The defaults are written back at once, so the next start finds a file that
                // passes every check; this call runs on the current thread.
                if (!WriteApplicationSetting(applicationSetting))
                {
                    Interface.MessageBoxFunc(Form1.SelfRef, "Ошибка перезаписи файла настроек программы", "Внимание");
                }
            }
            // Publishing under Main.lockApplicationSetting keeps other threads from reading a
            // half-assigned value.
            lock (Main.lockApplicationSetting)
            {
                Main.applicationSettingStruct = applicationSetting;
            }
            // The same settings are passed to Interface.ReadApplicationSettingInterface after
            // publishing.
            Interface.ReadApplicationSettingInterface(applicationSetting);
            // applicationIsRun is set only after the settings are published, so code waiting on it
            // sees the loaded or default values.
            Main.applicationIsRun.Set();
            readApplicationSettingThreadClose.Set();
        }

        #endregion

        #region Экспорт данных архива в CSV файл

        /// <summary>
        /// Экспорт данных архива в CSV файл
        /// </summary>
        /// <param name="obj">Полное имя CSV файла</param>
        public static void ExportArchiveCSVThread(object obj)
        {
            // Marks the export as running; every return path below sets the event again.
            exportArchiveCSVThreadClose.Reset();
            string fName = (string)obj;
            // The row count comes from the loaded archive, so Main.archiveStruct must hold an
            // archive accepted by ReadArchiveThread; allStep is a float so the progress division
            // below is not integer division.
            float allStep = Main.archiveStruct.DateTime.Length;
            // The same event order as in ReadArchiveThread: 0 stops at once, 1 cancels and closes
            // the wait screen.
            ManualResetEvent[] mrEvent = new ManualResetEvent[] { Main.allThreadExit, exportArchiveCSVThreadExit };
            Interface.WaitScreenStruct waitScreenParametrs = new Interface.WaitScreenStruct();
            waitScreenParametrs.DescriptionText = "Ожидайте";
            waitScreenParametrs.ProcentText = "0.0%";
            waitScreenParametrs.CancelButtonShow = (byte)ButtonStatus.Visible;
            waitScreenParametrs.FormHeight = 100;
            Interface.WaitScreenThreadFunc(waitScreenParametrs);
            try
            {
                // FileMode.Create overwrites an existing file; returning inside the using blocks
                // disposes the writer, so rows written before a stop or cancel stay in the file.
                using (FileStream fStream = new FileStream(fName, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter sWriter = new StreamWriter(fStream, Encoding.UTF8))
                    {
                        // Создание и запись строки заголовка
                        string headString = "dateTime";
                        // The header always has 1 + 24 × 7 = 169 columns: per hardware channel an
                        // enabled flag, value, status and four setpoint columns, whatever the
                        // archive's channel count.
                        for (byte i = 1; i <= 24; i++)
                        {
                            headString += ";enabled" + i.ToString(CultureInfo.InvariantCulture) + ";value" + i.ToString(CultureInfo.InvariantCulture) + ";status" + i.ToString(CultureInfo.InvariantCulture);
                            for (byte j = 1; j <= 4; j++)
                            {
                                headString += ";setpoint" + i.ToString(CultureInfo.InvariantCulture) + "-" + j.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                        sWriter.WriteLine(headString);
                        // Создание массива уставок
                        byte[,] eArray = new byte[Main.archiveStruct.ChannelCount, 2];
                        for (byte i = 0; i < Main.archiveStruct.ChannelCount; i++)
                        {
                            byte minIndex = 0;
                            int minValue = Int32.MaxValue;
                            // Finds the smallest ChannelNumber from slot i onward without
                            // swapping. When ChannelNumber rises with slot index, as
                            // ReadArchiveThread assigns it from ascending flags, the minimum sits
                            // at i. E.g. numbers {2, 5, 9} give pairs (2, 0), (5, 1), (9, 2).
                            for (byte j = i; j < Main.archiveStruct.ChannelCount; j++)
                            {
                                if (minValue > Main.archiveStruct.ChannelStructs[j].ChannelNumber)
                                {
                                    minIndex = j;
                                    minValue = Main.archiveStruct.ChannelStructs[j].ChannelNumber;
                                }
                            }
                            eArray[i, 0] = (byte)minValue;
                            eArray[i, 1] = minIndex;
                        }
                        // Запись данных архива
                        for (int i = 0; i < allStep; i++)
                        {
                            int eFlag = WaitHandle.WaitAny(mrEvent, TimeSpan.Zero);
                            if (eFlag == 0) // остановить чтение
                            {
                                exportArchiveCSVThreadClose.Set();
                                return;
                            }
                            if (eFlag == 1) // отменить чтение
                            {
                                Interface.waitScreenThreadExit.Set();
                                exportArchiveCSVThreadClose.Set();
                                return;
                            }
                            // The invariant culture keeps the date separators as written in the
                            // format string on any machine.
                            string valueString = Main.archiveStruct.DateTime[i].ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            int eNumber = 0;
                            // Walks all 24 hardware channel numbers; eNumber advances through
                            // eArray only when the current pair's channel number equals j, so
                            // absent channels get placeholder columns.
                            for (int j = 0; j < 24; j++)
                            {
                                if (eNumber < Main.archiveStruct.ChannelCount)
                                {
                                    if (eArray[eNumber, 0] == j)
                                    {
                                        // Values use three decimals with a dot, and status is
                                        // written as its number.
                                        valueString += ";1;" + Main.archiveStruct.ChannelStructs[eArray[eNumber, 1]].Value[i].ToString("F3", CultureInfo.InvariantCulture) + ";" + Main.archiveStruct.ChannelStructs[eArray[eNumber, 1]].Status[i].ToString(CultureInfo.InvariantCulture);
                                        for (byte j1 = 0; j1 < 4; j1++)
                                        {
                                            if (Main.archiveStruct.ChannelStructs[eArray[eNumber, 1]].SetpointEnabled[j1] == 1)
                                            {
                                                // Each enabled setpoint is one bit of SetpointValue,
                                                // bit j1 for setpoint j1 + 1; e.g. 5 (binary 0101)
                                                // with all four enabled gives ";1;0;1;0".
                                                valueString += ";" + ((Main.archiveStruct.ChannelStructs[eArray[eNumber, 1]].SetpointValue[i] >> j1) & 1).ToString(CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                // A disabled setpoint always writes 0, whatever its
                                                // bit.
                                                valueString += ";0";
                                            }
                                        }
                                        eNumber++;
                                    }
                                    else
                                    {
                                        // Placeholder of seven fields, keeping every row aligned
                                        // with the 169-column header.
                                        valueString += ";0;0.000;0;0;0;0;0";
                                    }
                                }
                                else
                                {
                                    // Once all archive channels are written, the remaining
                                    // hardware channels get the same placeholder.
                                    valueString += ";0;0.000;0;0;0;0;0";
                                }
                            }
                            sWriter.WriteLine(valueString);
                            lock (Interface.lockProgressBarValue)
                            {
                                // Example: row 250 of 1000 shows 25; the last row shows slightly
                                // under 100 because i starts at 0.
                                Interface.progressBarValue = i / allStep * 100f;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any IO or data exception closes the wait screen, waits up to a minute for it,
                // and shows an export error.
                Interface.waitScreenThreadExit.Set();
                Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromMinutes(1));
                Interface.MessageBoxFunc(Form1.SelfRef, "Ошибка экспорта архива", "Внимание");
                exportArchiveCSVThreadClose.Set();
                return;
            }
            // On success the wait screen is closed without waiting for it.
            Interface.waitScreenThreadExit.Set();
            exportArchiveCSVThreadClose.Set();
        }

        #endregion

        #region Сохранения сводки о архиве в текстовый файл

        /// <summary>
        /// Сохранения сводки о архиве в текстовый файл
        /// </summary>
        /// <param name="obj">Полное имя файла сводки</param>
        public static void SaveArchiveInfoThread(object obj)
        {
            // Marks the summary writer as running; the event is set again when it ends.
            saveArchiveInfoThreadClose.Reset();
            string fName = (string)obj;
            // Five general lines plus a section header, then six lines per channel; e.g. two
            // channels give 18 lines, the second channel's block at indexes 12..17.
            string[] strArr = new string[6 + 6 * Main.archiveStruct.ChannelCount];
            Interface.WaitScreenStruct waitScreenParametrs = new Interface.WaitScreenStruct();
            waitScreenParametrs.DescriptionText = "Ожидайте";
            waitScreenParametrs.ProcentText = string.Empty;
            // No cancel button and no percent text, as this runs as a single write.
            waitScreenParametrs.CancelButtonShow = (byte)ButtonStatus.Unavailable;
            waitScreenParametrs.FormHeight = 64;
            Interface.WaitScreenThreadFunc(waitScreenParametrs);
            // Общая информация
            strArr[0] = "---- ОБЩАЯ ИНФОРМАЦИЯ ----";
            strArr[1] = "Имя файла:                   " + Main.archiveStruct.FileName;
            // The serial number is padded to seven digits, e.g. 1234 becomes "0001234".
            strArr[2] = "Серийный номер регистратора: " + Main.archiveStruct.SerialNumber.ToString("0000000", CultureInfo.InvariantCulture);
            strArr[3] = "Такт архива:                 " + Main.archiveStruct.Interval.ToString(CultureInfo.InvariantCulture) + " с";
            strArr[4] = "Количество каналов:          " + Main.archiveStruct.ChannelCount.ToString(CultureInfo.InvariantCulture);
            // Информация о каналах
            strArr[5] = "---- ПАРАМЕТРЫ КАНАЛОВ ----";
            for (byte i = 0; i < Main.archiveStruct.ChannelCount; i++)
            {
                // Channels are listed by archive slot, but labeled with their hardware number plus
                // one.
                strArr[6 + 6 * i] = "---- Канал " + (Main.archiveStruct.ChannelStructs[i].ChannelNumber + 1).ToString(CultureInfo.InvariantCulture);
                strArr[7 + 6 * i] = "Тип ПД:            ";
                // TypePD codes 0..22 map to fixed sensor descriptions; any other code prints the
                // unknown-type text instead of failing.
                switch (Main.archiveStruct.ChannelStructs[i].TypePD)
                {
                    case 0:
                        strArr[7 + 6 * i] += "ТС 50М W=1,4260 Cu65 -50...+200 °C";
                        break;
                    case 1:
                        strArr[7 + 6 * i] += "ТС 53М W=1,4260 Cu63 -50...+200 °C";
                        break;
                    case 2:
                        strArr[7 + 6 * i] += "ТС 100М W=1,4260 Cu61 -50...+200 °C";
                        break;
                    case 3:
                        strArr[7 + 6 * i] += "ТС 50М W=1,4280 Cu85 -50...+200 °C";
                        break;
                    case 4:
                        strArr[7 + 6 * i] += "ТС 53М W=1,4280 Cu83 -50...+200 °C";
                        break;
                    case 5:
                        strArr[7 + 6 * i] += "ТС 100М W=1,4280 Cu81 -50...+200 °C";
                        break;
                    case 6:
                        strArr[7 + 6 * i] += "ТС 50П W=1,3910 PtH5 -50...+600 °C";
                        break;
                    case 7:
                        strArr[7 + 6 * i] += "ТС 100П W=1,3910 PtH1 -50...+600 °C";
                        break;
                    case 8:
                        strArr[7 + 6 * i] += "ТС Pt100 W=1,3850 Ptb1 -50...+600 °C";
                        break;
                    case 9:
                        strArr[7 + 6 * i] += "ТП ТЖК(J) FC -50...+1100 °C";
                        break;
                    case 10:
                        strArr[7 + 6 * i] += "ТП ТХК(L) HE -50...+600 °C";
                        break;
                    case 11:
                        strArr[7 + 6 * i] += "ТП ТХА(K) HA -50...+1300 °C";
                        break;
                    case 12:
                        strArr[7 + 6 * i] += "ТП ТПП(S) PP 0...+1700 °C";
                        break;
                    case 13:
                        strArr[7 + 6 * i] += "ТП ТПР(B) Pr +300...+1800 °C";
                        break;
                    case 14:
                        strArr[7 + 6 * i] += "ТП ТВР(A-1) BP 0...+2500 °C";
                        break;
                    case 15:
                        strArr[7 + 6 * i] += "Напряжение 0...20 мВ";
                        break;
                    case 16:
                        strArr[7 + 6 * i] += "Напряжение 0...50 мВ";
                        break;
                    case 17:
                        strArr[7 + 6 * i] += "Напряжение 0...100 мВ";
                        break;
                    case 18:
                        strArr[7 + 6 * i] += "Напряжение 0...1000 мВ";
                        break;
                    case 19:
                        strArr[7 + 6 * i] += "Ток 0...20 мА";
                        break;
                    case 20:
                        strArr[7 + 6 * i] += "Ток 4...20 мА";
                        break;
                    case 21:
                        strArr[7 + 6 * i] += "Ток 0...5 мА";
                        break;
                    case 22:
                        strArr[7 + 6 * i] += "Сопротивление 0...320 Ом";
                        break;
                    default:
                        strArr[7 + 6 * i] += "неизвестный тип первичного преобразователя";
                        break;
                }
                // Max and Min are printed with three decimals and a dot.
                strArr[8 + 6 * i] = "ВПИ:               " + Main.archiveStruct.ChannelStructs[i].Max.ToString("F3", CultureInfo.InvariantCulture);
                strArr[9 + 6 * i] = "НПИ:               " + Main.archiveStruct.ChannelStructs[i].Min.ToString("F3", CultureInfo.InvariantCulture);
                strArr[10 + 6 * i] = "Единицы измерения: " + Main.archiveStruct.ChannelStructs[i].ValueName;
                strArr[11 + 6 * i] = "Активные уставки:  ";
                byte flag = 0;
                // SetpointEnabled is filled by the first setpoint packet, and ReadArchiveThread
                // accepts only archives with at least one, so it exists for a loaded archive.
                for (byte j = 0; j < Main.archiveStruct.ChannelStructs[i].SetpointEnabled.Length; j++)
                {
                    if (Main.archiveStruct.ChannelStructs[i].SetpointEnabled[j] == 1)
                    {
                        // A comma is added only before the second and later active setpoints, e.g.
                        // "№1 - 12.500, №3 - 40.000".
                        if (flag != 0)
                        {
                            strArr[11 + 6 * i] += ", ";
                        }
                        strArr[11 + 6 * i] += "№" + (j + 1).ToString(CultureInfo.InvariantCulture) + " - " + Main.archiveStruct.ChannelStructs[i].SetpointLimits[j].ToString("F3", CultureInfo.InvariantCulture);
                        flag++;
                    }
                }
            }
            try
            {
                // Written in UTF-8 in one call.
                File.WriteAllLines(fName, strArr, Encoding.UTF8);
            }
            catch
            {
                // On a failed write the wait screen is closed after waiting up to a minute, and an
                // error message is shown.
                Interface.waitScreenThreadExit.Set();
                Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromMinutes(1));
                Interface.MessageBoxFunc(Form1.SelfRef, "Ошибка сохранения сводки архива", "Внимание");
                saveArchiveInfoThreadClose.Set();
            }
            Interface.waitScreenThreadExit.Set();
            saveArchiveInfoThreadClose.Set();
        }

        #endregion

        #region Поток работы с файлом пользовательских элементов протокола

        /// <summary>
        /// Поток экспорта пользовательских элементов протокола
        /// </summary>
        /// <param name="obj">Данные для экспорта</param>
        public static void UserProtocolElementExportThread(object obj)
        {
            // Marks the export as running until the calls below finish.
            userProtocolElementExportThreadClose.Reset();
            // The object argument must be a UserProtocolElementExportStruct, so path and list
            // arrive together.
            UserProtocolElementExportStruct uStruct = (UserProtocolElementExportStruct)obj;
            // The work is bracketed by calls passing 0 before and 1 after to
            // UserProtocolElementImportExportInterface on Form8's UI thread.
            Form8.SelfRef.BeginInvoke(new Interface.UserProtocolElementImportExportDelegate(Interface.UserProtocolElementImportExportInterface), 0).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
            // Any nonzero code from UserProtocolElementExport shows the same message; its only
            // failure code is 1.
            if (UserProtocolElementExport(uStruct) != 0)
            {
                Interface.MessageBoxFunc(Form8.SelfRef, "Ошибка экспорта пользовательских элементов протокола", "Внимание");
            }
            Form8.SelfRef.BeginInvoke(new Interface.UserProtocolElementImportExportDelegate(Interface.UserProtocolElementImportExportInterface), 1).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
            userProtocolElementExportThreadClose.Set();
        }

        /// <summary>
        /// Поток импорта пользовательских элементов протокола
        /// </summary>
        /// <param name="obj">Полное имя файла для импорта</param>
        public static void UserProtocolElementImportThread(object obj)
        {
            // Marks the import as running; the event is set again after the closing UI call.
            userProtocolElementImportThreadClose.Reset();
            string filePath = (string)obj;
            Form8.SelfRef.BeginInvoke(new Interface.UserProtocolElementImportExportDelegate(Interface.UserProtocolElementImportExportInterface), 0).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
            byte eFlag;
            List<Print.UserProtocolElementStruct> uList = new List<Print.UserProtocolElementStruct>();
            // uList is replaced by the list UserProtocolElementImport creates, so the list built
            // just above is not used.
            eFlag = UserProtocolElementImport(filePath, out uList);
            // Codes 1, 2 and 3 each show their own message through Form8's UI thread; only code 0
            // changes any state.
            if (eFlag == 1)
            {
                Form8.SelfRef.BeginInvoke(new Interface.MessageBoxDelegate(Interface.MessageBoxInterface), Form8.SelfRef, "Ошибка чтения файла", "Внимание").AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
            }
            else
                if (eFlag == 2)
            {
                Form8.SelfRef.BeginInvoke(new Interface.MessageBoxDelegate(Interface.MessageBoxInterface), Form8.SelfRef, "Нарушение структуры файла", "Внимание").AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
            }
            else
                if (eFlag == 3)
            {
                Form8.SelfRef.BeginInvoke(new Interface.MessageBoxDelegate(Interface.MessageBoxInterface), Form8.SelfRef, "Обнаружено некорректное содержимое файла", "Внимание").AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
            }
            else
                if (eFlag == 0)
            {
                // On success the imported elements replace the stored protocol elements in place.
                Main.ApplicationSettingStruct applicationSetting;
                lock (Main.lockApplicationSetting)
                {
                    // Перезапись пользовательских элементов протокола
                    Main.applicationSettingStruct.UserProtocolElementList.Clear();
                    for (int i = 0; i < uList.Count; i++)
                    {
                        Main.applicationSettingStruct.UserProtocolElementList.Add(uList[i]);
                    }
                    applicationSetting = Main.applicationSettingStruct;
                }
                // The updated settings are saved on a separate background thread, so the import
                // does not wait for the write.
                WriteApplicationSettingFunc(applicationSetting);
                Bitmap bmap;
                // Builds a bitmap of the imported elements, passing -1 and the Invisible template,
                // and hands the list and bitmap to Form8.
                Print.UserProtocolElementSetting(uList, -1, (byte)Print.ProtocolTemplate.Invisible, out bmap);
                Form8.SelfRef.BeginInvoke(new Interface.UserProtocolElementImportDelegate(Interface.UserProtocolElementImportInterface), uList, bmap).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
            }
            // The closing call with 1 runs on every code, including the failure codes.
            Form8.SelfRef.BeginInvoke(new Interface.UserProtocolElementImportExportDelegate(Interface.UserProtocolElementImportExportInterface), 1).AsyncWaitHandle.WaitOne(Interface.asyncTimeWait);
            userProtocolElementImportThreadClose.Set();
        }

        #region Переменные открытия и закрытия асинхронных потоков

        /// <summary>
        /// Close events start signaled, meaning no such thread is running; each thread resets its
        /// own on entry and sets it on leaving, so other code can wait on them.
        /// </summary>
        public static ManualResetEvent readArchiveThreadClose = new ManualResetEvent(true);
        /// <summary>
        /// Exit events start unset; setting readArchiveThreadExit or exportArchiveCSVThreadExit
        /// asks the matching loop to cancel at its next poll, and this file itself only reads them.
        /// </summary>
        public static ManualResetEvent readArchiveThreadExit = new ManualResetEvent(false);
        public static ManualResetEvent writeApplicationSettingThreadClose = new ManualResetEvent(true);
        public static ManualResetEvent readApplicationSettingThreadClose = new ManualResetEvent(true);
        public static ManualResetEvent exportArchiveCSVThreadClose = new ManualResetEvent(true);
        public static ManualResetEvent exportArchiveCSVThreadExit = new ManualResetEvent(false);
        public static ManualResetEvent saveArchiveInfoThreadClose = new ManualResetEvent(true);
        public static ManualResetEvent userProtocolElementExportThreadClose = new ManualResetEvent(true);
        public static ManualResetEvent userProtocolElementImportThreadClose = new ManualResetEvent(true);

        /// <summary>
        /// Serializes the read and write of settings.dat between ReadApplicationSetting and the
        /// writer threads.
        /// </summary>
        private static Object lockWriteReadApplicationSettingFile = new Object();

        #endregion

        #endregion
    }
}
