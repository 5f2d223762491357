/*
 * Moves interface updates from worker threads onto the Windows Forms UI thread, and runs the
 * helper threads that animate wait screens and flash control colours. Each method named …Interface
 * checks InvokeRequired on a form or control. If a thread switch is needed, it calls itself again
 * through a matching delegate with Invoke, so the code below that check always runs on the UI
 * thread. The …Func and …Thread methods go through the same methods with BeginInvoke, waiting at
 * most asyncTimeWait per step so a worker never stalls long on one UI call. Shared state is
 * static: the progress value guarded by lockProgressBarValue, 0/1 window flags, and
 * ManualResetEvents that start, stop and report the helper threads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Globalization;

namespace ArchiveViewer
{
    /// <summary>
    /// All members are static, so one set of flags, locks and events serves the whole application.
    /// The public fields can be reached from any thread, and the lock objects declared below are
    /// the only guards this class provides for them.
    /// </summary>
    public static class Interface
    {
        /*
         * Содержит методы для работы с элементами интерфейса из других потоков
        */

        //значение прогресса выполнения процесса, которое отображается в окне ожидания
        public static float progressBarValue = 0.0f; //(0 - 100) % процент выполнения процесса
        /// <summary>
        /// Upper bound on how long a worker waits for a BeginInvoke'd UI delegate to finish. After
        /// 500 ms the worker goes on even if the delegate is still running, for example inside a
        /// ShowDialog or MessageBox.Show it started.
        /// </summary>
        public static TimeSpan asyncTimeWait = TimeSpan.FromMilliseconds(500); //таймаут ожидания завершения выполнения делегата в основном потоке

        //логические переменные, показывающие открыто ли ещё пара окон
        public static byte form4ShowFlag = 0; //Form4 (только один курсор подключен)
        /// <summary>
        /// Both flags use 1 for open and 0 for closed. ReadArchiveInterface closes the matching
        /// form only when its flag is 1, and it reads form13ShowFlag while holding
        /// Main.lockFindParametrs.
        /// </summary>
        public static byte form13ShowFlag = 0; //Form13 (после нажатия кнопки "Найти", а также не было нажатия крестика на форме)

        //цвета
        public static Color blueColor = Color.FromArgb(147, 214, 249);
        public static Color darkBlueColor = Color.FromArgb(41, 92, 147);
        /// <summary>
        /// redColor is the flash colour ControlsBackColorFunc picks when status is false; blueColor
        /// is used when status is true.
        /// </summary>
        public static Color redColor = Color.FromArgb(255, 85, 85);
        public static Color grayColor = Color.FromArgb(240, 239, 235);
        /// <summary>
        /// whiteColor is the DefaultBackColor every flash returns to, whatever colour the controls
        /// had before the flash.
        /// </summary>
        public static Color whiteColor = Color.FromArgb(255, 255, 255);
        public static Color greenColor = Color.FromArgb(0, 166, 0);
        public static Color blackColor = Color.FromArgb(0, 0, 0);

        /******************************************************************************/

        //объекты синхронизации
        public static object lockProgressBarValue = new object(); //для progressBarValue
        /// <summary>
        /// CursorDataInterface holds this lock for its whole rewrite of the Form4 text boxes, so
        /// code taking the same lock sees either the old set of values or the new one, never a mix.
        /// </summary>
        public static object lockCursorData = new object(); //для Form4

        //события синхронизации потоков
        public static ManualResetEvent waitScreenThreadClose = new ManualResetEvent(true);
        /// <summary>
        /// Handshake for the wait screen. waitScreenThreadClose starts signalled, meaning no thread
        /// is running; WaitScreenThread resets it on entry and sets it on exit. This event,
        /// waitScreenThreadExit, is the request to close the window and is polled every 200 ms.
        /// </summary>
        public static ManualResetEvent waitScreenThreadExit = new ManualResetEvent(false);
        /// <summary>
        /// Set by WaitScreenThread once the window and its first image have been posted.
        /// WaitScreenThreadFunc resets it before starting the thread and then waits on it for up to
        /// 5 s.
        /// </summary>
        public static ManualResetEvent waitScreenThreadReady = new ManualResetEvent(false);

        /// <summary>
        /// Starts signalled so StopAllThread returns at once when no colour flash has ever run.
        /// ControlsBackColorThread resets it on entry and sets it after restoring the default
        /// colour.
        /// </summary>
        public static ManualResetEvent controlsBackColorThreadClose = new ManualResetEvent(true);

        /// <summary>
        /// Same pattern for the Form4 spinner: signalled while CursorWaitScreenThread is not
        /// running, reset while it runs.
        /// </summary>
        public static ManualResetEvent cursorWaitScreenThreadClose = new ManualResetEvent(true);
        /// <summary>
        /// CursorWaitScreenThread does not reset this event. After it has stopped one spinner, it
        /// must be reset before the thread is started again, or the first WaitAny returns 1 and the
        /// new thread ends at once.
        /// </summary>
        public static ManualResetEvent cursorWaitScreenThreadExit = new ManualResetEvent(false);

        //события для корректной инициализации форм с параметрами Location

        //событие инициализации Form2 (предпросмотр, поиск строки в файле, проверка формата файла)
        public static ManualResetEvent previewFormInitialization = new ManualResetEvent(false);
        //событие инициализации Form4 (курсоры)
        public static ManualResetEvent cursorFormInitialization = new ManualResetEvent(false);
        //событие инициализации Form6 (печать)
        public static ManualResetEvent printFormInitialization = new ManualResetEvent(false);
        //событие инициализации Form10 (пример печати)
        public static ManualResetEvent previewPrintFormInitialization = new ManualResetEvent(false);
        //событие инициализации Form13 - Form16 (создание доп. элементов, чтение доп. элементов)
        public static ManualResetEvent userElementsFormInitialization = new ManualResetEvent(false);
        //событие инициализации Form14, Form15 (параметры поиска по 1-ому и 2-ому условию)
        public static ManualResetEvent findFormInitialization = new ManualResetEvent(false);

        //делегат для Interface.MessageBoxInterface()
        public delegate void MessageBoxDelegate(Form form, string text, string title);

        //делегат для Interface.ControlsBackColorInterface()
        public delegate void ControlsBackColorDelegate(Form form, Control[] controls, Color backColor);

        //структура аргументов для Interface.ControlsBackColorThread()
        public struct ControlsBackColorStruct
        {
            /// <summary>
            /// The form on whose thread both colour changes are posted with BeginInvoke. It needs a
            /// created window handle, or BeginInvoke throws.
            /// </summary>
            public Form Form;
            public Control[] Controls; //массив объектов, у которых нужно изменить фоновый цвет
            /// <summary>
            /// Colour applied first. DefaultBackColor is applied after TimeSpan, replacing whatever
            /// colour the controls had before.
            /// </summary>
            public Color NewBackColor;
            public Color DefaultBackColor;
            /// <summary>
            /// The wait is cut short if Main.allThreadExit is signalled; the default colour is
            /// restored either way.
            /// </summary>
            public TimeSpan TimeSpan; //время, через которое фоновый цвет объектов вернется в исходное состояние
        }

        //делегат для Interface.PanelImageInterface()
        public delegate void PanelImageDelegate(Form form, Panel panel, Image image); 

        //делегат для Interface.PanelImageRotateInterface()
        public delegate void PanelImageRotateDelegate(Form form, Panel panel, RotateFlipType rotateFlipType);

        //делегат для Interface.PanelVisibleInterface()
        public delegate void PanelVisibleDelegate(Form form, Panel panel, bool visible);

        //делегат для Interface.LabelTextInterface()
        public delegate void LabelTextDelegate(Form form, Label label, string text);

        //делегат для Interface.ListBoxTextInterface()
        public delegate void ListBoxTextDelegate(Form form, ListBox listBox, string text);

        //делегат для Interface.ListBoxItemChangeInterface()
        public delegate void ListBoxItemChangeDelegate(Form form, ListBox listBox, int selectedIndex, string text);

        //делегат для Interface.CheckedListBoxInterface()
        public delegate void CheckedListBoxDelegate(Form form, CheckedListBox checkedListBox, int selectedIndex, string text);

        //делегат для Interface.FormShowInterface()
        public delegate void FormShowDelegate(Form form, Form formShow);

        //делегат для Interface.FormCloseInterface()
        public delegate void FormCloseDelegate(Form form, Form formClose);

        //делегат для Interface.FormTitleTextInterface()
        public delegate void FormTitleTextDelegate(Form form, string title);

        //делегат для Interface.ButtonBackColorInterface()
        public delegate void ButtonBackColorDelegate(Form form, Button button, Color backColor);

        //делегат для Interface.ReadApplicationSettingInterface()
        public delegate void ReadApplicationSettingDelegate(Main.ApplicationSettingStruct applicationSettingStruct);

        //делегат для Interface.ReadArchiveInterface()
        public delegate void ReadArchiveDelegate();

        //делегат для Interface.ErrorListInterface()
        public delegate void ErrorListDelegate(List<string> errorList);

        //делегат для Interface.DrawPreviewInterface()
        public delegate void DrawPreviewDelegate(int status, string filePath, int fileLength, List<string> errorList);

        //структура аргументов для Interface.WaitScreenThread()
        public struct WaitScreenStruct
        {
            public string DescriptionText; //Текст, отображающийся в окне ожидания
            /// <summary>
            /// WaitScreenThread compares this with string.Empty, so a null value also counts as
            /// non-empty and turns the percentage display on.
            /// </summary>
            public string ProcentText; //Текст, отображающийся для процентов, если не пустая строка - значит, отображаются для текущего процесса
            public byte CancelButtonShow; //1 - отображать кнопку "Отмена", 0 - нет
            /// <summary>
            /// Passed unchanged to the Form3 constructor together with the other three fields.
            /// </summary>
            public int FormHeight;
        }

        //делегат для Interface.DrawArchiveInterface()
        public delegate void DrawArchiveDelegate(System.Drawing.Bitmap bitmap);

        //делегат для Interface.StartWorkWithArchiveInterface()
        public delegate void StartWorkWithArchiveDelegate(System.DateTime xMin, System.DateTime xMax, 
            System.DateTime currentXMin, System.DateTime currentXMax);
        
        //делегат для Interface.DrawArchiveCursorInterface()
        public delegate void DrawArchiveCursorDelegate(System.Windows.Forms.PictureBox pictureBox, System.Drawing.Bitmap bitmap);

        //делегат для Interface.ArchiveInfoInterface()
        public delegate void ArchiveInfoDelegate();

        //делегат для Interface.CursorDataInterface()
        public delegate void CursorDataDelegate(Main.ChannelCursorData[] cursorData, System.DateTime[] cursorDateTimeValue, 
            Main.CursorIntervalData cursorIntervalData);

        //делегат для Interface.UserProtocolElementImportExportInterface()
        public delegate void UserProtocolElementImportExportDelegate(int mode);

        //делегат для Interface.UserProtocolElementImportInterface()
        public delegate void UserProtocolElementImportDelegate(List<Print.UserProtocolElementStruct> uList, 
            System.Drawing.Bitmap bitmap);

        //делегат для Interface.UpdateApplicationInterface()
        public delegate void UpdateApplicationDelegate(string currentVersion, string actualVersion, string link);

        //делегат для Interface.PreviewPrintFormShowInterface()
        public delegate void PreviewPrintFormShowDelegate(System.Drawing.Bitmap previewPrintBitmap);

        //делегат для Interface.DrawCursorInterface()
        public delegate void DrawCursorDelegate(System.DateTime viewXMin, System.DateTime viewXMax,
            float viewYMin, float viewYMax, System.DateTime[] dateTimeCursorPosition, System.Drawing.Rectangle rectangle);

        /******************************************************************************/

        /*
         * Методы
        */

        public static void MessageBoxInterface(Form form, string text, string title)
        {
            // Off the UI thread this re-enters through Invoke, which blocks the caller until the
            // user closes the box. MessageBoxFunc avoids that by using BeginInvoke with a bounded
            // wait.
            if (form.InvokeRequired)
            {
                MessageBoxDelegate del = MessageBoxInterface;
                form.Invoke(del, new object[] { form, text, title });
                return;
            }
            // form is used only to reach the UI thread; it is not passed to MessageBox.Show as the
            // owner.
            MessageBox.Show(text, title, MessageBoxButtons.OK);
        }

        //фоновый цвет объектов устанавливается на backColor
        public static void ControlsBackColorInterface(Form form, Control[] controls, Color backColor)
        {
            if (form.InvokeRequired)
            {
                ControlsBackColorDelegate del = ControlsBackColorInterface;
                form.Invoke(del, new object[] { form, controls, backColor });
                return;
            }
            // Every control receives the same colour. An empty array changes nothing, and a null
            // array throws on Length.
            for (int i = 0; i < controls.Length; i++)
            {
                controls[i].BackColor = backColor;
            }          
        }

        /// <summary>
        /// Tests InvokeRequired on panel but marshals through form, which is correct as long as
        /// both live on the same UI thread. The previous background image is not disposed here,
        /// unlike in DrawArchiveCursorInterface.
        /// </summary>
        public static void PanelImageInterface(Form form, Panel panel, Image image)
        {
            if (panel.InvokeRequired)
            {
                PanelImageDelegate del = PanelImageInterface;
                form.Invoke(del, new object[] { form, panel, image });
                return;
            }
            panel.BackgroundImage = image;
        }

        /// <summary>
        /// Rotates the current background image in place and then repaints. Four Rotate90FlipNone
        /// calls bring the image back to its starting orientation, which the four-frame spinner
        /// loops rely on. Throws NullReferenceException if the panel has no background image, so
        /// PanelImageInterface must have run first.
        /// </summary>
        public static void PanelImageRotateInterface(Form form, Panel panel, System.Drawing.RotateFlipType rotateFlipType)
        {
            if (panel.InvokeRequired)
            {
                PanelImageRotateDelegate del = PanelImageRotateInterface;
                form.Invoke(del, new object[] { form, panel, rotateFlipType });
                return;
            }
            panel.BackgroundImage.RotateFlip(rotateFlipType);
            panel.Refresh();
        }

        /// <summary>
        /// Shows or hides a panel on the UI thread. CursorWaitScreenThread uses it to reveal panel2
        /// while its spinner runs and to hide it again.
        /// </summary>
        public static void PanelVisibleInterface(Form form, Panel panel, bool visible)
        {
            if (panel.InvokeRequired)
            {
                PanelVisibleDelegate del = PanelVisibleInterface;
                form.Invoke(del, new object[] { form, panel, visible });
                return;
            }
            panel.Visible = visible;
        }

        /// <summary>
        /// Plain text assignment moved to the UI thread. The wait screen calls it on every frame,
        /// for the animated dots and for the percentage.
        /// </summary>
        public static void LabelTextInterface(Form form, Label label, string text)
        {
            if (label.InvokeRequired)
            {
                LabelTextDelegate del = LabelTextInterface;
                form.Invoke(del, new object[] { form, label, text });
                return;
            }
            label.Text = text;
        }

        /// <summary>
        /// Appends one line and sets TopIndex to the last index, so the newest line stays scrolled
        /// into view; with 30 items TopIndex becomes 29.
        /// </summary>
        public static void ListBoxTextInterface(Form form, ListBox listBox, string text)
        {
            if (listBox.InvokeRequired)
            {
                ListBoxTextDelegate del = ListBoxTextInterface;
                form.Invoke(del, new object[] { form, listBox, text });
                return;
            }
            listBox.Items.Add(text);
            listBox.TopIndex = listBox.Items.Count - 1;
        }

        /// <summary>
        /// Replaces the item at selectedIndex in place. The index must lie in 0..Items.Count-1,
        /// otherwise the ListBox throws ArgumentOutOfRangeException.
        /// </summary>
        public static void ListBoxItemChangeInterface(Form form, ListBox listBox, int selectedIndex, string text)
        {
            if (listBox.InvokeRequired)
            {
                ListBoxItemChangeDelegate del = ListBoxItemChangeInterface;
                form.Invoke(del, new object[] { form, listBox, selectedIndex, text });
                return;
            }
            listBox.Items[selectedIndex] = text;
        }

        /// <summary>
        /// Same in-place replacement as ListBoxItemChangeInterface, applied to a CheckedListBox
        /// through its Items indexer.
        /// </summary>
        public static void CheckedListBoxInterface(Form form, CheckedListBox checkedListBox, int selectedIndex, string text)
        {
            if (checkedListBox.InvokeRequired)
            {
                CheckedListBoxDelegate del = CheckedListBoxInterface;
                form.Invoke(del, new object[] { form, checkedListBox, selectedIndex, text });
                return;
            }
            checkedListBox.Items[selectedIndex] = text;
        }

        /// <summary>
        /// Places formShow manually, centred on form's size, and shows it modally. Called through
        /// Invoke from a worker, it blocks that worker until the dialog closes, because ShowDialog
        /// returns only then. WaitScreenThread therefore calls it with BeginInvoke so it can keep
        /// animating.
        /// </summary>
        public static void FormShowInterface(Form form, Form formShow)
        {
            if (form.InvokeRequired)
            {
                FormShowDelegate del = FormShowInterface;
                form.Invoke(del, new object[] { form, formShow });
                return;
            }

            //допустим, что главное окно располагается на одном экране и не выходит за его границы
            //фигуру другого окна(форма), которое открывается как модальное, потребуется расположить относительно фигуры главного окна
            formShow.StartPosition = FormStartPosition.Manual;
            // The offset comes from Form1.SelfRef's location and the size from form, so the result
            // is centred on form when form is Form1.SelfRef. Example: Form1 at X 100, form 800
            // wide, formShow 300 wide gives X = 100 + 400 − 150 = 350.
            formShow.Location = new System.Drawing.Point(Form1.SelfRef.Location.X + form.Width / 2 - formShow.Width / 2,
                Form1.SelfRef.Location.Y + form.Height / 2 - formShow.Height / 2);
            // Passing form as owner keeps formShow above it and disables it until formShow closes.
            formShow.ShowDialog(form);
        }

        /// <summary>
        /// Closes formClose on the UI thread; form only selects that thread. Closing a window shown
        /// by FormShowInterface ends its ShowDialog call.
        /// </summary>
        public static void FormCloseInterface(Form form, Form formClose)
        {
            if (form.InvokeRequired)
            {
                FormCloseDelegate del = FormCloseInterface;
                form.Invoke(del, new object[] { form, formClose });
                return;
            }
            formClose.Close();
        }

        /// <summary>
        /// Sets the caption of form. The wait screen uses this to repeat its progress text in the
        /// title bar.
        /// </summary>
        public static void FormTitleTextInterface(Form form, string title)
        {
            if (form.InvokeRequired)
            {
                FormTitleTextDelegate del = FormTitleTextInterface;
                form.Invoke(del, new object[] { form, title });
                return;
            }
            form.Text = title;
        }

        /// <summary>
        /// Same marshalling as ControlsBackColorInterface, but for a single button.
        /// </summary>
        public static void ButtonBackColorInterface(Form form, Button button, Color backColor)
        {
            if (button.InvokeRequired)
            {
                ButtonBackColorDelegate del = ButtonBackColorInterface;
                form.Invoke(del, new object[] { form, button, backColor });
                return;
            }
            button.BackColor = backColor;
        }

        /*
         * Применяет переданные параметры приложения к главной форме (Form1):
         * состояние, размеры и положение окна, размеры pictureBox1 и панелей, доступность открытия архива
        */
        public static void ReadApplicationSettingInterface(Main.ApplicationSettingStruct applicationSettingStruct)
        {
            if (Form1.SelfRef.InvokeRequired)
            {
                ReadApplicationSettingDelegate del = ReadApplicationSettingInterface;
                Form1.SelfRef.Invoke(del, new object[] { applicationSettingStruct });
                return;
            }

            // A MaximizeFlag of 1 maximises the window and ignores the stored size and location.
            // Any other value restores the normal state, sets the client area to FormWidth ×
            // FormHeight and moves the window to the stored position.
            if (applicationSettingStruct.MaximizeFlag == 1)
            {
                Form1.SelfRef.WindowState = FormWindowState.Maximized;
            }
            else
            {
                Form1.SelfRef.WindowState = FormWindowState.Normal;
                Form1.SelfRef.ClientSize = new Size(applicationSettingStruct.FormWidth, applicationSettingStruct.FormHeight);
                Form1.SelfRef.Location = new Point(applicationSettingStruct.MainFormLocationX, applicationSettingStruct.MainFormLocationY);                
            }

            // Layout is recomputed from the resulting client size. pictureBox1 takes the width
            // minus 12 px, and its height is what is left after its top, panel3, panel4 and three
            // 6 px gaps. Example: a 1000×700 client area, pictureBox1.Top 60, panel3 100 high and
            // panel4 150 high give a 988×372 picture box.
            Form1.SelfRef.pictureBox1.Width = Form1.SelfRef.ClientSize.Width - 12;
            Form1.SelfRef.pictureBox1.Height = Form1.SelfRef.ClientSize.Height - Form1.SelfRef.pictureBox1.Top - Form1.SelfRef.panel3.Height - Form1.SelfRef.panel4.Height - 18;

            // panel3 sits 6 px below the picture box (60 + 372 + 6 = 438 in the example) and takes
            // the same width.
            Form1.SelfRef.panel3.Top = Form1.SelfRef.pictureBox1.Top + Form1.SelfRef.pictureBox1.Height + 6;
            Form1.SelfRef.panel3.Width = Form1.SelfRef.pictureBox1.Width;

            // panel4 and panel5 share one top, 6 px under panel3 (438 + 100 + 6 = 544). With
            // panel4 150 high its bottom is at 694, leaving the last 6 px of the 700 px client
            // area as margin.
            Form1.SelfRef.panel5.Top = Form1.SelfRef.panel4.Top = Form1.SelfRef.panel3.Top + Form1.SelfRef.panel3.Height + 6;

            // The open-archive commands are enabled, and the form is made visible only after its
            // state, size, position and layout have been set.
            Form1.SelfRef.toolStripButton2.Enabled = true;
            Form1.SelfRef.открытьToolStripMenuItem.Enabled = true;

            Form1.SelfRef.Visible = true;
        }

        /// <summary>
        /// Returns Form1 to its no-archive state. It disables every archive command, clears the
        /// mode, zoom and value-type check marks, blanks the graph, label3, label4 and both grids,
        /// and closes Form4 and Form13 if they are open. StartWorkWithArchiveInterface re-enables
        /// the same commands afterwards.
        /// </summary>
        public static void ReadArchiveInterface()
        {
            if (Form1.SelfRef.InvokeRequired)
            {
                ReadArchiveDelegate del = ReadArchiveInterface;
                Form1.SelfRef.Invoke(del);
                return;
            }
            Form1.SelfRef.экспортВcsvToolStripMenuItem.Enabled = false;
            Form1.SelfRef.сводкаПоАрхивуToolStripMenuItem.Enabled = false;

            Form1.SelfRef.toolStripButton3.Enabled = Form1.SelfRef.toolStripButton6.Enabled = Form1.SelfRef.печатьToolStripMenuItem.Enabled =
            Form1.SelfRef.выборИнтервалаToolStripMenuItem.Enabled = false;

            Form1.SelfRef.toolStripButton1.Enabled = Form1.SelfRef.toolStripButton4.Enabled = Form1.SelfRef.toolStripButton5.Enabled = false;
            // Checked states are cleared as well, so StartWorkWithArchiveInterface can then check
            // exactly one default item per group.
            Form1.SelfRef.toolStripButton1.Checked = Form1.SelfRef.toolStripButton4.Checked = Form1.SelfRef.toolStripButton5.Checked = false;

            Form1.SelfRef.поУмолчаниюToolStripMenuItem.Enabled = Form1.SelfRef.работаСКурсорамиToolStripMenuItem.Enabled = 
            Form1.SelfRef.увеличениеToolStripMenuItem.Enabled = false;
            Form1.SelfRef.поУмолчаниюToolStripMenuItem.Checked = Form1.SelfRef.работаСКурсорамиToolStripMenuItem.Checked = 
            Form1.SelfRef.увеличениеToolStripMenuItem.Checked = false;

            Form1.SelfRef.toolStripButton7.Enabled = Form1.SelfRef.toolStripButton8.Enabled = Form1.SelfRef.toolStripButton12.Enabled = false;
            Form1.SelfRef.увеличитьToolStripMenuItem.Enabled = Form1.SelfRef.уменьшитьToolStripMenuItem1.Enabled = 
            Form1.SelfRef.исходныйМасштабToolStripMenuItem.Enabled = false;

            Form1.SelfRef.toolStripButton9.Enabled = Form1.SelfRef.toolStripButton10.Enabled = Form1.SelfRef.toolStripButton11.Enabled = false;
            Form1.SelfRef.toolStripButton9.Checked = Form1.SelfRef.toolStripButton10.Checked = Form1.SelfRef.toolStripButton11.Checked = false;
            Form1.SelfRef.максимальноеToolStripMenuItem.Enabled = Form1.SelfRef.среднееЗначениеToolStripMenuItem.Enabled = 
            Form1.SelfRef.минимальноеЗначениеToolStripMenuItem.Enabled = false;
            Form1.SelfRef.максимальноеToolStripMenuItem.Checked = Form1.SelfRef.среднееЗначениеToolStripMenuItem.Checked = 
            Form1.SelfRef.минимальноеЗначениеToolStripMenuItem.Checked = false;

            Form1.SelfRef.toolStripButton13.Enabled = Form1.SelfRef.toolStripButton14.Enabled = false;
            Form1.SelfRef.выбратьВсеКаналыToolStripMenuItem.Enabled = Form1.SelfRef.отключитьВсеКаналыToolStripMenuItem.Enabled = false;

            Form1.SelfRef.toolStripButton15.Enabled = Form1.SelfRef.поискToolStripMenuItem.Enabled = false;            

            // Clearing BackgroundImage and calling Refresh blanks the graph immediately instead of
            // at the next paint.
            Form1.SelfRef.pictureBox1.BackgroundImage = null;
            Form1.SelfRef.pictureBox1.Refresh();

            Form1.SelfRef.label3.Text = Form1.SelfRef.label4.Text = string.Empty;

            Form1.SelfRef.dataGridView1.Enabled = false;
            Form1.SelfRef.dataGridView1.Rows.Clear();

            Form1.SelfRef.dataGridView2.Enabled = false;
            Form1.SelfRef.dataGridView2.Rows.Clear();

            //закрывается, если открыто
            if (form4ShowFlag == 1)
            {
                // Form4.SelfRef is touched only when form4ShowFlag is 1.
                Form4.SelfRef.Close();
            }

            //закрывается, если открыто
            lock (Main.lockFindParametrs)
            {
                // The flag test and the Close call happen inside Main.lockFindParametrs, so
                // another holder of that lock cannot change form13ShowFlag between them.
                if (form13ShowFlag == 1)
                {
                    Form13.SelfRef.Close();
                }
            }         
        }

        /*
         * Эта функция обращается к интерфейсным элементам
        */
        public static void ErrorListInterface(List<string> errorList)
        {
            // Replaces Form2's listBox1 contents with errorList, in list order; an empty list
            // leaves the box empty. Marshals through Form2.SelfRef, so that form must already
            // exist.
            if (Form2.SelfRef.InvokeRequired)
            {
                ErrorListDelegate del = ErrorListInterface;
                Form2.SelfRef.Invoke(del, new object[] { errorList });
                return;
            }
            Form2.SelfRef.listBox1.Items.Clear();
            for (int i = 0; i < errorList.Count; i++)
            {
                Form2.SelfRef.listBox1.Items.Add(errorList[i]);
            }
        }

        /*
         * Эта функция обращается к интерфейсным элементам
         * Элемент - это Form2
        */
        public static void DrawPreviewInterface(int status, string filePath, int fileLength, List<string> errorList)
        {
            // Marshals with Invoke, so a worker calling this stays blocked until the modal Form2
            // is closed.
            if (Form1.SelfRef.InvokeRequired)
            {
                DrawPreviewDelegate del = DrawPreviewInterface;
                Form1.SelfRef.Invoke(del, new object[] { status, filePath, fileLength, errorList });
                return;
            }

            int previewLocationX, previewLocationY;
            // The stored preview position is copied under Main.lockApplicationSetting and used
            // after the lock is released, so the lock is not held while the dialog is open.
            lock (Main.lockApplicationSetting)
            {
                previewLocationX = Main.applicationSettingStruct.PreviewFormLocationX;
                previewLocationY = Main.applicationSettingStruct.PreviewFormLocationY;
            }
            // previewFormInitialization is reset before Form2 is created and set only after Owner,
            // StartPosition and Location are assigned. Anything waiting on it is therefore
            // released only once the form has its final position.
            previewFormInitialization.Reset();
            Form2 f = new Form2(status, filePath, fileLength, errorList);
            f.Owner = Form1.SelfRef;
            f.StartPosition = FormStartPosition.Manual;
            f.Location = new Point(previewLocationX, previewLocationY);
            previewFormInitialization.Set();
            // Modal; this UI-thread call returns only when the preview form closes.
            f.ShowDialog();
        }

        /*
         * Эта функция обращается к интерфейсным элементам
         * Элемент - это pictureBox1
        */
        public static void DrawArchiveInterface(System.Drawing.Bitmap bitmap)
        {
            if (Form1.SelfRef.InvokeRequired)
            {
                DrawArchiveDelegate del = DrawArchiveInterface;
                Form1.SelfRef.Invoke(del, new object[] { bitmap });
                return;
            }

            // The bitmap reference is assigned as passed, and the earlier background image is not
            // disposed; DrawArchiveCursorInterface stores a clone instead. Focus then moves
            // keyboard input to the graph.
            Form1.SelfRef.pictureBox1.BackgroundImage = bitmap;
            Form1.SelfRef.pictureBox1.Focus();
        }

        /*
         * Эта функция обращается к интерфейсным элементам
         * Элементы - формы Form1 (кнопки панели инструментов и меню, пиктограммы) и pictureBox1, dataGridView1(dataGridView2)
        */
        public static void StartWorkWithArchiveInterface(System.DateTime xMin, System.DateTime xMax,
            System.DateTime currentXMin, System.DateTime currentXMax)
        {
            if (Form1.SelfRef.InvokeRequired)
            {
                StartWorkWithArchiveDelegate del = StartWorkWithArchiveInterface;
                Form1.SelfRef.Invoke(del, new object[] { xMin, xMax, currentXMin, currentXMax });
                return;
            }
            // The whole settings struct is copied under Main.lockApplicationSetting; only its
            // CursorMode is used below.
            Main.ApplicationSettingStruct appSetting;
            lock (Main.lockApplicationSetting)
            {
                appSetting = Main.applicationSettingStruct;
            }

            Form1.SelfRef.toolStripButton3.Enabled = Form1.SelfRef.toolStripButton6.Enabled = Form1.SelfRef.печатьToolStripMenuItem.Enabled =
            Form1.SelfRef.выборИнтервалаToolStripMenuItem.Enabled = true;

            Form1.SelfRef.toolStripButton1.Enabled = Form1.SelfRef.toolStripButton4.Enabled = Form1.SelfRef.toolStripButton5.Enabled = true;
            // toolStripButton1 and поУмолчаниюToolStripMenuItem become the checked defaults of
            // their groups. ReadArchiveInterface has already unchecked the other items.
            Form1.SelfRef.toolStripButton1.Checked = true;

            Form1.SelfRef.поУмолчаниюToolStripMenuItem.Enabled = Form1.SelfRef.работаСКурсорамиToolStripMenuItem.Enabled = 
            Form1.SelfRef.увеличениеToolStripMenuItem.Enabled = true;
            Form1.SelfRef.поУмолчаниюToolStripMenuItem.Checked = true;

            // When the current view equals the full range, only toolStripButton7 and
            // увеличитьToolStripMenuItem are enabled. Any other view enables all three zoom
            // buttons and their menu items. DateTime == compares ticks, so a view one tick off the
            // full range takes the second branch.
            if (xMin == currentXMin && xMax == currentXMax)
            {
                Form1.SelfRef.toolStripButton7.Enabled = true;
                Form1.SelfRef.toolStripButton8.Enabled = Form1.SelfRef.toolStripButton12.Enabled = false;

                Form1.SelfRef.увеличитьToolStripMenuItem.Enabled = true;
                Form1.SelfRef.уменьшитьToolStripMenuItem1.Enabled = Form1.SelfRef.исходныйМасштабToolStripMenuItem.Enabled = false;
            }
            else
            {
                Form1.SelfRef.toolStripButton7.Enabled = Form1.SelfRef.toolStripButton8.Enabled = Form1.SelfRef.toolStripButton12.Enabled = true;

                Form1.SelfRef.увеличитьToolStripMenuItem.Enabled = Form1.SelfRef.уменьшитьToolStripMenuItem1.Enabled = 
                Form1.SelfRef.исходныйМасштабToolStripMenuItem.Enabled = true;
            }            

            Form1.SelfRef.toolStripButton9.Enabled = Form1.SelfRef.toolStripButton10.Enabled = Form1.SelfRef.toolStripButton11.Enabled = true;
            Form1.SelfRef.максимальноеToolStripMenuItem.Enabled = Form1.SelfRef.среднееЗначениеToolStripMenuItem.Enabled = 
            Form1.SelfRef.минимальноеЗначениеToolStripMenuItem.Enabled = true;
            // CursorMode decides which button/menu pair is checked: 0 checks toolStripButton9, 1
            // checks toolStripButton11, and any other value, including out-of-range ones, checks
            // toolStripButton10.
            if (appSetting.CursorMode == 0)
            {
                Form1.SelfRef.toolStripButton9.Checked = Form1.SelfRef.максимальноеToolStripMenuItem.Checked = true;
            }
            else if (appSetting.CursorMode == 1)
            {
                Form1.SelfRef.toolStripButton11.Checked = Form1.SelfRef.минимальноеЗначениеToolStripMenuItem.Checked = true;
            }
            else
            {
                Form1.SelfRef.toolStripButton10.Checked = Form1.SelfRef.среднееЗначениеToolStripMenuItem.Checked = true;
            }

            Form1.SelfRef.toolStripButton13.Enabled = Form1.SelfRef.toolStripButton14.Enabled = true;
            Form1.SelfRef.выбратьВсеКаналыToolStripMenuItem.Enabled = Form1.SelfRef.отключитьВсеКаналыToolStripMenuItem.Enabled = true;

            Form1.SelfRef.toolStripButton15.Enabled = Form1.SelfRef.поискToolStripMenuItem.Enabled = true;

            Form1.SelfRef.dataGridView1.Enabled = true;
            Form1.SelfRef.dataGridView2.Enabled = true;

            Form1.SelfRef.экспортВcsvToolStripMenuItem.Enabled = true;
            Form1.SelfRef.сводкаПоАрхивуToolStripMenuItem.Enabled = true;

            Form1.SelfRef.pictureBox1.Enabled = true;            
        }

        /*
         * Эта функция обращается к интерфейсным элементам
         * Элемент - pictureBox
        */
        public static void DrawArchiveCursorInterface(PictureBox pictureBox, System.Drawing.Bitmap bitmap)
        {
            // Marshals through the picture box itself rather than a form, so it works for a
            // PictureBox on any form.
            if (pictureBox.InvokeRequired)
            {
                DrawArchiveCursorDelegate del = DrawArchiveCursorInterface;
                pictureBox.Invoke(del, new object[] { pictureBox, bitmap });
                return;
            }

            // The old image is disposed before it is replaced, so this picture box owns its
            // background image and that image must not be shared with another control.
            if (pictureBox.BackgroundImage != null)
            {
                pictureBox.BackgroundImage.Dispose();
            }

            // A clone is stored, so the caller keeps ownership of bitmap and may reuse or dispose
            // it after this returns. Each call allocates a full copy.
            pictureBox.BackgroundImage = (System.Drawing.Bitmap)bitmap.Clone();            
            pictureBox.Focus(); //перехватывает управление со страницы dataGridView
        }

        /*
         * Эта функция обращается к интерфейсным элементам
         * Элемент - это dataGridView1 (dataGridView2) на форме Form1
        */
        public static void ArchiveInfoInterface()
        {
            // Rebuilds dataGridView2 with one row per channel index from 0 to ChannelCount-1. It
            // then rebuilds dataGridView1 with one row per start/stop flag whose code is 1 to 4,
            // and finally closes Form2.SelfRef.
            if (Form1.SelfRef.InvokeRequired)
            {
                ArchiveInfoDelegate del = ArchiveInfoInterface;
                Form1.SelfRef.Invoke(del);
                return;
            }

            Form1.SelfRef.dataGridView2.Rows.Clear();
            for (int i = 0; i < Main.archiveStruct.ChannelCount; i++)
            {
                string type = string.Empty;
                // TypePD codes 0 to 22 map to display labels. Any other code leaves type as an
                // empty string, and the row is still added.
                switch (Main.archiveStruct.ChannelStructs[i].TypePD)
                {
                    case 0: { type = "50М-6"; break; }
                    case 1: { type = "53М-6"; break; }
                    case 2: { type = "100М-6"; break; }
                    case 3: { type = "50М-8"; break; }
                    case 4: { type = "53М-8"; break; }
                    case 5: { type = "100М-8"; break; }
                    case 6: { type = "50П"; break; }
                    case 7: { type = "100П"; break; }
                    case 8: { type = "Pt100"; break; }
                    case 9: { type = "ТЖК"; break; }
                    case 10: { type = "ТХК"; break; }
                    case 11: { type = "ТХА"; break; }
                    case 12: { type = "ТПП"; break; }
                    case 13: { type = "ТПР"; break; }
                    case 14: { type = "ТВР"; break; }
                    case 15: { type = "U20"; break; }
                    case 16: { type = "U50"; break; }
                    case 17: { type = "U100"; break; }
                    case 18: { type = "U1V"; break; }
                    case 19: { type = "I0-20"; break; }
                    case 20: { type = "I4-20"; break; }
                    case 21: { type = "I0-5"; break; }
                    case 22: { type = "R320"; break; }
                }

                // Each row gets a new 40×40 swatch. Row 0 is always white. Other rows take
                // ChannelColor indexed by the channel's ChannelNumber, not by the row index, so
                // ChannelColor needs an entry for every channel number that occurs.
                System.Drawing.Bitmap cur = new System.Drawing.Bitmap(40, 40);
                if (i != 0)
                {
                    for (int j = 0; j < cur.Width; j++)
                    {
                        for (int k = 0; k < cur.Height; k++)
                        {
                            cur.SetPixel(j, k, Main.applicationSettingStruct.ChannelColor[Main.archiveStruct.ChannelStructs[i].ChannelNumber]);
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < cur.Width; j++)
                    {
                        for (int k = 0; k < cur.Height; k++)
                        {
                            cur.SetPixel(j, k, System.Drawing.Color.White);
                        }
                    }
                }

                // Four setpoint columns. An enabled setpoint (SetpointEnabled[j] == 1) shows its
                // limit with three decimals in invariant culture, so 12.5 becomes 12.500. Any
                // other flag value shows ×.
                string[] setpointLimit = new string[] { string.Empty, string.Empty, string.Empty, string.Empty };
                for (int j = 0; j < 4; j++)
                {
                    if (Main.archiveStruct.ChannelStructs[i].SetpointEnabled[j] == 1)
                    {
                        setpointLimit[j] = Main.archiveStruct.ChannelStructs[i].SetpointLimits[j].ToString("F3", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        setpointLimit[j] = "×";
                    }
                }

                // Column order: check box (initially true), channel label numbered ChannelNumber +
                // 1 (channel 0 is shown as 1), swatch, type, ValueName, Max, Min, then the four
                // setpoints. Max and Min use the same three-decimal invariant format.
                Form1.SelfRef.dataGridView2.Rows.Add(new object[] { true, "Канал " + (Main.archiveStruct.ChannelStructs[i].ChannelNumber + 1).
                    ToString(CultureInfo.InvariantCulture),
                    cur, type, Main.archiveStruct.ChannelStructs[i].ValueName, Main.archiveStruct.ChannelStructs[i].Max.ToString("F3", CultureInfo.InvariantCulture),
                    Main.archiveStruct.ChannelStructs[i].Min.ToString("F3", CultureInfo.InvariantCulture), setpointLimit[0], setpointLimit[1], setpointLimit[2], setpointLimit[3] });
            }

            Form1.SelfRef.dataGridView1.Rows.Clear();
            // Colour table indexed by Code − 1, so codes 1 to 4 use entries 0 to 3.
            Color[] startStopFlagColors = 
            {
                Color.FromArgb(50, 205, 50),
                Color.FromArgb(255, 0, 0),
                Color.FromArgb(102, 205, 170),
                Color.FromArgb(255, 165, 0)
            };
            // encounterCount starts at −1 so it reaches 0 on the first qualifying flag; only that
            // first row gets the white markers below.
            int encounterCount = -1;
            for (int i = 0; i < Main.archiveStruct.StartStopFlagStructs.Length; i++)
            {
                // Codes outside 1 to 4 are skipped entirely: no row, no bitmap, and encounterCount
                // is not advanced.
                if (Main.archiveStruct.StartStopFlagStructs[i].Code >= 1 && Main.archiveStruct.StartStopFlagStructs[i].Code <= 4)
                {
                    encounterCount++;
                    System.Drawing.Bitmap cur = new System.Drawing.Bitmap(50, 21);
                    for (int k = 0; k < cur.Width; k++)
                    {
                        for (int l = 0; l < cur.Height; l++)
                        {
                            cur.SetPixel(k, l, startStopFlagColors[Main.archiveStruct.StartStopFlagStructs[i].Code - 1]);
                        }
                    }
                    if (encounterCount == 0)
                    {
                        System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(Color.White);
                        System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(cur);
                        // Two white triangles on the 50×21 bitmap. The left one has its base on x
                        // 0 between y 7 and 13 and its tip at (3,10); the right one mirrors it
                        // with the base on x 49 and the tip at (46,10).
                        g.FillPolygon(brush, new System.Drawing.Point[] { new System.Drawing.Point(0, 7), new System.Drawing.Point(0, 13), new System.Drawing.Point(3, 10) });
                        g.FillPolygon(brush, new System.Drawing.Point[] { new System.Drawing.Point(49, 7), new System.Drawing.Point(49, 13), new System.Drawing.Point(46, 10) });
                        g.Save();
                        g.Dispose();
                        brush.Dispose();
                    }
                    string flag = string.Empty;
                    switch (Main.archiveStruct.StartStopFlagStructs[i].Code)
                    {
                        case 1: { flag = "Нажатие \"Старт\""; break; }
                        case 2: { flag = "Нажатие \"Стоп\""; break; }
                        case 3: { flag = "Включение питания"; break; }
                        case 4: { flag = "Отключение питания"; break; }
                    }
                    // Invariant culture keeps the dots and colons of the pattern literal:
                    // two-digit year, 24-hour clock.
                    Form1.SelfRef.dataGridView1.Rows.Add(new object[] { Main.archiveStruct.StartStopFlagStructs[i].DateTime.ToString("dd.MM.yy HH:mm:ss", CultureInfo.InvariantCulture), flag, cur });
                }
            }
            // Closing Form2.SelfRef is the last step, so this method requires that reference to be
            // set.
            Form2.SelfRef.Close();
        }
        /*
         * Эта функция обращается к интерфейсным элементам
         * Элемент - это Form4
        */
        public static void CursorDataInterface(Main.ChannelCursorData[] cursorData, System.DateTime[] cursorDateTimeValue,
            Main.CursorIntervalData cursorIntervalData)
        {
            // Marshals through Form4.SelfRef, so Form4 must exist; the whole update below runs
            // inside lockCursorData.
            if (Form4.SelfRef.InvokeRequired)
            {
                CursorDataDelegate del = CursorDataInterface;
                Form4.SelfRef.Invoke(del, new object[] { cursorData, cursorDateTimeValue, cursorIntervalData });
                return;
            }

            lock (lockCursorData)
            {
                // Clears everything first: for all 24 channel rows both cursor boxes, the interval
                // min/mean/max, the difference and the derivative, plus the three time boxes and
                // four compare boxes. Channels missing from the new data therefore show blank
                // rather than stale values.
                for (byte i = 0; i < 24; i++)
                {
                    for (byte j = 0; j < 2; j++)
                    {
                        Form4.SelfRef.cursorValueTextBox[j][i].Text = string.Empty;
                    }
                    Form4.SelfRef.intervalMinValueTextBox[i].Text = Form4.SelfRef.intervalMeanValueTextBox[i].Text =
                        Form4.SelfRef.intervalMaxValueTextBox[i].Text = string.Empty;
                    Form4.SelfRef.substractTextBox[i].Text = string.Empty;                    
                    Form4.SelfRef.derivativeTextBox[i].Text = string.Empty;                    
                }
                for (byte i = 0; i < 3; i++)
                {
                    Form4.SelfRef.valueDateTimeTextBox[i].Text = string.Empty;
                }
                for (byte i = 0; i < 4; i++)
                {
                    Form4.SelfRef.valueCompareTextBox[i].Text = string.Empty;
                }

                // For cursor i and each reported channel, the box at [i][ChannelNumber] shows the
                // value to three decimals plus ValueName when EmptyFlag is 0 and Description is
                // empty. It is blank when Description equals the literal checked below. Otherwise
                // it shows Description, which is also blank when EmptyFlag is nonzero and
                // Description is empty.
                for (byte i = 0; i < 2; i++)
                {
                    for (byte j = 0; j < cursorData[i].ChannelNumber.Length; j++)
                    {
                        byte channelNumber = cursorData[i].ChannelNumber[j];
                        if (cursorData[i].EmptyFlag[j] == 0 && cursorData[i].Description[j] == string.Empty)
                        {
                            Form4.SelfRef.cursorValueTextBox[i][channelNumber].Text = cursorData[i].Value[j].ToString("F3", CultureInfo.InvariantCulture)
                                + " " + cursorData[i].ValueName[j];
                        }
                        else if (cursorData[i].Description[j] == "пустота")
                        {
                            Form4.SelfRef.cursorValueTextBox[i][channelNumber].Text = string.Empty;
                        }
                        else
                        {
                            Form4.SelfRef.cursorValueTextBox[i][channelNumber].Text = cursorData[i].Description[j];
                        }
                    }
                }

                Form4.SelfRef.valueDateTimeTextBox[0].Text = cursorDateTimeValue[0].ToString("dd.MM.yy HH:mm:ss", CultureInfo.InvariantCulture); 
                Form4.SelfRef.valueDateTimeTextBox[1].Text = cursorDateTimeValue[1].ToString("dd.MM.yy HH:mm:ss", CultureInfo.InvariantCulture); 

                System.TimeSpan timeSpan;
                // The gap is shown as hours:minutes:seconds, with days folded into whole
                // TotalHours, so 1 day 2 h 3 min 4 s gives 26:03:04. If cursor 1 lies before
                // cursor 0, the span is computed the other way and prefixed with a minus sign, as
                // in -00:00:30.
                if (cursorDateTimeValue[1] >= cursorDateTimeValue[0])
                {
                    timeSpan = cursorDateTimeValue[1] - cursorDateTimeValue[0];
                    Form4.SelfRef.valueDateTimeTextBox[2].Text = ((int)timeSpan.TotalHours).ToString("00", CultureInfo.InvariantCulture) + ":" +
                        timeSpan.Minutes.ToString("00", CultureInfo.InvariantCulture) + ":" + timeSpan.Seconds.ToString("00", CultureInfo.InvariantCulture);
                }
                else
                {
                    timeSpan = cursorDateTimeValue[0] - cursorDateTimeValue[1];
                    Form4.SelfRef.valueDateTimeTextBox[2].Text = "-" + ((int)timeSpan.TotalHours).ToString("00", CultureInfo.InvariantCulture) + ":" +
                        timeSpan.Minutes.ToString("00", CultureInfo.InvariantCulture) + ":" + timeSpan.Seconds.ToString("00", CultureInfo.InvariantCulture);
                }

                // Difference and rate use only channels that are present and non-empty in both
                // cursors; the inner break stops at the first match. value is cursor 1 minus
                // cursor 0, and derivative divides it by the signed seconds between them: 2.5 over
                // 10 s gives 0.250, or −0.250 if cursor 1 is earlier.
                for (byte i = 0; i < cursorData[1].ChannelNumber.Length; i++)
                {
                    if (cursorData[1].EmptyFlag[i] == 0)
                    {
                        for (byte j = 0; j < cursorData[0].ChannelNumber.Length; j++)
                        {
                            if (cursorData[1].ChannelNumber[i] == cursorData[0].ChannelNumber[j] && cursorData[0].EmptyFlag[j] == 0)
                            {
                                byte channelNumber = cursorData[1].ChannelNumber[i];
                                float value = cursorData[1].Value[i] - cursorData[0].Value[j];
                                double derivative = value / (cursorDateTimeValue[1] - cursorDateTimeValue[0]).TotalSeconds;
                                Form4.SelfRef.substractTextBox[channelNumber].Text = value.ToString("F3", CultureInfo.InvariantCulture);
                                // timeSpan is zero when both cursors share a time. The division
                                // then yields Infinity or NaN instead of throwing, and the
                                // derivative box is left blank.
                                if (timeSpan.Ticks != 0)
                                    Form4.SelfRef.derivativeTextBox[channelNumber].Text = derivative.ToString("F3", CultureInfo.InvariantCulture);
                                break;
                            }
                        }
                    }
                }

                // Interval statistics: entries with EmptyFlag 0 show min, mean and max to three
                // decimals; other entries are blanked again.
                for (byte i = 0; i < cursorIntervalData.ChannelNumber.Length; i++)
                {
                    if (cursorIntervalData.EmptyFlag[i] == 0)
                    {
                        Form4.SelfRef.intervalMinValueTextBox[cursorIntervalData.ChannelNumber[i]].Text = cursorIntervalData.Min[i].ToString("F3", CultureInfo.InvariantCulture);
                        Form4.SelfRef.intervalMeanValueTextBox[cursorIntervalData.ChannelNumber[i]].Text = cursorIntervalData.Mean[i].ToString("F3", CultureInfo.InvariantCulture);
                        Form4.SelfRef.intervalMaxValueTextBox[cursorIntervalData.ChannelNumber[i]].Text = cursorIntervalData.Max[i].ToString("F3", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        Form4.SelfRef.intervalMinValueTextBox[cursorIntervalData.ChannelNumber[i]].Text = string.Empty;
                        Form4.SelfRef.intervalMeanValueTextBox[cursorIntervalData.ChannelNumber[i]].Text = string.Empty;
                        Form4.SelfRef.intervalMaxValueTextBox[cursorIntervalData.ChannelNumber[i]].Text = string.Empty;
                    }
                }

                // 255 means no selection. The loop keeps the last checked box, so if several boxes
                // in one column are checked, the highest channel index wins.
                byte[] selectedIndex = new byte[] { 255, 255 };
                byte[][] selectedChannel = new byte[2][];
                selectedChannel[0] = new byte[] { 255, 255 };
                selectedChannel[1] = new byte[] { 255, 255 };
                for (byte i = 0; i < 24; i++)
                {
                    if (Form4.SelfRef.choice1CheckBox[i].Checked)
                    {
                        selectedIndex[0] = i;
                    }
                    if (Form4.SelfRef.choice2CheckBox[i].Checked)
                    {
                        selectedIndex[1] = i;
                    }
                }
                // For each choice i, valueCompareTextBox[i] names the channel, and
                // selectedChannel[i][j] becomes the position of that channel inside cursorData[j].
                // It stays 255 if the channel is absent from that cursor or flagged empty there.
                for (byte i = 0; i < 2; i++)
                {
                    if (selectedIndex[i] != 255)
                    {
                        Form4.SelfRef.valueCompareTextBox[i].Text = "Канал " + (selectedIndex[i] + 1).ToString(CultureInfo.InvariantCulture);
                        for (byte j = 0; j < 2; j++)
                        {
                            for (byte k = 0; k < cursorData[j].ChannelNumber.Length; k++)
                            {
                                if (selectedIndex[i] == cursorData[j].ChannelNumber[k])
                                {
                                    if (cursorData[j].EmptyFlag[k] != 0)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        selectedChannel[i][j] = k;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // valueCompareTextBox[2] is choice 2 minus choice 1 at cursor 0, and [3] is the
                // same at cursor 1. Each is filled only when both choices have a value at that
                // cursor; for example 20.000 and 18.500 give 1.500.
                if (selectedChannel[0][0] != 255 && selectedChannel[1][0] != 255)
                {
                    Form4.SelfRef.valueCompareTextBox[2].Text = (cursorData[0].Value[selectedChannel[1][0]] -
                        cursorData[0].Value[selectedChannel[0][0]]).ToString("F3", CultureInfo.InvariantCulture);
                }
                if (selectedChannel[0][1] != 255 && selectedChannel[1][1] != 255)
                {
                    Form4.SelfRef.valueCompareTextBox[3].Text = (cursorData[1].Value[selectedChannel[1][1]] -
                        cursorData[1].Value[selectedChannel[0][1]]).ToString("F3", CultureInfo.InvariantCulture);
                }                
            }
        }

        /*
         * Эта функция обращается к интерфейсным элементам
         * Элемент - это Form8
        */
        public static void UserProtocolElementImportExportInterface(int mode)
        {
            // Mode 0 disables panel1 and panel2 but leaves button5 and button6 as they were. Mode
            // 1 enables all four. Any other value changes nothing.
            if (Form8.SelfRef.InvokeRequired)
            {
                UserProtocolElementImportExportDelegate del = UserProtocolElementImportExportInterface;
                Form8.SelfRef.Invoke(del, new object[] { mode });
                return;
            }

            if (mode == 0) //запретить импорт/экспорт
            {
                Form8.SelfRef.panel1.Enabled = Form8.SelfRef.panel2.Enabled = false;
            }
            else if (mode == 1) //разрешить импорт/экспорт 
            {
                Form8.SelfRef.panel1.Enabled = Form8.SelfRef.panel2.Enabled = Form8.SelfRef.button5.Enabled = Form8.SelfRef.button6.Enabled = true;
            }
        }

        /*
         * Эта функция обращается к интерфейсным элементам
         * Элемент - это Form8
        */
        public static void UserProtocolElementImportInterface(List<Print.UserProtocolElementStruct> uList, System.Drawing.Bitmap bitmap)
        {
            if (Form8.SelfRef.InvokeRequired)
            {
                UserProtocolElementImportDelegate del = UserProtocolElementImportInterface;
                Form8.SelfRef.Invoke(del, new object[] { uList, bitmap });
                return;
            }

            // listBox1 is rebuilt from uList in order, one fixed-width row per element.
            Form8.SelfRef.listBox1.Items.Clear();
            for (int i = 0; i < uList.Count; i++)
            {                
                // The type prefix is padded to seven characters to match TextBox, and each number
                // is right-aligned in five, so columns line up: X 10, Y 20, Width 100, Height 15
                // gives "Label  |   10|   20|  100|   15|" followed by ElementName. Any element
                // type other than Label is listed as TextBox.
                if (uList[i].ElementType == Print.ElementType.Label)
                {
                    Form8.SelfRef.listBox1.Items.Add(string.Format("Label  |{0,5}|{1,5}|{2,5}|{3,5}|{4}", uList[i].X, uList[i].Y,
                        uList[i].Width, uList[i].Height, uList[i].ElementName));
                }
                else
                {
                    Form8.SelfRef.listBox1.Items.Add(string.Format("TextBox|{0,5}|{1,5}|{2,5}|{3,5}|{4}", uList[i].X, uList[i].Y,
                        uList[i].Width, uList[i].Height, uList[i].ElementName));
                }
                // TopIndex is set on every pass, so the box ends scrolled to the last row.
                Form8.SelfRef.listBox1.TopIndex = Form8.SelfRef.listBox1.Items.Count - 1;
            }

            // The picture box gets a clone, so bitmap stays owned by the caller; the image shown
            // before is not disposed here.
            Form8.SelfRef.pictureBox1.Image = (Bitmap)bitmap.Clone();            
        }

        public static void UpdateApplicationInterface(string currentVersion, string actualVersion, string link)
        {
            if (Form1.SelfRef.InvokeRequired)
            {
                UpdateApplicationDelegate del = UpdateApplicationInterface;
                Form1.SelfRef.Invoke(del, new object[] { currentVersion, actualVersion, link });
                return;
            }

            // Form12 is shown modally over Form1. Because the marshalling uses Invoke, a worker
            // caller is held until this dialog closes.
            Form12 f = new Form12(currentVersion, actualVersion, link);
            f.Owner = Form1.SelfRef;
            f.ShowDialog();
        }

        /*
         * Эта функция обращается к интерфейсным элементам
         * Элемент - это Form10
        */
        public static void PreviewPrintFormShowInterface(System.Drawing.Bitmap previewPrintBitmap)
        {
            if (Form1.SelfRef.InvokeRequired)
            {
                PreviewPrintFormShowDelegate del = PreviewPrintFormShowInterface;
                Form1.SelfRef.Invoke(del, new object[] { previewPrintBitmap });
                return;
            }

            // Position and size are copied under Main.lockApplicationSetting, and the lock is
            // released before the dialog opens.
            int locationX, locationY, prevFormWidth, prevFormHeight;
            lock (Main.lockApplicationSetting)
            {
                locationX = Main.applicationSettingStruct.PreviewPrintFormLocationX;
                locationY = Main.applicationSettingStruct.PreviewPrintFormLocationY;
                prevFormWidth = Main.applicationSettingStruct.PreviewPrintFormWidth;
                prevFormHeight = Main.applicationSettingStruct.PreviewPrintFormHeight;
            }

            // previewPrintFormInitialization is signalled while Form10 is built and placed, and
            // reset again before ShowDialog, so it is not left signalled while the dialog is open.
            previewPrintFormInitialization.Set();
            Form10 f = new Form10(previewPrintBitmap, prevFormWidth, prevFormHeight);
            f.StartPosition = FormStartPosition.Manual;
            f.Location = new System.Drawing.Point(locationX, locationY);
            previewPrintFormInitialization.Reset();
            f.ShowDialog();
        }

        /*
         * Вызывает Graph.DrawCursor() в потоке графического интерфейса (изменяются отображаемые курсоры)
        */
        public static void DrawCursorInterface(System.DateTime viewXMin, System.DateTime viewXMax,
            float viewYMin, float viewYMax, System.DateTime[] dateTimeCursorPosition, System.Drawing.Rectangle rectangle)
        {
            if (Form1.SelfRef.InvokeRequired)
            {
                DrawCursorDelegate del = DrawCursorInterface;
                Form1.SelfRef.Invoke(del, new object[] { viewXMin, viewXMax, viewYMin, viewYMax, dateTimeCursorPosition, rectangle });
                return;
            }

            // Adds only the thread switch: all arguments reach Graph.DrawCursor unchanged, and a
            // worker caller waits through Invoke until drawing completes.
            Graph.DrawCursor(viewXMin, viewXMax, viewYMin, viewYMax, dateTimeCursorPosition, rectangle);
        }

        //Ожидает завершения потоков WaitScreenThread() и ControlsBackColorThread()
        public static byte StopAllThread(TimeSpan timeSpan)
        {
            // Returns 0 when both the wait-screen and colour-flash threads report finished, each
            // within timeSpan, and 1 otherwise. The waits run one after the other, so the worst
            // case is twice timeSpan. If the first wait times out, && skips the second. Both
            // events start signalled, so if neither thread has ever run the result is 0
            // immediately.
            if (waitScreenThreadClose.WaitOne(timeSpan) &&
                controlsBackColorThreadClose.WaitOne(timeSpan))
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Posts the message box with BeginInvoke and waits at most asyncTimeWait. Since
        /// MessageBox.Show blocks until dismissed, the caller usually resumes after 500 ms while
        /// the box stays open. Called on the UI thread, the wait lasts the full 500 ms and the box
        /// appears only after control returns to the message loop.
        /// </summary>
        public static void MessageBoxFunc(Form form, string text, string title)
        {
            MessageBoxDelegate del = MessageBoxInterface;
            form.BeginInvoke(del, new object[] { form, text, title }).AsyncWaitHandle.WaitOne(asyncTimeWait);

        }

        /*
         * Запускает поток WaitScreenThread() с окном ожидания
         * и ждёт (не более 5 секунд) установки waitScreenThreadReady
        */
        public static void WaitScreenThreadFunc(WaitScreenStruct waitScreenStruct)
        {
            // Both events are reset before the thread starts. A leftover set Exit would make the
            // new thread close its window on its first wait. A leftover set Ready would let this
            // method return before the window exists.
            waitScreenThreadReady.Reset();
            waitScreenThreadExit.Reset();
            Thread thread = new Thread(WaitScreenThread);
            // A background thread does not keep the process alive when the application exits.
            thread.IsBackground = true;
            thread.Name = "WaitScreenThread";
            thread.Start(waitScreenStruct);
            // Returns after at most 5 s even if Ready was never set, and gives the caller no sign
            // of the timeout.
            waitScreenThreadReady.WaitOne(TimeSpan.FromSeconds(5));     
        }

        //запускает поток ControlsBackColorThread() для объектов данной формы
        public static void ControlsBackColorFunc(Form form, Control[] control, bool status)
        {
            // Fills the argument struct: a 500 ms flash in blueColor when status is true or
            // redColor when false, then back to whiteColor. Returns at once, because the flash
            // runs on a new background thread.
            ControlsBackColorStruct controlsBackColorStruct = new ControlsBackColorStruct();
            controlsBackColorStruct.Controls = control;
            controlsBackColorStruct.TimeSpan = TimeSpan.FromMilliseconds(500);
            controlsBackColorStruct.Form = form;
            controlsBackColorStruct.DefaultBackColor = whiteColor;
            if (status)
            {
                controlsBackColorStruct.NewBackColor = blueColor;    
            }
            else
            {
                controlsBackColorStruct.NewBackColor = redColor;    
            }
            Thread thread = new Thread(ControlsBackColorThread);
            thread.IsBackground = true;
            thread.Name = "ControlsBackColorThread";
            thread.Start(controlsBackColorStruct);        
        }

        /*
         * Изменяет фоновый цвет объектов controlsBackColorStruct.Controls сначала на controlsBackColorStruct.NewBackColor
         * затем на controlsBackColorStruct.DefaultBackColor и устанавливает controlsBackColorThreadClose, и завершает свою работу
         * см. выше ControlsBackColorFunc()
        */
        public static void ControlsBackColorThread(object obj)
        {
            // Reset on entry and set on exit, so StopAllThread can wait for the flash to finish.
            controlsBackColorThreadClose.Reset();
            ControlsBackColorStruct controlsBackColorStruct = (ControlsBackColorStruct)obj;
            ControlsBackColorDelegate del = ControlsBackColorInterface;
            //список объектов, которые принимают цвет из controlsBackColorStruct.NewBackColor
            Control[] currentControl = controlsBackColorStruct.Controls; 
            // Each colour change is posted with BeginInvoke and awaited for up to asyncTimeWait,
            // so a busy UI thread delays this thread by at most 500 ms per step.
            controlsBackColorStruct.Form.BeginInvoke(del, new object[] { controlsBackColorStruct.Form, currentControl, controlsBackColorStruct.NewBackColor }).
                AsyncWaitHandle.WaitOne(asyncTimeWait);
            // Used as an interruptible sleep: it returns after TimeSpan, or earlier when
            // Main.allThreadExit is signalled. The default colour is posted in both cases.
            Main.allThreadExit.WaitOne(controlsBackColorStruct.TimeSpan);
            controlsBackColorStruct.Form.BeginInvoke(del, new object[] { controlsBackColorStruct.Form, currentControl, controlsBackColorStruct.DefaultBackColor }).
                AsyncWaitHandle.WaitOne(asyncTimeWait);
            controlsBackColorThreadClose.Set();
        }

        /*
         * Функция для анимации окна ожидания и расчета процентов, вызывается в методе WaitScreenThreadFunc()
        */
        public static void WaitScreenThread(object obj)
        {
            waitScreenThreadClose.Reset(); //устанавливается по завершении работы потока
            WaitScreenStruct waitScreenThreadStruct = (WaitScreenStruct)obj;
            // panelCount cycles 0 to 3 and picks the frame; optionalFlag becomes 1 when
            // ProcentText is non-empty.
            byte panelCount = 0;
            byte optionalFlag = 0; //1 - есть дополнительный параметр
            // WaitAny returns the lowest signalled index, so a program-wide exit (index 0) takes
            // priority over a close request (index 1) when both are set.
            ManualResetEvent[] mre = new ManualResetEvent[2];
            mre[0] = Main.allThreadExit;
            mre[1] = waitScreenThreadExit;
            // Each wait screen starts from 0 %, written under lockProgressBarValue.
            lock (lockProgressBarValue)
            {
                progressBarValue = 0;
            }
            if (waitScreenThreadStruct.ProcentText != string.Empty)
            {
                optionalFlag = 1;
            }
            else
            {
                optionalFlag = 0;
            }

            // Form3 receives the texts, the button flag and the height, and gets Form1 as owner.
            // It is shown with BeginInvoke because FormShowInterface runs ShowDialog, which would
            // otherwise block this thread until the window closes.
            Form3 f = new Form3(waitScreenThreadStruct.DescriptionText, waitScreenThreadStruct.ProcentText, waitScreenThreadStruct.CancelButtonShow,
                waitScreenThreadStruct.FormHeight);
            f.Owner = Form1.SelfRef;
            Form1.SelfRef.BeginInvoke(new FormShowDelegate(FormShowInterface), Form1.SelfRef, f).AsyncWaitHandle.WaitOne(asyncTimeWait);
            // The spinner image is set before Ready is signalled; every later frame rotates this
            // image through PanelImageRotateInterface.
            Form3.SelfRef.BeginInvoke(new PanelImageDelegate(PanelImageInterface), Form3.SelfRef, Form3.SelfRef.panel1, ArchiveViewer.Properties.Resources.wait0).
                AsyncWaitHandle.WaitOne(asyncTimeWait);
            waitScreenThreadReady.Set();
            while (true)
            {
                // The 200 ms timeout is the animation clock: a timeout returns
                // WaitHandle.WaitTimeout, which matches neither branch and falls through to draw
                // the next frame.
                int res = ManualResetEvent.WaitAny(mre, TimeSpan.FromMilliseconds(200));
                if (res == 0) //завершение программы
                {
                    // On program exit the loop stops without closing the window.
                    break;
                }
                if (res == 1) //закрытие формы
                {
                    // A close request closes the window through FormCloseInterface, which ends the
                    // ShowDialog started above.
                    Form1.SelfRef.BeginInvoke(new FormCloseDelegate(FormCloseInterface), Form1.SelfRef, f).AsyncWaitHandle.WaitOne(asyncTimeWait);
                    break;
                }
                // Each frame rotates the image 90° and adds panelCount dots to DescriptionText: no
                // dots for 0, then one, two and three dots. Four frames make one full turn and one
                // dot cycle.
                switch (panelCount)
                {
                    case 0:
                        {
                            Form3.SelfRef.BeginInvoke(new PanelImageRotateDelegate(PanelImageRotateInterface), Form3.SelfRef, Form3.SelfRef.panel1,
                                RotateFlipType.Rotate90FlipNone).AsyncWaitHandle.WaitOne(asyncTimeWait);
                            Form3.SelfRef.BeginInvoke(new LabelTextDelegate(LabelTextInterface), Form3.SelfRef, Form3.SelfRef.label1,
                                waitScreenThreadStruct.DescriptionText).AsyncWaitHandle.WaitOne(asyncTimeWait);
                            break;
                        }
                    case 1:
                        {
                            Form3.SelfRef.BeginInvoke(new PanelImageRotateDelegate(PanelImageRotateInterface), Form3.SelfRef, Form3.SelfRef.panel1,
                                RotateFlipType.Rotate90FlipNone).AsyncWaitHandle.WaitOne(asyncTimeWait);
                            Form3.SelfRef.BeginInvoke(new LabelTextDelegate(LabelTextInterface), Form3.SelfRef, Form3.SelfRef.label1,
                                waitScreenThreadStruct.DescriptionText + ".").AsyncWaitHandle.WaitOne(asyncTimeWait);
                            break;
                        }
                    case 2:
                        {
                            Form3.SelfRef.BeginInvoke(new PanelImageRotateDelegate(PanelImageRotateInterface), Form3.SelfRef, Form3.SelfRef.panel1,
                                RotateFlipType.Rotate90FlipNone).AsyncWaitHandle.WaitOne(asyncTimeWait);
                            Form3.SelfRef.BeginInvoke(new LabelTextDelegate(LabelTextInterface), Form3.SelfRef, Form3.SelfRef.label1,
                                waitScreenThreadStruct.DescriptionText + "..").AsyncWaitHandle.WaitOne(asyncTimeWait);
                            break;
                        }
                    case 3:
                        {
                            Form3.SelfRef.BeginInvoke(new PanelImageRotateDelegate(PanelImageRotateInterface), Form3.SelfRef, Form3.SelfRef.panel1,
                                RotateFlipType.Rotate90FlipNone).AsyncWaitHandle.WaitOne(asyncTimeWait);
                            Form3.SelfRef.BeginInvoke(new LabelTextDelegate(LabelTextInterface), Form3.SelfRef, Form3.SelfRef.label1,
                                waitScreenThreadStruct.DescriptionText + "...").AsyncWaitHandle.WaitOne(asyncTimeWait);
                            break;
                        }
                }
                // With a percentage line, progressBarValue is copied under its lock and shown with
                // one decimal, so 42.37 becomes 42.4%.
                if (optionalFlag == 1)
                {
                    float progressBarValueTemp;
                    lock (lockProgressBarValue)
                    {
                        progressBarValueTemp = progressBarValue;
                    }
                    Form3.SelfRef.BeginInvoke(new LabelTextDelegate(LabelTextInterface), Form3.SelfRef, Form3.SelfRef.label2,
                        progressBarValueTemp.ToString("F1", CultureInfo.InvariantCulture) + "%").AsyncWaitHandle.WaitOne(asyncTimeWait);
                }
                // The title repeats the labels: the percentage followed by the description when
                // optionalFlag is 1, and the description alone otherwise.
                if (optionalFlag == 1)
                {
                    Form3.SelfRef.BeginInvoke(new FormTitleTextDelegate(FormTitleTextInterface), Form3.SelfRef, Form3.SelfRef.label2.Text +
                        " " + Form3.SelfRef.label1.Text).AsyncWaitHandle.WaitOne(asyncTimeWait);
                }
                else
                {
                    Form3.SelfRef.BeginInvoke(new FormTitleTextDelegate(FormTitleTextInterface), Form3.SelfRef, Form3.SelfRef.label1.Text).
                        AsyncWaitHandle.WaitOne(asyncTimeWait);
                }
                // Wraps after 3, giving the sequence 0, 1, 2, 3, 0, and so on.
                panelCount++;
                if (panelCount == 4)
                {
                    panelCount = 0;
                }
            }
            // Reached from both exit paths, so StopAllThread sees the thread as finished whether
            // it was closed or the program is exiting.
            waitScreenThreadClose.Set();
        }

        /// <summary>
        /// Spinner for Form4. It sets panel1's image and shows panel2, then rotates the image on a
        /// 200 ms clock until cursorWaitScreenThreadExit or Main.allThreadExit is signalled. It
        /// takes no argument and signals no ready event; cursorWaitScreenThreadClose only tracks
        /// whether it is running.
        /// </summary>
        public static void CursorWaitScreenThread()
        {
            cursorWaitScreenThreadClose.Reset();
            ManualResetEvent[] mre = new ManualResetEvent[2];
            mre[0] = Main.allThreadExit;
            mre[1] = cursorWaitScreenThreadExit;
            Form4.SelfRef.BeginInvoke(new PanelImageDelegate(PanelImageInterface), Form4.SelfRef, Form4.SelfRef.panel1, ArchiveViewer.Properties.Resources.wait0).
                    AsyncWaitHandle.WaitOne(asyncTimeWait);
            Form4.SelfRef.BeginInvoke(new PanelVisibleDelegate(PanelVisibleInterface), Form4.SelfRef, Form4.SelfRef.panel2, true).AsyncWaitHandle.WaitOne(asyncTimeWait);
            while (true)
            {
                // Same clock and priority as WaitScreenThread: a program exit at index 0 wins over
                // a close request at index 1.
                int res = ManualResetEvent.WaitAny(mre, TimeSpan.FromMilliseconds(200));
                if (res == 0) //завершение программы
                {
                    break;
                }
                else if (res == 1) //закрытие формы
                {
                    // Only a close request hides panel2; on program exit it is left visible.
                    Form4.SelfRef.BeginInvoke(new PanelVisibleDelegate(PanelVisibleInterface), Form4.SelfRef, Form4.SelfRef.panel2, false).
                        AsyncWaitHandle.WaitOne(asyncTimeWait);
                    break;
                }
                Form4.SelfRef.BeginInvoke(new PanelImageRotateDelegate(PanelImageRotateInterface), Form4.SelfRef, Form4.SelfRef.panel1,
                    RotateFlipType.Rotate90FlipNone).AsyncWaitHandle.WaitOne(asyncTimeWait);
            }
            // Set on both exit paths, marking the spinner as stopped.
            cursorWaitScreenThreadClose.Set();
        }
    }
}
