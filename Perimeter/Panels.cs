/*
 * Dialog that shows fence parameters in drop-down lists, radio buttons and check boxes, and hands
 * the user's choice back through public fields. The constructor loads the caller's current values
 * into the controls, then syncs the enabled state of the extra-guard (ДО) controls. The draw
 * button requires each needed list to show one of its own items, copies every control state into
 * the public fields and closes the form. The finish button only puts "Завершить" into panelsWidth
 * and closes. The constructor sets no field, so the caller reads values that stay null or 0 until
 * one of the buttons has run.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Perimeter
{
    // Окно параметров ограждения: mode 0 - новый забор (PRMTR), mode 1 - выбранные участки (EDCO)
    public class Panels : Form
    {
        /// <summary>
        /// Output fields, read by the caller after the form closes; only button1_Click writes them
        /// all, and button2_Click writes just panelsWidth.
        /// </summary>
        public string baseScale;
        public string panelsWidth;
        public string panelsHeight;
        public string pillarSection;
        public string wallThickness;
        public string pillarFasteningType;
        public string concreteDepth;
        public string guardDiametr;
        public string panelsHeightAE;
        public string fittingsDiametr;
        /// <summary>
        /// Coating choice coded 1, 2, 3 for radioButton4, 5, 6 (Цинк, Полимер, Цинк + полимер).
        /// </summary>
        public int rbChecked;
        /// <summary>
        /// СББ/ПББ choice coded 1, 2, 3 for radioButton1, 2, 3 (СББ, ПББ, Нет).
        /// </summary>
        public int rb1Checked;
        /// <summary>
        /// doChecked and do1Checked are 1 when checkBox1 or checkBox2 is ticked and 0 otherwise.
        /// </summary>
        public int doChecked;
        public int do1Checked;

        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private GroupBox groupBox3;
        private GroupBox groupBox4;
        private GroupBox groupBox5;
        private GroupBox groupBox6;
        private ComboBox comboBox1;
        private ComboBox comboBox2;
        private ComboBox comboBox3;
        private ComboBox comboBox4;
        private ComboBox comboBox5;
        private ComboBox comboBox6;
        private ComboBox comboBox7;
        private ComboBox comboBox8;
        private ComboBox comboBox9;
        private ComboBox comboBox10;
        private RadioButton radioButton1;
        private RadioButton radioButton2;
        private RadioButton radioButton3;
        private RadioButton radioButton4;
        private RadioButton radioButton5;
        private RadioButton radioButton6;
        private CheckBox checkBox1;
        private CheckBox checkBox2;
        private Button button1;
        private Button button2;

        public Panels(string panelsWidth, string panelsHeight, string pillarSection, string wallThickness, string pillarFasteningType,
            string concreteDepth, string guardDiametr, string panelsHeightAE, string fittingsDiametr, string baseScale,
            int rbChecked, int rb1Checked, int doChecked, int do1Checked, int mode)
        {
            InitializeComponent();
            comboBox1.Text = panelsWidth;
            comboBox2.Text = panelsHeight;
            comboBox3.Text = pillarSection;
            comboBox4.Text = wallThickness;
            comboBox5.Text = pillarFasteningType;
            comboBox6.Text = concreteDepth;
            comboBox7.Text = guardDiametr;
            comboBox8.Text = panelsHeightAE;
            comboBox9.Text = fittingsDiametr;
            comboBox10.Text = baseScale;
            // A code outside 1..3 leaves all three buttons of the group unchecked; button1_Click
            // then saves 3 for it, so 0 comes back as "Нет".
            radioButton1.Checked = rb1Checked == 1;
            radioButton2.Checked = rb1Checked == 2;
            radioButton3.Checked = rb1Checked == 3;
            radioButton4.Checked = rbChecked == 1;
            radioButton5.Checked = rbChecked == 2;
            radioButton6.Checked = rbChecked == 3;
            checkBox1.Checked = doChecked == 1;
            checkBox2.Checked = do1Checked == 1;
            // Called by hand because setting Checked to false when it is already false raises no
            // CheckedChanged, which would leave the ДО lists enabled with the box unticked.
            checkBox1_CheckedChanged(this, EventArgs.Empty);
            // В режиме редактирования масштаб забора не меняется
            if (mode == 1) comboBox10.Enabled = false;
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            // Disabling keeps each list's text, so button1_Click still copies comboBox7–9 back
            // even when ДО is off.
            comboBox7.Enabled = checkBox1.Checked;
            comboBox8.Enabled = checkBox1.Checked;
            comboBox9.Enabled = checkBox1.Checked;
            checkBox2.Enabled = checkBox1.Checked;
        }

        private void comboBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Swallows every character key, Backspace included, so a value can be set only by
            // choosing from the list.
            e.Handled = true;
            MessageBox.Show("Выбор значений доступен только из списка!", "Ошибка!", MessageBoxButtons.OK);
        }

        // Проверка выбора значений из списка
        private bool Chosen(ComboBox comboBox, string what)
        {
            // The item must match the text exactly; a caller value such as "2200" for the width
            // stays in the box but fails here until a listed value is picked.
            if (comboBox.Items.Contains(comboBox.Text)) return true;
            MessageBox.Show("Не выбрано значение: " + what + "!", "Ошибка!", MessageBoxButtons.OK);
            return false;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The || chain stops at the first unchosen list, so the user sees only one message per
            // click and nothing is saved.
            if (!Chosen(comboBox1, "Ширина панели") || !Chosen(comboBox2, "Высота панели") || !Chosen(comboBox3, "Сечение столба")
                || !Chosen(comboBox4, "Толщина стенки столба") || !Chosen(comboBox5, "Крепление столба") || !Chosen(comboBox6, "Глубина бетонирования")
                || !Chosen(comboBox10, "Масштаб"))
                return;
            // The ДО lists are checked only when ДО is ticked, because unticked they are disabled
            // and may hold any text.
            if (checkBox1.Checked && (!Chosen(comboBox7, "Диаметр ограждения ДО") || !Chosen(comboBox8, "Высота панели ДО") || !Chosen(comboBox9, "Диаметр арматуры ДО")))
                return;

            this.panelsWidth = comboBox1.Text;
            this.panelsHeight = comboBox2.Text;
            this.pillarSection = comboBox3.Text;
            this.wallThickness = comboBox4.Text;
            this.pillarFasteningType = comboBox5.Text;
            this.concreteDepth = comboBox6.Text;
            this.guardDiametr = comboBox7.Text;
            this.panelsHeightAE = comboBox8.Text;
            this.fittingsDiametr = comboBox9.Text;
            this.baseScale = comboBox10.Text;
            // Falls through to 3 when neither of the first two buttons is checked.
            this.rb1Checked = radioButton1.Checked ? 1 : radioButton2.Checked ? 2 : 3;
            this.rbChecked = radioButton4.Checked ? 1 : radioButton5.Checked ? 2 : 3;
            this.doChecked = checkBox1.Checked ? 1 : 0;
            this.do1Checked = checkBox2.Checked ? 1 : 0;
            this.Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // A sentinel that no width in comboBox1 can equal; the other fields keep whatever they
            // held.
            this.panelsWidth = "Завершить";
            this.Close();
        }

        /// <summary>
        /// The location is relative to the group box that later receives the control, which is why
        /// several lists share coordinates such as (6, 25).
        /// </summary>
        private ComboBox NewComboBox(string name, int x, int y, params object[] items)
        {
            ComboBox comboBox = new ComboBox();
            comboBox.Name = name;
            comboBox.Location = new Point(x, y);
            comboBox.Size = new Size(160, 24);
            comboBox.Items.AddRange(items);
            comboBox.KeyPress += comboBox_KeyPress;
            return comboBox;
        }

        private RadioButton NewRadioButton(string name, string text, int x, int y)
        {
            RadioButton radioButton = new RadioButton();
            radioButton.Name = name;
            radioButton.Text = text;
            radioButton.AutoSize = true;
            radioButton.Location = new Point(x, y);
            return radioButton;
        }

        private GroupBox NewGroupBox(string name, string text, int x, int y, int width, int height, params Control[] controls)
        {
            GroupBox groupBox = new GroupBox();
            groupBox.Name = name;
            groupBox.Text = text;
            groupBox.Location = new Point(x, y);
            groupBox.Size = new Size(width, height);
            groupBox.Controls.AddRange(controls);
            return groupBox;
        }

        /// <summary>
        /// Every button sits on the same row, y = 480, below the last group box (411 + 60).
        /// </summary>
        private Button NewButton(string name, string text, int x, EventHandler click)
        {
            Button button = new Button();
            button.Name = name;
            button.Text = text;
            button.Location = new Point(x, 480);
            button.Size = new Size(95, 32);
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Builds controls in code; checkBox1's handler is attached here, before the constructor
        /// sets Checked, so a true value runs it once and the explicit call in the constructor
        /// covers false.
        /// </summary>
        private void InitializeComponent()
        {
            comboBox1 = NewComboBox("comboBox1", 6, 25, "2000", "2500", "3000");
            comboBox2 = NewComboBox("comboBox2", 183, 25, "1030", "1230", "1530", "1730", "2030", "2430");
            comboBox3 = NewComboBox("comboBox3", 6, 25, "60x60", "80x80", "100x100");
            comboBox4 = NewComboBox("comboBox4", 183, 25, "1.5", "2", "3");
            comboBox5 = NewComboBox("comboBox5", 6, 55, "Под бетонирование", "Фланец");
            comboBox6 = NewComboBox("comboBox6", 183, 55, "500", "800", "1000", "1200");
            comboBox7 = NewComboBox("comboBox7", 6, 55, "500", "600", "900");
            comboBox8 = NewComboBox("comboBox8", 183, 55, "500", "1000", "1500");
            comboBox9 = NewComboBox("comboBox9", 6, 85, "8", "10", "12");
            comboBox10 = NewComboBox("comboBox10", 6, 25, "1:1", "1:100", "1:500", "1:1000");
            radioButton1 = NewRadioButton("radioButton1", "СББ", 6, 25);
            radioButton2 = NewRadioButton("radioButton2", "ПББ", 6, 50);
            radioButton3 = NewRadioButton("radioButton3", "Нет", 6, 75);
            radioButton4 = NewRadioButton("radioButton4", "Цинк", 6, 25);
            radioButton5 = NewRadioButton("radioButton5", "Полимер", 6, 50);
            radioButton6 = NewRadioButton("radioButton6", "Цинк + полимер", 6, 75);
            checkBox1 = new CheckBox();
            checkBox1.Name = "checkBox1";
            checkBox1.Text = "ДО";
            checkBox1.Location = new Point(6, 25);
            checkBox1.CheckedChanged += checkBox1_CheckedChanged;
            checkBox2 = new CheckBox();
            checkBox2.Name = "checkBox2";
            checkBox2.Text = "ДО с СББ / ПББ";
            checkBox2.AutoSize = true;
            checkBox2.Location = new Point(183, 25);

            groupBox1 = NewGroupBox("groupBox1", "Панели (ширина, высота)", 12, 12, 349, 60, comboBox1, comboBox2);
            groupBox2 = NewGroupBox("groupBox2", "Столбы (сечение, стенка, крепление, бетонирование)", 12, 78, 349, 90, comboBox3, comboBox4, comboBox5, comboBox6);
            groupBox3 = NewGroupBox("groupBox3", "СББ / ПББ", 12, 174, 166, 105, radioButton1, radioButton2, radioButton3);
            groupBox6 = NewGroupBox("groupBox6", "Покрытие", 195, 174, 166, 105, radioButton4, radioButton5, radioButton6);
            groupBox4 = NewGroupBox("groupBox4", "Дополнительное ограждение", 12, 285, 349, 120, checkBox1, checkBox2, comboBox7, comboBox8, comboBox9);
            groupBox5 = NewGroupBox("groupBox5", "Масштаб", 12, 411, 349, 60, comboBox10);

            button1 = NewButton("button1", "Отрисовать", 80, button1_Click);
            button2 = NewButton("button2", "Завершить", 195, button2_Click);

            ClientSize = new Size(374, 524);
            Controls.AddRange(new Control[] { groupBox1, groupBox2, groupBox3, groupBox6, groupBox4, groupBox5, button1, button2 });
            Name = "Panels";
            Text = "Параметры ограждения";
        }
    }
}
