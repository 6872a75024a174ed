namespace E8conf101
{
    using E8ConfBluetooth;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using Windows.Devices.Enumeration;

    public partial class BasicFormE8conf101 : Form
    {
        private void BasicFormCreateClass()
        {
            base.Text = "Конфигурация  Е854, Е855 v1.3, М20";
            this.IndConfButton.Visible = false;
            this.RelayDIConfButton.Visible = false;
            this.EthConfButton.Visible = false;
            this.scanBluetoothToolStripMenuItem.Visible = false;
            this.cntr_send = EMPTY;
            this.next_cntr_send = EMPTY;
            this.UtextBoxArr[0] = this.U1textBox;
            this.UtextBoxArr[1] = this.U2textBox;
            this.UtextBoxArr[2] = this.U3textBox;
            this.UtextBoxArr[3] = this.U4textBox;
            this.UtextBoxArr[4] = this.U5textBox;
            this.UtextBoxArr[5] = this.U6textBox;
            this.UtextBoxArr[6] = this.U7textBox;
            this.UtextBoxArr[7] = this.U8textBox;
            this.UtextBoxArr[8] = this.U9textBox;
            this.UtextBoxArr[9] = this.U10textBox;
            this.UtextBoxArr[10] = this.U11textBox;
            this.UtextBoxArr[11] = this.U12textBox;
            this.UlabelArr[0] = this.U1label;
            this.UlabelArr[1] = this.U2label;
            this.UlabelArr[2] = this.U3label;
            this.UlabelArr[3] = this.U4label;
            this.UlabelArr[4] = this.U5label;
            this.UlabelArr[5] = this.U6label;
            this.UlabelArr[6] = this.U7label;
            this.UlabelArr[7] = this.U8label;
            this.UlabelArr[8] = this.U9label;
            this.UlabelArr[9] = this.U10label;
            this.UlabelArr[10] = this.U11label;
            this.UlabelArr[11] = this.U12label;
            this.An1ParComboBox.Items.AddRange(this.AnParam54c);
            this.An2ParComboBox.Items.AddRange(this.AnParam54c);
            this.An3ParComboBox.Items.AddRange(this.AnParam54c);
            this.An1TypeComboBox.Items.AddRange(this.AnTypes54_55);
            this.An2TypeComboBox.Items.AddRange(this.AnTypes54_55);
            this.An3TypeComboBox.Items.AddRange(this.AnTypes54_55);
            this.RS1ProtComboBox.Items.AddRange(this.Protocol);
            this.RS2ProtComboBox.Items.AddRange(this.Protocol);
            this.RS3ProtComboBox.Items.AddRange(this.Protocol);
            this.RS1ConfComboBox.Items.AddRange(this.Parity);
            this.RS2ConfComboBox.Items.AddRange(this.Parity);
            this.RS3ConfComboBox.Items.AddRange(this.Parity);
            this.Ch1MultComboBox.Items.AddRange(this.Multiple);
            this.Ch2MultComboBox.Items.AddRange(this.Multiple);
            this.Ch3MultComboBox.Items.AddRange(this.Multiple);
            this.ShemeComboBox.Items.AddRange(this.Sheme54_55c);
        }

        private IFormatProvider formatter = new NumberFormatInfo { NumberDecimalSeparator = "," };
        private Color NoParam = Color.LightGreen;
        private Color YesParam = Color.White;
        private Color ColorSelect = Color.LightBlue;
        private int[] LocatX = new int[] { 2, 2, 0, 0, 0, 0, 1, 2, 3, 3, 2, 3, 1, 1, 1, 3, 0, 0, 0, 1, 1, 1, 2, 2, 2, -1, -1, -1, -1, -1, -1, 3, 3, 3, -1, -1, -1, -1, -1, -1 };
        private int[] LocatY = new int[] { 0, 2, 0, 1, 2, 6, 6, 6, 0, 6, 1, 2, 0, 1, 2, 1, 3, 4, 5, 3, 4, 5, 3, 4, 5, -1, -1, -1, -1, -1, -1, 3, 4, 5, -1, -1, -1, -1, -1, -1 };
        private double[] RezDev = new double[40];
        private string vers = "1.0";
        private ClassModBusRTU ModBus = new ClassModBusRTU();
        private DebugE8conf101 Debug_Window = new DebugE8conf101();
        private E8ConfBluetooth.FindDev findDev = new E8ConfBluetooth.FindDev();
        private int BaudRate = 9600;
        private int cntrResProtRs = 3;
        private string NameComPort = "";
        private byte[] send = new byte[512];
        private byte[] receive = new byte[512];
        private string CheckBleDevName = "";
        private bool F_stop = true;
        private ushort NewNomUa = 1;
        private ushort NewNomIa = 1;
        private ushort enterPass = 12345;
        private ushort newPass = 12345;
        private float[] UdevMgArr = new float[12];
        private float[] UdevResSumArr = new float[12];
        private float[] UdevResArr = new float[12];
        private int[] KtunArr = new int[12];
        private int[] cntrUdevResSumArr = new int[12];
        private TextBox[] UtextBoxArr = new TextBox[12];
        private Label[] UlabelArr = new Label[12];
        private string[] IndPU25Param54c = new string[] { "I1", "I2", "I3" };
        private string[] IndPU25Param54n = new string[] { "Ia", "Ib", "Ic", "I0" };
        private string[] IndPU25Param55c = new string[] { "U1", "U2", "U3" };
        private string[] IndPU25Param55n = new string[] { "Uab", "Ubc", "Uca", "Ua", "Ub", "Uc", "U0" };
        private string[] AnParam54c = new string[] { "выкл.", "I1", "I2", "I3" };
        private string[] AnParam54n = new string[] { "выкл.", "Ia", "Ib", "Ic", "I0" };
        private string[] AnParam55c = new string[] { "выкл.", "U1", "U2", "U3" };
        private string[] AnParam55n = new string[] { "выкл.", "Uab", "Ubc", "Uca", "Ua", "Ub", "Uc", "U0" };
        private string[] AnTypes49 = new string[] { "выкл.", "0-5мА", "4-20мА", "4-12-20мА", "0-2.5-5мА", "±5мА", "0-20мА", "0-10-20мА" };
        private string[] AnTypes54_55 = new string[] { "выкл.", "0-5мА", "4-20мА", "0-20мА" };
        private string[] AnTypesAll = new string[] { "выкл.", "0-5мА", "4-20мА", "4-12-20мА", "0-2.5-5мА", "±5мА", "0-20мА", "0-10-20мА", "0-5В", "0-10В", "±5В", "±10В" };
        private string[] Parity = new string[] { "Без", "Нечетн.", "Четн." };
        private string[] Protocol = new string[] { "MODBUS RTU", "Резерв", "Резерв", "Резерв", "МЭК 60870-5-101", "Однонапр.E8DU" };
        private string[] Multiple = new string[] { "0", "3", "6" };
        private string[] Sheme55n_49 = new string[] { "    3x", "    4x" };
        private string[] Sheme54n = new string[] { "    -" };
        private string[] Sheme54_55c = new string[] { "    -" };
        private string[] Sheme59_60 = new string[] { "    3x" };
        private List<DevBle_Name_Id> devBleNameIdList = new List<DevBle_Name_Id>();
        private List<BluetoothLEDeviceDisplay> devBleList = new List<BluetoothLEDeviceDisplay>();
        internal BleForm bleForm = new BleForm();
        private string[] EnsDevices = new string[] { "C9254T", "C9255T", "CA9254T", "CV9255T", "C9255TP", "C9254TP", "C9255TE", "C9255TE" };
        internal ConfFormE8conf101 confForm = new ConfFormE8conf101();
        private MyWorkVsElements myWorkVsElements = new MyWorkVsElements();
        private string[] AnTypeUniv49 = new string[] { "выкл.", "0-5мА", "4-20мА", "4-12-20мА", "0-2.5-5мА", "±5мА", "0-20мА", "0-10-20мА" };
        private string[] AnTypeUniv54_55 = new string[] { "выкл.", "0-5мА", "4-20мА", "0-20мА" };
        private List<string> listStrComPorts = new List<string>();
        private List<ClassModBusRTU> listUsbClassModBusRTU = new List<ClassModBusRTU>();
        private string nameDevUsb = "";
        private string nameComUsb = "";
        private int oldBaudRate = 9600;
        private int[] arrFindBaudRate = new int[] { 1200, 2400, 4800, 9600, 19200, 28800, 38400, 57600, 115200 };
        private int[] queueDevSave = new int[256];
        private Color NeedSaveDevParam = Color.Yellow;
        private Color NoNeedSaveDevParam = Color.White;
        private ushort Rs1NumNew = 255;
        private ushort Rs2NumNew = 255;
        private ushort Rs3NumNew = 255;
        private ushort Rs1BaudNew = 3;
        private ushort Rs2BaudNew = 3;
        private ushort Rs3BaudNew = 3;
        private ushort RS1Pu25ParNew = 1;
        private ushort RS2Pu25ParNew = 2;
        private ushort RS3Pu25ParNew = 3;
        private ushort RS1Pu25TimeNew = 1;
        private ushort RS2Pu25TimeNew = 1;
        private ushort RS3Pu25TimeNew = 1;
        private ushort BrightNew = 31;
        private float K1nomNew = 10000f;
        private float K2nomNew = 10000f;
        private float K3nomNew = 10000f;
        private float K1denomNew = 100f;
        private float K2denomNew = 100f;
        private float K3denomNew = 100f;

        public BasicFormE8conf101()
        {
            this.InitializeComponent();
            this.GetParamFromFile();
            this.BasicFormCreateClass();
        }

        public BasicFormE8conf101(string[] args)
        {
            this.InitializeComponent();
            if (args != null)
            {
                if (args.Length > 3)
                {
                    this.inArgs = args;
                }
                else
                {
                    this.GetParamFromFile();
                }
            }
            else
            {
                this.GetParamFromFile();
            }
            this.BasicFormCreateClass();
            if (!this.F_useBluetooth)
            {
                this.startOpenModbus();
            }
            this.next_cntr_send = 0;
            this.SendTimer.Enabled = true;
            this.bleForm.Event_BleStopScaning += new BleForm.StopScaning(this.BleForm_Event_BleStopScaning);
            this.bleForm.Event_BleStartScaning += new BleForm.StartScaning(this.BleForm_Event_BleStartScaning);
            this.bleForm.Event_SelectBleDev += new BleForm.SelectBleDev(this.BleForm_Event_SelectBleDev);
            this.findDev.Event_StartFind += new E8ConfBluetooth.FindDev.StartFind(this.FindDev_Event_StartFind);
        }

        private void ConfButton_Click(object sender, EventArgs e)
        {
            if (!this.confForm.Visible)
            {
                this.confForm.Show(this);
                this.confForm.Activate();
            }
            else
            {
                this.confForm.Hide();
                base.Activate();
            }
        }

        /// <summary>
        /// Reads a 4-byte single from rc at pos using the host's byte order, so the device's byte
        /// order must match the machine's. When the byte at DEV_RS1_BAUD_SAVE is 1, the value is
        /// divided by √3 before it is rounded to the nearest whole number. Example: 17320.5 becomes
        /// 10000.
        /// </summary>
        private float getFloatFromRxConfig(byte[] rc, int pos)
        {
            float num = 0f;
            byte[] value = new byte[] { rc[pos], rc[pos + 1], rc[pos + 2], rc[pos + 3] };
            num = BitConverter.ToSingle(value, 0);
            if (rc[DEV_RS1_BAUD_SAVE] == 1)
            {
                num /= (float) Math.Sqrt(3.0);
            }
            // Math.Round uses banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4.
            return (float) Math.Round((double) num);
        }

        /// <summary>
        /// Restores the COM port, the baud rate and both window positions from
        /// "&lt;strNameXml&gt;.xml". If the file is missing or unreadable, both windows fall back
        /// to CenterScreen.
        /// </summary>
        private void GetParamFromFile()
        {
            this.strNameXml = this.GetNameParamXml();
            XmlTextReader reader = null;
            FileStream stream = null;
            try
            {
                stream = new FileStream(this.strNameXml + ".xml", FileMode.Open);
                reader = new XmlTextReader(stream) {
                    WhitespaceHandling = WhitespaceHandling.None,
                    DtdProcessing = DtdProcessing.Prohibit
                };
                // The inner catch closes the reader and stream when the XML is malformed. The
                // outer catch handles a missing file, where stream is still null and nothing needs
                // closing.
                try
                {
                    reader.MoveToContent();
                    // The root element must be named "Parameters" plus strNameXml, because that is
                    // the name BasicForm_FormClosing writes. A file with another root keeps the
                    // default port and baud values.
                    if (reader.Name == ("Parameters" + this.strNameXml))
                    {
                        try
                        {
                            this.vers = reader.GetAttribute("Version");
                            this.NameComPort = reader.GetAttribute("COMport");
                            // Convert.ToInt32 returns 0 for a missing attribute, so a file without
                            // BaudRate sets BaudRate to 0 rather than keeping 9600.
                            this.BaudRate = Convert.ToInt32(reader.GetAttribute("BaudRate"));
                            Point point = new Point {
                                X = Convert.ToInt32(reader.GetAttribute("BaseWindowX")),
                                Y = Convert.ToInt32(reader.GetAttribute("BaseWindowY"))
                            };
                            Size size = Screen.PrimaryScreen.Bounds.Size;
                            // A saved position is used only if its top-left corner lies within the
                            // primary screen's bounds. This stops the form from opening off-screen
                            // after a monitor is removed. A point on a secondary monitor is
                            // treated as invalid and centred.
                            if (((((point.X >= 0) && (point.Y >= 0)) && (point.X < size.Width)) && (point.Y < size.Height)))
                            {
                                base.Location = point;
                            }
                            else
                            {
                                base.StartPosition = FormStartPosition.CenterScreen;
                            }
                            point.X = Convert.ToInt32(reader.GetAttribute("DebugWindowX"));
                            point.Y = Convert.ToInt32(reader.GetAttribute("DebugWindowY"));
                            if (((((point.X >= 0) && (point.Y >= 0)) && (point.X < size.Width)) && (point.Y < size.Height)))
                            {
                                this.Debug_Window.Location = point;
                            }
                            else
                            {
                                this.Debug_Window.StartPosition = FormStartPosition.CenterScreen;
                            }
                            // The debug window size is read here but never applied, so
                            // DebugSizeWidth and DebugSizeHeight only round-trip through the file.
                            Size size2 = new Size {
                                Width = Convert.ToInt32(reader.GetAttribute("DebugSizeWidth")),
                                Height = Convert.ToInt32(reader.GetAttribute("DebugSizeHeight"))
                            };
                        }
                        catch
                        {
                        }
                    }
                    reader.Close();
                    stream.Close();
                }
                catch
                {
                    base.StartPosition = FormStartPosition.CenterScreen;
                    this.Debug_Window.StartPosition = FormStartPosition.CenterScreen;
                    reader.Close();
                    stream.Close();
                }
            }
            catch
            {
                base.StartPosition = FormStartPosition.CenterScreen;
                this.Debug_Window.StartPosition = FormStartPosition.CenterScreen;
            }
        }

        /// <summary>
        /// Builds the indicator text from the five character bytes data[2]..data[6]. data[7] gives
        /// the 1-based digit position, 1..5, after which a "." is inserted. Leading bytes equal to
        /// DEV_RS1_PU25_PAR_SAVE are skipped until the first digit or point has been emitted, and
        /// from then on every byte is kept. Example: with data[7]=3, a leading filler byte and the
        /// digits '1','2','3','4', the text is "12.34".
        /// </summary>
        private void GetDataInd(byte[] data)
        {
            bool flag = false;
            string str = "";
            if (data[7] == 1)
            {
                str = str + Convert.ToChar(data[2]).ToString();
                str = str + ".";
                flag = true;
            }
            else if (data[2] != DEV_RS1_PU25_PAR_SAVE)
            {
                str = str + Convert.ToChar(data[2]).ToString();
                flag = true;
            }
            if (data[7] == 2)
            {
                str = str + Convert.ToChar(data[3]).ToString();
                str = str + ".";
                flag = true;
            }
            else if (flag)
            {
                str = str + Convert.ToChar(data[3]).ToString();
            }
            else if (data[3] != DEV_RS1_PU25_PAR_SAVE)
            {
                str = str + Convert.ToChar(data[3]).ToString();
                flag = true;
            }
            if (data[7] == 3)
            {
                str = str + Convert.ToChar(data[4]).ToString();
                str = str + ".";
                flag = true;
            }
            else if (flag)
            {
                str = str + Convert.ToChar(data[4]).ToString();
            }
            else if (data[4] != DEV_RS1_PU25_PAR_SAVE)
            {
                str = str + Convert.ToChar(data[4]).ToString();
                flag = true;
            }
            if (data[7] == 4)
            {
                str = str + Convert.ToChar(data[5]).ToString();
                str = str + ".";
                flag = true;
            }
            else if (flag)
            {
                str = str + Convert.ToChar(data[5]).ToString();
            }
            else if (data[5] != DEV_RS1_PU25_PAR_SAVE)
            {
                str = str + Convert.ToChar(data[5]).ToString();
                flag = true;
            }
            if (data[7] == 5)
            {
                str = str + Convert.ToChar(data[6]).ToString();
                str = str + ".";
                flag = true;
            }
            else if (flag)
            {
                str = str + Convert.ToChar(data[6]).ToString();
            }
            else if (data[6] != DEV_RS1_PU25_PAR_SAVE)
            {
                str = str + Convert.ToChar(data[6]).ToString();
                flag = true;
            }
            this.Pu25textBox.Text = str;
        }

        /// <summary>
        /// A state machine driven by cntrResProtRs. 0 means waiting for an indicator frame before
        /// sending the set command. 1 means send the broadcast command now. 2 means the command was
        /// sent, so the next tick resets parity to index 0 and sets the state to 3, which leaves
        /// this routine.
        /// </summary>
        private void ProcessSetModbus()
        {
            int startInd;
            this.numReceive = this.ModBus.GetReceivedDataInd(ref this.receive, out startInd);
            // The state 2 tick returns before any receive-side handling, so that tick's received
            // data is not processed or shown.
            if (this.cntrResProtRs == 2)
            {
                this.ParityComboBox.SelectedIndex = 0;
                this.cntrResProtRs = 3;
                return;
            }
            else if (this.numReceive > 0)
            {
                // Only a valid indicator frame moves the state from 0 to 1. This confirms the
                // device is alive on the line before it is reconfigured.
                if (this.ProcessPu25(this.receive, startInd) && (this.cntrResProtRs == 0))
                {
                    this.cntrResProtRs = 1;
                }
                // The progress bar serves as an activity indicator: it counts up with each
                // received frame and wraps to 0 at Maximum.
                if (this.TransmProgressBar.Value == this.TransmProgressBar.Maximum)
                {
                    this.TransmProgressBar.Value = 0;
                }
                else
                {
                    ProgressBar transmProgressBar = this.TransmProgressBar;
                    transmProgressBar.Value++;
                    this.cntrNoAnswDev = 0;
                }
                this.SostToolStripStatusLabel.Text = "есть данные для E8DU";
                this.ShowAnswer();
            }
            else
            {
                // When nothing is received, the bar toggles between 0 and 1, so the lack of
                // traffic is still visible.
                if (this.TransmProgressBar.Value > 0)
                {
                    this.TransmProgressBar.Value = 0;
                }
                else
                {
                    this.TransmProgressBar.Value = 1;
                }
                this.SostToolStripStatusLabel.Text = "нет данных";
                this.cntrWait4second++;
            }
            // Addresses the device as 254, 0xfe, with function 0xe8. This lets the command reach a
            // unit whose own address is unknown. NumDev stays 254 afterwards.
            if (this.cntrResProtRs == 1)
            {
                string str;
                this.NumDev1ComboBox.Text = "254";
                this.NumDev = 0xfe;
                if (this.ModBus.PrepareSend(this.NumDev, (byte) 0xe8, (ushort) 1, (short) 0))
                {
                    this.ModBus.SendTx();
                    byte[] buffer2 = new byte[8];
                    string str6 = "";
                    this.ModBus.GetSendData(ref buffer2);
                    this.NumSend = buffer2[0];
                    foreach (byte num4 in buffer2)
                    {
                        str6 = str6 + num4.ToString("X2") + " ";
                    }
                    str = System.Environment.NewLine + "Запрос : " + str6 + "  --->  ";
                    this.Debug_Window.richTextBox1.AppendText(str);
                    this.ModbusSetButton.Enabled = true;
                    this.cntrResProtRs = 2;
                    this.Pu25textBox.Text = "";
                    this.Pu25checkBox.Checked = false;
                }
                else
                {
                    this.SostToolStripStatusLabel.Text = "не отправил";
                }
            }
            else if (this.cntrWait4second > this.wait4second)
            {
                string str;
                if (this.ModBus.PrepareSend(this.NumDev, (byte) 0xe8, (ushort) 1, (short) 0))
                {
                    this.ModBus.SendTx();
                    byte[] buffer = new byte[8];
                    string str2 = "";
                    this.ModBus.GetSendData(ref buffer);
                    this.NumSend = buffer[0];
                    foreach (byte num2 in buffer)
                    {
                        str2 = str2 + num2.ToString("X2") + " ";
                    }
                    str = System.Environment.NewLine + "Запрос : " + str2 + "  --->  ";
                    this.Debug_Window.richTextBox1.AppendText(str);
                    this.ModbusSetButton.Enabled = true;
                    this.cntrResProtRs = 2;
                    this.Pu25textBox.Text = "";
                    this.Pu25checkBox.Checked = false;
                }
                else
                {
                    this.SostToolStripStatusLabel.Text = "не отправил";
                }
            }
        }

        private void ReadButton_Click(object sender, EventArgs e)
        {
            this.next_cntr_send = 2;
        }

        /// <summary>
        /// The timer is disabled before the new Interval is set and then re-enabled, so the next
        /// tick is timed from this point.
        /// </summary>
        private void setTimerInterval(int value)
        {
            this.SendTimer.Enabled = false;
            this.SendTimer.Interval = value;
            this.SendTimer.Enabled = true;
        }

        /// <summary>
        /// When the 101-protocol box is checked, the command goes out on the next tick. Otherwise
        /// the code first waits for an indicator frame (state 0).
        /// </summary>
        private void Pu25button_Click(object sender, EventArgs e)
        {
            if (this.Prot101CheckBox.Checked)
            {
                this.cntrResProtRs = 1;
            }
            else
            {
                this.cntrResProtRs = 0;
            }
        }

        /// <summary>
        /// Searches a linear buffer for a 12-byte frame that starts with 0x01 0xDD and passes the
        /// CRC check. Only the first matching frame is used. A frame cut off at the end of the
        /// buffer returns false.
        /// </summary>
        private bool ProcessPu25(byte[] data)
        {
            byte[] src = new byte[12];
            for (int i = 1; i < data.Length; i++)
            {
                if ((data[i] == 0xdd) && (data[i - 1] == 1) && this.ModBus.crc16(ref data, i - 1, 12, false))
                {
                    for (int j = 0; j < 12; j++)
                    {
                        int index = (i - 1) + j;
                        if (index >= data.Length)
                        {
                            return false;
                        }
                        src[j] = data[index];
                    }
                    this.GetDataInd(src);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The circular-buffer version. It searches from indexRxInd up to index, wrapping at
        /// Rx_Lenght. If index is behind indexRxInd, the write position has wrapped, so Rx_Lenght
        /// is added to keep the span positive. Example: with Rx_Lenght=512, indexRxInd=500 and
        /// index=10, the code scans 23 positions, 500..511 and then 0..10.
        /// </summary>
        private bool ProcessPu25(byte[] data, int index)
        {
            byte[] src = new byte[12];
            if (index < this.indexRxInd)
            {
                index += this.ModBus.Rx_Lenght;
            }
            for (int i = 0; i < ((index - this.indexRxInd) + 1); i++)
            {
                int num3 = this.indexRxInd + i;
                if (num3 >= this.ModBus.Rx_Lenght)
                {
                    num3 -= this.ModBus.Rx_Lenght;
                }
                // The byte before a match may lie at the end of the ring when num3 is 0.
                int num4 = num3 - 1;
                if (num4 < 0)
                {
                    num4 += this.ModBus.Rx_Lenght;
                }
                // crc16 is passed num4, which is the unwrapped start index, so the CRC covers
                // bytes from that index onward as crc16 itself handles them.
                if ((data[num3] == 0xdd) && (data[num4] == 1) && this.ModBus.crc16(ref data, num4, 12, false))
                {
                    for (int j = 0; j < 12; j++)
                    {
                        int num6 = num4 + j;
                        if (num6 >= this.ModBus.Rx_Lenght)
                        {
                            num6 -= this.ModBus.Rx_Lenght;
                        }
                        src[j] = data[num6];
                    }
                    this.GetDataInd(src);
                    return true;
                }
            }
            return false;
        }

        private void SetColorParameters(Color cl)
        {
            this.PasswEnComboBox.BackColor = cl;
            this.BrightTextBox.BackColor = cl;
            this.Ch1NomTextBox.BackColor = cl;
            this.Ch1DenomTextBox.BackColor = cl;
            this.Ch1MultComboBox.BackColor = cl;
            this.Ch2NomTextBox.BackColor = cl;
            this.Ch2DenomTextBox.BackColor = cl;
            this.Ch2MultComboBox.BackColor = cl;
            this.Ch3NomTextBox.BackColor = cl;
            this.Ch3DenomTextBox.BackColor = cl;
            this.Ch3MultComboBox.BackColor = cl;
            this.ShemeComboBox.BackColor = cl;
            this.An1ParComboBox.BackColor = cl;
            this.An1TypeComboBox.BackColor = cl;
            this.An1BegTextBox.BackColor = cl;
            this.An1EndTextBox.BackColor = cl;
            this.An2ParComboBox.BackColor = cl;
            this.An2TypeComboBox.BackColor = cl;
            this.An2BegTextBox.BackColor = cl;
            this.An2EndTextBox.BackColor = cl;
            this.An3ParComboBox.BackColor = cl;
            this.An3TypeComboBox.BackColor = cl;
            this.An3BegTextBox.BackColor = cl;
            this.An3EndTextBox.BackColor = cl;
            this.RS1BaudComboBox.BackColor = cl;
            this.RS1NumComboBox.BackColor = cl;
            this.RS1ProtComboBox.BackColor = cl;
            this.RS1ConfComboBox.BackColor = cl;
            this.Pu25ParRs1comboBox.BackColor = cl;
            this.Pu25TimeRs1TextBox.BackColor = cl;
            this.RS2BaudComboBox.BackColor = cl;
            this.RS2NumComboBox.BackColor = cl;
            this.RS2ProtComboBox.BackColor = cl;
            this.RS2ConfComboBox.BackColor = cl;
            this.Pu25ParRs2comboBox.BackColor = cl;
            this.Pu25TimeRs2TextBox.BackColor = cl;
            this.RS3BaudComboBox.BackColor = cl;
            this.RS3NumComboBox.BackColor = cl;
            this.RS3ProtComboBox.BackColor = cl;
            this.RS3ConfComboBox.BackColor = cl;
            this.Pu25ParRs3comboBox.BackColor = cl;
            this.Pu25TimeRs3TextBox.BackColor = cl;
        }

        private void StartWatchDogTimer()
        {
            this.cntrWdt = 0;
            this.stepWdt = 1;
        }

        private void StopWatchDogTimer()
        {
            this.F_wasWatchDog = false;
            this.cntrWdt = 0;
            this.stepWdt = 0;
        }

        /// <summary>
        /// Every tick adds stepWdt, which is 1 while running and 0 when stopped. After 50 ticks
        /// without ClearWatchDogTimer, the BLE link is reported as disconnected, and the report
        /// happens only once until StopWatchDogTimer resets F_wasWatchDog.
        /// </summary>
        private void WatchDogTimer()
        {
            if (!this.F_wasWatchDog)
            {
                this.cntrWdt += this.stepWdt;
                if (this.cntrWdt >= 50)
                {
                    this.F_wasWatchDog = true;
                    this.ShowBleIsDisconnected();
                }
            }
        }

        private void ClearWatchDogTimer()
        {
            this.cntrWdt = 0;
        }

        /// <summary>
        /// The main poll loop. It runs the device search first, then the parity-set state machine,
        /// then a passive indicator read, and otherwise the normal request/answer cycle. The
        /// watchdog advances on every tick except during the search.
        /// </summary>
        private void SendTimer_Tick(object sender, EventArgs e)
        {
            if (this.next_cntr_send == DEV_FIND_BY_SN)
            {
                this.WorkFind();
            }
            else
            {
                bool flag = false;
                if (this.cntrResProtRs < 3)
                {
                    this.ProcessSetModbus();
                }
                else if (this.Pu25checkBox.Checked)
                {
                    byte[] dataInd = this.ModBus.GetReceivedDataInd();
                    if (dataInd != null)
                    {
                        this.ProcessPu25(dataInd);
                    }
                    this.SostToolStripStatusLabel.Text = "";
                }
                else
                {
                    flag = this.Process_Answer();
                    if (this.F_notProcessSelectBleDev)
                    {
                        this.F_notProcessSelectBleDev = false;
                    }
                    if (!this.F_useBluetooth)
                    {
                        // On serial, the watchdog stays stopped and a new request goes out every
                        // tick whether or not the last one was answered.
                        this.StopWatchDogTimer();
                        this.Ask();
                    }
                    else if (!this.F_BleChangeDev)
                    {
                        if (this.bleExchange.isConnected())
                        {
                            if (flag)
                            {
                                this.Ask();
                                this.cntrNoAnswBleDev = 0;
                                if (this.F_waitFirstAnsewBle && !this.F_BleChangeDev)
                                {
                                    this.SelCheckConnectedDevice();
                                }
                                this.F_waitFirstAnsewBle = false;
                                this.ClearWatchDogTimer();
                            }
                            else
                            {
                                int num1 = this.cntrNoAnswBleDev + 1;
                                this.cntrNoAnswBleDev = num1;
                                // Over BLE, a new request is sent only after an answer arrives or
                                // after more than 10 silent ticks. The disconnect is reported only
                                // once the first answer has been received. Before that, the code
                                // keeps retrying quietly.
                                if (num1 > 10)
                                {
                                    this.Ask();
                                    if (!this.F_waitFirstAnsewBle)
                                    {
                                        this.cntrNoAnswBleDev = 0;
                                        this.ShowBleIsDisconnected();
                                    }
                                }
                            }
                        }
                        else
                        {
                            this.ShowBleIsDisconnected();
                        }
                    }
                }
                this.WatchDogTimer();
            }
        }

        private void ShowSendData()
        {
            byte[] sendData = new byte[8];
            string str = "";
            // Name and analog writes use the array send buffer. Every other request uses the
            // single-request buffer, so only 8 bytes of either are shown.
            if ((this.cntr_send == DEV_SAVE_NAME) || (this.cntr_send == DEV_AN_SAVE))
            {
                this.ModBus.GetSendArrData(ref sendData);
            }
            else
            {
                this.ModBus.GetSendData(ref sendData);
            }
            this.NumSend = sendData[0];
            foreach (byte num in sendData)
            {
                str = str + num.ToString("X2") + " ";
            }
            string str3 = "Запрос : " + str + "  --->  ";
            this.Debug_Window.richTextBox1.AppendText(str3);
        }

        private void ShowAnswer()
        {
            string str = "";
            for (int i = 0; i < this.numReceive; i++)
            {
                str = str + this.receive[i].ToString("X2") + " ";
            }
            string str3 = "Ответ : " + str;
            this.Debug_Window.richTextBox1.AppendText(str3);
        }

        /// <summary>
        /// Command-line arguments need more than four entries: [1] port, [2] baud, [3] parity
        /// o/e/other, and [4] device number. The constructor stores them when there are more than
        /// three, so exactly four are kept but not applied here.
        /// </summary>
        private void BasicForm_Load(object sender, EventArgs e)
        {
            if ((this.inArgs != null) && (this.inArgs.Length > 4))
            {
                this.NameComPort = this.inArgs[1];
                this.BaudRate = Convert.ToInt32(this.inArgs[2]);
                this.ParityComboBox.SelectedIndex = 0;
                if (this.inArgs[3] == "o")
                {
                    this.ParityComboBox.SelectedIndex = 1;
                }
                else if (this.inArgs[3] == "e")
                {
                    this.ParityComboBox.SelectedIndex = 2;
                }
                this.NumDev1ComboBox.Text = this.inArgs[4];
            }
            this.ShowExComPorts();
            this.Debug_Window.Hide();
            if (!this.F_useBluetooth)
            {
                this.startOpenModbus();
            }
            this.startFindDevUsb();
            Point point = new Point {
                X = base.Location.X + this.TransmProgressBar.Location.X,
                Y = (base.Location.Y + this.TransmProgressBar.Location.Y) + DEV_RS1_CONF_SAVE
            };
            // The Size is constructed and then discarded, so this line has no effect.
            new Size(0x31d, 200);
        }

        /// <summary>
        /// Writes the attributes that GetParamFromFile reads, with the same root-element name. The
        /// file is saved in UTF-16. Cancel is forced to false, so closing is never blocked here.
        /// </summary>
        private void BasicForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            FileStream stream = null;
            XmlTextWriter writer = null;
            e.Cancel = false;
            stream = new FileStream(this.strNameXml + ".xml", FileMode.Create);
            writer = new XmlTextWriter(stream, Encoding.Unicode) {
                Formatting = Formatting.Indented
            };
            writer.WriteStartDocument();
            writer.WriteComment(this.strNameXml);
            writer.WriteStartElement("Parameters" + this.strNameXml);
            writer.WriteAttributeString("Version", this.vers);
            writer.WriteAttributeString("COMport", this.NameComPort);
            writer.WriteAttributeString("BaudRate", this.BaudRate.ToString());
            writer.WriteAttributeString("BaseWindowX", base.Location.X.ToString());
            writer.WriteAttributeString("BaseWindowY", base.Location.Y.ToString());
            writer.WriteAttributeString("DebugWindowX", this.Debug_Window.Location.X.ToString());
            writer.WriteAttributeString("DebugWindowY", this.Debug_Window.Location.Y.ToString());
            writer.WriteAttributeString("DebugSizeWidth", this.Debug_Window.Size.Width.ToString());
            writer.WriteAttributeString("DebugSizeHeight", this.Debug_Window.Size.Height.ToString());
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
            stream.Close();
            // The port is closed before any child process is started, so the child can open the
            // same COM port.
            if (this.ModBus.isOpenPort())
            {
                this.ModBus.CloseComPort();
            }
            // When inArgs[0] is "-", the program launches "-.exe" with the current port, baud,
            // parity letter and device number. The parity letter is rebuilt as n, o or e from the
            // combo index. This needs at least five arguments, and the constructor's check only
            // guarantees four.
            if ((this.inArgs != null) && (this.inArgs[0] == "-"))
            {
                this.inArgs[3] = "n";
                if (this.ParityComboBox.SelectedIndex == 1)
                {
                    this.inArgs[3] = "o";
                }
                else if (this.ParityComboBox.SelectedIndex == 2)
                {
                    this.inArgs[3] = "e";
                }
                this.NumDev1ComboBox.Text = this.inArgs[4];
                System.Diagnostics.Process process = new System.Diagnostics.Process {
                    StartInfo = { FileName = this.inArgs[0] + ".exe", Arguments = string.Concat(new object[] { this.inArgs[0], " ", this.NameComPort, " ", this.BaudRate, " ", this.inArgs[3], " ", this.inArgs[4] }) }
                };
                process.Start();
            }
        }

        /// <summary>
        /// F_clickPort guards against re-entry. Changing Checked on the sibling items raises this
        /// handler again. Items are matched by reference equality on Tag, and the text of the
        /// matched item becomes the baud rate before the port is reopened.
        /// </summary>
        private void ToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.F_clickPort)
            {
                ToolStripMenuItem item = (ToolStripMenuItem) sender;
                this.F_clickPort = true;
                foreach (ToolStripMenuItem current in this.BaudToolStripMenuItem.DropDownItems)
                {
                    if (current.Tag == item.Tag)
                    {
                        current.Checked = true;
                        this.BaudRate = Convert.ToInt32(current.Text);
                        Convert.ToInt32(current.Tag);
                    }
                    else
                    {
                        current.Checked = false;
                    }
                }
                this.openComModbus();
                this.F_clickPort = false;
            }
        }

        /// <summary>
        /// The menu check marks follow the current port and baud by exact text match, so menu text
        /// must equal the port name and the decimal baud value.
        /// </summary>
        private void RenewShowParComPort()
        {
            this.ComLabel.Text = this.NameComPort + ": Connected";
            this.BaudLabel.Text = "Скорость: " + this.BaudRate;
            foreach (ToolStripMenuItem item in this.ComToolStripMenuItem.DropDownItems)
            {
                if (item.Text == this.NameComPort)
                {
                    item.Checked = true;
                }
                else
                {
                    item.Checked = false;
                }
            }
            foreach (ToolStripMenuItem item2 in this.BaudToolStripMenuItem.DropDownItems)
            {
                if (item2.Text == this.BaudRate.ToString())
                {
                    item2.Checked = true;
                }
                else
                {
                    item2.Checked = false;
                }
            }
        }
    }
}
