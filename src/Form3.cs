/*
 * Wait window with an image panel, a description that also serves as the caption, an optional
 * percentage line and an optional cancel button. The caller chooses the client height. Public
 * controls and SelfRef let outside code update the display.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ArchiveViewer
{
    /// <summary>
    /// Окно ожидания (управляется Interface.WaitScreenThread)
    /// </summary>
    public class Form3 : Form
    {
        public static Form3 SelfRef { get; set; }

        public Panel panel1;
        public Label label1;
        public Label label2;
        private Button button1;

        /// <param name="procentText">Текст процентов, пустая строка - проценты не отображаются</param>
        /// <param name="cancelButtonShow">1 - отображать кнопку "Отмена", 0 - нет</param>
        public Form3(string description, string procentText, byte cancelButtonShow, int formHeight)
        {
            InitializeComponent();
            SelfRef = this;
            label1.Text = Text = description;
            label2.Text = procentText;
            // An empty percentage text hides the second line.
            label2.Visible = procentText != string.Empty;
            // The cancel button is shown only when the argument equals ButtonStatus.Visible.
            button1.Visible = cancelButtonShow == (byte)ButtonStatus.Visible;
            ClientSize = new Size(ClientSize.Width, formHeight);
        }

        /// <summary>
        /// Отмена выполняемой операции (чтение архива, экспорт в CSV, поиск)
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Cancel disables itself so it acts once. It signals the exit events of archive
            // reading, CSV export and search together, whichever operation is running.
            button1.Enabled = false;
            FileIO.readArchiveThreadExit.Set();
            FileIO.exportArchiveCSVThreadExit.Set();
            Main.findThreadExit.Set();
        }

        private void InitializeComponent()
        {
            panel1 = new Panel();
            panel1.BackgroundImageLayout = ImageLayout.Center;
            panel1.SetBounds(12, 12, 40, 40);
            label1 = new Label();
            label1.SetBounds(64, 12, 220, 18);
            label2 = new Label();
            label2.SetBounds(64, 34, 220, 18);
            button1 = new Button();
            button1.SetBounds(194, 62, 90, 28);
            button1.Text = "Отмена";
            button1.Click += button1_Click;
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(296, 100);
            Controls.AddRange(new Control[] { panel1, label1, label2, button1 });
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ShowInTaskbar = false;
        }
    }
}
