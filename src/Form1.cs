/*
 * Main archive-viewer window: it builds its menus, toolbar, chart picture box and the channel and
 * event tables in code, then turns user commands into updates of shared state in Main under its
 * locks, followed by a signal on one of Main's events so other code redraws. Slow work such as
 * reading settings, opening an archive, exporting, the archive summary and the update check runs
 * on named background threads started through StartThread. Settings are read on load and written
 * when a folder, the cursor mode or the window layout changes. Dialogs for printing, cursors and
 * search are positioned from stored coordinates.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace ArchiveViewer
{
    /// <summary>
    /// Главное окно программы
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Static handle to the main window, assigned in the constructor, so the most recently
        /// constructed Form1 is the one returned.
        /// </summary>
        public static Form1 SelfRef { get; set; }

        private MenuStrip menuStrip1;
        private ToolStripMenuItem файлToolStripMenuItem;
        private ToolStripMenuItem графикToolStripMenuItem;
        private ToolStripMenuItem каналыToolStripMenuItem;
        private ToolStripMenuItem справкаToolStripMenuItem;
        public ToolStripMenuItem открытьToolStripMenuItem;
        public ToolStripMenuItem экспортВcsvToolStripMenuItem;
        public ToolStripMenuItem сводкаПоАрхивуToolStripMenuItem;
        public ToolStripMenuItem печатьToolStripMenuItem;
        public ToolStripMenuItem выборИнтервалаToolStripMenuItem;
        public ToolStripMenuItem поУмолчаниюToolStripMenuItem;
        public ToolStripMenuItem работаСКурсорамиToolStripMenuItem;
        public ToolStripMenuItem увеличениеToolStripMenuItem;
        public ToolStripMenuItem увеличитьToolStripMenuItem;
        public ToolStripMenuItem уменьшитьToolStripMenuItem1;
        public ToolStripMenuItem исходныйМасштабToolStripMenuItem;
        public ToolStripMenuItem максимальноеToolStripMenuItem;
        public ToolStripMenuItem среднееЗначениеToolStripMenuItem;
        public ToolStripMenuItem минимальноеЗначениеToolStripMenuItem;
        public ToolStripMenuItem выбратьВсеКаналыToolStripMenuItem;
        public ToolStripMenuItem отключитьВсеКаналыToolStripMenuItem;
        public ToolStripMenuItem поискToolStripMenuItem;
        private ToolStripMenuItem проверкаОбновленийToolStripMenuItem;

        private ToolStrip toolStrip1;
        /// <summary>
        /// Toolbar buttons are public so other classes can reach them; each one is created disabled
        /// by Button.
        /// </summary>
        public ToolStripButton toolStripButton1;
        public ToolStripButton toolStripButton2;
        public ToolStripButton toolStripButton3;
        public ToolStripButton toolStripButton4;
        public ToolStripButton toolStripButton5;
        public ToolStripButton toolStripButton6;
        public ToolStripButton toolStripButton7;
        public ToolStripButton toolStripButton8;
        public ToolStripButton toolStripButton9;
        public ToolStripButton toolStripButton10;
        public ToolStripButton toolStripButton11;
        public ToolStripButton toolStripButton12;
        public ToolStripButton toolStripButton13;
        public ToolStripButton toolStripButton14;
        public ToolStripButton toolStripButton15;

        public PictureBox pictureBox1;
        public Panel panel3;
        public Panel panel4;
        public Panel panel5;
        public Label label3;
        public Label label4;
        private SplitContainer splitContainer1;
        public DataGridView dataGridView1;
        public DataGridView dataGridView2;

        public Form1()
        {
            InitializeComponent();
            SelfRef = this;
            Text = "Просмотр архивов регистратора " + typeof(Form1).Assembly.GetName().Version.ToString(3);
        }

        /// <summary>
        /// Запускает поток в фоновом режиме
        /// </summary>
        private static void StartThread(ParameterizedThreadStart start, string name, object parameter)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Name = name;
            thread.Start(parameter);
        }

        /// <summary>
        /// Reads the shared settings under lockApplicationSetting, so a write running on another
        /// thread cannot be seen half done.
        /// </summary>
        private static Main.ApplicationSettingStruct GetSetting()
        {
            lock (Main.lockApplicationSetting)
            {
                return Main.applicationSettingStruct;
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Settings are read off the UI thread; the splitter is changed through BeginInvoke
            // because controls may only be touched on the thread that created them.
            StartThread(delegate
            {
                FileIO.ReadApplicationSettingThread();
                Main.ApplicationSettingStruct appSetting = GetSetting();
                Main.cursorMode = appSetting.CursorMode;
                BeginInvoke((MethodInvoker)delegate
                {
                    // A stored distance of zero or less leaves the 680 set in InitializeComponent
                    // in place.
                    if (appSetting.SplitterDistance > 0)
                    {
                        splitContainer1.SplitterDistance = appSetting.SplitterDistance;
                    }
                });
            }, "ReadApplicationSettingThread", null);
        }

        /// <summary>
        /// Window geometry is written into the shared settings under the lock, then the result is
        /// taken for saving outside it.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            Main.ApplicationSettingStruct appSetting;
            lock (Main.lockApplicationSetting)
            {
                // When maximized only the flag is stored, so the last normal size and location are
                // kept; when minimized, size and location are also left as they were.
                if (WindowState == FormWindowState.Maximized)
                {
                    Main.applicationSettingStruct.MaximizeFlag = 1;
                }
                else
                {
                    Main.applicationSettingStruct.MaximizeFlag = 0;
                    if (WindowState == FormWindowState.Normal)
                    {
                        Main.applicationSettingStruct.FormWidth = ClientSize.Width;
                        Main.applicationSettingStruct.FormHeight = ClientSize.Height;
                        Main.applicationSettingStruct.MainFormLocationX = Location.X;
                        Main.applicationSettingStruct.MainFormLocationY = Location.Y;
                    }
                }
                Main.applicationSettingStruct.SplitterDistance = splitContainer1.SplitterDistance;
                appSetting = Main.applicationSettingStruct;
            }
            // Settings are written only when UserProtocolElementList is not null; after that all
            // worker threads are stopped, with up to five seconds allowed.
            if (appSetting.UserProtocolElementList != null)
            {
                FileIO.WriteApplicationSettingThread(appSetting);
            }
            Main.StopAllThread(TimeSpan.FromSeconds(5));
        }

        #region Файл

        /// <summary>
        /// Opens an archive: the dialog starts in the remembered archive folder, that folder is
        /// updated from the chosen file, the reader thread's exit event is reset, and the file is
        /// then read on a background thread.
        /// </summary>
        private void открыть_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Все файлы|*.*";
            dialog.InitialDirectory = GetSetting().ArchiveDirectory;
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            RememberDirectory(dialog.FileName, delegate (string path) { Main.applicationSettingStruct.ArchiveDirectory = path; });
            FileIO.readArchiveThreadExit.Reset();
            StartThread(FileIO.ReadArchiveThread, "ReadArchiveThread", dialog.FileName);
        }

        /// <summary>
        /// Запоминает папку выбранного файла в настройках программы
        /// </summary>
        private static void RememberDirectory(string fileName, Action<string> setDirectory)
        {
            string path;
            if (Main.GetFilePath(fileName, out path))
            {
                Main.ApplicationSettingStruct appSetting;
                lock (Main.lockApplicationSetting)
                {
                    setDirectory(path);
                    appSetting = Main.applicationSettingStruct;
                }
                FileIO.WriteApplicationSettingFunc(appSetting);
            }
        }

        /// <summary>
        /// Диалог сохранения файла в папке initialDirectory
        /// </summary>
        private string SaveFileName(string filter, string initialDirectory, string fileName)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = filter;
            dialog.InitialDirectory = initialDirectory;
            dialog.FileName = fileName;
            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return null;
            }
            return dialog.FileName;
        }

        private void экспортВcsv_Click(object sender, EventArgs e)
        {
            // The suggested name reuses the archive file name with a .csv extension, so "data.bin"
            // becomes "data.csv"; the export thread's exit event is reset before the thread
            // starts.
            string fileName = SaveFileName("CSV|*.csv", GetSetting().ExportCSVDirectory, System.IO.Path.GetFileNameWithoutExtension(Main.archiveStruct.FileName) + ".csv");
            if (fileName == null)
            {
                return;
            }
            RememberDirectory(fileName, delegate (string path) { Main.applicationSettingStruct.ExportCSVDirectory = path; });
            FileIO.exportArchiveCSVThreadExit.Reset();
            StartThread(FileIO.ExportArchiveCSVThread, "ExportArchiveCSVThread", fileName);
        }

        private void сводкаПоАрхиву_Click(object sender, EventArgs e)
        {
            // Same flow as the CSV export, but with a .txt name and the report folder, and no exit
            // event is reset.
            string fileName = SaveFileName("Текст|*.txt", GetSetting().ReportDirectory, System.IO.Path.GetFileNameWithoutExtension(Main.archiveStruct.FileName) + ".txt");
            if (fileName == null)
            {
                return;
            }
            RememberDirectory(fileName, delegate (string path) { Main.applicationSettingStruct.ReportDirectory = path; });
            StartThread(FileIO.SaveArchiveInfoThread, "SaveArchiveInfoThread", fileName);
        }

        /// <summary>
        /// Collects the channel numbers of the first ChannelCount channel entries and copies the
        /// enable arrays under the lock for the print dialog.
        /// </summary>
        private void печать_Click(object sender, EventArgs e)
        {
            byte[] numbers = new byte[Main.archiveStruct.ChannelCount];
            for (int i = 0; i < numbers.Length; i++)
            {
                numbers[i] = Main.archiveStruct.ChannelStructs[i].ChannelNumber;
            }
            byte[] enabled;
            byte[][] setpoints;
            lock (Main.lockChartArchiveParametrs)
            {
                enabled = (byte[])Main.channelEnabled.Clone();
                // Array.Clone is shallow, so the outer setpoint array is new but its inner byte
                // arrays are still shared with Main.
                setpoints = (byte[][])Main.setpointEnabled.Clone();
            }
            Main.ApplicationSettingStruct appSetting = GetSetting();
            // printFormInitialization is set while Form6 is built and placed and reset just before
            // the modal ShowDialog.
            Interface.printFormInitialization.Set();
            Form6 form6 = new Form6(numbers, enabled, setpoints);
            form6.StartPosition = FormStartPosition.Manual;
            form6.Location = new Point(appSetting.PrintFormLocationX, appSetting.PrintFormLocationY);
            Interface.printFormInitialization.Reset();
            form6.ShowDialog(this);
        }

        #endregion

        #region График

        /// <summary>
        /// Redraws the interval-selection preview from the current Preview state.
        /// </summary>
        private void выборИнтервала_Click(object sender, EventArgs e)
        {
            Interface.DrawPreviewInterface(Preview.status, Preview.filePath, Preview.fileLength, Preview.errorList);
        }

        /// <summary>
        /// Режим работы с архивом: 0 - по умолчанию, 1 - курсоры, 2 - увеличение
        /// </summary>
        private void SetArchiveMode(byte mode)
        {
            if (mode != 1 && Interface.form4ShowFlag == 1)
            {
                Form4.SelfRef.Close();
                if (Interface.form4ShowFlag == 1)
                {
                    return;
                }
            }
            lock (Main.lockArchiveMode)
            {
                Main.archiveMode = mode;
            }
            // The toolbar button and menu item of each mode are checked together, so exactly one
            // pair is checked for modes 0 to 2.
            toolStripButton1.Checked = поУмолчаниюToolStripMenuItem.Checked = mode == 0;
            toolStripButton4.Checked = работаСКурсорамиToolStripMenuItem.Checked = mode == 1;
            toolStripButton5.Checked = увеличениеToolStripMenuItem.Checked = mode == 2;
            Main.refreshEvent.Set();
            // The cursor window opens only when entering mode 1 and it is not already shown.
            if (mode == 1 && Interface.form4ShowFlag == 0)
            {
                ShowCursorForm();
            }
        }

        /// <summary>
        /// Расчёт данных курсоров (как в Main.RefreshCursorThread) и открытие окна курсоров (Form4)
        /// </summary>
        private void ShowCursorForm()
        {
            byte compressFlag, cursorMode;
            int secondsInInterval;
            DateTime[] position;
            byte[] enabled;
            lock (Main.lockChartArchiveParametrs)
            {
                compressFlag = Main.compressFlag;
                cursorMode = Main.cursorMode;
                secondsInInterval = Main.archiveSecondsInInterval;
                position = (DateTime[])Main.cursorDateTimePosition.Clone();
                enabled = (byte[])Main.channelEnabled.Clone();
            }
            Main.ChannelCursorData[] cursorData;
            Main.CursorIntervalData cursorIntervalData;
            // With compressFlag 1 the values depend on cursor mode and seconds per interval;
            // otherwise the overload also returns adjusted cursor positions, which are written
            // back to Main.
            if (compressFlag == 1)
            {
                Main.CursorValue(position, cursorMode, secondsInInterval, enabled, out cursorData, out cursorIntervalData);
            }
            else
            {
                Main.CursorValue(position, enabled, out cursorData, out cursorIntervalData, out position);
                lock (Main.lockChartArchiveParametrs)
                {
                    Main.cursorDateTimePosition[0] = position[0];
                    Main.cursorDateTimePosition[1] = position[1];
                }
            }
            // The calculated data are published under lockCursorData before the window that shows
            // them is created.
            lock (Main.lockCursorData)
            {
                Main.cursorData = cursorData;
                Main.cursorIntervalData = cursorIntervalData;
            }
            Main.ApplicationSettingStruct appSetting = GetSetting();
            // cursorFormInitialization is reset while Form4 is built and placed, and set after
            // Show; form4ShowFlag is set before Show.
            Interface.cursorFormInitialization.Reset();
            Form4 form4 = new Form4(cursorData, position, cursorIntervalData);
            form4.Owner = this;
            form4.StartPosition = FormStartPosition.Manual;
            form4.Location = new Point(appSetting.CursorFormLocationX, appSetting.CursorFormLocationY);
            Interface.form4ShowFlag = 1;
            form4.Show();
            Interface.cursorFormInitialization.Set();
            Main.refreshEvent.Set();
        }

        private void поУмолчанию_Click(object sender, EventArgs e)
        {
            SetArchiveMode(0);
        }

        private void работаСКурсорами_Click(object sender, EventArgs e)
        {
            SetArchiveMode(1);
        }

        private void увеличение_Click(object sender, EventArgs e)
        {
            SetArchiveMode(2);
        }

        private void увеличить_Click(object sender, EventArgs e)
        {
            Graph.ZoomIn();
        }

        private void уменьшить_Click(object sender, EventArgs e)
        {
            Graph.ZoomOut();
        }

        /// <summary>
        /// Restores the original scale: zoom history is cleared, X returns to the preview cursor
        /// interval and Y to 0..1, then zoomEvent is signaled.
        /// </summary>
        private void исходныйМасштаб_Click(object sender, EventArgs e)
        {
            lock (Main.lockZoomHistoryList)
            {
                Main.zoomHistoryList.Clear();
            }
            lock (Main.lockChartArchiveParametrs)
            {
                Main.newXMin = Preview.previewCursorStartDateTime;
                Main.newXMax = Preview.previewCursorStopDateTime;
                Main.newYMin = 0f;
                Main.newYMax = 1f;
            }
            Main.zoomEvent.Set();
            // At the original scale zoom-in stays available, while zoom-out and reset are disabled
            // on both toolbar and menu.
            toolStripButton7.Enabled = увеличитьToolStripMenuItem.Enabled = true;
            toolStripButton8.Enabled = toolStripButton12.Enabled = false;
            уменьшитьToolStripMenuItem1.Enabled = исходныйМасштабToolStripMenuItem.Enabled = false;
        }

        /// <summary>
        /// Значение курсора в сжатом графике: 0 - максимальное, 1 - минимальное, 2 - среднее
        /// </summary>
        private void SetCursorMode(byte mode)
        {
            lock (Main.lockChartArchiveParametrs)
            {
                Main.cursorMode = mode;
            }
            toolStripButton9.Checked = максимальноеToolStripMenuItem.Checked = mode == 0;
            toolStripButton11.Checked = минимальноеЗначениеToolStripMenuItem.Checked = mode == 1;
            toolStripButton10.Checked = среднееЗначениеToolStripMenuItem.Checked = mode == 2;
            Main.ApplicationSettingStruct appSetting;
            lock (Main.lockApplicationSetting)
            {
                Main.applicationSettingStruct.CursorMode = mode;
                appSetting = Main.applicationSettingStruct;
            }
            FileIO.WriteApplicationSettingFunc(appSetting);
            // The event is tested without waiting; a new refresh thread starts only when the
            // cursor window is open and refreshCursorThreadClose is already signaled, and it gets
            // its own copy of the cursor positions.
            if (Interface.form4ShowFlag == 1 && Main.refreshCursorThreadClose.WaitOne(TimeSpan.Zero))
            {
                Main.RefreshCursorStruct refreshCursorStruct = new Main.RefreshCursorStruct();
                lock (Main.lockChartArchiveParametrs)
                {
                    refreshCursorStruct.CursorDateTimePosition = (DateTime[])Main.cursorDateTimePosition.Clone();
                }
                StartThread(Main.RefreshCursorThread, "RefreshCursorThread", refreshCursorStruct);
            }
        }

        private void максимальное_Click(object sender, EventArgs e)
        {
            SetCursorMode(0);
        }

        private void минимальноеЗначение_Click(object sender, EventArgs e)
        {
            SetCursorMode(1);
        }

        private void среднееЗначение_Click(object sender, EventArgs e)
        {
            SetCursorMode(2);
        }

        #endregion

        #region Каналы и события

        /// <summary>
        /// Включение (1) или отключение (0) канала строки row таблицы каналов
        /// </summary>
        private void SetChannelEnabled(int row, byte enabled)
        {
            lock (Main.lockChartArchiveParametrs)
            {
                Main.channelEnabled[Main.archiveStruct.ChannelStructs[row].ChannelNumber] = enabled;
            }
            dataGridView2.Rows[row].Cells[0].Value = enabled == 1;
        }

        /// <summary>
        /// Every row is updated first and refreshChannelEvent is signaled once at the end.
        /// </summary>
        private void SetAllChannelsEnabled(byte enabled)
        {
            for (int row = 0; row < dataGridView2.Rows.Count; row++)
            {
                SetChannelEnabled(row, enabled);
            }
            Main.refreshChannelEvent.Set();
        }

        private void выбратьВсеКаналы_Click(object sender, EventArgs e)
        {
            SetAllChannelsEnabled(1);
        }

        private void отключитьВсеКаналы_Click(object sender, EventArgs e)
        {
            SetAllChannelsEnabled(0);
        }

        /// <summary>
        /// The grid is read-only, so the checkbox value is flipped here: a checked cell becomes 0
        /// and an unchecked one 1; the cell must already hold a bool.
        /// </summary>
        private void dataGridView2_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0 && e.RowIndex >= 0)
            {
                SetChannelEnabled(e.RowIndex, (bool)dataGridView2.Rows[e.RowIndex].Cells[0].Value ? (byte)0 : (byte)1);
                Main.refreshChannelEvent.Set();
            }
        }

        private void dataGridView2_SelectionChanged(object sender, EventArgs e)
        {
            // Grids start disabled, so selection changes made while a table is being filled are
            // ignored until it is enabled.
            if (dataGridView2.CurrentRow != null && dataGridView2.Enabled)
            {
                lock (Main.lockChartArchiveParametrs)
                {
                    // The row index is narrowed to byte when stored.
                    Main.archiveChannelIndex = (byte)dataGridView2.CurrentRow.Index;
                }
                Main.refreshChannelEvent.Set();
            }
        }

        private void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            if (dataGridView1.CurrentRow != null && dataGridView1.Enabled)
            {
                lock (Main.lockChartArchiveParametrs)
                {
                    Main.archiveFlagIndex = dataGridView1.CurrentRow.Index;
                }
                Main.refreshFlagEvent.Set();
            }
        }

        /// <summary>
        /// Only one search window exists; if it is still open it is brought forward rather than
        /// created again.
        /// </summary>
        private void поиск_Click(object sender, EventArgs e)
        {
            if (Form13.SelfRef != null && !Form13.SelfRef.IsDisposed)
            {
                Form13.SelfRef.Activate();
                return;
            }
            Main.ApplicationSettingStruct appSetting = GetSetting();
            Interface.findFormInitialization.Reset();
            Form13 form13 = new Form13();
            form13.Owner = this;
            form13.StartPosition = FormStartPosition.Manual;
            form13.Location = new Point(appSetting.FindFormLocationX, appSetting.FindFormLocationY);
            form13.Show();
            Interface.findFormInitialization.Set();
        }

        private void проверкаОбновлений_Click(object sender, EventArgs e)
        {
            // The update check runs on a background thread so the window stays responsive.
            StartThread(delegate { Network.UpdateApplicationThread(); }, "UpdateApplicationThread", null);
        }

        #endregion

        #region Мышь над графиком

        /// <summary>
        /// Mouse events on the chart are passed on to Graph unchanged.
        /// </summary>
        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            Graph.graphChart_MouseDown(sender, e);
        }

        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            Graph.graphChart_MouseMove(sender, e);
        }

        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            Graph.graphChart_MouseUp(sender, e);
        }

        private void pictureBox1_MouseWheel(object sender, MouseEventArgs e)
        {
            Graph.graphChart_MouseWheel(sender, e);
        }

        #endregion

        private ToolStripMenuItem MenuItem(string text, EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            item.Click += click;
            return item;
        }

        /// <summary>
        /// Toolbar buttons show text only and start disabled.
        /// </summary>
        private ToolStripButton Button(string text, string toolTip, EventHandler click)
        {
            ToolStripButton button = new ToolStripButton(text);
            button.DisplayStyle = ToolStripItemDisplayStyle.Text;
            button.ToolTipText = toolTip;
            button.Enabled = false;
            button.Click += click;
            return button;
        }

        /// <summary>
        /// The column at imageColumn becomes an image column, an empty header a checkbox, and all
        /// others text; for the channel table that makes column 0 a checkbox and column 2 an image.
        /// Grids start read-only and disabled.
        /// </summary>
        private DataGridView Grid(string[] headers, int imageColumn)
        {
            DataGridView grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = grid.AllowUserToDeleteRows = grid.AllowUserToResizeRows = false;
            grid.ReadOnly = true;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;
            grid.BackgroundColor = Color.White;
            grid.Enabled = false;
            for (int i = 0; i < headers.Length; i++)
            {
                DataGridViewColumn column;
                if (i == imageColumn)
                {
                    column = new DataGridViewImageColumn();
                }
                else if (headers[i] == string.Empty)
                {
                    column = new DataGridViewCheckBoxColumn();
                }
                else
                {
                    column = new DataGridViewTextBoxColumn();
                }
                column.HeaderText = headers[i];
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                grid.Columns.Add(column);
            }
            return grid;
        }

        /// <summary>
        /// Every item in the File, Chart and Channels menus and every toolbar button starts
        /// disabled, and only Help stays usable. The splitter distance is set after panel3 holds
        /// the container.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // menuStrip1
            открытьToolStripMenuItem = MenuItem("Открыть", открыть_Click);
            экспортВcsvToolStripMenuItem = MenuItem("Экспорт в csv", экспортВcsv_Click);
            сводкаПоАрхивуToolStripMenuItem = MenuItem("Сводка по архиву", сводкаПоАрхиву_Click);
            печатьToolStripMenuItem = MenuItem("Печать", печать_Click);
            файлToolStripMenuItem = new ToolStripMenuItem("Файл", null, открытьToolStripMenuItem, экспортВcsvToolStripMenuItem,
                сводкаПоАрхивуToolStripMenuItem, печатьToolStripMenuItem);
            выборИнтервалаToolStripMenuItem = MenuItem("Выбор интервала", выборИнтервала_Click);
            поУмолчаниюToolStripMenuItem = MenuItem("По умолчанию", поУмолчанию_Click);
            работаСКурсорамиToolStripMenuItem = MenuItem("Работа с курсорами", работаСКурсорами_Click);
            увеличениеToolStripMenuItem = MenuItem("Увеличение", увеличение_Click);
            увеличитьToolStripMenuItem = MenuItem("Увеличить", увеличить_Click);
            уменьшитьToolStripMenuItem1 = MenuItem("Уменьшить", уменьшить_Click);
            исходныйМасштабToolStripMenuItem = MenuItem("Исходный масштаб", исходныйМасштаб_Click);
            максимальноеToolStripMenuItem = MenuItem("Максимальное значение", максимальное_Click);
            среднееЗначениеToolStripMenuItem = MenuItem("Среднее значение", среднееЗначение_Click);
            минимальноеЗначениеToolStripMenuItem = MenuItem("Минимальное значение", минимальноеЗначение_Click);
            поискToolStripMenuItem = MenuItem("Поиск", поиск_Click);
            графикToolStripMenuItem = new ToolStripMenuItem("График", null, выборИнтервалаToolStripMenuItem, new ToolStripSeparator(),
                поУмолчаниюToolStripMenuItem, работаСКурсорамиToolStripMenuItem, увеличениеToolStripMenuItem, new ToolStripSeparator(),
                увеличитьToolStripMenuItem, уменьшитьToolStripMenuItem1, исходныйМасштабToolStripMenuItem, new ToolStripSeparator(),
                максимальноеToolStripMenuItem, среднееЗначениеToolStripMenuItem, минимальноеЗначениеToolStripMenuItem, new ToolStripSeparator(),
                поискToolStripMenuItem);
            выбратьВсеКаналыToolStripMenuItem = MenuItem("Выбрать все каналы", выбратьВсеКаналы_Click);
            отключитьВсеКаналыToolStripMenuItem = MenuItem("Отключить все каналы", отключитьВсеКаналы_Click);
            каналыToolStripMenuItem = new ToolStripMenuItem("Каналы", null, выбратьВсеКаналыToolStripMenuItem, отключитьВсеКаналыToolStripMenuItem);
            проверкаОбновленийToolStripMenuItem = MenuItem("Проверить обновления", проверкаОбновлений_Click);
            справкаToolStripMenuItem = new ToolStripMenuItem("Справка", null, проверкаОбновленийToolStripMenuItem);
            menuStrip1 = new MenuStrip();
            menuStrip1.Items.AddRange(new ToolStripItem[] { файлToolStripMenuItem, графикToolStripMenuItem, каналыToolStripMenuItem, справкаToolStripMenuItem });
            foreach (ToolStripMenuItem menu in new ToolStripMenuItem[] { файлToolStripMenuItem, графикToolStripMenuItem, каналыToolStripMenuItem })
            {
                foreach (ToolStripItem item in menu.DropDownItems)
                {
                    item.Enabled = false;
                }
            }
            // toolStrip1
            toolStripButton1 = Button("Обычный", "По умолчанию", поУмолчанию_Click);
            toolStripButton2 = Button("Открыть", "Открыть архив", открыть_Click);
            toolStripButton3 = Button("Печать", "Печать", печать_Click);
            toolStripButton4 = Button("Курсоры", "Работа с курсорами", работаСКурсорами_Click);
            toolStripButton5 = Button("Лупа", "Увеличение", увеличение_Click);
            toolStripButton6 = Button("Интервал", "Выбор интервала", выборИнтервала_Click);
            toolStripButton7 = Button("+", "Увеличить", увеличить_Click);
            toolStripButton8 = Button("-", "Уменьшить", уменьшить_Click);
            toolStripButton9 = Button("Max", "Максимальное значение", максимальное_Click);
            toolStripButton10 = Button("Mean", "Среднее значение", среднееЗначение_Click);
            toolStripButton11 = Button("Min", "Минимальное значение", минимальноеЗначение_Click);
            toolStripButton12 = Button("1:1", "Исходный масштаб", исходныйМасштаб_Click);
            toolStripButton13 = Button("Все", "Выбрать все каналы", выбратьВсеКаналы_Click);
            toolStripButton14 = Button("Нет", "Отключить все каналы", отключитьВсеКаналы_Click);
            toolStripButton15 = Button("Поиск", "Поиск", поиск_Click);
            toolStrip1 = new ToolStrip();
            toolStrip1.Items.AddRange(new ToolStripItem[] { toolStripButton2, toolStripButton3, toolStripButton6, new ToolStripSeparator(),
                toolStripButton1, toolStripButton4, toolStripButton5, new ToolStripSeparator(), toolStripButton7, toolStripButton8,
                toolStripButton12, new ToolStripSeparator(), toolStripButton9, toolStripButton10, toolStripButton11, new ToolStripSeparator(),
                toolStripButton13, toolStripButton14, new ToolStripSeparator(), toolStripButton15 });
            // pictureBox1
            pictureBox1 = new PictureBox();
            pictureBox1.BackColor = Color.FromArgb(81, 81, 81);
            pictureBox1.BackgroundImageLayout = ImageLayout.None;
            pictureBox1.SetBounds(6, 55, 1009, 420);
            pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pictureBox1.MouseDown += pictureBox1_MouseDown;
            pictureBox1.MouseMove += pictureBox1_MouseMove;
            pictureBox1.MouseUp += pictureBox1_MouseUp;
            pictureBox1.MouseWheel += pictureBox1_MouseWheel;
            // panel3: таблицы каналов (dataGridView2) и событий (dataGridView1)
            dataGridView2 = Grid(new string[] { string.Empty, "Канал", "Цвет", "Тип ПД", "Ед. изм.", "ВПИ", "НПИ",
                "Уставка 1", "Уставка 2", "Уставка 3", "Уставка 4" }, 2);
            dataGridView2.CellClick += dataGridView2_CellClick;
            dataGridView2.SelectionChanged += dataGridView2_SelectionChanged;
            dataGridView1 = Grid(new string[] { "Дата/время", "Событие", "Флаг" }, 2);
            dataGridView1.SelectionChanged += dataGridView1_SelectionChanged;
            splitContainer1 = new SplitContainer();
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.Panel1.Controls.Add(dataGridView2);
            splitContainer1.Panel2.Controls.Add(dataGridView1);
            panel3 = new Panel();
            panel3.SetBounds(6, 481, 1009, 180);
            panel3.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel3.Controls.Add(splitContainer1);
            splitContainer1.SplitterDistance = 680;
            // panel4, panel5: строка архива (label3) и путь к файлу (label4)
            label3 = new Label();
            label3.Dock = DockStyle.Fill;
            label3.TextAlign = ContentAlignment.MiddleLeft;
            panel4 = new Panel();
            panel4.SetBounds(6, 667, 600, 24);
            panel4.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            panel4.Controls.Add(label3);
            label4 = new Label();
            label4.Dock = DockStyle.Fill;
            label4.TextAlign = ContentAlignment.MiddleRight;
            panel5 = new Panel();
            panel5.SetBounds(612, 667, 403, 24);
            panel5.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel5.Controls.Add(label4);
            // Form1
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(1021, 705);
            Controls.Add(pictureBox1);
            Controls.Add(panel3);
            Controls.Add(panel4);
            Controls.Add(panel5);
            Controls.Add(toolStrip1);
            Controls.Add(menuStrip1);
            MainMenuStrip = menuStrip1;
            MinimumSize = new Size(800, 600);
            StartPosition = FormStartPosition.Manual;
            Load += Form1_Load;
            FormClosing += Form1_FormClosing;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
