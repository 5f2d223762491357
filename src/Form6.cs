/*
 * Lets the user pick a printer, page orientation, scale, and which of 24 channels and their four
 * setpoints each go into a printed archive report, with at most 48 setpoints selected. The
 * constructor copies the caller's channel and setpoint availability, builds one block of controls
 * per channel, and restores saved choices from Main.applicationSettingStruct. Each settings
 * handler copies the shared struct under Main.lockApplicationSetting, changes one field, stores it
 * back and writes it with FileIO.WriteApplicationSettingFunc. Two ManualResetEvents act as guard
 * flags: formInitialization mutes handlers while the constructor fills controls, and
 * checkBoxCheckedEvent marks bulk check changes so the per-checkbox click handlers stand aside.
 * The print button copies the selection into Print's static fields under Print.lockPrint and
 * signals Main.printEvent.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Printing;

namespace ArchiveViewer
{
    public class Form6 : Form
    {
        /// <summary>
        /// Holds the last combo box index that matches a real list entry, so comboBox1_TextUpdate
        /// can put the text back.
        /// </summary>
        public struct InterfaceStruct
        {
            /// <summary>
            /// Stays at its default 0 unless the constructor finds the saved printer or the user
            /// picks one, which matches the constructor's default choice of item 0.
            /// </summary>
            public int ComboBox1SelectedIndex;
        }

        /// <summary>
        /// Written by the constructor and comboBox1_SelectedIndexChanged, read by
        /// comboBox1_TextUpdate.
        /// </summary>
        Form6.InterfaceStruct interfaceStruct;

        /// <summary>
        /// Chooses the direction for button5: 0 fills the 48 slots from channel 1 forward, 1 fills
        /// them from the last channel backward. It flips on each press.
        /// </summary>
        byte checkAllSetPointFlag;

        /// <summary>
        /// Private copy of the caller's array, of any length. button2_Click and button3_Click use
        /// each entry as an index into the 24-slot control arrays, so every entry must be below 24.
        /// </summary>
        byte[] channelNumber;
        /// <summary>
        /// One flag per channel, where 1 means the channel has data and its controls may be
        /// enabled.
        /// </summary>
        byte[] channelEnabled;
        /// <summary>
        /// Four flags per channel, where 1 means that setpoint exists. channelEnabledCheckBox_Click
        /// and button2_Click read it to decide which setpoint boxes may be re-enabled.
        /// </summary>
        byte[][] setpointEnabled;

        System.ComponentModel.IContainer components;
        ComboBox comboBox1;
        Label label1;
        Panel panel1;
        RadioButton radioButton2;
        RadioButton radioButton1;
        Label label2;
        Panel panel2;
        RadioButton radioButton3;
        RadioButton radioButton4;
        Label label3;
        Button button1;
        public PrintDocument printDocument1;
        Panel panel3;
        Button button2;
        Button button4;
        Button button5;
        Label label4;
        Button button3;
        Label label6;
        CheckBox checkBox1;
        Panel panel4;
        CheckBox checkBox2;
        public Label label8;
        public Label label7;
        public Label label5;
        CheckBox checkBox3;
        Button button6;
        Button button7;

        /// <summary>
        /// Arrays below are indexed by channel 0..23 and filled by the constructor, so they are
        /// never null once construction ends.
        /// </summary>
        public CheckBox[] channelEnabledCheckBox = new CheckBox[24];

        /// <summary>
        /// Inner arrays of four are created per channel in the constructor loop.
        /// </summary>
        public CheckBox[][] setpointEnabledCheckBox = new CheckBox[24][];

        public Label[] setpointLabel = new Label[24];

        public Label[] channelNumberLabel = new Label[24];

        public Button[] checkAllSetPointButton = new Button[24];
        public Button[] uncheckAllSetPointButton = new Button[24];

        /// <summary>
        /// One-pixel-wide vertical divider drawn to the left of each channel's setpoint row.
        /// </summary>
        public Panel[] setpointCheckPanel = new Panel[24];

        /// <summary>
        /// While set, every handler that tests it returns at once, so control changes made during
        /// construction do not rewrite the settings file.
        /// </summary>
        public ManualResetEvent formInitialization = new ManualResetEvent(false);
        /// <summary>
        /// Set around bulk check changes. channelEnabledCheckBox_Click and setpointCheckBox_Click
        /// skip their work while it is set, so a bulk change does not start their count logic.
        /// </summary>
        public ManualResetEvent checkBoxCheckedEvent = new ManualResetEvent(false);

        /// <summary>
        /// The caller's channelEnabled and setpointEnabled must have at least 24 entries, each with
        /// at least 4, or the copy loops throw IndexOutOfRangeException.
        /// </summary>
        public Form6(byte[] channelNumber, byte[] channelEnabled, byte[][] setpointEnabled)
        {
            InitializeComponent();

            // Points the static SelfRef at the most recently built instance.
            SelfRef = this;

            // Counts setpoints checked by default, so no more than 48 start selected.
            byte setpointPrintCounter = 0;

            byte n;
            byte l;

            // Copied element by element so later changes to the caller's array do not affect this
            // form.
            this.channelNumber = new byte[channelNumber.Length];
            for (n = 0; n < channelNumber.Length; n++)
            {
                this.channelNumber[n] = channelNumber[n];
            }

            this.channelEnabled = new byte[24];
            this.setpointEnabled = new byte[24][];
            for (n = 0; n < 24; n++)
            {
                this.channelEnabled[n] = channelEnabled[n];
                this.setpointEnabled[n] = new byte[4];

                for (l = 0; l < 4; l++)
                {
                    this.setpointEnabled[n][l] = setpointEnabled[n][l];
                }
            }
            // Raised only after the copies are made. From here to the Reset at the end,
            // SelectedIndex, Checked and similar assignments fire handlers that see the flag and
            // skip the settings write.
            formInitialization.Set();

            Main.ApplicationSettingStruct applicationSettingStruct;

            // The struct is copied under the lock, then read without it for the rest of the
            // constructor.
            lock (Main.lockApplicationSetting)
            {
                applicationSettingStruct = Main.applicationSettingStruct;
            }

            comboBox1.Items.Clear();

            string[] printerName;

            // Only a zero result fills the list. Any other result, or an empty list, leaves the
            // combo box and print button disabled.
            int result = Print.GetPrinterList(out printerName);

            if (result == 0)
            {
                if (printerName.Length != 0)
                {
                    foreach (string c in printerName)
                    {
                        comboBox1.Items.Add(c);
                    }

                    // Item 0 is the fallback printer. The loop below replaces it with the saved
                    // CurrentPrinter when a name matches exactly.
                    comboBox1.SelectedIndex = 0;

                    Print.printerSettings.PrinterName = comboBox1.Items[0].ToString();

                    for (int index = 0; index < comboBox1.Items.Count; index++)
                    {
                        if (comboBox1.Items[index].ToString() == applicationSettingStruct.CurrentPrinter)
                        {
                            comboBox1.SelectedIndex = index;
                            this.interfaceStruct.ComboBox1SelectedIndex = index;
                            Print.printerSettings.PrinterName = comboBox1.Items[index].ToString();
                            break;
                        }
                    }

                    // Any OrientationMode other than 0 selects radioButton2. ScaleMode below works
                    // the same way, with radioButton4 for 0.
                    if (applicationSettingStruct.OrientationMode == 0)
                    {
                        radioButton1.Checked = true; 
                    }
                    else
                    {
                        radioButton2.Checked = true;
                    }

                    if (applicationSettingStruct.ScaleMode == 0)
                    {
                        radioButton4.Checked = true;
                    }
                    else
                    {
                        radioButton3.Checked = true;
                    }

                    button1.Enabled = true;
                    comboBox1.Enabled = true;
                }
                else
                {
                    this.button1.Enabled = false;
                    this.comboBox1.Enabled = false;
                }
            }
            else
            {
                this.button1.Enabled = false;
                this.comboBox1.Enabled = false;
            }

            // Each channel takes 7 tab stops (its channel box, four setpoint boxes and two
            // buttons), so channel m uses 9+7m through 15+7m, ending at 176 for channel 23.
            // labelTabIndex gives each channel 3 values from 183 up to 254, which still fits in a
            // byte.
            byte tabIndex = 9;
            byte labelTabIndex = 183;
            int posX = 6;
            int posY = 27;

            byte m;

            // Lays channels out as 4 columns of 6 rows. Each row is 59 pixels tall, and each
            // column is 163 pixels wider than the last, giving columns at x = 6, 169, 332 and 495.
            for (m = 0; m < 24; m++)
            {
                this.channelEnabledCheckBox[m] = new CheckBox();

                this.channelEnabledCheckBox[m].Parent = this.panel3;
                // Starts disabled. The branch below enables and checks it only when
                // channelEnabled[m] is 1, so channels without data can never be selected.
                this.channelEnabledCheckBox[m].Enabled = false;

                this.channelEnabledCheckBox[m].SetBounds(posX, posY, 15, 15);
                // Click, not CheckedChanged, is used, so setting Checked in code here does not run
                // the handler.
                this.channelEnabledCheckBox[m].Click += new EventHandler(channelEnabledCheckBox_Click);
                
                if (channelEnabled[m] == 1)
                {
                    this.channelEnabledCheckBox[m].Enabled = true;
                    this.channelEnabledCheckBox[m].Checked = true;
                }
                else
                {
                    this.channelEnabledCheckBox[m].Enabled = false;
                    this.channelEnabledCheckBox[m].Checked = false;
                }

                this.channelEnabledCheckBox[m].TabIndex = tabIndex;
                this.channelEnabledCheckBox[m].Show();

                tabIndex++;

                this.channelNumberLabel[m] = new Label();

                this.channelNumberLabel[m].Parent = this.panel3;
                this.channelNumberLabel[m].ForeColor = Interface.blackColor;
                // Label text is built from m+1, so the first channel shows as 1.
                this.channelNumberLabel[m].Text = "Канал " + (m + 1).ToString(System.Globalization.CultureInfo.CurrentCulture);

                this.channelNumberLabel[m].SetBounds(posX + 15, posY, 60, 15);
                this.channelNumberLabel[m].TabIndex = labelTabIndex;
                this.channelNumberLabel[m].Show();

                labelTabIndex++;

                this.setpointLabel[m] = new Label();

                this.setpointLabel[m].Parent = this.panel3;
                this.setpointLabel[m].ForeColor = Interface.blackColor;
                this.setpointLabel[m].Text = "Уставки";

                this.setpointLabel[m].SetBounds(posX + 78, posY + 16, 60, 15);
                this.setpointLabel[m].TabIndex = labelTabIndex;
                this.setpointLabel[m].Show();

                labelTabIndex++;

                this.setpointEnabledCheckBox[m] = new CheckBox[4];

                byte l2;

                for (l2 = 0; l2 < 4; l2++)
                {
                    this.setpointEnabledCheckBox[m][l2] = new CheckBox();

                    this.setpointEnabledCheckBox[m][l2].Parent = this.panel3;
                    this.setpointEnabledCheckBox[m][l2].Enabled = false;
                    this.setpointEnabledCheckBox[m][l2].ForeColor = Interface.blackColor;

                    // The four boxes sit 15 pixels apart, for example x = 24, 39, 54, 69 in the
                    // first column, one row below the channel box.
                    this.setpointEnabledCheckBox[m][l2].SetBounds(posX + 18 + 15 * l2, posY + 16, 15, 15);

                    if (channelEnabled[m] == 1)
                    {
                        if (setpointEnabled[m][l2] == 1)
                        {
                            this.setpointEnabledCheckBox[m][l2].Enabled = true;

                            // Existing setpoints are enabled, but only the first 48 found in
                            // channel order start checked. For example, with all 96 available,
                            // channels 1 to 12 start fully checked and channels 13 to 24 start
                            // unchecked.
                            if(setpointPrintCounter < 48)
                            {
                                this.setpointEnabledCheckBox[m][l2].Checked = true;
                                setpointPrintCounter++;
                            }
                            else
                            {
                                this.setpointEnabledCheckBox[m][l2].Checked = false;
                            }
                        }
                        else
                        {
                            this.setpointEnabledCheckBox[m][l2].Enabled = false;
                            this.setpointEnabledCheckBox[m][l2].Checked = false;
                        }
                    }
                    else
                    {
                        this.setpointEnabledCheckBox[m][l2].Enabled = false;
                        this.setpointEnabledCheckBox[m][l2].Checked = false;
                    }

                    this.setpointEnabledCheckBox[m][l2].Click += new EventHandler(setpointCheckBox_Click);

                    this.setpointEnabledCheckBox[m][l2].TabIndex = tabIndex;
                    this.setpointEnabledCheckBox[m][l2].Show();

                    tabIndex++;
                }

                this.checkAllSetPointButton[m] = new Button();

                this.checkAllSetPointButton[m].Parent = this.panel3;
                this.checkAllSetPointButton[m].FlatStyle = FlatStyle.Flat;
                this.checkAllSetPointButton[m].FlatAppearance.BorderSize = 0;
                this.checkAllSetPointButton[m].BackColor = Interface.blueColor;
                this.checkAllSetPointButton[m].FlatAppearance.MouseDownBackColor = Interface.darkBlueColor;
                this.checkAllSetPointButton[m].Text = "Все";
                this.checkAllSetPointButton[m].ForeColor = Interface.blackColor;
                this.checkAllSetPointButton[m].Enabled = false;

                // The check-all and uncheck-all buttons sit side by side under the setpoint row
                // and are enabled only for channels with data. Their click handlers find the
                // channel by comparing the sender with these arrays.
                this.checkAllSetPointButton[m].SetBounds(posX + 18, posY + 34, 58, 19);
                this.checkAllSetPointButton[m].Click += new EventHandler(this.checkAllSetPoint_Click);

                if (channelEnabled[m] == 1)
                {
                    this.checkAllSetPointButton[m].Enabled = true;
                }
                else
                {
                    this.checkAllSetPointButton[m].Enabled = false;
                }

                this.checkAllSetPointButton[m].TabIndex = tabIndex;
                this.checkAllSetPointButton[m].Show();

                tabIndex++;

                this.uncheckAllSetPointButton[m] = new Button();

                this.uncheckAllSetPointButton[m].Parent = this.panel3;
                this.uncheckAllSetPointButton[m].FlatStyle = FlatStyle.Flat;
                this.uncheckAllSetPointButton[m].FlatAppearance.BorderSize = 0;
                this.uncheckAllSetPointButton[m].BackColor = Interface.blueColor;
                this.uncheckAllSetPointButton[m].FlatAppearance.MouseDownBackColor = Interface.darkBlueColor;
                this.uncheckAllSetPointButton[m].Text = "Снять";
                this.uncheckAllSetPointButton[m].ForeColor = Interface.blackColor;
                this.uncheckAllSetPointButton[m].Enabled = false;

                this.uncheckAllSetPointButton[m].SetBounds(posX + 81, posY + 34, 58, 19);
                this.uncheckAllSetPointButton[m].Click += new EventHandler(this.uncheckAllSetPoint_Click);

                if (channelEnabled[m] == 1)
                {
                    this.uncheckAllSetPointButton[m].Enabled = true;
                }
                else
                {
                    this.uncheckAllSetPointButton[m].Enabled = false;
                }

                this.uncheckAllSetPointButton[m].TabIndex = tabIndex;
                this.uncheckAllSetPointButton[m].Show();

                tabIndex++;

                this.setpointCheckPanel[m] = new Panel();

                this.setpointCheckPanel[m].Parent = this.panel3;
                this.setpointCheckPanel[m].BackColor = Color.FromArgb(81, 81, 81);
                this.setpointCheckPanel[m].TabStop = false;
                this.setpointCheckPanel[m].SetBounds(posX + 12, posY + 16, 1, 37);

                this.setpointCheckPanel[m].TabIndex = labelTabIndex;
                this.setpointCheckPanel[m].Show();

                labelTabIndex++;

                // After rows 6, 12 and 18 (m = 5, 11, 17) the layout moves to the next column and
                // back to the top instead of down. For example, m = 6 lands at (169, 27).
                if (m == 5 || m == 11 || m == 17)
                {
                    posX += 163;
                    posY = 27;

                    continue;
                }

                posY += 59;
            }

            if (applicationSettingStruct.FlagPrintEnabled == 0)
            {
                checkBox1.Checked = false;
            }
            else
            {
                checkBox1.Checked = true;
            }

            if (applicationSettingStruct.MonochromeModeEnabled == 0)
            {
                checkBox2.Checked = false;
            }
            else
            {
                checkBox2.Checked = true;
            }

            if (applicationSettingStruct.UserProtocolElementEnabled == 0)
            {
                // The option checkbox and both user-element buttons are set by one chained
                // assignment, so the buttons start enabled exactly when the option is on.
                this.checkBox3.Checked = this.button6.Enabled = this.button7.Enabled = false;
            }
            else
            {
                this.checkBox3.Checked = this.button6.Enabled = this.button7.Enabled = true;
            }

            // The 48 shown here is the same cap used by every selection handler in this form.
            this.label7.Text = "Максимальное количество выводимых на печать уставок: " + 48.ToString(System.Globalization.CultureInfo.InvariantCulture);
            this.label8.Text = "Выбрано: " + setpointPrintCounter.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // Lowered last, so the handlers work normally once the form is built.
            formInitialization.Reset();
        }

        /// <summary>
        /// Static handle to the most recently constructed instance, set in the constructor.
        /// </summary>
        public static Form6 SelfRef
        {
            get;
            set;
        }

        /// <summary>
        /// Recounts from the controls each time rather than keeping a running total. A box counts
        /// only if it is both enabled and checked, so setpoints of disabled channels are left out
        /// even when their boxes stay checked. The result is at most 96, which fits a byte.
        /// </summary>
        byte GetSetpointPrintCount()
        {
            byte setpointPrintCount = 0;

            for (byte i = 0; i < 24; i++)
            {
                for (byte j = 0; j < 4; j++)
                {
                    if (this.setpointEnabledCheckBox[i][j].Enabled && setpointEnabledCheckBox[i][j].Checked)
                    {
                        setpointPrintCount++;
                    }
                }
            }

            return setpointPrintCount;
        }


        /// <summary>
        /// Stores the new index and printer name. The name is written both to the shared settings
        /// and to Print.printerSettings inside the same lock, then the settings are saved outside
        /// it.
        /// </summary>
        void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this.formInitialization.WaitOne(TimeSpan.Zero))
            {
                this.interfaceStruct.ComboBox1SelectedIndex = this.comboBox1.SelectedIndex;

                Main.ApplicationSettingStruct applicationSettingStruct;

                lock (Main.lockApplicationSetting)
                {
                    Main.applicationSettingStruct.CurrentPrinter = comboBox1.Text;
                    Print.printerSettings.PrinterName = comboBox1.Text;
                    applicationSettingStruct = Main.applicationSettingStruct;
                }
                
                FileIO.WriteApplicationSettingFunc(applicationSettingStruct);
            }
        }

        /// <summary>
        /// Typing in the combo box is undone by restoring the text of the last selected item, so
        /// the text always names a listed printer, or is empty when the stored index is -1.
        /// </summary>
        void comboBox1_TextUpdate(object sender, EventArgs e)
        {
            if (!this.formInitialization.WaitOne(TimeSpan.Zero))
            {
                if (interfaceStruct.ComboBox1SelectedIndex != -1)
                {
                    this.comboBox1.Text = this.comboBox1.Items[interfaceStruct.ComboBox1SelectedIndex].ToString();
                }
                else
                {
                    this.comboBox1.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Only radioButton1 is wired. Because the two radio buttons share a panel, switching
        /// either way changes radioButton1.Checked, so this one handler covers both: checked gives
        /// 0, otherwise 1.
        /// </summary>
        void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.formInitialization.WaitOne(TimeSpan.Zero))
            {
                Main.ApplicationSettingStruct applicationSettingStruct;
                
                lock (Main.lockApplicationSetting)
                {
                    applicationSettingStruct = Main.applicationSettingStruct;
                }

                if (this.radioButton1.Checked)
                {
                    applicationSettingStruct.OrientationMode = 0;
                }
                else
                {
                    applicationSettingStruct.OrientationMode = 1;
                }

                // The copy is read and written back under two separate lock sections, so a change
                // made elsewhere between them would be overwritten by this copy.
                lock (Main.lockApplicationSetting)
                {
                    Main.applicationSettingStruct = applicationSettingStruct;
                }

                FileIO.WriteApplicationSettingFunc(applicationSettingStruct);
            }
        }

        /// <summary>
        /// Same pattern as the orientation handler. radioButton4 checked stores ScaleMode 0, and
        /// radioButton3 checked stores 1.
        /// </summary>
        void radioButton4_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.formInitialization.WaitOne(TimeSpan.Zero))
            {
                Main.ApplicationSettingStruct applicationSettingStruct;

                lock (Main.lockApplicationSetting)
                {
                    applicationSettingStruct = Main.applicationSettingStruct;
                }

                if (this.radioButton4.Checked)
                {
                    applicationSettingStruct.ScaleMode = 0;
                }
                else
                {
                    applicationSettingStruct.ScaleMode = 1;
                }

                lock (Main.lockApplicationSetting)
                {
                    Main.applicationSettingStruct = applicationSettingStruct;
                }

                FileIO.WriteApplicationSettingFunc(applicationSettingStruct);
            }
        }

        /// <summary>
        /// Rebuilds Print's selection from scratch under Print.lockPrint: 24 channel flags, 24×4
        /// setpoint flags, the recounted setpoint total and a copy of channelNumber. Only boxes
        /// that are both enabled and checked count.
        /// </summary>
        void button1_Click(object sender, EventArgs e)
        {
            byte channelPrintCount = 0;

            lock (Print.lockPrint)
            {
                Print.setpointPrintCount = 0;

                Print.channelEnabled = new byte[24];

                Print.setpointEnabled = new byte[24][];

                for (byte i = 0; i < 24; i++)
                {
                    if (this.channelEnabledCheckBox[i].Enabled && this.channelEnabledCheckBox[i].Checked)
                    {
                        Print.channelEnabled[i] = 1;
                        channelPrintCount++;
                    }
                    else
                    {
                        Print.channelEnabled[i] = 0;
                    }
                    
                    Print.setpointEnabled[i] = new byte[4];

                    for (byte j = 0; j < 4; j++)
                    {
                        if (this.setpointEnabledCheckBox[i][j].Enabled && setpointEnabledCheckBox[i][j].Checked)
                        {
                            Print.setpointEnabled[i][j] = 1;
                            
                            Print.setpointPrintCount++;
                        }
                        else
                        {
                            Print.setpointEnabled[i][j] = 0;
                        }
                    }
                }

                Print.channelNumber = new byte[channelNumber.Length];

                for (byte i = 0; i < channelNumber.Length; i++)
                {
                    Print.channelNumber[i] = channelNumber[i];
                }
            }

            // The Print fields are replaced even when nothing is selected. Printing is requested
            // only when at least one channel was chosen, otherwise a warning is shown.
            if(channelPrintCount > 0)
            {
                Main.printEvent.Set();
            }
            else
            {
                MessageBox.Show("Выберите каналы, выводимые на печать", "Внимание", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Page drawing is handed to Print.PrintPageEvent.
        /// </summary>
        void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            Print.PrintPageEvent(sender, e);
        }

        /// <summary>
        /// Checks that channel's unchecked, enabled setpoints in order until the total reaches 48.
        /// For example, from 46 with all four of a channel's boxes free, the first two are checked
        /// and the loop stops at 48. At 48 or more, only a warning is shown.
        /// </summary>
        void checkAllSetPoint_Click(object sender, EventArgs e)
        {
            // Raised for the whole handler and lowered on both exit paths, so the per-box handlers
            // stand aside while boxes are changed here.
            checkBoxCheckedEvent.Set();

            byte setpointPrintCount = this.GetSetpointPrintCount();

            if (setpointPrintCount < 48)
            {
                for (byte m = 0; m < 24; m++)
                {
                    if (sender == this.checkAllSetPointButton[m])
                    {
                        for (byte l = 0; l < 4; l++)
                        {
                            if (this.setpointEnabledCheckBox[m][l].Enabled && !this.setpointEnabledCheckBox[m][l].Checked)
                            {
                                if (setpointPrintCount < 48)
                                {
                                    this.setpointEnabledCheckBox[m][l].Checked = true;

                                    setpointPrintCount++;
                                }
                                else
                                {
                                    break;
                                }

                            }
                        }

                        this.label8.Text = "Выбрано: " + setpointPrintCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
           
                        checkBoxCheckedEvent.Reset();
                        return;
                    }
                }
            }
            else
            {
                MessageBox.Show("Выбрано максимальное количество уставок, выводимых на печать", "Внимание", MessageBoxButtons.OK);
            }

            checkBoxCheckedEvent.Reset();
        }

        /// <summary>
        /// Unchecks every enabled, checked setpoint of the sender's channel. Each decrement matches
        /// a box that GetSetpointPrintCount counted, so the byte count cannot go below zero.
        /// </summary>
        void uncheckAllSetPoint_Click(object sender, EventArgs e)
        {
            checkBoxCheckedEvent.Set();

            byte setpointPrintCount = this.GetSetpointPrintCount();

            for (byte m = 0; m < 24; m++)
            {
                if (sender == this.uncheckAllSetPointButton[m])
                {
                    for (byte l = 0; l < 4; l++)
                    {
                        if (this.setpointEnabledCheckBox[m][l].Enabled && this.setpointEnabledCheckBox[m][l].Checked)
                        {
                            this.setpointEnabledCheckBox[m][l].Checked = false;
                            
                            setpointPrintCount--;
                        }
                    }

                    this.label8.Text = "Выбрано: " + setpointPrintCount.ToString(System.Globalization.CultureInfo.InvariantCulture);

                    checkBoxCheckedEvent.Reset();
                    return;
                }
            }

            checkBoxCheckedEvent.Reset();
        }

        /// <summary>
        /// Runs only for a user click outside bulk changes and construction. It enables or disables
        /// the channel's existing setpoints to match the channel box, then adjusts the shown count.
        /// </summary>
        void channelEnabledCheckBox_Click(object sender, EventArgs e)
        {
            if (!this.checkBoxCheckedEvent.WaitOne(TimeSpan.Zero) && !this.formInitialization.WaitOne(TimeSpan.Zero))
            {
                checkBoxCheckedEvent.Set();

                byte setpointPrintCount = this.GetSetpointPrintCount();

                for (byte m = 0; m < 24; m++)
                {
                    if (sender == this.channelEnabledCheckBox[m])
                    {
                        for (byte l = 0; l < 4; l++)
                        {
                            if (this.setpointEnabled[m][l] == 1)
                            {
                                // Disabled setpoint boxes keep their Checked state, so re-enabling
                                // the channel brings back its earlier selection. Boxes beyond the
                                // 48 cap are unchecked instead.
                                this.setpointEnabledCheckBox[m][l].Enabled = this.channelEnabledCheckBox[m].Checked;

                                if (this.setpointEnabledCheckBox[m][l].Enabled)
                                {
                                    if (setpointPrintCount < 48)
                                    {
                                        if (this.setpointEnabledCheckBox[m][l].Checked)
                                        {
                                            setpointPrintCount++;
                                        }
                                    }
                                    else
                                    {
                                        this.setpointEnabledCheckBox[m][l].Checked = false;
                                    }
                                }
                                else
                                {
                                    if (this.setpointEnabledCheckBox[m][l].Checked)
                                    {
                                        setpointPrintCount--;
                                    }
                                }
                            }
                        }

                        // Shows the count as adjusted in the loop above, not a fresh recount.
                        this.label8.Text = "Выбрано: " + setpointPrintCount.ToString(System.Globalization.CultureInfo.InvariantCulture);

                        checkBoxCheckedEvent.Reset();
                        return;
                    }
                }

                checkBoxCheckedEvent.Reset();
            }
        }

        /// <summary>
        /// Click fires after Checked has toggled, so the recount already includes this box. A count
        /// above 48 means the click made it 49, so the box is unchecked, the count goes back to 48
        /// and a warning appears.
        /// </summary>
        void setpointCheckBox_Click(object sender, EventArgs e)
        {
            if (!this.checkBoxCheckedEvent.WaitOne(TimeSpan.Zero) && !this.formInitialization.WaitOne(TimeSpan.Zero))
            {
                checkBoxCheckedEvent.Set();

                byte setpointPrintCount = this.GetSetpointPrintCount();

                for (byte m = 0; m < 24; m++)
                {
                    for (byte l = 0; l < 4; l++)
                    {
                        if (sender == this.setpointEnabledCheckBox[m][l])
                        {
                            // Clicks on a disabled box change nothing, but the guard flag is still
                            // lowered before returning.
                            if (this.setpointEnabledCheckBox[m][l].Enabled)
                            {
                                if (setpointPrintCount > 48 && this.setpointEnabledCheckBox[m][l].Checked)
                                {
                                    setpointPrintCount--;

                                    this.setpointEnabledCheckBox[m][l].Checked = false;

                                    MessageBox.Show("Выбрано максимальное количество уставок, выводимых на печать", "Внимание", MessageBoxButtons.OK);
                                }

                                this.label8.Text = "Выбрано: " + setpointPrintCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            }

                            checkBoxCheckedEvent.Reset();
                            return;
                        }
                    }
                }

                checkBoxCheckedEvent.Reset();
            }
        }

        /// <summary>
        /// Checks every channel listed in channelNumber and enables its existing setpoints. Their
        /// previous Checked states then count again, so a second pass trims the total to 48.
        /// </summary>
        void button2_Click(object sender, EventArgs e)
        {
            this.checkBoxCheckedEvent.Set();

            for (byte i = 0; i < channelNumber.Length; i++)
            {
                this.channelEnabledCheckBox[channelNumber[i]].Checked = true;

                for (byte j = 0; j < 4; j++)
                {
                    if (setpointEnabled[channelNumber[i]][j] == 1)
                    {
                        this.setpointEnabledCheckBox[channelNumber[i]][j].Enabled = true;
                    }
                }
            }

            byte setpointPrintCount = this.GetSetpointPrintCount();

            // Trims from the last listed channel and its last setpoint backward, so earlier
            // channels keep their selection. For example, at 52 checked, the last four checked
            // boxes in that order are cleared.
            for (int i = channelNumber.Length - 1; i >= 0; i--)
            {
                for (int j = 3; j >= 0; j--)
                {
                    if (setpointPrintCount > 48 && this.setpointEnabledCheckBox[channelNumber[i]][j].Checked)
                    {
                        setpointPrintCount--;

                        this.setpointEnabledCheckBox[channelNumber[i]][j].Checked = false;
                    }
                }
            }

            this.label8.Text = "Выбрано: " + setpointPrintCount.ToString(System.Globalization.CultureInfo.InvariantCulture);

            this.checkBoxCheckedEvent.Reset();
        }

        /// <summary>
        /// Unchecks every listed channel and disables its existing setpoints while keeping their
        /// Checked state. The recount then leaves them out.
        /// </summary>
        void button3_Click(object sender, EventArgs e)
        {
            this.checkBoxCheckedEvent.Set();

            for (byte i = 0; i < channelNumber.Length; i++)
            {
                this.channelEnabledCheckBox[channelNumber[i]].Checked = false;

                for (byte j = 0; j < 4; j++)
                {
                    if (setpointEnabled[channelNumber[i]][j] == 1)
                    {
                        this.setpointEnabledCheckBox[channelNumber[i]][j].Enabled = false;
                    }
                }
            }

            byte setpointPrintCount = this.GetSetpointPrintCount();

            this.label8.Text = "Выбрано: " + setpointPrintCount.ToString(System.Globalization.CultureInfo.InvariantCulture);

            this.checkBoxCheckedEvent.Reset();
        }

        /// <summary>
        /// Rechecks every enabled setpoint box from zero, checking the first 48 in the chosen
        /// direction and unchecking the rest, then flips the direction flag. For example, with 60
        /// enabled, one press selects channels from the front and the next press selects them from
        /// the back.
        /// </summary>
        void button5_Click(object sender, EventArgs e)
        {
            this.checkBoxCheckedEvent.Set();

            byte setpointPrintCount = 0;

            if (checkAllSetPointFlag == 0)
            {
                for (byte i = 0; i < 24; i++)
                {
                    for (byte j = 0; j < 4; j++)
                    {

                        if (this.setpointEnabledCheckBox[i][j].Enabled)
                        {
                            if (setpointPrintCount < 48)
                            {
                                setpointPrintCount++;

                                this.setpointEnabledCheckBox[i][j].Checked = true;
                            }
                            else
                            {
                                this.setpointEnabledCheckBox[i][j].Checked = false;
                            }
                        }
                    }
                }

                this.checkAllSetPointFlag = 1;
            }
            else
            {
                for (int i = 23; i >= 0; i--)
                {
                    for (int j = 3; j >= 0; j--)
                    {
                        if (this.setpointEnabledCheckBox[i][j].Enabled)
                        {
                            if (setpointPrintCount < 48)
                            {
                                setpointPrintCount++;

                                this.setpointEnabledCheckBox[i][j].Checked = true;
                            }
                            else
                            {
                                this.setpointEnabledCheckBox[i][j].Checked = false;
                            }
                        }
                    }
                }

                this.checkAllSetPointFlag = 0;
            }
                
            this.label8.Text = "Выбрано: " + setpointPrintCount.ToString(System.Globalization.CultureInfo.InvariantCulture);

            this.checkBoxCheckedEvent.Reset();
        }

        /// <summary>
        /// Clears every enabled setpoint box. Boxes of disabled channels keep their state but are
        /// not counted, so the shown total of 0 matches GetSetpointPrintCount.
        /// </summary>
        void button4_Click(object sender, EventArgs e)
        {
            for (byte i = 0; i < 24; i++)
            {
                for (byte j = 0; j < 4; j++)
                {
                    if (this.setpointEnabledCheckBox[i][j].Enabled)
                    {
                        this.setpointEnabledCheckBox[i][j].Checked = false;
                    }
                }
            }

            this.label8.Text = "Выбрано: " + 0.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Saves the checkbox as FlagPrintEnabled, 1 or 0, using the same copy, edit, store and
        /// write pattern as the radio handlers.
        /// </summary>
        void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.formInitialization.WaitOne(TimeSpan.Zero))
            {
                Main.ApplicationSettingStruct printSettingStruct;

                lock (Main.lockApplicationSetting)
                {
                    printSettingStruct = Main.applicationSettingStruct;
                }

                if (this.checkBox1.Checked)
                {
                    printSettingStruct.FlagPrintEnabled = 1;
                }
                else
                {
                    printSettingStruct.FlagPrintEnabled = 0;
                }

                lock (Main.lockApplicationSetting)
                {
                    Main.applicationSettingStruct = printSettingStruct;
                }

                FileIO.WriteApplicationSettingFunc(printSettingStruct);
            }
        }

        /// <summary>
        /// Saves the checkbox as MonochromeModeEnabled, 1 or 0.
        /// </summary>
        void checkBox2_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.formInitialization.WaitOne(TimeSpan.Zero))
            {
                Main.ApplicationSettingStruct printSettingStruct;

                lock (Main.lockApplicationSetting)
                {
                    printSettingStruct = Main.applicationSettingStruct;
                }

                if (this.checkBox2.Checked)
                {
                    printSettingStruct.MonochromeModeEnabled = 1;
                }
                else
                {
                    printSettingStruct.MonochromeModeEnabled = 0;
                }

                lock (Main.lockApplicationSetting)
                {
                    Main.applicationSettingStruct = printSettingStruct;
                }

                FileIO.WriteApplicationSettingFunc(printSettingStruct);
            }
        }

        /// <summary>
        /// Opens Form8 as a modal dialog on the saved user element list, placed at the saved
        /// location.
        /// </summary>
        void button6_Click(object sender, EventArgs e)
        {
            Main.ApplicationSettingStruct printSettingStruct;
                
            lock (Main.lockApplicationSetting)
            {
                printSettingStruct = Main.applicationSettingStruct;
            }
            
            // Interface.userElementsFormInitialization is raised only while Form8 is built and
            // placed, and lowered before ShowDialog, so the dialog's own handlers run normally
            // once it is shown.
            Interface.userElementsFormInitialization.Set();

            Form8 form8 = new Form8(printSettingStruct.UserProtocolElementList);
            form8.Owner = this;

            form8.StartPosition = FormStartPosition.Manual;
            form8.Location = new System.Drawing.Point(printSettingStruct.UserElementsFormLocationX, printSettingStruct.UserElementsFormLocationY);

            Interface.userElementsFormInitialization.Reset();

            form8.ShowDialog();
            form8.Dispose();
        }

        /// <summary>
        /// Turns the two user-element buttons on or off with the checkbox, and edits the shared
        /// struct directly inside the lock before saving a copy.
        /// </summary>
        void checkBox3_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.formInitialization.WaitOne(TimeSpan.Zero))
            {
                Main.ApplicationSettingStruct printSettingStruct;
                
                lock (Main.lockApplicationSetting)
                {
                    this.button6.Enabled = this.button7.Enabled = this.checkBox3.Checked;

                    if (this.checkBox3.Checked)
                    {
                        Main.applicationSettingStruct.UserProtocolElementEnabled = 1;
                    }
                    else
                    {
                        Main.applicationSettingStruct.UserProtocolElementEnabled = 0;
                    }

                    printSettingStruct = Main.applicationSettingStruct;
                }

                FileIO.WriteApplicationSettingFunc(printSettingStruct);
            }
        }

        /// <summary>
        /// Counts Rectangle elements in the saved list. Form9 opens only when there is at least
        /// one, otherwise a warning is shown.
        /// </summary>
        void button7_Click(object sender, EventArgs e)
        {
            int userFieldsCount = 0;

            Main.ApplicationSettingStruct printSettingStruct;

            lock (Main.lockApplicationSetting)
            {
                printSettingStruct = Main.applicationSettingStruct;
            }

            for (int i = 0; i < printSettingStruct.UserProtocolElementList.Count; i++)
            {
                if (printSettingStruct.UserProtocolElementList[i].ElementType == Print.ElementType.Rectangle)
                {
                    userFieldsCount++;
                }
            }

            if(userFieldsCount > 0)
            {
                // Same raise, build and place, lower, then show order as in button6_Click.
                Interface.userElementsFormInitialization.Set();

                Form9 form9 = new Form9(printSettingStruct.UserProtocolElementList);
                form9.Owner = this;

                form9.StartPosition = FormStartPosition.Manual;
                form9.Location = new System.Drawing.Point(printSettingStruct.UserElementsFormLocationX, printSettingStruct.UserElementsFormLocationY);

                Interface.userElementsFormInitialization.Reset();

                form9.ShowDialog();
                form9.Dispose();
            }
            else
            {
                MessageBox.Show("Отсутствуют поля для заполнения, настройте вывод дополнительной информации", "Внимание", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Saves every position change of the form to the settings, except while
        /// Interface.printFormInitialization is set.
        /// </summary>
        void Form6_LocationChanged(object sender, EventArgs e)
        {
            if (!Interface.printFormInitialization.WaitOne(TimeSpan.Zero))
            {
                Main.ApplicationSettingStruct printSettingStruct;
                
                lock (Main.lockApplicationSetting)
                {
                    Main.applicationSettingStruct.PrintFormLocationX = this.Location.X;
                    Main.applicationSettingStruct.PrintFormLocationY = this.Location.Y;

                    printSettingStruct = Main.applicationSettingStruct;
                }

                FileIO.WriteApplicationSettingFunc(printSettingStruct);
            }
        }

        /// <summary>
        /// Disposes the designer component container when called from Dispose(), then lets the base
        /// Form clean up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the fixed controls and wires their handlers. The per-channel controls are added
        /// later by the constructor into panel3, among these controls.
        /// </summary>
        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form6));
            this.comboBox1 = new ComboBox();
            this.label1 = new Label();
            this.panel1 = new Panel();
            this.radioButton2 = new RadioButton();
            this.radioButton1 = new RadioButton();
            this.label2 = new Label();
            this.panel2 = new Panel();
            this.radioButton3 = new RadioButton();
            this.radioButton4 = new RadioButton();
            this.label3 = new Label();
            this.button1 = new Button();
            this.printDocument1 = new PrintDocument();
            this.panel3 = new Panel();
            this.button7 = new Button();
            this.checkBox3 = new CheckBox();
            this.button6 = new Button();
            this.label8 = new Label();
            this.label7 = new Label();
            this.checkBox2 = new CheckBox();
            this.checkBox1 = new CheckBox();
            this.label6 = new Label();
            this.button4 = new Button();
            this.button5 = new Button();
            this.label5 = new Label();
            this.label4 = new Label();
            this.button3 = new Button();
            this.button2 = new Button();
            this.panel4 = new Panel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBox1
            // 
            this.comboBox1.BackColor = Color.White;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new Point(6, 37);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(400, 21);
            this.comboBox1.TabIndex = 0;
            this.comboBox1.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
            this.comboBox1.TextUpdate += new EventHandler(this.comboBox1_TextUpdate);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.FromArgb(147, 214, 249);
            this.label1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new Point(3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new Size(108, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Выбор принтера:";
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.White;
            this.panel1.BackgroundImage = Properties.Resources.preview_background;
            this.panel1.Controls.Add(this.radioButton2);
            this.panel1.Controls.Add(this.radioButton1);
            this.panel1.Controls.Add(this.label2);
            this.panel1.ForeColor = Color.Black;
            this.panel1.Location = new Point(520, 6);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(110, 75);
            this.panel1.TabIndex = 1;
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new Point(6, 50);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new Size(82, 17);
            this.radioButton2.TabIndex = 0;
            this.radioButton2.Text = "Альбомная";
            this.radioButton2.UseVisualStyleBackColor = true;
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new Point(6, 27);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new Size(70, 17);
            this.radioButton1.TabIndex = 0;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "Книжная";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.CheckedChanged += new EventHandler(this.radioButton1_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = Color.FromArgb(147, 214, 249);
            this.label2.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.label2.Location = new Point(3, 3);
            this.label2.Name = "label2";
            this.label2.Size = new Size(82, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Ориентация:";
            // 
            // panel2
            // 
            this.panel2.BackColor = Color.White;
            this.panel2.BackgroundImage = Properties.Resources.preview_background;
            this.panel2.Controls.Add(this.radioButton3);
            this.panel2.Controls.Add(this.radioButton4);
            this.panel2.Controls.Add(this.label3);
            this.panel2.ForeColor = Color.Black;
            this.panel2.Location = new Point(636, 6);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(124, 75);
            this.panel2.TabIndex = 2;
            // 
            // radioButton3
            // 
            this.radioButton3.AutoSize = true;
            this.radioButton3.Location = new Point(6, 50);
            this.radioButton3.Name = "radioButton3";
            this.radioButton3.Size = new Size(70, 17);
            this.radioButton3.TabIndex = 0;
            this.radioButton3.Text = "Текущий";
            this.radioButton3.UseVisualStyleBackColor = true;
            // 
            // radioButton4
            // 
            this.radioButton4.AutoSize = true;
            this.radioButton4.Checked = true;
            this.radioButton4.Location = new Point(6, 27);
            this.radioButton4.Name = "radioButton4";
            this.radioButton4.Size = new Size(82, 17);
            this.radioButton4.TabIndex = 0;
            this.radioButton4.TabStop = true;
            this.radioButton4.Text = "Весь архив";
            this.radioButton4.UseVisualStyleBackColor = true;
            this.radioButton4.CheckedChanged += new EventHandler(this.radioButton4_CheckedChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = Color.FromArgb(147, 214, 249);
            this.label3.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.label3.Location = new Point(3, 3);
            this.label3.Name = "label3";
            this.label3.Size = new Size(64, 13);
            this.label3.TabIndex = 1;
            this.label3.Text = "Масштаб:";
            // 
            // button1
            // 
            this.button1.BackColor = Color.FromArgb(147, 214, 249);
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatAppearance.MouseDownBackColor = Color.FromArgb(41, 92, 147);
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.ForeColor = Color.Black;
            this.button1.Location = new Point(412, 31);
            this.button1.Name = "button1";
            this.button1.Size = new Size(90, 30);
            this.button1.TabIndex = 1;
            this.button1.Text = "Печать";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // printDocument1
            // 
            this.printDocument1.PrintPage += new PrintPageEventHandler(this.printDocument1_PrintPage);
            // 
            // panel3
            // 
            this.panel3.BackColor = Color.White;
            this.panel3.BackgroundImage = Properties.Resources.preview_background;
            this.panel3.Controls.Add(this.button7);
            this.panel3.Controls.Add(this.checkBox3);
            this.panel3.Controls.Add(this.button6);
            this.panel3.Controls.Add(this.label8);
            this.panel3.Controls.Add(this.label7);
            this.panel3.Controls.Add(this.checkBox2);
            this.panel3.Controls.Add(this.checkBox1);
            this.panel3.Controls.Add(this.label6);
            this.panel3.Controls.Add(this.button4);
            this.panel3.Controls.Add(this.button5);
            this.panel3.Controls.Add(this.label5);
            this.panel3.Controls.Add(this.label4);
            this.panel3.Controls.Add(this.button3);
            this.panel3.Controls.Add(this.button2);
            this.panel3.ForeColor = Color.Black;
            this.panel3.Location = new Point(6, 87);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(754, 412);
            this.panel3.TabIndex = 3;
            // 
            // button7
            // 
            this.button7.BackColor = Color.FromArgb(147, 214, 249);
            this.button7.FlatAppearance.BorderSize = 0;
            this.button7.FlatAppearance.MouseDownBackColor = Color.FromArgb(41, 92, 147);
            this.button7.FlatStyle = FlatStyle.Flat;
            this.button7.Location = new Point(658, 265);
            this.button7.Name = "button7";
            this.button7.Size = new Size(90, 30);
            this.button7.TabIndex = 6;
            this.button7.Text = "Заполнить";
            this.button7.UseVisualStyleBackColor = false;
            this.button7.Click += new EventHandler(this.button7_Click);
            // 
            // checkBox3
            // 
            this.checkBox3.AutoSize = true;
            this.checkBox3.Location = new Point(659, 212);
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.Size = new Size(88, 17);
            this.checkBox3.TabIndex = 4;
            this.checkBox3.Text = "Доп. инф-ия";
            this.checkBox3.UseVisualStyleBackColor = true;
            this.checkBox3.CheckedChanged += new EventHandler(this.checkBox3_CheckedChanged);
            // 
            // button6
            // 
            this.button6.BackColor = Color.FromArgb(147, 214, 249);
            this.button6.FlatAppearance.BorderSize = 0;
            this.button6.FlatAppearance.MouseDownBackColor = Color.FromArgb(41, 92, 147);
            this.button6.FlatStyle = FlatStyle.Flat;
            this.button6.Location = new Point(658, 229);
            this.button6.Name = "button6";
            this.button6.Size = new Size(90, 30);
            this.button6.TabIndex = 5;
            this.button6.Text = "Настройка";
            this.button6.UseVisualStyleBackColor = false;
            this.button6.Click += new EventHandler(this.button6_Click);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(3, 394);
            this.label8.Name = "label8";
            this.label8.Size = new Size(58, 13);
            this.label8.TabIndex = 182;
            this.label8.Text = "Выбрано: ";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(3, 381);
            this.label7.Name = "label7";
            this.label7.Size = new Size(308, 13);
            this.label7.TabIndex = 181;
            this.label7.Text = "Максимальное количество выводимых на печать уставок: ";
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new Point(658, 349);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new Size(83, 17);
            this.checkBox2.TabIndex = 8;
            this.checkBox2.Text = "Ч/Б печать";
            this.checkBox2.UseVisualStyleBackColor = true;
            this.checkBox2.CheckedChanged += new EventHandler(this.checkBox2_CheckedChanged);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(658, 313);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(63, 30);
            this.checkBox1.TabIndex = 7;
            this.checkBox1.Text = "Печать\r\nфлагов";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new EventHandler(this.checkBox1_CheckedChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.BackColor = Color.FromArgb(147, 214, 249);
            this.label6.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.label6.Location = new Point(3, 3);
            this.label6.Name = "label6";
            this.label6.Size = new Size(165, 13);
            this.label6.TabIndex = 178;
            this.label6.Text = "Выбор данных для печати:";
            // 
            // button4
            // 
            this.button4.BackColor = Color.FromArgb(147, 214, 249);
            this.button4.FlatAppearance.BorderSize = 0;
            this.button4.FlatAppearance.MouseDownBackColor = Color.FromArgb(41, 92, 147);
            this.button4.FlatStyle = FlatStyle.Flat;
            this.button4.ForeColor = Color.Black;
            this.button4.Location = new Point(658, 170);
            this.button4.Name = "button4";
            this.button4.Size = new Size(90, 30);
            this.button4.TabIndex = 3;
            this.button4.Text = "Снять все";
            this.button4.UseVisualStyleBackColor = false;
            this.button4.Click += new EventHandler(this.button4_Click);
            // 
            // button5
            // 
            this.button5.BackColor = Color.FromArgb(147, 214, 249);
            this.button5.FlatAppearance.BorderSize = 0;
            this.button5.FlatAppearance.MouseDownBackColor = Color.FromArgb(41, 92, 147);
            this.button5.FlatStyle = FlatStyle.Flat;
            this.button5.ForeColor = Color.Black;
            this.button5.Location = new Point(658, 134);
            this.button5.Name = "button5";
            this.button5.Size = new Size(90, 30);
            this.button5.TabIndex = 2;
            this.button5.Text = "Выбрать все";
            this.button5.UseVisualStyleBackColor = false;
            this.button5.Click += new EventHandler(this.button5_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ForeColor = Color.Black;
            this.label5.Location = new Point(655, 118);
            this.label5.Name = "label5";
            this.label5.Size = new Size(53, 13);
            this.label5.TabIndex = 180;
            this.label5.Text = "Уставки:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ForeColor = Color.Black;
            this.label4.Location = new Point(655, 27);
            this.label4.Name = "label4";
            this.label4.Size = new Size(49, 13);
            this.label4.TabIndex = 179;
            this.label4.Text = "Каналы:";
            // 
            // button3
            // 
            this.button3.BackColor = Color.FromArgb(147, 214, 249);
            this.button3.FlatAppearance.BorderSize = 0;
            this.button3.FlatAppearance.MouseDownBackColor = Color.FromArgb(41, 92, 147);
            this.button3.FlatStyle = FlatStyle.Flat;
            this.button3.ForeColor = Color.Black;
            this.button3.Location = new Point(658, 79);
            this.button3.Name = "button3";
            this.button3.Size = new Size(90, 30);
            this.button3.TabIndex = 1;
            this.button3.Text = "Снять все";
            this.button3.UseVisualStyleBackColor = false;
            this.button3.Click += new EventHandler(this.button3_Click);
            // 
            // button2
            // 
            this.button2.BackColor = Color.FromArgb(147, 214, 249);
            this.button2.FlatAppearance.BorderSize = 0;
            this.button2.FlatAppearance.MouseDownBackColor = Color.FromArgb(41, 92, 147);
            this.button2.FlatStyle = FlatStyle.Flat;
            this.button2.ForeColor = Color.Black;
            this.button2.Location = new Point(658, 43);
            this.button2.Name = "button2";
            this.button2.Size = new Size(90, 30);
            this.button2.TabIndex = 0;
            this.button2.Text = "Выбрать все";
            this.button2.UseVisualStyleBackColor = false;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // panel4
            // 
            this.panel4.BackColor = Color.White;
            this.panel4.BackgroundImage = Properties.Resources.preview_background;
            this.panel4.Controls.Add(this.comboBox1);
            this.panel4.Controls.Add(this.label1);
            this.panel4.Controls.Add(this.button1);
            this.panel4.ForeColor = Color.Black;
            this.panel4.Location = new Point(6, 6);
            this.panel4.Name = "panel4";
            this.panel4.Size = new Size(508, 75);
            this.panel4.TabIndex = 0;
            // 
            // Form6
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(61, 61, 61);
            this.ClientSize = new Size(767, 505);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.ForeColor = Color.FromArgb(240, 240, 240);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form6";
            this.Text = "Печать архива";
            this.LocationChanged += new EventHandler(this.Form6_LocationChanged);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
