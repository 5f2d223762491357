/*
 * Edits the list of user protocol elements (labels and text boxes) held in the shared application
 * settings, with a rendered preview of the template. The constructor fills listBox1 with one
 * fixed-width row per element and draws the preview into pictureBox1 through
 * Print.UserProtocolElementSetting. Handlers that change settings take
 * Main.lockApplicationSetting, modify Main.applicationSettingStruct, copy it out, and then persist
 * that copy through FileIO.WriteApplicationSettingFunc outside the lock. Adding and editing open
 * Form7 as a modal dialog. Import and export run on background threads, and closing is refused
 * until both of their completion events are set.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace ArchiveViewer
{
    /// <summary>
    /// Window for editing stamp elements; the static SelfRef points at the most recently
    /// constructed instance.
    /// </summary>
    public class Form8 : Form
    {
        /// <summary>
        /// Designer layout; the constructor later overrides the sizes of pictureBox1 and panel2 and
        /// the form's outer size to fit the template dimensions.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager c = new System.ComponentModel.ComponentResourceManager(typeof(Form8));
            panel2 = new Panel();
            label8 = new Label();
            pictureBox1 = new PictureBox();
            panel1 = new Panel();
            button6 = new Button();
            button5 = new Button();
            button3 = new Button();
            button1 = new Button();
            checkBox1 = new CheckBox();
            listBox2 = new ListBox();
            label9 = new Label();
            label1 = new Label();
            button4 = new Button();
            button2 = new Button();
            listBox1 = new ListBox();
            openFileDialog1 = new OpenFileDialog();
            saveFileDialog1 = new SaveFileDialog();
            panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // panel2
            // 
            panel2.BackColor = Color.White;
            panel2.BackgroundImage = Properties.Resources.preview_background;
            panel2.Controls.Add(label8);
            panel2.Controls.Add(pictureBox1);
            panel2.Location = new Point(3, 423);
            panel2.Name = "panel2";
            panel2.Size = new Size(970, 118);
            panel2.TabIndex = 2;
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.BackColor = Color.FromArgb(  147, 214, 249);
            label8.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            label8.Location = new Point(3, 3);
            label8.Name = "label8";
            label8.Size = new Size(180, 13);
            label8.TabIndex = 1;
            label8.Text = "Предварительный просмотр:";
            // 
            // pictureBox1
            // 
            pictureBox1.BackColor = Color.White;
            pictureBox1.Location = new Point(0, 27);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(970, 80);
            pictureBox1.TabIndex = 0;
            pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            panel1.BackColor = Color.White;
            panel1.BackgroundImage = Properties.Resources.preview_background;
            panel1.Controls.Add(button6);
            panel1.Controls.Add(button5);
            panel1.Controls.Add(button3);
            panel1.Controls.Add(button1);
            panel1.Controls.Add(checkBox1);
            panel1.Controls.Add(listBox2);
            panel1.Controls.Add(label9);
            panel1.Controls.Add(label1);
            panel1.Controls.Add(button4);
            panel1.Controls.Add(button2);
            panel1.Controls.Add(listBox1);
            panel1.Location = new Point(3, 3);
            panel1.Name = "panel1";
            panel1.Size = new Size(423, 417);
            panel1.TabIndex = 1;
            // 
            // button6
            // 
            button6.BackColor = Color.FromArgb(147, 214, 249);
            button6.FlatAppearance.BorderSize = 0;
            button6.FlatAppearance.MouseDownBackColor = Color.FromArgb(41, 92, 147);
            button6.FlatStyle = FlatStyle.Flat;
            button6.Location = new Point(317, 355);
            button6.Name = "button6";
            button6.Size = new Size(100, 30);
            button6.TabIndex = 6;
            button6.Text = "Экспорт";
            button6.UseVisualStyleBackColor = false;
            button6.Click += new EventHandler(button6_Click);
            // 
            // button5
            // 
            button5.BackColor = Color.FromArgb(147, 214, 249);
            button5.FlatAppearance.BorderSize = 0;
            button5.FlatAppearance.MouseDownBackColor = Color.FromArgb(41, 92, 147);
            button5.FlatStyle = FlatStyle.Flat;
            button5.Location = new Point(317, 319);
            button5.Name = "button5";
            button5.Size = new Size(100, 30);
            button5.TabIndex = 5;
            button5.Text = "Импорт";
            button5.UseVisualStyleBackColor = false;
            button5.Click += new EventHandler(button5_Click);
            // 
            // button3
            // 
            button3.BackColor = Color.FromArgb(147, 214, 249);
            button3.FlatAppearance.BorderSize = 0;
            button3.FlatAppearance.CheckedBackColor = Color.FromArgb(41, 92, 147);
            button3.FlatStyle = FlatStyle.Flat;
            button3.Location = new Point(317, 80);
            button3.Name = "button3";
            button3.Size = new Size(100, 30);
            button3.TabIndex = 2;
            button3.Text = "Изменить";
            button3.UseVisualStyleBackColor = false;
            button3.Click += new EventHandler(button3_Click);
            // 
            // button1
            // 
            button1.BackColor = Color.FromArgb(147, 214, 249);
            button1.FlatAppearance.BorderSize = 0;
            button1.FlatAppearance.CheckedBackColor = Color.FromArgb(41, 92, 147);
            button1.FlatStyle = FlatStyle.Flat;
            button1.Location = new Point(317, 44);
            button1.Name = "button1";
            button1.Size = new Size(100, 30);
            button1.TabIndex = 1;
            button1.Text = "Добавить";
            button1.UseVisualStyleBackColor = false;
            button1.Click += new EventHandler(button1_Click);
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Location = new Point(6, 391);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new Size(177, 17);
            checkBox1.TabIndex = 7;
            checkBox1.Text = "Помощь в позиционировании";
            checkBox1.UseVisualStyleBackColor = true;
            checkBox1.CheckedChanged += new EventHandler(checkBox1_CheckedChanged);
            // 
            // listBox2
            // 
            listBox2.BackColor = Color.Silver;
            listBox2.BorderStyle = BorderStyle.FixedSingle;
            listBox2.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            listBox2.ForeColor = System.Drawing.Color.Black;
            listBox2.FormattingEnabled = true;
            listBox2.Items.AddRange(new object[]
            {
                "Тип    |X    |Y    |W    |H    |Имя"
            });
            listBox2.Location = new Point(6, 44);
            listBox2.Name = "listBox2";
            listBox2.SelectionMode = SelectionMode.None;
            listBox2.Size = new Size(305, 15);
            listBox2.TabIndex = 10;
            listBox2.TabStop = false;
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.BackColor = Color.FromArgb(147, 214, 249);
            label9.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            label9.Location = new Point(3, 3);
            label9.Name = "label9";
            label9.Size = new Size(177, 13);
            label9.TabIndex = 8;
            label9.Text = "Редактирование элементов:";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(3, 27);
            label1.Name = "label1";
            label1.Size = new Size(105, 13);
            label1.TabIndex = 9;
            label1.Text = "Список элементов:";
            // 
            // button4
            // 
            button4.BackColor = Color.FromArgb(147, 214, 249);
            button4.FlatAppearance.BorderSize = 0;
            button4.FlatAppearance.CheckedBackColor = Color.FromArgb(41, 92, 147);
            button4.FlatStyle = FlatStyle.Flat;
            button4.Location = new Point(317, 164);
            button4.Name = "button4";
            button4.Size = new Size(100, 30);
            button4.TabIndex = 4;
            button4.Text = "Очистить";
            button4.UseVisualStyleBackColor = false;
            button4.Click += new EventHandler(button4_Click);
            // 
            // button2
            // 
            button2.BackColor = Color.FromArgb(147, 214, 249);
            button2.FlatAppearance.BorderSize = 0;
            button2.FlatAppearance.CheckedBackColor = Color.FromArgb(41, 92, 147);
            button2.FlatStyle = FlatStyle.Flat;
            button2.Location = new Point(317, 128);
            button2.Name = "button2";
            button2.Size = new Size(100, 30);
            button2.TabIndex = 3;
            button2.Text = "Удалить";
            button2.UseVisualStyleBackColor = false;
            button2.Click += new EventHandler(button2_Click);
            // 
            // listBox1
            // 
            listBox1.BackColor = Color.White;
            listBox1.BorderStyle = BorderStyle.FixedSingle;
            listBox1.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            listBox1.ForeColor = System.Drawing.Color.Black;
            listBox1.FormattingEnabled = true;
            listBox1.Location = new Point(6, 58);
            listBox1.Name = "listBox1";
            listBox1.Size = new Size(305, 327);
            listBox1.TabIndex = 0;
            listBox1.SelectedIndexChanged += new EventHandler(listBox1_SelectedIndexChanged);
            // 
            // openFileDialog1
            // 
            openFileDialog1.FileName = "openFileDialog1";
            // 
            // Form8
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(  61, 61, 61);
            ClientSize = new Size(976, 544);
            Controls.Add(panel1);
            Controls.Add(panel2);
            ForeColor = System.Drawing.Color.Black;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)c.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Form8";
            Text = "Редактирование штампов";
            FormClosing += new FormClosingEventHandler(Form8_FormClosing);
            LocationChanged += new EventHandler(Form8_LocationChanged);
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Per-type element counts, tallied in the constructor from the list it receives and zeroed
        /// by the clear button.
        /// </summary>
        public int rectangleCount;
        public int labelCount;

        private System.ComponentModel.IContainer components;

        private Label label8;
        private Button button3;

        private Button button1;

        private CheckBox checkBox1;
        private ListBox listBox2;
        private Label label9;
        private Label label1;
        private Button button4;
        private Button button2;
        public PictureBox pictureBox1;
        public ListBox listBox1;
        public Panel panel1;

        private OpenFileDialog openFileDialog1;
        private SaveFileDialog saveFileDialog1;

        public Panel panel2;
        public Button button6;
        public Button button5;

        /// <summary>
        /// Set only while the constructor assigns checkBox1.Checked, so that the CheckedChanged
        /// handler skips persisting a value that came from settings rather than from the user.
        /// </summary>
        private ManualResetEvent checkBoxCheckedChanged = new ManualResetEvent(false);

        /// <summary>
        /// Assigned in the constructor; the add and edit handlers read this form's location and
        /// panel1 geometry through it and draw the new preview into its pictureBox1.
        /// </summary>
        public static Form8 SelfRef { get; set; }

        /// <summary>
        /// Builds the form from the given element list, which is read once here; later handlers
        /// work on Main.applicationSettingStruct instead.
        /// </summary>
        public Form8(List<Print.UserProtocolElementStruct> uList)
        {
            InitializeComponent();
            SelfRef = this;

            // The preview box takes the print template size, and panel2 and the form grow to fit
            // it; Height - ClientSize.Height adds the border and caption size, so with
            // pictureBox1.Top at 27 panel2 becomes 27 + TEMPLATE_HEIGHT + 3 pixels tall.
            pictureBox1.Left = 0;
            pictureBox1.Height = Print.TEMPLATE_HEIGHT;
            pictureBox1.Width = Print.TEMPLATE_WIDTH;
            panel2.Height = pictureBox1.Top + pictureBox1.Height + 3;
            panel2.Width = 950;
            Height = panel2.Top + panel2.Height + 3 + (Height - ClientSize.Height);
            Width = panel2.Width + 6 + (Width - ClientSize.Width);

            // Must be set before checkBox1.Checked changes and reset afterwards, or the initial
            // assignment would write the settings file, and later user clicks would be ignored.
            checkBoxCheckedChanged.Set();
            lock (Main.lockApplicationSetting)
                if (Main.applicationSettingStruct.PositionHelpEnabled == 1)
                    checkBox1.Checked = true;
                else
                    checkBox1.Checked = false;
            checkBoxCheckedChanged.Reset();

            // Each element becomes one row aligned with the listBox2 header: the type is padded to
            // seven characters and {0,5} right-aligns each number in five, so X = 12 shows as "
            // 12".
            for (int i = 0; i < uList.Count; i++)
                if (uList[i].ElementType == Print.ElementType.Label)
                {
                    listBox1.Items.Add(string.Format("Label  |{0,5}|{1,5}|{2,5}|{3,5}|{4}", uList[i].X,
                        uList[i].Y, uList[i].Width, uList[i].Height, uList[i].ElementName));
                    labelCount++;
                }
                else
                {
                    listBox1.Items.Add(string.Format("TextBox|{0,5}|{1,5}|{2,5}|{3,5}|{4}", uList[i].X,
                        uList[i].Y, uList[i].Width, uList[i].Height, uList[i].ElementName));
                    rectangleCount++;
                }
            // Scrolls so the last row is in view.
            listBox1.TopIndex = listBox1.Items.Count - 1;

            // Index -1 with the Invisible template renders the preview with no element selected;
            // Clone gives the PictureBox its own copy of the returned bitmap.
            Print.UserProtocolElementSetting(uList, -1, (byte)Print.ProtocolTemplate.Invisible, out var b);
            pictureBox1.Image = (Image)b.Clone();
        }

        /// <summary>
        /// Scans backwards for the last backslash and returns everything up to and including it, so
        /// "C:\a\b.sch" yields "C:\a\"; with no backslash it returns false and an empty path.
        /// </summary>
        private bool GetFilePath(string fileName, out string filePath)
        {
            filePath = string.Empty;
            for (int i = fileName.Length - 1; i >= 0; i--)
                if (fileName[i] == '\\')
                {
                    for (int j = 0; j < i + 1; j++)
                        filePath += fileName[j];
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Redraws the preview with the selected element marked, honouring the position-help flag;
        /// the range check guards against listBox1 holding more rows than the settings list.
        /// </summary>
        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex != -1)
            {
                Main.ApplicationSettingStruct applicationSetting;

                lock (Main.lockApplicationSetting)
                    if (listBox1.SelectedIndex >= Main.applicationSettingStruct.UserProtocolElementList.Count)
                    {
                        MessageBox.Show("Выберите элемент из списка", "Внимание", MessageBoxButtons.OK);
                        return;
                    }

                lock (Main.lockApplicationSetting)
                    applicationSetting = Main.applicationSettingStruct;

                Print.UserProtocolElementSetting(applicationSetting.UserProtocolElementList, listBox1.SelectedIndex, applicationSetting.PositionHelpEnabled, out var b);
                pictureBox1.Image = (Image)b.Clone();
            }
        }

        /// <summary>
        /// Removes the selected element from the settings list and then the listBox1 row at the
        /// same index, so that row indexes keep matching list indexes; the preview is then redrawn
        /// with nothing selected.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex != -1)
            {
                Main.ApplicationSettingStruct applicationSetting;

                lock (Main.lockApplicationSetting)
                {
                    Main.applicationSettingStruct.UserProtocolElementList.RemoveAt(listBox1.SelectedIndex);
                    applicationSetting = Main.applicationSettingStruct;
                }

                FileIO.WriteApplicationSettingFunc(applicationSetting);

                listBox1.Items.RemoveAt(listBox1.SelectedIndex);

                Print.UserProtocolElementSetting(applicationSetting.UserProtocolElementList, -1, (byte)Print.ProtocolTemplate.Invisible, out var b);
                pictureBox1.Image = (Image)b.Clone();
            }
            else
                MessageBox.Show("Выберите элемент из списка", "Внимание", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Empties both the list box and the settings list, zeroes the counters, persists the empty
        /// list and redraws a blank preview.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            listBox1.Items.Clear();
            listBox1.SelectedIndex = -1;
            rectangleCount = labelCount = 0;

            Main.ApplicationSettingStruct applicationSetting;
            lock (Main.lockApplicationSetting)
            {
                Main.applicationSettingStruct.UserProtocolElementList.Clear();
                applicationSetting = Main.applicationSettingStruct;
            }

            FileIO.WriteApplicationSettingFunc(applicationSetting);

            Print.UserProtocolElementSetting(applicationSetting.UserProtocolElementList, -1, (byte)Print.ProtocolTemplate.Invisible, out var b);
            pictureBox1.Image = (Image)b.Clone();
        }

        /// <summary>
        /// Opens Form7 to add an element; the list and position-help flag are read under the lock
        /// and passed in.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Main.ApplicationSettingStruct applicationSetting;
            lock (Main.lockApplicationSetting)
                applicationSetting = Main.applicationSettingStruct;

            Form7 f7 = new Form7(applicationSetting.UserProtocolElementList, applicationSetting.PositionHelpEnabled);
            f7.Owner = this;
            f7.StartPosition = FormStartPosition.Manual;
            // Places the dialog right of panel1 and centres it on panel1 vertically: with Location
            // (100, 50), Width 980 and a 300x200 dialog, X = 100 + 3 + 423 + (980 - 423) / 2 - 150
            // = 654 and Y = 50 + 3 + 208 - 100 = 161.
            f7.Location = new Point(SelfRef.Location.X + SelfRef.panel1.Left + SelfRef.panel1.Width + (SelfRef.Width - SelfRef.panel1.Width) / 2 - f7.Width / 2, SelfRef.Location.Y + SelfRef.panel1.Top + SelfRef.panel1.Height / 2 - f7.Height / 2);
            f7.ShowDialog();
            f7.Dispose();

            // Settings are read again after the modal dialog closes, so that the preview is drawn
            // from their current state rather than from the copy taken before.
            lock (Main.lockApplicationSetting)
                applicationSetting = Main.applicationSettingStruct;

            Print.UserProtocolElementSetting(applicationSetting.UserProtocolElementList, -1, (byte)Print.ProtocolTemplate.Invisible, out var b);
            SelfRef.pictureBox1.Image = (Image)b.Clone();
        }

        /// <summary>
        /// Same flow as adding, but Form7 receives the selected index so that it works on that
        /// element; with no selection only a warning is shown.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex != -1)
            {
                Main.ApplicationSettingStruct applicationSetting;
                lock (Main.lockApplicationSetting)
                    applicationSetting = Main.applicationSettingStruct;

                Form7 f7 = new Form7(applicationSetting.UserProtocolElementList, listBox1.SelectedIndex, applicationSetting.PositionHelpEnabled);
                f7.Owner = this;
                f7.StartPosition = FormStartPosition.Manual;
                f7.Location = new Point(SelfRef.Location.X + SelfRef.panel1.Left + SelfRef.panel1.Width + (SelfRef.Width - SelfRef.panel1.Width) / 2 - f7.Width / 2, SelfRef.Location.Y + SelfRef.panel1.Top + SelfRef.panel1.Height / 2 - f7.Height / 2);
                f7.ShowDialog();
                f7.Dispose();

                lock (Main.lockApplicationSetting)
                    applicationSetting = Main.applicationSettingStruct;

                Print.UserProtocolElementSetting(applicationSetting.UserProtocolElementList, -1, (byte)Print.ProtocolTemplate.Invisible, out var b);
                SelfRef.pictureBox1.Image = (Image)b.Clone();
            }
            else
                MessageBox.Show("Выберите элемент из списка", "Внимание", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Stores the check state as 1 or 0 in PositionHelpEnabled and redraws the preview, keeping
        /// the current selection or -1 if none.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (!checkBoxCheckedChanged.WaitOne(TimeSpan.Zero))
            {
                Main.ApplicationSettingStruct applicationSetting;

                lock (Main.lockApplicationSetting)
                {
                    if (checkBox1.Checked)
                        Main.applicationSettingStruct.PositionHelpEnabled = 1;
                    else
                        Main.applicationSettingStruct.PositionHelpEnabled = 0;
                    applicationSetting = Main.applicationSettingStruct;
                }

                FileIO.WriteApplicationSettingFunc(applicationSetting);

                Print.UserProtocolElementSetting(applicationSetting.UserProtocolElementList, listBox1.SelectedIndex, applicationSetting.PositionHelpEnabled, out var b);
                pictureBox1.Image = (Image)b.Clone();
            }
        }

        /// <summary>
        /// The button stays disabled from the moment of the click, and this handler re-enables it
        /// only when the dialog is cancelled.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            button5.Enabled = false;

            Main.ApplicationSettingStruct applicationSetting;
            lock (Main.lockApplicationSetting)
                applicationSetting = Main.applicationSettingStruct;

            openFileDialog1.InitialDirectory = applicationSetting.UserProtocolElementDirectory;
            openFileDialog1.Filter = @"Protocol Elements Files|*.sch";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // The folder of the chosen file becomes the starting directory for the next import
                // or export dialog.
                if (GetFilePath(openFileDialog1.FileName, out var filePath))
                {
                    lock (Main.lockApplicationSetting)
                    {
                        Main.applicationSettingStruct.UserProtocolElementDirectory = filePath;
                        applicationSetting = Main.applicationSettingStruct;
                    }

                    FileIO.WriteApplicationSettingFunc(applicationSetting);
                }

                // The import runs on a background thread that receives the full file name; being a
                // background thread, it does not keep the process alive on exit.
                Thread th = new Thread(new ParameterizedThreadStart(FileIO.UserProtocolElementImportThread));
                th.IsBackground = true;
                th.Name = @"UserProtocolElementImportThread";
                th.Start(openFileDialog1.FileName);
            }
            else
                button5.Enabled = true;
        }

        /// <summary>
        /// Exports the current element list; like import, the button is re-enabled here only when
        /// the dialog is cancelled.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            button6.Enabled = false;

            DateTime now = DateTime.Now;

            Main.ApplicationSettingStruct applicationSetting;
            lock (Main.lockApplicationSetting)
                applicationSetting = Main.applicationSettingStruct;

            // The default name is made of hour, minute, second, day, month and a four-digit year,
            // each zero-padded with the invariant culture, so 9:05:07 contributes "090507".
            saveFileDialog1.FileName = "protocol_elements__" +
                                       now.Hour.ToString("00",
                                           CultureInfo.InvariantCulture) +
                                       now.Minute.ToString("00",
                                           CultureInfo.InvariantCulture) +
                                       now.Second.ToString("00",
                                           CultureInfo.InvariantCulture) +
                                       now.Day.ToString("00",
                                           CultureInfo.InvariantCulture) +
                                       now.Month.ToString("00",
                                           CultureInfo.InvariantCulture) +
                                       now.Year.ToString("0000",
                                           CultureInfo.InvariantCulture) + ".sch";
            saveFileDialog1.Filter = @"Protocol Elements Files|*.sch";
            saveFileDialog1.InitialDirectory = applicationSetting.UserProtocolElementDirectory;
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                if (GetFilePath(saveFileDialog1.FileName, out var filePath))
                {
                    lock (Main.lockApplicationSetting)
                    {
                        Main.applicationSettingStruct.UserProtocolElementDirectory = filePath;
                        applicationSetting = Main.applicationSettingStruct;
                    }

                    FileIO.WriteApplicationSettingFunc(applicationSetting);
                }

                // The export thread gets its own new list holding the elements, together with the
                // target path.
                FileIO.UserProtocolElementExportStruct uExportStruct = new FileIO.UserProtocolElementExportStruct();
                uExportStruct.FilePath = saveFileDialog1.FileName;
                uExportStruct.UList = new List<Print.UserProtocolElementStruct>();
                for (int i = 0; i < applicationSetting.UserProtocolElementList.Count; i++)
                    uExportStruct.UList.Add(applicationSetting.UserProtocolElementList[i]);
                Thread th = new Thread(new ParameterizedThreadStart(FileIO.UserProtocolElementExportThread));
                th.IsBackground = true;
                th.Name = @"UserProtocolElementExportThread";
                th.Start(uExportStruct);
            }
            else
                button6.Enabled = true;
        }

        /// <summary>
        /// Saves the window position to settings on every move, except while
        /// Interface.userElementsFormInitialization is set, so that positioning the form during
        /// setup does not write settings.
        /// </summary>
        private void Form8_LocationChanged(object sender, EventArgs e)
        {
            if (!Interface.userElementsFormInitialization.WaitOne(TimeSpan.Zero))
            {
                Main.ApplicationSettingStruct applicationSetting;

                lock (Main.lockApplicationSetting)
                {
                    Main.applicationSettingStruct.UserElementsFormLocationX = Location.X;
                    Main.applicationSettingStruct.UserElementsFormLocationY = Location.Y;
                    applicationSetting = Main.applicationSettingStruct;
                }

                FileIO.WriteApplicationSettingFunc(applicationSetting);
            }
        }

        /// <summary>
        /// Cancels closing unless both the export and import completion events are set, and tells
        /// the user to wait.
        /// </summary>
        private void Form8_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!FileIO.userProtocolElementExportThreadClose.WaitOne(TimeSpan.Zero) || !FileIO.userProtocolElementImportThreadClose.WaitOne(TimeSpan.Zero))
            {
                e.Cancel = true;
                MessageBox.Show("Дождитесь завершения выполнения операций", "Внимание", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Disposes designer components when disposing is true, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
