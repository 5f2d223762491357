/*
 * Preview window for an opened archive. It shows the file path and size and passes the parse
 * errors to Interface.ErrorListInterface. When the archive can be displayed, it also shows header
 * figures and a chart cursor driven by Preview's mouse handlers. Constructor arguments are stored
 * in Preview's fields for those handlers to use. The build button starts Main.DrawEventThread for
 * the range between Preview's start and stop cursor times, after stopping a running draw thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace ArchiveViewer
{
    /// <summary>
    /// Предпросмотр архива: реквизиты, ошибки разбора и выбор блока для отображения
    /// </summary>
    public class Form2 : Form
    {
        public static Form2 SelfRef { get; set; }

        public PictureBox pictureBox1;
        public ListBox listBox1;
        public Label label11;
        private Label label1;
        private Label label2;
        private Button button1;
        private Button button2;

        /// <param name="status">1 - архив можно отобразить, 0 - только список ошибок</param>
        public Form2(int status, string filePath, int fileLength, List<string> errorList)
        {
            InitializeComponent();
            SelfRef = this;

            // Preview's fields hold the current file state, which the mouse handlers attached
            // below rely on.
            Preview.status = status;
            Preview.filePath = filePath;
            Preview.fileLength = fileLength;
            Preview.errorList = errorList;

            label1.Text = "Файл: " + filePath + " (" + FileIO.FileSizeToString(fileLength) + ")";
            Interface.ErrorListInterface(errorList);
            if (status == 1)
            {
                // The serial number is padded to seven digits, e.g. 42 becomes 0000042. Start and
                // end are the first and last DateTime entries, so that array must not be empty.
                label2.Text = string.Format(CultureInfo.InvariantCulture,
                    "Серийный номер: {0:0000000}   Такт: {1} сек   Каналов: {2}   Начало: {3:dd.MM.yy HH:mm:ss}   Конец: {4:dd.MM.yy HH:mm:ss}\n" +
                    "Пакетов данных: {5}   Пакетов настроек: {6}   Пакетов уставок: {7}",
                    Main.archiveStruct.SerialNumber, Main.archiveStruct.Interval, Main.archiveStruct.ChannelCount,
                    Main.archiveStruct.DateTime[0], Main.archiveStruct.DateTime[Main.archiveStruct.DateTime.Length - 1],
                    Main.archiveStruct.PacketDataCount, Main.archiveStruct.PacketSettingCount, Main.archiveStruct.PacketSetPointCount);
                // The cursor is drawn at the stored pixel position, and mouse handlers are
                // attached only for a displayable archive, leaving the chart inert otherwise.
                Preview.DrawCursor(pictureBox1, Preview.cursorPositionInPx);
                pictureBox1.MouseDown += Preview.previewChart_MouseDown;
                pictureBox1.MouseMove += Preview.previewChart_MouseMove;
                pictureBox1.MouseUp += Preview.previewChart_MouseUp;
            }
            else
            {
                label2.Text = "Архив не может быть отображён";
                // Without a displayable archive, the build button stays disabled.
                button1.Enabled = false;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // If the previous draw thread has not signalled drawEventThreadClose, it is asked to
            // exit and given up to 10 seconds. The new thread starts whether or not that wait
            // succeeded.
            button1.Enabled = false;
            if (!Main.drawEventThreadClose.WaitOne(TimeSpan.Zero))
            {
                Main.drawEventThreadExit.Set();
                Main.drawEventThreadClose.WaitOne(TimeSpan.FromSeconds(10));
            }
            // The exit request is cleared so the new thread does not see the earlier one.
            Main.drawEventThreadExit.Reset();
            Main.DrawEventThreadStruct drawStruct = new Main.DrawEventThreadStruct();
            // The draw range comes from the cursor times Preview keeps while the cursor is moved.
            drawStruct.StartDateTime = Preview.previewCursorStartDateTime;
            drawStruct.StopDateTime = Preview.previewCursorStopDateTime;
            Thread thread = new Thread(Main.DrawEventThread);
            thread.IsBackground = true;
            thread.Name = "DrawEventThread";
            thread.Start(drawStruct);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void Form2_LocationChanged(object sender, EventArgs e)
        {
            // The position is saved only while previewFormInitialization is signalled, polled
            // without blocking.
            if (Interface.previewFormInitialization.WaitOne(TimeSpan.Zero))
            {
                Main.ApplicationSettingStruct appSetting;
                lock (Main.lockApplicationSetting)
                {
                    Main.applicationSettingStruct.PreviewFormLocationX = Location.X;
                    Main.applicationSettingStruct.PreviewFormLocationY = Location.Y;
                    appSetting = Main.applicationSettingStruct;
                }
                FileIO.WriteApplicationSettingFunc(appSetting);
            }
        }

        private void InitializeComponent()
        {
            label1 = new Label();
            label1.SetBounds(6, 6, 997, 18);
            label2 = new Label();
            label2.SetBounds(6, 26, 997, 32);
            pictureBox1 = new PictureBox();
            pictureBox1.BackColor = Color.FromArgb(81, 81, 81);
            pictureBox1.BackgroundImageLayout = ImageLayout.None;
            pictureBox1.SetBounds(6, 62, 997, 408);
            label11 = new Label();
            label11.SetBounds(6, 474, 700, 18);
            label11.Text = "Выбранный блок:";
            listBox1 = new ListBox();
            listBox1.SetBounds(6, 496, 797, 100);
            button1 = new Button();
            button1.SetBounds(813, 496, 190, 30);
            button1.Text = "Построить график";
            button1.Click += button1_Click;
            button2 = new Button();
            button2.SetBounds(813, 532, 190, 30);
            button2.Text = "Закрыть";
            button2.Click += button2_Click;
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(1009, 602);
            Controls.AddRange(new Control[] { label1, label2, pictureBox1, label11, listBox1, button1, button2 });
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Text = "Предварительный просмотр архива";
            LocationChanged += Form2_LocationChanged;
        }
    }
}
