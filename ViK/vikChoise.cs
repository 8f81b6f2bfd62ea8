/*
 * Collects the parameters of a gate or wicket in a Windows Forms dialog and leaves them in public
 * fields, to be read after the form closes. The three type radio buttons drive the rest of the
 * form. Their CheckedChanged handlers enable or disable the attachment, drive and lock choices,
 * and they refill the height and width lists with the sizes allowed for that type. The draw button
 * checks the groups in a fixed order, shows a message box at the first group without a choice, and
 * closes the form only when every check passes. The finish button closes the form with a marker
 * string in vikHeight instead, and the help button opens a help file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ViK
{
    /// <summary>
    /// Each int result field stays 0 until the draw button stores the number of the chosen radio
    /// button in it, for example 3 in vikChecked for radioButton3. The string result fields stay
    /// null until a valid height, width or diameter has been read.
    /// </summary>
    public class vikChoise : Form
    {
        /// <summary>
        /// Holds comboBox2's text exactly as shown, for example "6000". It is not parsed or
        /// range-checked here.
        /// </summary>
        public string vikWidth;
        /// <summary>
        /// Holds comboBox1's text, or the finish marker that button2_Click writes, so it is not
        /// always a number.
        /// </summary>
        public string vikHeight;
        /// <summary>
        /// Written only when checkBox1 is checked at the time of the draw click. Empty combo text
        /// is stored as "0".
        /// </summary>
        public string pbbDiameter;
        private GroupBox groupBox1;
        private RadioButton radioButton3;
        private RadioButton radioButton2;
        private RadioButton radioButton1;
        private GroupBox groupBox2;
        private RadioButton radioButton5;
        private RadioButton radioButton4;
        private GroupBox groupBox3;
        private RadioButton radioButton6;
        private RadioButton radioButton7;
        private GroupBox groupBox4;
        private RadioButton radioButton8;
        private RadioButton radioButton9;
        private GroupBox groupBox5;
        private RadioButton radioButton10;
        private RadioButton radioButton11;
        private ComboBox comboBox1;
        private ComboBox comboBox2;
        private GroupBox groupBox6;
        private GroupBox groupBox7;
        private ComboBox comboBox3;
        private CheckBox checkBox1;
        private TableLayoutPanel tableLayoutPanel1;
        private Button button3;
        private Button button2;
        private Button button1;
        private Label label2;
        private Label label1;
        private Label label3;

        /// <summary>
        /// Set by the draw button to 1, 2 or 3, matching radioButton1..radioButton3.
        /// </summary>
        public int vikChecked = 0;
        public int fillChecked = 0;
        /// <summary>
        /// Set to 6 or 7. It is always 6 for the sliding type, because radioButton3's handler
        /// forces radioButton6 and locks the group.
        /// </summary>
        public int attachChecked = 0;
        /// <summary>
        /// lockChecked (10 or 11) and driveChecked (8 or 9) share one else-if chain, so a single
        /// draw click sets at most one of them.
        /// </summary>
        public int lockChecked = 0;
        public int driveChecked = 0;

        /// <summary>
        /// This container is never assigned in this class, so Dispose skips it while it stays null.
        /// </summary>
        private IContainer components = null;

        public vikChoise()
        {
            // Must run first, because it creates every control and wires the handlers that the
            // assignments below trigger.
            InitializeComponent();
            // Checking radioButton1 fires its handler. The handler clears radioButton6/7, enables
            // the lock buttons, disables the drive buttons and loads the wicket size lists. That
            // is why this line comes before radioButton7 is checked: in the other order the
            // handler would clear radioButton7 again.
            radioButton1.Checked = true;
            radioButton5.Checked = true;
            radioButton7.Checked = true;
            // radioButton8 ends up checked but disabled. The draw button tests Enabled for it, so
            // with the wicket defaults it falls through to radioButton11 and stores lockChecked =
            // 11, leaving driveChecked at 0.
            radioButton8.Checked = true;
            radioButton11.Checked = true;

            // Both defaults are items of the wicket lists just loaded: "2000" is a height and
            // "1000" is a width. They replace the placeholder texts, so drawing succeeds without
            // opening the lists.
            comboBox1.Text = "2000";
            comboBox2.Text = "1000";
            
            // The drive choices unlock only when a gate type is chosen, and comboBox3 unlocks only
            // while checkBox1 is checked.
            radioButton8.Enabled = false;
            radioButton9.Enabled = false;
            comboBox3.Enabled = false;
            
        }

        /// <summary>
        /// The labels start with no text. A caption appears above each combo once a list item has
        /// been picked, which replaces the placeholder inside the box.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            label1.Text = "Высота Проема:";
        }

        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            label2.Text = "Ширина Проема:";
        }

        private void comboBox3_SelectedIndexChanged(object sender, EventArgs e)
        {
            label3.Text = "Диаметр ограждения:";
        }

        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            // For a wicket, the drive group is disabled and the lock group is enabled. Heights run
            // from 1300 to 2500 in steps of 100, and widths offer 1000, 1200 and 1500.
            if (radioButton1.Checked)
            {
                // Unchecking both attachment buttons on every type change forces a fresh pick.
                // Until then the draw button stops with the attachment message.
                radioButton6.Checked = false;
                radioButton7.Checked = false;
                radioButton6.Enabled = true;
                radioButton7.Enabled = true;
                radioButton8.Enabled = false;
                radioButton9.Enabled = false;
                radioButton10.Enabled = true;
                radioButton11.Enabled = true;

                comboBox1.Items.Clear();
                comboBox1.Items.Add("1300");
                comboBox1.Items.Add("1400");
                comboBox1.Items.Add("1500");
                comboBox1.Items.Add("1600");
                comboBox1.Items.Add("1700");
                comboBox1.Items.Add("1800");
                comboBox1.Items.Add("1900");
                comboBox1.Items.Add("2000");
                comboBox1.Items.Add("2100");
                comboBox1.Items.Add("2200");
                comboBox1.Items.Add("2300");
                comboBox1.Items.Add("2400");
                comboBox1.Items.Add("2500");

                comboBox2.Items.Clear();
                comboBox2.Items.Add("1000");
                comboBox2.Items.Add("1200");
                comboBox2.Items.Add("1500");
            }
            else
            {
                // When the type leaves wicket, the lock buttons are disabled and unchecked, so the
                // draw chain cannot pick up a lock chosen earlier.
                radioButton10.Enabled = false;
                radioButton11.Enabled = false;
                radioButton10.Checked = false;
                radioButton11.Checked = false;
            }
        }

        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            // For a swing gate, attachment and drive are both offered and the lock is disabled.
            // Heights run from 1100 to 3000, widths from 3000 to 9500 in steps of 500, and the
            // width is preset to 6000, which is in the list.
            if (radioButton2.Checked)
            {
                radioButton6.Checked = false;
                radioButton7.Checked = false;
                radioButton6.Enabled = true;
                radioButton7.Enabled = true;
                radioButton8.Enabled = true;
                radioButton9.Enabled = true;
                radioButton10.Enabled = false;
                radioButton11.Enabled = false;

                comboBox1.Items.Clear();
                comboBox1.Items.Add("1100");
                comboBox1.Items.Add("1200");
                comboBox1.Items.Add("1300");
                comboBox1.Items.Add("1400");
                comboBox1.Items.Add("1500");
                comboBox1.Items.Add("1600");
                comboBox1.Items.Add("1700");
                comboBox1.Items.Add("1800");
                comboBox1.Items.Add("1900");
                comboBox1.Items.Add("2000");
                comboBox1.Items.Add("2100");
                comboBox1.Items.Add("2200");
                comboBox1.Items.Add("2300");
                comboBox1.Items.Add("2400");
                comboBox1.Items.Add("2500");
                comboBox1.Items.Add("2600");
                comboBox1.Items.Add("2700");
                comboBox1.Items.Add("2800");
                comboBox1.Items.Add("2900");
                comboBox1.Items.Add("3000");

                comboBox2.Items.Clear();
                comboBox2.Items.Add("3000");
                comboBox2.Items.Add("3500");
                comboBox2.Items.Add("4000");
                comboBox2.Items.Add("4500");
                comboBox2.Items.Add("5000");
                comboBox2.Items.Add("5500");
                comboBox2.Items.Add("6000");
                comboBox2.Items.Add("6500");
                comboBox2.Items.Add("7000");
                comboBox2.Items.Add("7500");
                comboBox2.Items.Add("8000");
                comboBox2.Items.Add("8500");
                comboBox2.Items.Add("9000");
                comboBox2.Items.Add("9500");

                comboBox2.Text = "6000";
            }
            else
            {
                // When the type leaves swing gate, the drive buttons are disabled and unchecked,
                // so a later type cannot carry a drive choice over.
                radioButton8.Enabled = false;
                radioButton9.Enabled = false;
                radioButton8.Checked = false;
                radioButton9.Checked = false;
            }
        }

        private void radioButton3_CheckedChanged(object sender, EventArgs e)
        {
            // For a sliding gate, attachment is fixed to radioButton6 and the whole group is
            // disabled. Heights run from 1500 to 2900, and widths run from 3000 up to 10000.
            if (radioButton3.Checked)
            {
                radioButton6.Checked = true;
                radioButton7.Checked = false;
                radioButton6.Enabled = false;
                radioButton7.Enabled = false;
                radioButton8.Enabled = true;
                radioButton9.Enabled = true;
                radioButton10.Enabled = false;
                radioButton11.Enabled = false;

                comboBox1.Items.Clear();
                comboBox1.Items.Add("1500");
                comboBox1.Items.Add("1600");
                comboBox1.Items.Add("1700");
                comboBox1.Items.Add("1800");
                comboBox1.Items.Add("1900");
                comboBox1.Items.Add("2000");
                comboBox1.Items.Add("2100");
                comboBox1.Items.Add("2200");
                comboBox1.Items.Add("2300");
                comboBox1.Items.Add("2400");
                comboBox1.Items.Add("2500");
                comboBox1.Items.Add("2600");
                comboBox1.Items.Add("2700");
                comboBox1.Items.Add("2800");
                comboBox1.Items.Add("2900");

                comboBox2.Items.Clear();
                comboBox2.Items.Add("3000");
                comboBox2.Items.Add("3500");
                comboBox2.Items.Add("4000");
                comboBox2.Items.Add("4500");
                comboBox2.Items.Add("5000");
                comboBox2.Items.Add("5500");
                comboBox2.Items.Add("6000");
                comboBox2.Items.Add("6500");
                comboBox2.Items.Add("7000");
                comboBox2.Items.Add("7500");
                comboBox2.Items.Add("8000");
                comboBox2.Items.Add("8500");
                comboBox2.Items.Add("9000");
                comboBox2.Items.Add("9500");
                comboBox2.Items.Add("10000");

                comboBox2.Text = "6000";
            }
            else
            {
                // Same clearing of the drive choices as for the swing gate, done when the sliding
                // type is left.
                radioButton8.Enabled = false;
                radioButton9.Enabled = false;
                radioButton8.Checked = false;
                radioButton9.Checked = false;
            }
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            // The diameter list can be used only while the checkbox is ticked. The draw button
            // reads it only in that case too.
            if (checkBox1.Checked)
            {
                comboBox3.Enabled = true;
            }
            else
            {
                comboBox3.Enabled = false;
            }
        }

        /// <summary>
        /// Checks run in the order type, fill, attachment, lock or drive, height, width, then
        /// optional diameter. A failing step shows its message and leaves the form open, while the
        /// fields set by earlier steps keep their new values. For example, with the height
        /// placeholder still shown, vikChecked and fillChecked are already stored, but vikWidth is
        /// not.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            //=====================================================================
            //Проверка на тип ВиК

            if (radioButton1.Checked == false && radioButton2.Checked == false && radioButton3.Checked == false)
            {
                MessageBox.Show("Не выбран Тип ВиК!", "Ошибка!", MessageBoxButtons.OK);
            }
            else
            {
                // The stored code is the number in the radio button's name.
                if (radioButton1.Checked)
                {
                    this.vikChecked = 1;
                }
                else
                {
                    if (radioButton2.Checked)
                    {
                        this.vikChecked = 2;
                    }
                    else
                    {
                        if (radioButton3.Checked)
                        {
                            this.vikChecked = 3;
                        }
                    }
                }
                //**********************************************************************

                //=====================================================================
                //Проверка на тип Заполнения

                if (radioButton4.Checked == false && radioButton5.Checked == false)
                {
                    MessageBox.Show("Не выбран Тип Заполнения!", "Ошибка!", MessageBoxButtons.OK);
                }
                else
                {
                    if (radioButton4.Checked)
                    {
                        this.fillChecked = 4;
                    }
                    else
                    {
                        if (radioButton5.Checked)
                        {
                            this.fillChecked = 5;
                        }
                    }
                    //**********************************************************************

                    //=====================================================================
                    //Проверка на тип Крепления

                    if (radioButton6.Checked == false && radioButton7.Checked == false)
                    {
                        MessageBox.Show("Не выбран Тип Крепления Столба!", "Ошибка!", MessageBoxButtons.OK);
                    }
                    else
                    {
                        if (radioButton6.Checked)
                        {
                            this.attachChecked = 6;
                        }
                        else
                        {
                            if (radioButton7.Checked)
                            {
                                this.attachChecked = 7;
                            }
                        }
                        //**********************************************************************

                        //=====================================================================
                        //Проверка на тип Замка и Привода

                        if (radioButton8.Checked == false && radioButton9.Checked == false && radioButton10.Checked == false && radioButton11.Checked == false)
                        {
                            MessageBox.Show("Не выбран Тип Замка или Привода!", "Ошибка!", MessageBoxButtons.OK);
                        }
                        else
                        {
                            // The Enabled test matters because the constructor checks radioButton8
                            // while it is disabled. Without the test, a wicket would report manual
                            // drive 8 instead of reaching the lock choice.
                            if (radioButton8.Checked && radioButton8.Enabled)
                            {
                                this.driveChecked = 8;
                            }
                            else
                            {
                                if (radioButton9.Checked)
                                {
                                    this.driveChecked = 9;
                                }
                                else
                                {
                                    // The lock is reached only when no drive button qualified, so
                                    // for a gate with a drive chosen, lockChecked keeps its
                                    // earlier value.
                                    if (radioButton10.Checked)
                                    {
                                        this.lockChecked = 10;
                                    }
                                    else
                                    {
                                        if (radioButton11.Checked)
                                        {
                                            this.lockChecked = 11;
                                        }
                                    }
                                }
                            }
                            //**********************************************************************

                            //=====================================================================
                            //Проверка на размер ВиК

                            if (comboBox1.Text == "Высота Проема")
                            {
                                MessageBox.Show("Не выбрана Высота Проема!", "Ошибка!", MessageBoxButtons.OK);
                            }
                            else
                            {
                                // The height counts as missing only while the combo still shows
                                // the placeholder set in InitializeComponent or restored by
                                // comboBox1_KeyPress. Any other text is stored as it is.
                                this.vikHeight = comboBox1.Text;
                                if (comboBox2.Text == "Ширина Проема")
                                {
                                    MessageBox.Show("Не выбрана Ширина Проема!", "Ошибка!", MessageBoxButtons.OK);
                                }
                                else
                                {
                                    this.vikWidth = comboBox2.Text;
                                    //**********************************************************************
                                    //=====================================================================
                                    //Проверка на тип Дополнительного Оборудования

                                    if (checkBox1.Checked == true)
                                    {
                                        // The placeholder compared here is the one comboBox3 gets
                                        // in InitializeComponent and comboBox3_KeyPress. It is
                                        // tested only when checkBox1 is ticked.
                                        if (comboBox3.Text == "Диаметр Ограждения")
                                        {
                                            MessageBox.Show("Не выбрана Диаметр Ограждения!", "Ошибка!", MessageBoxButtons.OK);
                                            // The return is needed because Close follows this
                                            // block. The other failures avoid Close through
                                            // nesting instead.
                                            return;
                                        }
                                        this.pbbDiameter = comboBox3.Text;

                                        // When the combo text is empty it is stored as "0", so
                                        // pbbDiameter is never empty when set. It is still null if
                                        // the box was unticked.
                                        if (this.pbbDiameter == "") this.pbbDiameter = "0";
                                    }
                                    //**********************************************************************
                                    this.Close();
                                }
                            }
                        }
                    }
                }
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // vikHeight gets the same text as this button's caption rather than a size, so it can
            // be told apart from a real height.
            this.vikHeight = "Завершить";
            this.Close();
        }

        private void comboBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Marking the key handled throws the typed character away. The text is then reset to
            // the placeholder, so typing "2" leaves the placeholder shown, and drawing reports a
            // missing height until a list item is chosen.
            e.Handled = true;
            this.comboBox1.Text = "Высота Проема";
            MessageBox.Show("Выбор значений доступен только из списка!", "Ошибка!", MessageBoxButtons.OK);
        }

        private void comboBox2_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Same as for the height: typing restores the width placeholder and draws a message,
            // so the width can only come from the list.
            e.Handled = true;
            this.comboBox2.Text = "Ширина Проема";
            MessageBox.Show("Выбор значений доступен только из списка!", "Ошибка!", MessageBoxButtons.OK);
        }

        private void comboBox3_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Same as for the height, for the diameter placeholder that the draw button checks
            // when checkBox1 is ticked.
            e.Handled = true;
            this.comboBox3.Text = "Диаметр Ограждения";
            MessageBox.Show("Выбор значений доступен только из списка!", "Ошибка!", MessageBoxButtons.OK);
        }

        private void button3_Click(object sender, EventArgs e)
        {
            // The help file is given by a relative name, so it is looked up relative to the
            // process's current directory.
            System.Diagnostics.Process.Start("MiteDorHelp.chm");
        }

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit dispose, not on finalization.
            // Base cleanup always runs afterwards.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, puts each pair or triple of radio buttons in its own group box so
        /// that their checks exclude each other, and wires the event handlers. The initial height
        /// items and the placeholder texts set here are replaced by the constructor through
        /// radioButton1's handler.
        /// </summary>
        private void InitializeComponent()
        {
            groupBox1 = new GroupBox();
            radioButton3 = new RadioButton();
            radioButton2 = new RadioButton();
            radioButton1 = new RadioButton();
            groupBox2 = new GroupBox();
            radioButton5 = new RadioButton();
            radioButton4 = new RadioButton();
            groupBox3 = new GroupBox();
            radioButton6 = new RadioButton();
            radioButton7 = new RadioButton();
            groupBox4 = new GroupBox();
            radioButton8 = new RadioButton();
            radioButton9 = new RadioButton();
            groupBox5 = new GroupBox();
            radioButton10 = new RadioButton();
            radioButton11 = new RadioButton();
            comboBox1 = new ComboBox();
            comboBox2 = new ComboBox();
            groupBox6 = new GroupBox();
            label2 = new Label();
            label1 = new Label();
            groupBox7 = new GroupBox();
            label3 = new Label();
            checkBox1 = new CheckBox();
            comboBox3 = new ComboBox();
            tableLayoutPanel1 = new TableLayoutPanel();
            button3 = new Button();
            button2 = new Button();
            button1 = new Button();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBox3.SuspendLayout();
            groupBox4.SuspendLayout();
            groupBox5.SuspendLayout();
            groupBox6.SuspendLayout();
            groupBox7.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(radioButton3);
            groupBox1.Controls.Add(radioButton2);
            groupBox1.Controls.Add(radioButton1);
            groupBox1.ImeMode = ImeMode.Katakana;
            groupBox1.Location = new Point(12, 12);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(349, 69);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "Тип ВиК";
            // 
            // radioButton3
            // 
            radioButton3.AutoSize = true;
            radioButton3.Location = new Point(230, 33);
            radioButton3.Name = "radioButton3";
            radioButton3.Size = new Size(114, 17);
            radioButton3.TabIndex = 12;
            radioButton3.Text = "Откатные Ворота";
            radioButton3.UseVisualStyleBackColor = true;
            radioButton3.CheckedChanged += radioButton3_CheckedChanged;
            // 
            // radioButton2
            // 
            radioButton2.AutoSize = true;
            radioButton2.Location = new Point(91, 33);
            radioButton2.Name = "radioButton2";
            radioButton2.Size = new Size(123, 17);
            radioButton2.TabIndex = 11;
            radioButton2.Text = "Распашные Ворота";
            radioButton2.UseVisualStyleBackColor = true;
            radioButton2.CheckedChanged += radioButton2_CheckedChanged;
            // 
            // radioButton1
            // 
            radioButton1.AutoSize = true;
            radioButton1.Location = new Point(6, 33);
            radioButton1.Name = "radioButton1";
            radioButton1.Size = new Size(67, 17);
            radioButton1.TabIndex = 10;
            radioButton1.Text = "Калитка";
            radioButton1.UseVisualStyleBackColor = true;
            radioButton1.CheckedChanged += radioButton1_CheckedChanged;
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(radioButton5);
            groupBox2.Controls.Add(radioButton4);
            groupBox2.ImeMode = ImeMode.Katakana;
            groupBox2.Location = new Point(12, 87);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(166, 101);
            groupBox2.TabIndex = 2;
            groupBox2.TabStop = false;
            groupBox2.Text = "Тип Заполнения";
            // 
            // radioButton5
            // 
            radioButton5.AutoSize = true;
            radioButton5.Location = new Point(6, 65);
            radioButton5.Name = "radioButton5";
            radioButton5.Size = new Size(60, 17);
            radioButton5.TabIndex = 21;
            radioButton5.TabStop = true;
            radioButton5.Text = "FENCE";
            radioButton5.UseVisualStyleBackColor = true;
            // 
            // radioButton4
            // 
            radioButton4.AutoSize = true;
            radioButton4.Location = new Point(6, 33);
            radioButton4.Name = "radioButton4";
            radioButton4.Size = new Size(54, 17);
            radioButton4.TabIndex = 20;
            radioButton4.TabStop = true;
            radioButton4.Text = "BARS";
            radioButton4.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(radioButton6);
            groupBox3.Controls.Add(radioButton7);
            groupBox3.ImeMode = ImeMode.Katakana;
            groupBox3.Location = new Point(195, 87);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(166, 101);
            groupBox3.TabIndex = 3;
            groupBox3.TabStop = false;
            groupBox3.Text = "Тип Крепления Столба";
            // 
            // radioButton6
            // 
            radioButton6.AutoSize = true;
            radioButton6.Location = new Point(6, 65);
            radioButton6.Name = "radioButton6";
            radioButton6.Size = new Size(66, 17);
            radioButton6.TabIndex = 31;
            radioButton6.TabStop = true;
            radioButton6.Text = "Фланец";
            radioButton6.UseVisualStyleBackColor = true;
            // 
            // radioButton7
            // 
            radioButton7.AutoSize = true;
            radioButton7.Location = new Point(6, 33);
            radioButton7.Name = "radioButton7";
            radioButton7.Size = new Size(126, 17);
            radioButton7.TabIndex = 30;
            radioButton7.TabStop = true;
            radioButton7.Text = "Под Бетонирование";
            radioButton7.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            groupBox4.Controls.Add(radioButton8);
            groupBox4.Controls.Add(radioButton9);
            groupBox4.ImeMode = ImeMode.Katakana;
            groupBox4.Location = new Point(195, 194);
            groupBox4.Name = "groupBox4";
            groupBox4.Size = new Size(166, 101);
            groupBox4.TabIndex = 5;
            groupBox4.TabStop = false;
            groupBox4.Text = "Тип Привода";
            // 
            // radioButton8
            // 
            radioButton8.AutoSize = true;
            radioButton8.Location = new Point(6, 65);
            radioButton8.Name = "radioButton8";
            radioButton8.Size = new Size(60, 17);
            radioButton8.TabIndex = 51;
            radioButton8.TabStop = true;
            radioButton8.Text = "Ручной";
            radioButton8.UseVisualStyleBackColor = true;
            // 
            // radioButton9
            // 
            radioButton9.AutoSize = true;
            radioButton9.Location = new Point(6, 33);
            radioButton9.Name = "radioButton9";
            radioButton9.Size = new Size(109, 17);
            radioButton9.TabIndex = 50;
            radioButton9.TabStop = true;
            radioButton9.Text = "Автоматический";
            radioButton9.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            groupBox5.Controls.Add(radioButton10);
            groupBox5.Controls.Add(radioButton11);
            groupBox5.ImeMode = ImeMode.Katakana;
            groupBox5.Location = new Point(12, 194);
            groupBox5.Name = "groupBox5";
            groupBox5.Size = new Size(166, 101);
            groupBox5.TabIndex = 4;
            groupBox5.TabStop = false;
            groupBox5.Text = "Тип Замка";
            // 
            // radioButton10
            // 
            radioButton10.AutoSize = true;
            radioButton10.Location = new Point(6, 65);
            radioButton10.Name = "radioButton10";
            radioButton10.Size = new Size(75, 17);
            radioButton10.TabIndex = 41;
            radioButton10.TabStop = true;
            radioButton10.Text = "Навесной";
            radioButton10.UseVisualStyleBackColor = true;
            // 
            // radioButton11
            // 
            radioButton11.AutoSize = true;
            radioButton11.Location = new Point(6, 33);
            radioButton11.Name = "radioButton11";
            radioButton11.Size = new Size(68, 17);
            radioButton11.TabIndex = 40;
            radioButton11.TabStop = true;
            radioButton11.Text = "Врезной";
            radioButton11.UseVisualStyleBackColor = true;
            // 
            // comboBox1
            // 
            comboBox1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 204);
            comboBox1.FormattingEnabled = true;
            comboBox1.Items.AddRange(new object[] { "1230", "1530", "2030", "2430" });
            comboBox1.Location = new Point(6, 42);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new Size(160, 24);
            comboBox1.TabIndex = 60;
            comboBox1.Text = "Высота Проема";
            comboBox1.SelectedIndexChanged += comboBox1_SelectedIndexChanged;
            comboBox1.KeyPress += comboBox1_KeyPress;
            // 
            // comboBox2
            // 
            comboBox2.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            comboBox2.Location = new Point(183, 42);
            comboBox2.Name = "comboBox2";
            comboBox2.Size = new Size(160, 24);
            comboBox2.TabIndex = 61;
            comboBox2.Text = "Ширина Проема";
            comboBox2.SelectedIndexChanged += comboBox2_SelectedIndexChanged;
            comboBox2.KeyPress += comboBox2_KeyPress;
            // 
            // groupBox6
            // 
            groupBox6.Controls.Add(label2);
            groupBox6.Controls.Add(label1);
            groupBox6.Controls.Add(comboBox2);
            groupBox6.Controls.Add(comboBox1);
            groupBox6.ImeMode = ImeMode.Katakana;
            groupBox6.Location = new Point(12, 301);
            groupBox6.Name = "groupBox6";
            groupBox6.Size = new Size(349, 81);
            groupBox6.TabIndex = 7;
            groupBox6.TabStop = false;
            groupBox6.Text = "Размеры ВиК";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(186, 16);
            label2.Name = "label2";
            label2.Size = new Size(0, 13);
            label2.TabIndex = 8;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(19, 16);
            label1.Name = "label1";
            label1.Size = new Size(0, 13);
            label1.TabIndex = 7;
            // 
            // groupBox7
            // 
            groupBox7.Controls.Add(label3);
            groupBox7.Controls.Add(checkBox1);
            groupBox7.Controls.Add(comboBox3);
            groupBox7.ImeMode = ImeMode.Katakana;
            groupBox7.Location = new Point(12, 388);
            groupBox7.Name = "groupBox7";
            groupBox7.Size = new Size(349, 81);
            groupBox7.TabIndex = 8;
            groupBox7.TabStop = false;
            groupBox7.Text = "Дополнительное Оборудование";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(186, 16);
            label3.Name = "label3";
            label3.Size = new Size(0, 13);
            label3.TabIndex = 9;
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Location = new Point(6, 46);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new Size(48, 17);
            checkBox1.TabIndex = 62;
            checkBox1.Text = "ПББ";
            checkBox1.UseVisualStyleBackColor = true;
            checkBox1.CheckedChanged += checkBox1_CheckedChanged;
            // 
            // comboBox3
            // 
            comboBox3.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 204);
            comboBox3.Items.AddRange(new object[] { "500", "600", "900" });
            comboBox3.Location = new Point(183, 42);
            comboBox3.Name = "comboBox3";
            comboBox3.Size = new Size(160, 24);
            comboBox3.TabIndex = 63;
            comboBox3.Text = "Диаметр Ограждения";
            comboBox3.SelectedIndexChanged += comboBox3_SelectedIndexChanged;
            comboBox3.KeyPress += comboBox3_KeyPress;
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 3;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 34F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33F));
            tableLayoutPanel1.Controls.Add(button3, 2, 0);
            tableLayoutPanel1.Controls.Add(button2, 1, 0);
            tableLayoutPanel1.Controls.Add(button1, 0, 0);
            tableLayoutPanel1.Location = new Point(37, 475);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new Size(299, 38);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // button3
            // 
            button3.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            button3.Location = new Point(202, 3);
            button3.Name = "button3";
            button3.Size = new Size(94, 32);
            button3.TabIndex = 2;
            button3.Text = "Помощь";
            button3.UseVisualStyleBackColor = true;
            button3.Click += button3_Click;
            // 
            // button2
            // 
            button2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            button2.Location = new Point(101, 3);
            button2.Name = "button2";
            button2.Size = new Size(95, 32);
            button2.TabIndex = 1;
            button2.Text = "Завершить";
            button2.UseVisualStyleBackColor = true;
            button2.Click += button2_Click;
            // 
            // button1
            // 
            button1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            button1.Location = new Point(3, 3);
            button1.Name = "button1";
            button1.Size = new Size(92, 32);
            button1.TabIndex = 0;
            button1.Text = "Отрисовать";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // vikChoise
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(374, 524);
            this.Controls.Add(tableLayoutPanel1);
            this.Controls.Add(groupBox7);
            this.Controls.Add(groupBox6);
            this.Controls.Add(groupBox4);
            this.Controls.Add(groupBox5);
            this.Controls.Add(groupBox3);
            this.Controls.Add(groupBox2);
            this.Controls.Add(groupBox1);
            Name = "vikChoise";
            Text = "Ворота и Калитки";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            groupBox4.ResumeLayout(false);
            groupBox4.PerformLayout();
            groupBox5.ResumeLayout(false);
            groupBox5.PerformLayout();
            groupBox6.ResumeLayout(false);
            groupBox6.PerformLayout();
            groupBox7.ResumeLayout(false);
            groupBox7.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
