/*
 * Builds a window with three tables and fills them through Interface.CursorDataInterface: a 24-row
 * table of per-channel values at two cursors, a date/time block and a block comparing two
 * channels. The constructor creates every table cell in code, on top of the fixed panels and
 * labels that InitializeComponent lays out. Two columns of check boxes each behave like a radio
 * group and pick channel 1 and channel 2. Their handlers copy Main.cursorData under
 * Main.lockCursorData and write the differences dy1 and dy2. Closing is refused until two shared
 * ManualResetEvents are set; otherwise it resets archive mode and the Form1 toolbar and signals
 * Main.refreshEvent. Once Interface.cursorFormInitialization is set, moving the window writes its
 * position to the settings file.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ArchiveViewer
{
  public class Form4 : Form
  {
    /// <summary>
    /// The constructor sets this to the most recently built instance, and both check box handlers
    /// write their dy1 and dy2 results through it rather than through this.
    /// </summary>
    public static Form4 SelfRef { get; set; }

    /// <summary>
    /// The constructor sizes this panel to the whole client area; InitializeComponent creates it
    /// hidden, holding panel1.
    /// </summary>
    public Panel panel1;
    /// <summary>
    /// The constructor centres this panel inside panel1's parent, panel2.
    /// </summary>
    public Panel panel2;
    private Panel panel3;
    private Panel panel4;
    private Panel panel5;
    private Label label1;
    private Label label2;
    private Label label3;
    private Label label4;
    private Label label5;
    private Panel panel6;
    private Panel panel7;

    private IContainer components = null;
    /// <summary>
    /// Indexed as [cursor][channel], 2 by 24: row [0] fills the y1 column and row [1] fills the y2
    /// column.
    /// </summary>
    public TextBox[][] cursorValueTextBox;
    public TextBox[] intervalMaxValueTextBox;
    public TextBox[] intervalMinValueTextBox;
    public TextBox[] intervalMeanValueTextBox;
    private TextBox[] channelNameTextBox;
    public TextBox[] channelColorTextBox;
    public TextBox[] substractTextBox;
    public TextBox[] derivativeTextBox;
    private TextBox[] headerTextBox;
    public CheckBox[] choice1CheckBox;
    public CheckBox[] choice2CheckBox;
    private TextBox[] columnDateTimeTextBox;
    public TextBox[] valueDateTimeTextBox;
    private TextBox[] columnCompareTextBox;
    public TextBox[] valueCompareTextBox;

    /// <summary>
    /// Entry 0 guards choice1CheckBox_CheckedChanged and entry 1 guards
    /// choice2CheckBox_CheckedChanged. While a handler rewrites Checked on its own column, its
    /// entry is set, so the CheckedChanged events it raises itself return at once instead of
    /// recursing.
    /// </summary>
    public ManualResetEvent[] checkBoxCheckedChanged = new ManualResetEvent[2] { new ManualResetEvent(false), new ManualResetEvent(false) };

    /// <summary>
    /// All three arguments are passed unchanged to Interface.CursorDataInterface at the end.
    /// Main.applicationSettingStruct.ChannelColor must hold at least 24 colours, because each row
    /// reads its own entry.
    /// </summary>
    public Form4(Main.ChannelCursorData[] cursorData, DateTime[] cursorDateTimeValue, Main.CursorIntervalData cursorIntervalData)
    {
      InitializeComponent();                                                    // компоненты формы
      SelfRef = this;

      Main.ApplicationSettingStruct loc_applicationSettingStruct;               // локальная копия настроек
      // Read under Main.lockApplicationSetting, the same lock Form4_LocationChanged takes when it
      // writes the form position into these settings.
      lock (Main.lockApplicationSetting) loc_applicationSettingStruct = Main.applicationSettingStruct;

      panel2.Width = this.ClientSize.Width;                                     // установка размера и положения в окне формы
      panel2.Height = this.ClientSize.Height;
      // Centring uses integer division. With the designer sizes 888 by 515 and a 40 by 40 panel1,
      // Top is 515/2 - 20 = 237 and Left is 444 - 20 = 424.
      panel1.Top = panel2.Height / 2 - panel1.Height / 2;
      panel1.Left = panel2.Width / 2 - panel1.Width / 2;

      headerTextBox = new TextBox[8];                                           // строка заголовков таблицы
      for (byte i = 0; i < 8; ++i)
      {
        headerTextBox[i] = new TextBox();
        headerTextBox[i].Parent = panel3;
        headerTextBox[i].BorderStyle = BorderStyle.FixedSingle;
        headerTextBox[i].BackColor = Color.White;
        headerTextBox[i].ForeColor = Color.Black;
        headerTextBox[i].TextAlign = HorizontalAlignment.Center;
        headerTextBox[i].TabStop = false;
        headerTextBox[i].ReadOnly = true;
      }
      headerTextBox[0].Text = "Канал";
      // Each header cell starts one pixel before the previous one ends so that the single borders
      // overlap. For example, y1 spans x 89 to 189 and y2 starts at 188.
      headerTextBox[0].SetBounds(6, 27, 84, 20);
      headerTextBox[1].Text = "y1";
      headerTextBox[1].BackColor = Color.FromArgb(237, 28, 36);
      headerTextBox[1].SetBounds(89, 27, 100, 20);
      headerTextBox[2].Text = "y2";
      headerTextBox[2].BackColor = Color.FromArgb(0, 162, 232);
      headerTextBox[2].SetBounds(188, 27, 100, 20);
      headerTextBox[3].Text = "y2 - y1";
      headerTextBox[3].SetBounds(287, 27, 70, 20);
      headerTextBox[4].Text = "(y2 - y1) / (t2 - t1)";
      headerTextBox[4].SetBounds(356, 27, 89, 20);
      headerTextBox[5].Text = "Min: y1...y2";
      headerTextBox[5].SetBounds(444, 27, 70, 20);
      headerTextBox[6].Text = "Mean: y1...y2";
      headerTextBox[6].SetBounds(513, 27, 70, 20);
      headerTextBox[7].Text = "Max: y1...y2";
      headerTextBox[7].SetBounds(582, 27, 70, 20);
      for (byte i = 0; i < 5; ++i) headerTextBox[i].Show();

      cursorValueTextBox = new TextBox[2][];                                    // таблица результатов расчета значений для курсоров
      intervalMinValueTextBox = new TextBox[24];
      intervalMeanValueTextBox = new TextBox[24];
      intervalMaxValueTextBox = new TextBox[24];
      cursorValueTextBox[0] = new TextBox[24];
      cursorValueTextBox[1] = new TextBox[24];
      choice1CheckBox = new CheckBox[24];
      choice2CheckBox = new CheckBox[24];
      channelNameTextBox = new TextBox[24];
      channelColorTextBox = new TextBox[24];
      substractTextBox = new TextBox[24];
      derivativeTextBox = new TextBox[24];
      // j is the vertical offset of the current row. Rows step by 19 pixels while boxes are 20
      // high, so borders overlap: row 0 sits at y 46 and row 23 at 46 + 23*19 = 483.
      int j = 0;
      for (byte i = 0; i < 24; ++i)
      {
        channelNameTextBox[i] = new TextBox();
        channelNameTextBox[i].Parent = panel3;
        channelNameTextBox[i].BorderStyle = BorderStyle.FixedSingle;
        channelNameTextBox[i].BackColor = Color.White;
        channelNameTextBox[i].ForeColor = Color.Black;
        channelNameTextBox[i].Text = "Канал " + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        channelNameTextBox[i].TextAlign = HorizontalAlignment.Left;
        channelNameTextBox[i].ReadOnly = true;
        channelNameTextBox[i].TabStop = false;
        channelNameTextBox[i].SetBounds(6, 46 + j, 56, 20);
        channelNameTextBox[i].Show();
        channelColorTextBox[i] = new TextBox();
        channelColorTextBox[i].Parent = panel3;
        channelColorTextBox[i].BorderStyle = BorderStyle.FixedSingle;
        channelColorTextBox[i].BackColor = loc_applicationSettingStruct.ChannelColor[i];
        channelColorTextBox[i].ReadOnly = true;
        channelColorTextBox[i].TabStop = false;
        channelColorTextBox[i].SetBounds(61, 46 + j, 29, 20);
        channelColorTextBox[i].Show();
        int k = 0;
        // k shifts the second cursor column right by 99 pixels, so cursor 0 sits at x 89 and
        // cursor 1 at x 188, under the y1 and y2 headers.
        for (byte l = 0; l < 2; ++l)
        {
          cursorValueTextBox[l][i] = new TextBox();
          cursorValueTextBox[l][i].Parent = panel3;
          cursorValueTextBox[l][i].BorderStyle = BorderStyle.FixedSingle;
          cursorValueTextBox[l][i].BackColor = Color.White;
          cursorValueTextBox[l][i].ForeColor = Color.Black;
          cursorValueTextBox[l][i].TextAlign = HorizontalAlignment.Center;
          cursorValueTextBox[l][i].ReadOnly = true;
          // Tab order within panel3 is column by column. Cursor 0 takes 0 to 23 and cursor 1 takes
          // 24 to 47, then y2 - y1, the derivative, min, mean and max columns follow in blocks of
          // 24 up to 167.
          cursorValueTextBox[l][i].TabIndex = (i + l * 24);
          cursorValueTextBox[l][i].SetBounds(89 + k, 46 + j, 100, 20);
          cursorValueTextBox[l][i].Show();
          k += 99;
        }
        substractTextBox[i] = new TextBox();
        substractTextBox[i].Parent = panel3;
        substractTextBox[i].BorderStyle = BorderStyle.FixedSingle;
        substractTextBox[i].BackColor = Color.White;
        substractTextBox[i].ForeColor = Color.Black;
        substractTextBox[i].TextAlign = HorizontalAlignment.Center;
        substractTextBox[i].ReadOnly = true;
        substractTextBox[i].TabIndex = (48 + i);
        substractTextBox[i].SetBounds(287, 46 + j, 70, 20);
        substractTextBox[i].Show();
        derivativeTextBox[i] = new TextBox();
        derivativeTextBox[i].Parent = panel3;
        derivativeTextBox[i].BorderStyle = BorderStyle.FixedSingle;
        derivativeTextBox[i].BackColor = Color.White;
        derivativeTextBox[i].ForeColor = Color.Black;
        derivativeTextBox[i].TextAlign = HorizontalAlignment.Center;
        derivativeTextBox[i].ReadOnly = true;
        derivativeTextBox[i].TabIndex = (72 + i);
        derivativeTextBox[i].SetBounds(356, 46 + j, 89, 20);
        derivativeTextBox[i].Show();
        intervalMinValueTextBox[i] = new TextBox();
        intervalMinValueTextBox[i].Parent = panel3;
        intervalMinValueTextBox[i].BorderStyle = BorderStyle.FixedSingle;
        intervalMinValueTextBox[i].BackColor = Color.White;
        intervalMinValueTextBox[i].ForeColor = Color.Black;
        intervalMinValueTextBox[i].TextAlign = HorizontalAlignment.Center;
        intervalMinValueTextBox[i].ReadOnly = true;
        intervalMinValueTextBox[i].TabIndex = (96 + i);
        intervalMinValueTextBox[i].SetBounds(444, 46 + j, 70, 20);
        intervalMinValueTextBox[i].Show();
        intervalMeanValueTextBox[i] = new TextBox();
        intervalMeanValueTextBox[i].Parent = panel3;
        intervalMeanValueTextBox[i].BorderStyle = BorderStyle.FixedSingle;
        intervalMeanValueTextBox[i].BackColor = Color.White;
        intervalMeanValueTextBox[i].ForeColor = Color.Black;
        intervalMeanValueTextBox[i].TextAlign = HorizontalAlignment.Center;
        intervalMeanValueTextBox[i].ReadOnly = true;
        intervalMeanValueTextBox[i].TabIndex = (120 + i);
        intervalMeanValueTextBox[i].SetBounds(513, 46 + j, 70, 20);
        intervalMeanValueTextBox[i].Show();
        intervalMaxValueTextBox[i] = new TextBox();
        intervalMaxValueTextBox[i].Parent = panel3;
        intervalMaxValueTextBox[i].BorderStyle = BorderStyle.FixedSingle;
        intervalMaxValueTextBox[i].BackColor = Color.White;
        intervalMaxValueTextBox[i].ForeColor = Color.Black;
        intervalMaxValueTextBox[i].TextAlign = HorizontalAlignment.Center;
        intervalMaxValueTextBox[i].ReadOnly = true;
        intervalMaxValueTextBox[i].TabIndex = (144 + i);
        intervalMaxValueTextBox[i].SetBounds(582, 46 + j, 70, 20);
        intervalMaxValueTextBox[i].Show();
        // The check boxes live in panel6, which sits at y 46 inside panel3. That is the y of the
        // first table row, so a box at 1 + j lines up with its row. Their tab indices continue at
        // 168 to 191 and 192 to 215.
        choice1CheckBox[i] = new CheckBox();
        choice1CheckBox[i].Parent = panel6;
        choice1CheckBox[i].Text = string.Empty;
        choice1CheckBox[i].Checked = false;
        choice1CheckBox[i].TabIndex = (168 + i);
        choice1CheckBox[i].BackColor = Color.White;
        choice1CheckBox[i].SetBounds(4, 1 + j, 15, 18);
        // The handler is attached after Checked has been set to false, so building the form raises
        // no selection events.
        choice1CheckBox[i].CheckedChanged += new EventHandler(choice1CheckBox_CheckedChanged);
        choice1CheckBox[i].Show();
        choice2CheckBox[i] = new CheckBox();
        choice2CheckBox[i].Parent = panel6;
        choice2CheckBox[i].Text = string.Empty;
        choice2CheckBox[i].Checked = false;
        choice2CheckBox[i].TabIndex = (192 + i);
        choice2CheckBox[i].BackColor = Color.White;
        choice2CheckBox[i].SetBounds(21, 1 + j, 15, 18);
        choice2CheckBox[i].CheckedChanged += new EventHandler(choice2CheckBox_CheckedChanged);
        choice2CheckBox[i].Show();
        j += 19;
      }

      // Three rows, t1, t2 and t2 - t1, in panel4. Only valueDateTimeTextBox is public, so the
      // value cells are the ones other code can fill; the label cells stay private.
      columnDateTimeTextBox = new TextBox[3];                                   // строка значений даты/времени
      valueDateTimeTextBox = new TextBox[3];
      j = 0;
      for (byte i = 0; i < 3; ++i)
      {
        columnDateTimeTextBox[i] = new TextBox();
        columnDateTimeTextBox[i].Parent = panel4;
        columnDateTimeTextBox[i].BorderStyle = BorderStyle.FixedSingle;
        columnDateTimeTextBox[i].BackColor = Color.White;
        columnDateTimeTextBox[i].ForeColor = Color.Black;
        columnDateTimeTextBox[i].TextAlign = HorizontalAlignment.Center;
        columnDateTimeTextBox[i].ReadOnly = true;
        columnDateTimeTextBox[i].TabStop = false;
        columnDateTimeTextBox[i].SetBounds(6, 27 + j, 50, 20);
        valueDateTimeTextBox[i] = new TextBox();
        valueDateTimeTextBox[i].Parent = panel4;
        valueDateTimeTextBox[i].BorderStyle = BorderStyle.FixedSingle;
        valueDateTimeTextBox[i].BackColor = Color.White;
        valueDateTimeTextBox[i].ForeColor = Color.Black;
        valueDateTimeTextBox[i].ReadOnly = true;
        valueDateTimeTextBox[i].TextAlign = HorizontalAlignment.Center;
        valueDateTimeTextBox[i].TabIndex = (144 + i);
        valueDateTimeTextBox[i].SetBounds(55, 27 + j, 120, 20);
        valueDateTimeTextBox[i].Show();
        j += 19;
      }
      columnDateTimeTextBox[0].Text = "t1";
      columnDateTimeTextBox[0].BackColor = Color.FromArgb(237, 28, 36);
      columnDateTimeTextBox[1].Text = "t2";
      columnDateTimeTextBox[1].BackColor = Color.FromArgb(0, 162, 232);
      columnDateTimeTextBox[2].Text = "t2 - t1";
      for (byte i = 0; i < 3; ++i) columnDateTimeTextBox[i].Show(); 

      // The first two rows show the names of the channels picked in the two check box columns. The
      // dy1 and dy2 rows show channel 2 minus channel 1 at cursor 1 and cursor 2, coloured like t1
      // and t2.
      columnCompareTextBox = new TextBox[4];                                    // строка номеров сравниваемых значений каналов
      valueCompareTextBox = new TextBox[4];
      j = 0;
      for (byte i = 0; i < 4; ++i)
      {
        columnCompareTextBox[i] = new TextBox();
        columnCompareTextBox[i].Parent = panel5;
        columnCompareTextBox[i].BorderStyle = BorderStyle.FixedSingle;
        columnCompareTextBox[i].ReadOnly = true;
        columnCompareTextBox[i].BackColor = Color.White;
        columnCompareTextBox[i].ForeColor = Color.Black;
        columnCompareTextBox[i].TextAlign = HorizontalAlignment.Center;
        columnCompareTextBox[i].TabStop = false;
        columnCompareTextBox[i].SetBounds(6, 27 + j, 60, 20);
        valueCompareTextBox[i] = new TextBox();
        valueCompareTextBox[i].Parent = panel5;
        valueCompareTextBox[i].BorderStyle = BorderStyle.FixedSingle;
        valueCompareTextBox[i].ReadOnly = true;
        valueCompareTextBox[i].BackColor = Color.White;
        valueCompareTextBox[i].ForeColor = Color.Black;
        valueCompareTextBox[i].TextAlign = HorizontalAlignment.Center;
        valueCompareTextBox[i].TabIndex = (147 + i);
        valueCompareTextBox[i].SetBounds(65, 27 + j, 110, 20);
        valueCompareTextBox[i].Show();
        j += 19;
      }
      columnCompareTextBox[0].Text = "1";
      columnCompareTextBox[1].Text = "2";
      columnCompareTextBox[2].Text = "dy1";
      columnCompareTextBox[2].BackColor = Color.FromArgb(237, 28, 36);
      columnCompareTextBox[3].Text = "dy2";
      columnCompareTextBox[3].BackColor = Color.FromArgb(0, 162, 232);
      for (byte i = 0; i < 4; ++i) columnCompareTextBox[i].Show(); 

      // This runs last, after SelfRef is set and every cell array exists, so the initial cursor
      // and date/time values have boxes to land in.
      Interface.CursorDataInterface(cursorData, cursorDateTimeValue, cursorIntervalData); // заполнение таблиц значений курсоров и строки даты/времени
    }

    /// <summary>
    /// Makes column 1 act as a radio group and recomputes the comparison. WaitOne(TimeSpan.Zero)
    /// only tests the guard event without blocking. Clearing the other boxes and re-checking the
    /// clicked one raises more CheckedChanged calls, which the set guard turns away. Clicking an
    /// already checked box to clear it ends with that box checked again, so after the first pick
    /// one box always stays selected.
    /// </summary>
    private void choice1CheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!checkBoxCheckedChanged[0].WaitOne(TimeSpan.Zero))
      {
        for (byte i = 0; i < 24; ++i)
        {
          if (sender == choice1CheckBox[i])
          {
            checkBoxCheckedChanged[0].Set();
            byte selectedChannel = i;
            for (byte j = 0; j < 24; ++j) choice1CheckBox[j].Checked = false;
            choice1CheckBox[selectedChannel].Checked = true;
            Main.ChannelCursorData[] loc_cursorData = new Main.ChannelCursorData[2];               // локальная копия данных курсоров
            lock (Main.lockCursorData) { loc_cursorData[0] = Main.cursorData[0]; loc_cursorData[1] = Main.cursorData[1]; }
            // The value 255 marks "no channel" or "no value". Channel 2 comes from the
            // highest-numbered checked box in column 2 and stays 255 if none is checked.
            byte[] selectedChannelNumber = new byte[2] { selectedChannel, 255 };                    // выбранные каналы
            byte[][] valueCompareIndex = new byte[2][] { new byte[] { 255, 255 }, new byte[] { 255, 255 } };
            for (byte j = 0; j < 24; ++j) if (choice2CheckBox[j].Checked) selectedChannelNumber[1] = j;
            for (byte j = 0; j < 2; ++j)
              if (selectedChannelNumber[j] != 255)
              {
                valueCompareTextBox[j].Text = "Канал " + (selectedChannelNumber[j] + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                // For each selected channel and each cursor, the loop looks for the first position
                // k whose ChannelNumber matches. If EmptyFlag at that position is nonzero, the
                // index stays 255 and no difference is shown for that cursor.
                for (byte curs = 0; curs < 2; ++curs)
                  for (byte k = 0; k < loc_cursorData[curs].ChannelNumber.Length; ++k)
                    if (selectedChannelNumber[j] == loc_cursorData[curs].ChannelNumber[k])
                    {
                      if (loc_cursorData[curs].EmptyFlag[k] != 0) break;
                      valueCompareIndex[j][curs] = k;
                      break;
                    }
              }
            // dy1 is the cursor 0 value of channel 2 minus that of channel 1, with three decimals
            // and invariant culture. For example, 4.25 - 1.5 gives "2.750". If either channel is
            // unselected, absent or empty at that cursor, the cell is cleared.
            if ((valueCompareIndex[0][0] != 255) && (valueCompareIndex[1][0] != 255))
              SelfRef.valueCompareTextBox[2].Text = (loc_cursorData[0].Value[valueCompareIndex[1][0]] - loc_cursorData[0].Value[valueCompareIndex[0][0]]).ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
            else SelfRef.valueCompareTextBox[2].Text = string.Empty;
            if ((valueCompareIndex[0][1] != 255) && (valueCompareIndex[1][1] != 255))
              SelfRef.valueCompareTextBox[3].Text = (loc_cursorData[1].Value[valueCompareIndex[1][1]] - loc_cursorData[1].Value[valueCompareIndex[0][1]]).ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
            else SelfRef.valueCompareTextBox[3].Text = string.Empty;
            // Resetting the guard lets later user clicks in column 1 run the handler again.
            checkBoxCheckedChanged[0].Reset();
          }
        }
      }
    }

    /// <summary>
    /// Mirrors choice1CheckBox_CheckedChanged with the roles swapped. The clicked box becomes
    /// channel 2, and channel 1 is taken from the highest-numbered checked box in column 1. Because
    /// dy1 and dy2 use the same formula, the result does not depend on which column was clicked.
    /// </summary>
    private void choice2CheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!checkBoxCheckedChanged[1].WaitOne(TimeSpan.Zero))
      {
        for (byte i = 0; i < 24; ++i)
        {
          if (sender == choice2CheckBox[i])
          {
            checkBoxCheckedChanged[1].Set();
            byte selectedChannel = i;
            for (byte j = 0; j < 24; ++j) choice2CheckBox[j].Checked = false;
            choice2CheckBox[selectedChannel].Checked = true;
            Main.ChannelCursorData[] loc_cursorData = new Main.ChannelCursorData[2];               // локальная копия данных курсоров
            lock (Main.lockCursorData) { loc_cursorData[0] = Main.cursorData[0]; loc_cursorData[1] = Main.cursorData[1]; }
            byte[] selectedChannelNumber = new byte[2] { 255, selectedChannel };                    // выбранные каналы
            byte[][] valueCompareIndex = new byte[2][] { new byte[] { 255, 255 }, new byte[] { 255, 255 } };
            for (byte j = 0; j < 24; ++j) if (choice1CheckBox[j].Checked) selectedChannelNumber[0] = j;
            for (byte j = 0; j < 2; ++j)
              if (selectedChannelNumber[j] != 255)
              {
                valueCompareTextBox[j].Text = "Канал " + (selectedChannelNumber[j] + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                for (byte curs = 0; curs < 2; ++curs)
                  for (byte k = 0; k < loc_cursorData[curs].ChannelNumber.Length; ++k)
                    if (selectedChannelNumber[j] == loc_cursorData[curs].ChannelNumber[k])
                    {
                      if (loc_cursorData[curs].EmptyFlag[k] != 0) break;
                      valueCompareIndex[j][curs] = k;
                      break;
                    }
              }
            if ((valueCompareIndex[0][0] != 255) && (valueCompareIndex[1][0] != 255))
              SelfRef.valueCompareTextBox[2].Text = (loc_cursorData[0].Value[valueCompareIndex[1][0]] - loc_cursorData[0].Value[valueCompareIndex[0][0]]).ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
            else SelfRef.valueCompareTextBox[2].Text = string.Empty;
            if ((valueCompareIndex[0][1] != 255) && (valueCompareIndex[1][1] != 255))
              SelfRef.valueCompareTextBox[3].Text = (loc_cursorData[1].Value[valueCompareIndex[1][1]] - loc_cursorData[1].Value[valueCompareIndex[0][1]]).ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
            else SelfRef.valueCompareTextBox[3].Text = string.Empty;
            checkBoxCheckedChanged[1].Reset();
          }
        }
      }
    }

    /// <summary>
    /// Closing is refused, with a message, while either Main.refreshCursorThreadClose or
    /// Interface.cursorWaitScreenThreadClose is unset; both are tested without waiting. When
    /// closing goes ahead, the form flag and Main.archiveMode are set to 0 and the Form1 buttons
    /// are updated. Main.refreshEvent is signalled last, after that state change.
    /// </summary>
    private void Form4_FormClosing(object sender, FormClosingEventArgs e)
    {
      if ((!Main.refreshCursorThreadClose.WaitOne(TimeSpan.Zero)) || (!Interface.cursorWaitScreenThreadClose.WaitOne(TimeSpan.Zero)))
      {
        e.Cancel = true;
        MessageBox.Show("Дождитесь окончания выполнения операции", "Внимание", MessageBoxButtons.OK);
      }
      else
      {
        Interface.form4ShowFlag = 0;
        lock (Main.lockArchiveMode) Main.archiveMode = 0;
        Form1.SelfRef.toolStripButton1.Checked = true;
        Form1.SelfRef.toolStripButton4.Checked = false;
        Form1.SelfRef.toolStripButton5.Checked = false;
        Main.refreshEvent.Set();
      }
    }

    /// <summary>
    /// Moves are saved only after Interface.cursorFormInitialization is set, so moves before then
    /// are not written. The settings are copied inside the lock and written to the file outside it,
    /// so the file write does not hold Main.lockApplicationSetting. Each move event triggers one
    /// write.
    /// </summary>
    private void Form4_LocationChanged(object sender, EventArgs e)
    {
      Main.ApplicationSettingStruct loc_applicationSettingStruct;                    // локальная копия настроек
      if (Interface.cursorFormInitialization.WaitOne(TimeSpan.Zero))
      {
        lock (Main.lockApplicationSetting)
        {
          Main.applicationSettingStruct.CursorFormLocationX = this.Location.X;
          Main.applicationSettingStruct.CursorFormLocationY = this.Location.Y;
          loc_applicationSettingStruct = Main.applicationSettingStruct;
        }
        FileIO.WriteApplicationSettingFunc(loc_applicationSettingStruct);           // запись текущих настроек в файл
      }
    }

    /// <summary>
    /// components is disposed only on an explicit Dispose. Base Form.Dispose disposes the child
    /// controls, including the text boxes the constructor created.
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
    /// Lays out the fixed frame: panel3 on the left holds the table, panel4 at the top right holds
    /// the date/time block and panel5 at the bottom right the comparison. panel7 labels the two
    /// check box columns in panel6. panel2, a hidden dark panel holding panel1, covers the whole
    /// 888 by 515 client area. Layout is suspended while controls are added and resumed at the end
    /// so it is computed once. It also wires Form4_FormClosing and Form4_LocationChanged.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form4));
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.panel1 = new System.Windows.Forms.Panel();
      this.panel2 = new System.Windows.Forms.Panel();
      this.panel3 = new System.Windows.Forms.Panel();
      this.panel4 = new System.Windows.Forms.Panel();
      this.panel5 = new System.Windows.Forms.Panel();
      this.label4 = new System.Windows.Forms.Label();
      this.panel6 = new System.Windows.Forms.Panel();
      this.panel7 = new System.Windows.Forms.Panel();
      this.panel2.SuspendLayout();
      this.panel3.SuspendLayout();
      this.panel4.SuspendLayout();
      this.panel5.SuspendLayout();
      this.panel7.SuspendLayout();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(147)))), ((int)(((byte)(214)))), ((int)(((byte)(249)))));
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.label1.Location = new System.Drawing.Point(3, 3);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(157, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "Значения даты/времени:";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(147)))), ((int)(((byte)(214)))), ((int)(((byte)(249)))));
      this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.label2.Location = new System.Drawing.Point(3, 3);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(126, 13);
      this.label2.TabIndex = 1;
      this.label2.Text = "Значения курсоров:";
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(147)))), ((int)(((byte)(214)))), ((int)(((byte)(249)))));
      this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.label3.Location = new System.Drawing.Point(3, 3);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(157, 13);
      this.label3.TabIndex = 2;
      this.label3.Text = "Поканальное сравнение:";
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.BackColor = System.Drawing.Color.White;
      this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.label5.Location = new System.Drawing.Point(21, 2);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(13, 13);
      this.label5.TabIndex = 4;
      this.label5.Text = "2";
      // 
      // panel1
      // 
      this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(81)))), ((int)(((byte)(81)))), ((int)(((byte)(81)))));
      this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
      this.panel1.Location = new System.Drawing.Point(12, 12);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(40, 40);
      this.panel1.TabIndex = 5;
      // 
      // panel2
      // 
      this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(81)))), ((int)(((byte)(81)))), ((int)(((byte)(81)))));
      this.panel2.Controls.Add(this.panel1);
      this.panel2.Location = new System.Drawing.Point(0, 0);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(888, 515);
      this.panel2.TabIndex = 6;
      this.panel2.Visible = false;
      // 
      // panel3
      // 
      this.panel3.BackColor = System.Drawing.Color.White;
      this.panel3.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel3.BackgroundImage")));
      this.panel3.Controls.Add(this.panel7);
      this.panel3.Controls.Add(this.panel6);
      this.panel3.Controls.Add(this.label2);
      this.panel3.Location = new System.Drawing.Point(3, 3);
      this.panel3.Name = "panel3";
      this.panel3.Size = new System.Drawing.Size(697, 509);
      this.panel3.TabIndex = 7;
      // 
      // panel4
      // 
      this.panel4.BackColor = System.Drawing.Color.White;
      this.panel4.BackgroundImage = global::ArchiveViewer.Properties.Resources.preview_background;
      this.panel4.Controls.Add(this.label1);
      this.panel4.Location = new System.Drawing.Point(703, 3);
      this.panel4.Name = "panel4";
      this.panel4.Size = new System.Drawing.Size(182, 93);
      this.panel4.TabIndex = 8;
      // 
      // panel5
      // 
      this.panel5.BackColor = System.Drawing.Color.White;
      this.panel5.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel5.BackgroundImage")));
      this.panel5.Controls.Add(this.label3);
      this.panel5.Location = new System.Drawing.Point(703, 403);
      this.panel5.Name = "panel5";
      this.panel5.Size = new System.Drawing.Size(182, 109);
      this.panel5.TabIndex = 9;
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.BackColor = System.Drawing.Color.White;
      this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.label4.Location = new System.Drawing.Point(3, 2);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(13, 13);
      this.label4.TabIndex = 3;
      this.label4.Text = "1";
      // 
      // panel6
      // 
      this.panel6.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panel6.Location = new System.Drawing.Point(651, 46);
      this.panel6.Name = "panel6";
      this.panel6.Size = new System.Drawing.Size(40, 457);
      this.panel6.TabIndex = 5;
      // 
      // panel7
      // 
      this.panel7.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panel7.Controls.Add(this.label4);
      this.panel7.Controls.Add(this.label5);
      this.panel7.Location = new System.Drawing.Point(651, 27);
      this.panel7.Name = "panel7";
      this.panel7.Size = new System.Drawing.Size(40, 20);
      this.panel7.TabIndex = 6;
      // 
      // Form4
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(61)))), ((int)(((byte)(61)))), ((int)(((byte)(61)))));
      this.ClientSize = new System.Drawing.Size(888, 515);
      this.Controls.Add(this.panel2);
      this.Controls.Add(this.panel5);
      this.Controls.Add(this.panel4);
      this.Controls.Add(this.panel3);
      this.ForeColor = System.Drawing.Color.Black;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "Form4";
      this.Text = "Данные курсоров";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form4_FormClosing);
      this.LocationChanged += new System.EventHandler(this.Form4_LocationChanged);
      this.panel2.ResumeLayout(false);
      this.panel3.ResumeLayout(false);
      this.panel3.PerformLayout();
      this.panel4.ResumeLayout(false);
      this.panel4.PerformLayout();
      this.panel5.ResumeLayout(false);
      this.panel5.PerformLayout();
      this.panel7.ResumeLayout(false);
      this.panel7.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
