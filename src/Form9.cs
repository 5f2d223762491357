/*
 * Dialog for editing the texts of the user protocol's Rectangle elements. The constructor adds a
 * caption and text box per Rectangle element of the given list and remembers each element's list
 * index. OK writes the edited texts back into the entries at those indices of
 * Main.applicationSettingStruct.UserProtocolElementList under its lock, saves settings and closes.
 * Cancel closes without changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ArchiveViewer
{
    /// <summary>
    /// Заполнение текста полей (Rectangle) пользовательских элементов протокола
    /// </summary>
    public class Form9 : Form
    {
        /// <summary>
        /// Parallel to fieldTextBox: entry i is the list index of the element edited in text box i.
        /// For example, if only the second and third elements are Rectangles, it holds 1 and 2.
        /// </summary>
        private List<int> fieldIndex = new List<int>(); // индексы полей в списке элементов
        private List<TextBox> fieldTextBox = new List<TextBox>();
        private Panel panel1;
        private Button button1;
        private Button button2;

        public Form9(List<Print.UserProtocolElementStruct> uList)
        {
            InitializeComponent();
            int top = 6;
            for (int i = 0; i < uList.Count; i++)
            {
                if (uList[i].ElementType != Print.ElementType.Rectangle)
                {
                    continue;
                }
                Label label = new Label();
                label.Text = uList[i].ElementName;
                label.SetBounds(6, top, 380, 16);
                TextBox textBox = new TextBox();
                textBox.Text = uList[i].Text;
                textBox.SetBounds(6, top + 18, 380, 20);
                panel1.Controls.Add(label);
                panel1.Controls.Add(textBox);
                fieldIndex.Add(i);
                fieldTextBox.Add(textBox);
                // Each field takes 46 px: a 16 px caption, then a 20 px box 18 px lower. Fields
                // therefore start at 6, 52, 98 and so on.
                top += 46;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Main.ApplicationSettingStruct appSetting;
            lock (Main.lockApplicationSetting)
            {
                // The indices come from the list given to the constructor. They address the right
                // settings entries only if that list has the same order as
                // UserProtocolElementList.
                for (int i = 0; i < fieldIndex.Count; i++)
                {
                    Print.UserProtocolElementStruct element = Main.applicationSettingStruct.UserProtocolElementList[fieldIndex[i]];
                    element.Text = fieldTextBox[i].Text;
                    Main.applicationSettingStruct.UserProtocolElementList[fieldIndex[i]] = element;
                }
                appSetting = Main.applicationSettingStruct;
            }
            FileIO.WriteApplicationSettingFunc(appSetting);
            Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void Form9_LocationChanged(object sender, EventArgs e)
        {
            // Unlike the other forms, this handler saves the position only while
            // userElementsFormInitialization is not signalled.
            if (!Interface.userElementsFormInitialization.WaitOne(TimeSpan.Zero))
            {
                Main.ApplicationSettingStruct appSetting;
                lock (Main.lockApplicationSetting)
                {
                    Main.applicationSettingStruct.UserElementsFormLocationX = Location.X;
                    Main.applicationSettingStruct.UserElementsFormLocationY = Location.Y;
                    appSetting = Main.applicationSettingStruct;
                }
                FileIO.WriteApplicationSettingFunc(appSetting);
            }
        }

        /// <summary>
        /// The panel scrolls once fields pass 300 px. Six fields end at 274 px, and a seventh ends
        /// at 320.
        /// </summary>
        private void InitializeComponent()
        {
            panel1 = new Panel();
            panel1.AutoScroll = true;
            panel1.SetBounds(0, 0, 410, 300);
            button1 = new Button();
            button1.Text = "OK";
            button1.SetBounds(216, 306, 90, 28);
            button1.Click += button1_Click;
            button2 = new Button();
            button2.Text = "Отмена";
            button2.SetBounds(312, 306, 90, 28);
            button2.Click += button2_Click;
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(410, 340);
            Controls.AddRange(new Control[] { panel1, button1, button2 });
            AcceptButton = button1;
            CancelButton = button2;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Text = "Заполнение полей протокола";
            LocationChanged += Form9_LocationChanged;
        }
    }
}
