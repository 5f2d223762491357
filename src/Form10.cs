/*
 * Print preview window: it shows a rendered page bitmap scaled to fit, prints through the print
 * document of the open Form6 and stores its position and size in the program settings whenever
 * they change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ArchiveViewer
{
    /// <summary>
    /// Предварительный просмотр страницы протокола перед печатью
    /// </summary>
    public class Form10 : Form
    {
        private PictureBox pictureBox1;
        private Button button1;
        private Button button2;

        /// <summary>
        /// Size is assigned after the image, which raises SizeChanged and so reaches the settings
        /// handler.
        /// </summary>
        public Form10(Bitmap previewPrintBitmap, int width, int height)
        {
            InitializeComponent();
            pictureBox1.Image = previewPrintBitmap;
            Size = new Size(width, height);
        }

        /// <summary>
        /// On a print error a message is shown and the window stays open; it closes only after
        /// Print returns.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                Form6.SelfRef.printDocument1.Print();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка печати: " + ex.Message, "Внимание", MessageBoxButtons.OK);
                return;
            }
            Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Запоминает положение и размер окна, кроме его начальной установки (Interface.previewPrintFormInitialization)
        /// </summary>
        private void Form10_LocationOrSizeChanged(object sender, EventArgs e)
        {
            // The event is tested without waiting: while previewPrintFormInitialization is
            // signaled, or the window is not in normal state, nothing is saved.
            if (!Interface.previewPrintFormInitialization.WaitOne(TimeSpan.Zero) && WindowState == FormWindowState.Normal)
            {
                Main.ApplicationSettingStruct appSetting;
                lock (Main.lockApplicationSetting)
                {
                    Main.applicationSettingStruct.PreviewPrintFormLocationX = Location.X;
                    Main.applicationSettingStruct.PreviewPrintFormLocationY = Location.Y;
                    Main.applicationSettingStruct.PreviewPrintFormWidth = Width;
                    Main.applicationSettingStruct.PreviewPrintFormHeight = Height;
                    appSetting = Main.applicationSettingStruct;
                }
                FileIO.WriteApplicationSettingFunc(appSetting);
            }
        }

        private void InitializeComponent()
        {
            pictureBox1 = new PictureBox();
            pictureBox1.BackColor = Color.Gray;
            pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox1.SetBounds(6, 6, 588, 354);
            pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            button1 = new Button();
            button1.Text = "Печать";
            button1.SetBounds(408, 366, 90, 28);
            button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button1.Click += button1_Click;
            button2 = new Button();
            button2.Text = "Закрыть";
            button2.SetBounds(504, 366, 90, 28);
            button2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button2.Click += button2_Click;
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(600, 400);
            Controls.AddRange(new Control[] { pictureBox1, button1, button2 });
            MinimumSize = new Size(300, 300);
            ShowInTaskbar = false;
            Text = "Предварительный просмотр печати";
            LocationChanged += Form10_LocationOrSizeChanged;
            SizeChanged += Form10_LocationOrSizeChanged;
        }
    }
}
