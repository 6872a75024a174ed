namespace E8conf101
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Calibration of analog output 1..3: the track bar sets the output's test DAC code, Read asks
    /// for its two calibration codes (range begin, range end), Save writes the two code boxes.
    /// </summary>
    public class AnPanelE8conf101 : UserControl
    {
        public delegate void TrackBarChange(int N, int D);

        public delegate void GetData(int N);

        public delegate void SaveCodes(int[] arr, int N);

        public event TrackBarChange TrackBarEvent;

        public event GetData GetAnData;

        public event SaveCodes SaveButtonEvent;

        internal ComboBox NumComboBox;
        internal TrackBar DacTrackBar;
        internal TextBox BegCodeTextBox;
        internal TextBox EndCodeTextBox;
        internal Button ReadButton;
        internal Button SaveButton;

        public AnPanelE8conf101()
        {
            this.NumComboBox = new ComboBox();
            this.DacTrackBar = new TrackBar();
            this.BegCodeTextBox = new TextBox();
            this.EndCodeTextBox = new TextBox();
            this.ReadButton = new Button();
            this.SaveButton = new Button();
            this.Controls.Add(new Label { Text = "Выход:", Bounds = new Rectangle(5, 8, 50, 20) });
            this.NumComboBox.SetBounds(55, 5, 45, 20);
            this.NumComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.NumComboBox.Items.AddRange(new object[] { "1", "2", "3" });
            this.NumComboBox.SelectedIndex = 0;
            this.DacTrackBar.SetBounds(105, 2, 260, 45);
            this.DacTrackBar.Maximum = 4095;
            this.DacTrackBar.TickFrequency = 256;
            this.DacTrackBar.ValueChanged += new EventHandler(this.DacTrackBar_ValueChanged);
            this.Controls.Add(new Label { Text = "Коды:", Bounds = new Rectangle(375, 8, 45, 20) });
            this.BegCodeTextBox.SetBounds(420, 5, 50, 20);
            this.EndCodeTextBox.SetBounds(475, 5, 50, 20);
            this.ReadButton.SetBounds(535, 3, 65, 25);
            this.ReadButton.Text = "Читать";
            this.ReadButton.Click += new EventHandler(this.ReadButton_Click);
            this.SaveButton.SetBounds(605, 3, 65, 25);
            this.SaveButton.Text = "Запись";
            this.SaveButton.Click += new EventHandler(this.SaveButton_Click);
            this.Controls.AddRange(new Control[] { this.NumComboBox, this.DacTrackBar, this.BegCodeTextBox, this.EndCodeTextBox, this.ReadButton, this.SaveButton });
            this.Size = new Size(675, 50);
        }

        private void DacTrackBar_ValueChanged(object sender, EventArgs e)
        {
            if (this.TrackBarEvent != null)
            {
                this.TrackBarEvent(this.NumComboBox.SelectedIndex + 1, this.DacTrackBar.Value);
            }
        }

        internal void ReadButton_Click(object sender, EventArgs e)
        {
            if (this.GetAnData != null)
            {
                this.GetAnData(this.NumComboBox.SelectedIndex + 1);
            }
        }

        internal void SaveButton_Click(object sender, EventArgs e)
        {
            int beg;
            int end;
            if (int.TryParse(this.BegCodeTextBox.Text, out beg) && int.TryParse(this.EndCodeTextBox.Text, out end) && (this.SaveButtonEvent != null))
            {
                this.SaveButtonEvent(new int[] { beg, end }, this.NumComboBox.SelectedIndex + 1);
            }
        }

        /// <summary>Shows the two calibration codes read from the device.</summary>
        public void ShowAnData(int beg, int end)
        {
            this.BegCodeTextBox.Text = beg.ToString();
            this.EndCodeTextBox.Text = end.ToString();
        }
    }
}
