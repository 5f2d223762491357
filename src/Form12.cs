/*
 * Dialog that reports a newer program version. The label lists the current and new version
 * strings, and the link label shows the given link, which is opened when clicked. The single
 * button closes the dialog and acts as both the Enter and the Escape button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ArchiveViewer
{
    /// <summary>
    /// Сообщение о доступной новой версии программы
    /// </summary>
    public class Form12 : Form
    {
        private Label label1;
        private LinkLabel linkLabel1;
        private Button button1;

        public Form12(string currentVersion, string actualVersion, string link)
        {
            InitializeComponent();
            label1.Text = "Доступна новая версия программы\nТекущая версия: " + currentVersion + "\nНовая версия: " + actualVersion;
            linkLabel1.Text = link;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // The link text itself is passed to the shell to open. Any exception is caught and
                // replaced by a message naming the link.
                System.Diagnostics.Process.Start(linkLabel1.Text);
            }
            catch
            {
                MessageBox.Show("Не удалось открыть ссылку " + linkLabel1.Text, "Внимание", MessageBoxButtons.OK);
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            label1 = new Label();
            label1.SetBounds(12, 12, 380, 48);
            linkLabel1 = new LinkLabel();
            linkLabel1.SetBounds(12, 64, 380, 18);
            linkLabel1.LinkClicked += linkLabel1_LinkClicked;
            button1 = new Button();
            button1.Text = "Закрыть";
            button1.SetBounds(302, 90, 90, 28);
            button1.Click += button1_Click;
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(404, 128);
            Controls.AddRange(new Control[] { label1, linkLabel1, button1 });
            AcceptButton = CancelButton = button1;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Обновление программы";
        }
    }
}
