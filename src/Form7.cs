/*
 * Dialog for adding a user protocol element (index -1) or replacing the one at index, with a live
 * preview of the whole header template. Every change to the type box, name, text or the four
 * number boxes rebuilds a copy of the list holding the edited element and redraws it, with that
 * element outlined. OK parses and bounds-checks the values and writes the element into
 * Main.applicationSettingStruct under Main.lockApplicationSetting. It then saves the settings
 * through FileIO, updates the matching line and the Label/Rectangle counters in Form8, and closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace ArchiveViewer
{
    /// <summary>
    /// Добавление и изменение пользовательского элемента протокола
    /// </summary>
    public class Form7 : Form
    {
        /// <summary>
        /// Used only for the preview. OK writes to
        /// Main.applicationSettingStruct.UserProtocolElementList, and index is applied to both
        /// lists.
        /// </summary>
        private List<Print.UserProtocolElementStruct> uList;
        private int index; // -1 - новый элемент
        /// <summary>
        /// Passed unchanged to Print.UserProtocolElementSetting; the value of
        /// ProtocolTemplate.Visible turns on the positioning grid.
        /// </summary>
        private byte positionHelp;

        private ComboBox comboBox1;
        private TextBox textBoxName;
        private TextBox textBoxText;
        /// <summary>
        /// Order is X, Y, Width, Height; the constructor and GetElement both depend on it.
        /// </summary>
        private TextBox[] numberTextBox;
        private PictureBox pictureBox1;
        private Button button1;
        private Button button2;

        /// <summary>
        /// Добавление элемента
        /// </summary>
        public Form7(List<Print.UserProtocolElementStruct> uList, byte positionHelp) : this(uList, -1, positionHelp)
        {
        }

        /// <summary>
        /// Изменение элемента index
        /// </summary>
        public Form7(List<Print.UserProtocolElementStruct> uList, int index, byte positionHelp)
        {
            InitializeComponent();
            // Fields are set before any control value changes, because setting SelectedIndex or
            // Text raises field_TextChanged, and DrawTemplate then reads uList and index.
            this.uList = uList;
            this.index = index;
            this.positionHelp = positionHelp;
            if (index == -1)
            {
                Text = "Добавление элемента";
                // For a new element the number boxes keep the "0" set in InitializeComponent.
                comboBox1.SelectedIndex = 0;
            }
            else
            {
                Text = "Изменение элемента";
                Print.UserProtocolElementStruct element = uList[index];
                // Any type other than Label maps to item 1, the Rectangle type shown as "TextBox".
                comboBox1.SelectedIndex = element.ElementType == Print.ElementType.Label ? 0 : 1;
                textBoxName.Text = element.ElementName;
                textBoxText.Text = element.Text;
                uint[] numbers = new uint[] { element.X, element.Y, element.Width, element.Height };
                for (int i = 0; i < 4; i++)
                {
                    // Invariant culture keeps the text in the digits-only form that GetElement
                    // parses back.
                    numberTextBox[i].Text = numbers[i].ToString(CultureInfo.InvariantCulture);
                }
            }
            // Draws the initial preview; DrawTemplate disposes any image that the handlers above
            // have already drawn.
            DrawTemplate();
        }

        /// <summary>
        /// Элемент по значениям полей формы
        /// </summary>
        /// <returns>false - числовое поле не разобрано</returns>
        private bool GetElement(out Print.UserProtocolElementStruct element)
        {
            element = new Print.UserProtocolElementStruct();
            element.ElementType = comboBox1.SelectedIndex == 0 ? Print.ElementType.Label : Print.ElementType.Rectangle;
            element.ElementName = textBoxName.Text;
            element.Text = textBoxText.Text;
            uint[] numbers = new uint[4];
            for (int i = 0; i < 4; i++)
            {
                // NumberStyles.None accepts digits only, so "-1", " 5", "1,000", an empty box and
                // values above uint.MaxValue all fail.
                if (!uint.TryParse(numberTextBox[i].Text, NumberStyles.None, CultureInfo.InvariantCulture, out numbers[i]))
                {
                    // element is only partly filled here, and callers ignore it when the result is
                    // false.
                    return false;
                }
            }
            element.X = numbers[0];
            element.Y = numbers[1];
            element.Width = numbers[2];
            element.Height = numbers[3];
            return true;
        }

        /// <summary>
        /// Список элементов с добавленным (изменённым) элементом
        /// </summary>
        private List<Print.UserProtocolElementStruct> NewList(Print.UserProtocolElementStruct element)
        {
            // The copy keeps the preview from altering uList.
            List<Print.UserProtocolElementStruct> newList = new List<Print.UserProtocolElementStruct>(uList);
            if (index == -1)
            {
                newList.Add(element);
            }
            else
            {
                newList[index] = element;
            }
            return newList;
        }

        private void DrawTemplate()
        {
            Print.UserProtocolElementStruct element;
            // If a number does not parse, the unchanged list is drawn. For a new element the
            // outlined index Count - 1 then falls on the last existing element, or is -1 (nothing
            // outlined) when the list is empty.
            List<Print.UserProtocolElementStruct> newList = GetElement(out element) ? NewList(element) : uList;
            Bitmap bitmap;
            Print.UserProtocolElementSetting(newList, index == -1 ? newList.Count - 1 : index, positionHelp, out bitmap);
            // The previous bitmap is disposed before it is replaced so that every keystroke does
            // not leave a GDI bitmap behind.
            if (pictureBox1.Image != null)
            {
                pictureBox1.Image.Dispose();
            }
            pictureBox1.Image = bitmap;
        }

        private void field_TextChanged(object sender, EventArgs e)
        {
            DrawTemplate();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Print.UserProtocolElementStruct element;
            if (!GetElement(out element))
            {
                MessageBox.Show("Введите целые неотрицательные значения X, Y, ширины и высоты", "Внимание", MessageBoxButtons.OK);
                return;
            }
            // Summing in ulong avoids uint wraparound: X = 4294967295 with Width = 2 would wrap to
            // 1 and pass. With a width of 951, X = 900 and Width = 51 passes, and Width = 52 is
            // rejected.
            if ((ulong)element.X + element.Width > Print.TEMPLATE_WIDTH || (ulong)element.Y + element.Height > Print.TEMPLATE_HEIGHT)
            {
                MessageBox.Show("Элемент выходит за границы шаблона (" + Print.TEMPLATE_WIDTH.ToString(CultureInfo.InvariantCulture) + " x " +
                    Print.TEMPLATE_HEIGHT.ToString(CultureInfo.InvariantCulture) + ")", "Внимание", MessageBoxButtons.OK);
                return;
            }
            Main.ApplicationSettingStruct appSetting;
            // For a new element oldType stays equal to the new type. For an edit it takes the
            // stored type so the counters can move from the old type to the new one.
            Print.ElementType oldType = element.ElementType;
            lock (Main.lockApplicationSetting)
            {
                if (index == -1)
                {
                    Main.applicationSettingStruct.UserProtocolElementList.Add(element);
                }
                else
                {
                    oldType = Main.applicationSettingStruct.UserProtocolElementList[index].ElementType;
                    Main.applicationSettingStruct.UserProtocolElementList[index] = element;
                }
                // The settings are read inside the lock and saved outside it.
                appSetting = Main.applicationSettingStruct;
            }
            FileIO.WriteApplicationSettingFunc(appSetting);

            // Rectangle elements are listed as "TextBox", matching the combo box text; the numbers
            // are right-aligned in five characters.
            string line = string.Format(element.ElementType == Print.ElementType.Label ? "Label  |{0,5}|{1,5}|{2,5}|{3,5}|{4}" :
                "TextBox|{0,5}|{1,5}|{2,5}|{3,5}|{4}", element.X, element.Y, element.Width, element.Height, element.ElementName);
            if (index == -1)
            {
                // The rows of Form8's list box run parallel to the settings list, so Add keeps the
                // row index equal to the element index.
                Form8.SelfRef.listBox1.Items.Add(line);
                Form8.SelfRef.listBox1.TopIndex = Form8.SelfRef.listBox1.Items.Count - 1;
            }
            else
            {
                Form8.SelfRef.listBox1.Items[index] = line;
            }
            // An edit first takes one from the old type's counter and then adds one to the new
            // type's, so an unchanged type nets zero.
            if (index != -1)
            {
                CountElement(oldType, -1);
            }
            CountElement(element.ElementType, 1);
            Close();
        }

        /// <summary>
        /// Изменение счётчиков элементов Form8
        /// </summary>
        private static void CountElement(Print.ElementType elementType, int change)
        {
            if (elementType == Print.ElementType.Label)
            {
                Form8.SelfRef.labelCount += change;
            }
            else
            {
                Form8.SelfRef.rectangleCount += change;
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            Label[] labels = new Label[7];
            string[] captions = new string[] { "Тип:", "Имя:", "Текст:", "X:", "Y:", "Ширина:", "Высота:" };
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i] = new Label();
                labels[i].Text = captions[i];
                labels[i].SetBounds(6, 9 + 28 * i, 70, 18);
            }
            comboBox1 = new ComboBox();
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.Items.AddRange(new object[] { "Label", "TextBox" });
            comboBox1.SetBounds(80, 6, 150, 21);
            comboBox1.SelectedIndexChanged += field_TextChanged;
            textBoxName = new TextBox();
            textBoxName.SetBounds(80, 34, 300, 20);
            textBoxName.TextChanged += field_TextChanged;
            textBoxText = new TextBox();
            textBoxText.SetBounds(80, 62, 300, 20);
            textBoxText.TextChanged += field_TextChanged;
            numberTextBox = new TextBox[4];
            for (int i = 0; i < 4; i++)
            {
                numberTextBox[i] = new TextBox();
                numberTextBox[i].Text = "0";
                numberTextBox[i].SetBounds(80, 90 + 28 * i, 80, 20);
                numberTextBox[i].TextChanged += field_TextChanged;
            }
            pictureBox1 = new PictureBox();
            pictureBox1.BorderStyle = BorderStyle.FixedSingle;
            pictureBox1.SetBounds(6, 206, Print.TEMPLATE_WIDTH + 2, Print.TEMPLATE_HEIGHT + 2);
            button1 = new Button();
            button1.Text = "OK";
            button1.SetBounds(776, 276, 90, 28);
            button1.Click += button1_Click;
            button2 = new Button();
            button2.Text = "Отмена";
            button2.SetBounds(870, 276, 90, 28);
            button2.Click += button2_Click;
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(Print.TEMPLATE_WIDTH + 14, 310);
            Controls.AddRange(labels);
            Controls.AddRange(numberTextBox);
            Controls.AddRange(new Control[] { comboBox1, textBoxName, textBoxText, pictureBox1, button1, button2 });
            AcceptButton = button1;
            CancelButton = button2;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
        }
    }
}
