namespace E8conf101
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>The BLE device list: Search and Stop start and stop a scan, checking a device connects it.</summary>
    public class BleForm : Form
    {
        public delegate void StopScaning();

        public delegate void StartScaning();

        public delegate void SelectBleDev(string name, bool check);

        public event StopScaning Event_BleStopScaning;

        public event StartScaning Event_BleStartScaning;

        public event SelectBleDev Event_SelectBleDev;

        public CheckedListBox BleListBox;
        public ProgressBar ScanProgressBar;
        public Label FindBleLabel;
        internal Button SearchButton;
        internal Button StopButton;

        public BleForm()
        {
            this.BleListBox = new CheckedListBox();
            this.ScanProgressBar = new ProgressBar();
            this.FindBleLabel = new Label();
            this.SearchButton = new Button();
            this.StopButton = new Button();
            this.FindBleLabel.SetBounds(10, 10, 230, 20);
            this.BleListBox.SetBounds(10, 35, 230, 120);
            this.BleListBox.ItemCheck += new ItemCheckEventHandler(this.BleListBox_ItemCheck);
            this.ScanProgressBar.SetBounds(10, 165, 230, 15);
            this.SearchButton.SetBounds(10, 190, 110, 25);
            this.SearchButton.Text = "Поиск";
            this.SearchButton.Click += new EventHandler(this.SearchButton_Click);
            this.StopButton.SetBounds(130, 190, 110, 25);
            this.StopButton.Text = "Стоп";
            this.StopButton.Click += new EventHandler(this.StopButton_Click);
            this.Controls.AddRange(new Control[] { this.FindBleLabel, this.BleListBox, this.ScanProgressBar, this.SearchButton, this.StopButton });
            this.ClientSize = new Size(250, 225);
            this.Text = "Bluetooth";
        }

        private void BleListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (this.Event_SelectBleDev != null)
            {
                this.Event_SelectBleDev(this.BleListBox.Items[e.Index].ToString(), e.NewValue == CheckState.Checked);
            }
        }

        internal void SearchButton_Click(object sender, EventArgs e)
        {
            if (this.Event_BleStartScaning != null)
            {
                this.Event_BleStartScaning();
            }
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            if (this.Event_BleStopScaning != null)
            {
                this.Event_BleStopScaning();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
            this.Hide();
        }
    }
}
