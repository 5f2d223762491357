/*
 * Search dialog for one of three criteria: a date and time, a channel value with a deviation, or a
 * channel event with a direction. The constructor fills both channel lists from Main.archiveStruct
 * and restores the last inputs, reading the shared find parameters and settings under their locks.
 * The search button validates only the checked criterion and stores it under the same locks. It
 * saves settings through FileIO, then starts the background search thread that matches the checked
 * radio button. Interface.form13ShowFlag is set to 1 on each search and back to 0 on close, both
 * under lockFindParametrs.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace ArchiveViewer
{
    /// <summary>
    /// Поиск по дате/времени, значению канала или событию канала
    /// </summary>
    public class Form13 : Form
    {
        /// <summary>
        /// Holds the most recently constructed instance.
        /// </summary>
        public static Form13 SelfRef { get; set; }

        /// <summary>
        /// The array index is the find type: 0 date/time, 1 channel value, 2 channel event. The
        /// same number is saved in settings as FindType.
        /// </summary>
        private RadioButton[] typeRadioButton;
        /// <summary>
        /// Fields are in day, month, year order, while the DateTime constructor takes year first,
        /// so button1_Click reorders them.
        /// </summary>
        private TextBox[] dateTextBox; // день, месяц, год, час, минута, секунда
        private ComboBox comboBoxValueChannel;
        private TextBox textBoxValue;
        private TextBox textBoxDeviation;
        private ComboBox comboBoxValueDirect;
        private ComboBox comboBoxEventChannel;
        private ComboBox comboBoxEvent;
        private ComboBox comboBoxEventDirect;
        private Button button1;

        public Form13()
        {
            InitializeComponent();
            SelfRef = this;

            // Both channel lists get the same entries in archive order, so a selected index is
            // also an index into ChannelStructs. The shown number is ChannelNumber plus one, e.g.
            // ChannelNumber 0 appears as channel 1.
            for (int i = 0; i < Main.archiveStruct.ChannelCount; i++)
            {
                string name = "Канал " + (Main.archiveStruct.ChannelStructs[i].ChannelNumber + 1).ToString(CultureInfo.InvariantCulture);
                comboBoxValueChannel.Items.Add(name);
                comboBoxEventChannel.Items.Add(name);
            }
            Main.FindParametrsStruct findParametrs;
            // The shared struct is read once under its lock and then used outside it.
            lock (Main.lockFindParametrs)
            {
                findParametrs = Main.findParametrsStruct;
            }
            int[] date = new int[] { findParametrs.Day, findParametrs.Month, findParametrs.Year, findParametrs.Hour, findParametrs.Minute, findParametrs.Second };
            for (int i = 0; i < date.Length; i++)
            {
                // The year is padded to four digits and the other parts to two, e.g. month 5 shows
                // as "05" and year 987 as "0987".
                dateTextBox[i].Text = date[i].ToString(i == 2 ? "0000" : "00", CultureInfo.InvariantCulture);
            }
            // A saved index must fit the list just filled, because setting SelectedIndex past the
            // item count throws.
            comboBoxValueChannel.SelectedIndex = findParametrs.FindValueChannelIndex;
            textBoxValue.Text = findParametrs.Value.ToString(CultureInfo.InvariantCulture);
            textBoxDeviation.Text = findParametrs.Deviation.ToString(CultureInfo.InvariantCulture);
            comboBoxEventChannel.SelectedIndex = findParametrs.FindEventChannelIndex;

            Main.ApplicationSettingStruct appSetting;
            lock (Main.lockApplicationSetting)
            {
                appSetting = Main.applicationSettingStruct;
            }
            // FindType chooses which radio button starts checked, and so which branch
            // button1_Click takes.
            typeRadioButton[appSetting.FindType].Checked = true;
            comboBoxValueDirect.SelectedIndex = appSetting.FindValueDirect;
            comboBoxEventDirect.SelectedIndex = appSetting.FindEventDirect;
            comboBoxEvent.SelectedIndex = appSetting.FindEvent;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Polls findThreadClose without blocking. While it is unsignalled the click does
            // nothing, so no second search thread is started from here.
            if (!Main.findThreadClose.WaitOne(TimeSpan.Zero))
            {
                return;
            }
            byte findType = (byte)Array.FindIndex(typeRadioButton, r => r.Checked);
            int[] date = new int[6];
            float value = 0f, deviation = 0f;
            // These defaults stay in place unless the branch for the chosen type parses them.
            // Inputs of the other types are not validated.
            DateTime dateTime = DateTime.MinValue;
            if (findType == 0)
            {
                try
                {
                    for (int i = 0; i < date.Length; i++)
                    {
                        date[i] = int.Parse(dateTextBox[i].Text, CultureInfo.InvariantCulture);
                    }
                    // Both parse failures and impossible dates land in the catch. For example,
                    // "31", "02", "2023" parses but makes the DateTime constructor throw, because
                    // February has no 31st.
                    dateTime = new DateTime(date[2], date[1], date[0], date[3], date[4], date[5]);
                }
                catch
                {
                    MessageBox.Show("Введена несуществующая дата/время", "Внимание", MessageBoxButtons.OK);
                    return;
                }
            }
            else if (findType == 1)
            {
                // Commas become dots so that "12,5" parses as 12.5 under the invariant culture.
                // Both fields must parse or nothing is stored.
                if (!float.TryParse(textBoxValue.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ||
                    !float.TryParse(textBoxDeviation.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out deviation))
                {
                    MessageBox.Show("Значение и отклонение должны быть числами", "Внимание", MessageBoxButtons.OK);
                    return;
                }
            }

            // Only the value and event searches use this struct. The date search receives dateTime
            // instead.
            Main.FindValueOrEventStruct findStruct = new Main.FindValueOrEventStruct();
            lock (Main.lockFindParametrs)
            {
                if (findType == 0)
                {
                    // After the DateTime check, day, month and time parts are within calendar
                    // ranges and fit in a byte; the year stays an int.
                    Main.findParametrsStruct.Day = (byte)date[0];
                    Main.findParametrsStruct.Month = (byte)date[1];
                    Main.findParametrsStruct.Year = date[2];
                    Main.findParametrsStruct.Hour = (byte)date[3];
                    Main.findParametrsStruct.Minute = (byte)date[4];
                    Main.findParametrsStruct.Second = (byte)date[5];
                }
                else if (findType == 1)
                {
                    // Each input is written both to the shared parameters, which the constructor
                    // restores next time, and to findStruct, which the thread receives.
                    Main.findParametrsStruct.Value = findStruct.Value = value;
                    Main.findParametrsStruct.Deviation = findStruct.Deviation = deviation;
                    Main.findParametrsStruct.FindValueChannelIndex = findStruct.ChannelIndex = (byte)comboBoxValueChannel.SelectedIndex;
                    findStruct.Direction = (byte)comboBoxValueDirect.SelectedIndex;
                }
                else
                {
                    Main.findParametrsStruct.FindEventChannelIndex = findStruct.ChannelIndex = (byte)comboBoxEventChannel.SelectedIndex;
                    findStruct.Event = (byte)comboBoxEvent.SelectedIndex;
                    findStruct.Direction = (byte)comboBoxEventDirect.SelectedIndex;
                }
                // Set under lockFindParametrs, the same lock Form13_FormClosed uses to clear it.
                Interface.form13ShowFlag = 1;
            }
            Main.ApplicationSettingStruct appSetting;
            lock (Main.lockApplicationSetting)
            {
                // All direction and event selections are saved whatever the find type, so every
                // list reopens as left.
                Main.applicationSettingStruct.FindType = findType;
                Main.applicationSettingStruct.FindValueDirect = (byte)comboBoxValueDirect.SelectedIndex;
                Main.applicationSettingStruct.FindEventDirect = (byte)comboBoxEventDirect.SelectedIndex;
                Main.applicationSettingStruct.FindEvent = (byte)comboBoxEvent.SelectedIndex;
                appSetting = Main.applicationSettingStruct;
            }
            // The settings value read inside the lock is written to file after the lock is
            // released.
            FileIO.WriteApplicationSettingFunc(appSetting);

            // Clears any earlier exit request, such as one from the cancel button of the wait
            // window, before the new thread starts.
            Main.findThreadExit.Reset();
            Thread thread;
            if (findType == 0)
            {
                // The date search gets the DateTime as its object argument. The early return keeps
                // the shared start below for the value and event searches only.
                thread = new Thread(Main.FindDateTimeThread);
                thread.IsBackground = true;
                thread.Name = "FindDateTimeThread";
                thread.Start(dateTime);
                return;
            }
            // The explicit ParameterizedThreadStart gives the conditional operator a delegate
            // type, and the FindEventThread method group converts to it.
            thread = new Thread(findType == 1 ? new ParameterizedThreadStart(Main.FindValueThread) : Main.FindEventThread);
            thread.IsBackground = true;
            thread.Name = findType == 1 ? "FindValueThread" : "FindEventThread";
            thread.Start(findStruct);
        }

        private void Form13_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clears the flag under the same lock used to set it, then signals Main.refreshEvent.
            lock (Main.lockFindParametrs)
            {
                Interface.form13ShowFlag = 0;
            }
            Main.refreshEvent.Set();
        }

        private void Form13_LocationChanged(object sender, EventArgs e)
        {
            // The position is saved only while findFormInitialization is signalled. The check
            // polls it without blocking.
            if (Interface.findFormInitialization.WaitOne(TimeSpan.Zero))
            {
                Main.ApplicationSettingStruct appSetting;
                lock (Main.lockApplicationSetting)
                {
                    Main.applicationSettingStruct.FindFormLocationX = Location.X;
                    Main.applicationSettingStruct.FindFormLocationY = Location.Y;
                    appSetting = Main.applicationSettingStruct;
                }
                FileIO.WriteApplicationSettingFunc(appSetting);
            }
        }

        /// <summary>
        /// Builds a drop-down list that accepts no typed text, with a fixed height of 21 px.
        /// </summary>
        private static ComboBox List(int x, int y, int width, params string[] items)
        {
            ComboBox comboBox = new ComboBox();
            comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox.Items.AddRange(items);
            comboBox.SetBounds(x, y, width, 21);
            return comboBox;
        }

        /// <summary>
        /// Builds an autosized label placed 3 px below y, next to controls at that y.
        /// </summary>
        private static Label Caption(string text, int x, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.AutoSize = true;
            label.Location = new Point(x, y + 3);
            return label;
        }

        /// <summary>
        /// Radio buttons sit 66 px apart at y 6, 72 and 138, each with its inputs 24 px lower. Date
        /// boxes sit 52 px apart with a 16 px gap after the year, so x is 24, 76, 128, 196, 248,
        /// 300, and the year box is 46 px wide.
        /// </summary>
        private void InitializeComponent()
        {
            typeRadioButton = new RadioButton[3];
            string[] types = new string[] { "Дата/время", "Значение канала", "Событие канала" };
            for (int i = 0; i < 3; i++)
            {
                typeRadioButton[i] = new RadioButton();
                typeRadioButton[i].Text = types[i];
                typeRadioButton[i].SetBounds(6, 6 + 66 * i, 200, 20);
            }
            dateTextBox = new TextBox[6];
            for (int i = 0; i < 6; i++)
            {
                dateTextBox[i] = new TextBox();
                dateTextBox[i].SetBounds(24 + 52 * i + (i > 2 ? 16 : 0), 30, i == 2 ? 46 : 30, 20);
            }
            comboBoxValueChannel = List(24, 96, 90);
            textBoxValue = new TextBox();
            textBoxValue.SetBounds(190, 96, 80, 20);
            textBoxDeviation = new TextBox();
            textBoxDeviation.SetBounds(300, 96, 60, 20);
            comboBoxValueDirect = List(370, 96, 80, "Вперёд", "Назад");
            comboBoxEventChannel = List(24, 162, 90);
            comboBoxEvent = List(120, 162, 240, "Стоп", "Старт", "Обрыв", "Потеря связи", "Уставка 1", "Уставка 2", "Уставка 3", "Уставка 4");
            comboBoxEventDirect = List(370, 162, 80, "Вперёд", "Назад");
            button1 = new Button();
            button1.Text = "Найти";
            button1.SetBounds(360, 196, 90, 28);
            button1.Click += button1_Click;
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(460, 232);
            Controls.AddRange(typeRadioButton);
            Controls.AddRange(dateTextBox);
            Controls.AddRange(new Control[] { Caption("Дата (дд.мм.гггг) и время (чч:мм:сс):", 210, 6), Caption("Значение:", 120, 96),
                Caption("±", 280, 96), comboBoxValueChannel, textBoxValue, textBoxDeviation, comboBoxValueDirect,
                comboBoxEventChannel, comboBoxEvent, comboBoxEventDirect, button1 });
            AcceptButton = button1;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Text = "Поиск";
            FormClosed += Form13_FormClosed;
            LocationChanged += Form13_LocationChanged;
        }
    }
}
