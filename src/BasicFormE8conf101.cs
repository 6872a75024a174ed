/*
 * Configures a measuring device over Modbus RTU, on a serial port or a BLE link, from one main
 * form. SendTimer drives all traffic. On each normal tick, Process_Answer handles the answer to
 * the last request, then Ask sends the request named by next_cntr_send, which is reset to EMPTY so
 * that the tick after polls the measurements. A configuration read (registers 0-48) fills the
 * parameter controls. Edited controls turn yellow, MakeQueueSaving queues them, and each is
 * written one register per answer; a float takes two registers, and a final configuration read
 * follows. Other tick modes listen for indicator frames, run a protocol-reset request or search
 * baud rates for a serial number, and window places are kept in an XML file between runs.
 */
namespace E8conf101
{
    using E8ConfBluetooth;
    using System;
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
        /// <summary>
        /// Finishes setup after InitializeComponent. Both state fields are set to EMPTY so that
        /// nothing is pending, the twelve U text boxes and labels get indexes 0..11, and the combo
        /// lists are loaded. The item order of each list is the register value the device uses,
        /// because ShowConfig sets SelectedIndex straight from registers. For example, a protocol
        /// register of 4 selects the fifth Protocol entry.
        /// </summary>
        private void BasicFormCreateClass()
        {
            base.Text = "Конфигурация  Е854, Е855 v1.3, М20";
            this.IndConfButton.Visible = false;
            this.RelayDIConfButton.Visible = false;
            this.EthConfButton.Visible = false;
            this.scanBluetoothToolStripMenuItem.Visible = false;
            this.cntr_send = EMPTY;
            this.next_cntr_send = EMPTY;
            // Index i receives the i-th float of the measurement answer in Process_Answer, so the
            // order here is the order of the device's values.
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
            // The three analog lists and the scheme list get the 54c/54_55 variants; an analog
            // parameter register of 0 selects the first entry.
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

        /// <summary>
        /// Every number shown or parsed uses a comma decimal separator, so a register of 15 tenths
        /// shows as "1,5".
        /// </summary>
        private IFormatProvider formatter = new NumberFormatInfo { NumberDecimalSeparator = "," };
        private Color NoParam = Color.LightGreen;
        /// <summary>
        /// ShowConfig paints all parameter controls YesParam after each configuration read.
        /// </summary>
        private Color YesParam = Color.White;
        private Color ColorSelect = Color.LightBlue;
        private int[] LocatX = new int[] { 2, 2, 0, 0, 0, 0, 1, 2, 3, 3, 2, 3, 1, 1, 1, 3, 0, 0, 0, 1, 1, 1, 2, 2, 2, -1, -1, -1, -1, -1, -1, 3, 3, 3, -1, -1, -1, -1, -1, -1 };
        private int[] LocatY = new int[] { 0, 2, 0, 1, 2, 6, 6, 6, 0, 6, 1, 2, 0, 1, 2, 1, 3, 4, 5, 3, 4, 5, 3, 4, 5, -1, -1, -1, -1, -1, -1, 3, 4, 5, -1, -1, -1, -1, -1, -1 };
        private double[] RezDev = new double[40];
        /// <summary>
        /// Written back as the Version attribute when the form closes.
        /// </summary>
        private string vers = "1.0";
        /// <summary>
        /// The single link that carries every request and answer; startFindDevUsb uses short-lived
        /// instances of its own for probing.
        /// </summary>
        private ClassModBusRTU ModBus = new ClassModBusRTU();
        private DebugE8conf101 Debug_Window = new DebugE8conf101();
        private E8ConfBluetooth.FindDev findDev = new E8ConfBluetooth.FindDev();
        /// <summary>
        /// Besides the port speed, it sets the SendTimer interval through openComModbus.
        /// </summary>
        private int BaudRate = 9600;
        /// <summary>
        /// Protocol-reset state: 0 waits for an indicator frame, 1 sends the request to address
        /// 254, 2 resets parity on the next tick, 3 means normal polling. SendTimer_Tick runs
        /// ProcessSetModbus while the value is below 3.
        /// </summary>
        private int cntrResProtRs = 3;
        private string NameComPort = "";
        /// <summary>
        /// receive holds the last answer, address byte first; RxReg and ShowAnswer read it.
        /// </summary>
        private byte[] send = new byte[512];
        private byte[] receive = new byte[512];
        /// <summary>
        /// Name of the chosen BLE device; it is used to look up the device id and to check the
        /// device in BleListBox.
        /// </summary>
        private string CheckBleDevName = "";
        private bool F_stop = true;
        private ushort NewNomUa = 1;
        private ushort NewNomIa = 1;
        /// <summary>
        /// enterPass goes to register 400 and newPass to register 401 as 16-bit values; the cast to
        /// short keeps all 16 bits.
        /// </summary>
        private ushort enterPass = 12345;
        private ushort newPass = 12345;
        /// <summary>
        /// Last 12 measured floats, in the order of UtextBoxArr.
        /// </summary>
        private float[] UdevMgArr = new float[12];
        private float[] UdevResSumArr = new float[12];
        private float[] UdevResArr = new float[12];
        private int[] KtunArr = new int[12];
        private int[] cntrUdevResSumArr = new int[12];
        /// <summary>
        /// Filled in BasicFormCreateClass; indexes 0..11 match the measurement answer.
        /// </summary>
        private TextBox[] UtextBoxArr = new TextBox[12];
        private Label[] UlabelArr = new Label[12];
        /// <summary>
        /// getAnParamFromStr turns these names into indicator parameter numbers counted from 1.
        /// </summary>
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
        /// <summary>
        /// Index 0..2 is the value of an RS port's conf register as ShowConfig shows it.
        /// </summary>
        private string[] Parity = new string[] { "Без", "Нечетн.", "Четн." };
        private string[] Protocol = new string[] { "MODBUS RTU", "Резерв", "Резерв", "Резерв", "МЭК 60870-5-101", "Однонапр.E8DU" };
        private string[] Multiple = new string[] { "0", "3", "6" };
        private string[] Sheme55n_49 = new string[] { "    3x", "    4x" };
        private string[] Sheme54n = new string[] { "    -" };
        private string[] Sheme54_55c = new string[] { "    -" };
        private string[] Sheme59_60 = new string[] { "    3x" };
        /// <summary>
        /// Kept item for item in step with BleListBox, so an index in one names the same device in
        /// the other.
        /// </summary>
        private List<DevBle_Name_Id> devBleNameIdList = new List<DevBle_Name_Id>();
        private List<BluetoothLEDeviceDisplay> devBleList = new List<BluetoothLEDeviceDisplay>();
        internal BleForm bleForm = new BleForm();
        /// <summary>
        /// Name prefixes that CheckEnsDevices accepts.
        /// </summary>
        private string[] EnsDevices = new string[] { "C9254T", "C9255T", "CA9254T", "CV9255T", "C9255TP", "C9254TP", "C9255TE", "C9255TE" };
        internal ConfFormE8conf101 confForm = new ConfFormE8conf101();
        private MyWorkVsElements myWorkVsElements = new MyWorkVsElements();
        private string[] AnTypeUniv49 = new string[] { "выкл.", "0-5мА", "4-20мА", "4-12-20мА", "0-2.5-5мА", "±5мА", "0-20мА", "0-10-20мА" };
        private string[] AnTypeUniv54_55 = new string[] { "выкл.", "0-5мА", "4-20мА", "0-20мА" };
        /// <summary>
        /// Sorted port names. During startFindDevUsb, listUsbClassModBusRTU holds one link per name
        /// at the same index.
        /// </summary>
        private List<string> listStrComPorts = new List<string>();
        private List<ClassModBusRTU> listUsbClassModBusRTU = new List<ClassModBusRTU>();
        private string nameDevUsb = "";
        private string nameComUsb = "";
        /// <summary>
        /// Rate that WorkFind restores when no rate in arrFindBaudRate got an answer.
        /// </summary>
        private int oldBaudRate = 9600;
        /// <summary>
        /// Rates that WorkFind tries in this order, indexed by cntrFind.
        /// </summary>
        private int[] arrFindBaudRate = new int[] { 1200, 2400, 4800, 9600, 19200, 28800, 38400, 57600, 115200 };
        /// <summary>
        /// Save states to write, ended by EMPTY; at most 42 states plus the end marker are used.
        /// </summary>
        private int[] queueDevSave = new int[256];
        /// <summary>
        /// Controls with this back color are the ones MakeQueueSaving queues; a save repaints each
        /// one NoNeedSaveDevParam when its write is answered.
        /// </summary>
        private Color NeedSaveDevParam = Color.Yellow;
        private Color NoNeedSaveDevParam = Color.White;
        /// <summary>
        /// The *New fields hold the values that the save states write; GetSaveValue picks them by
        /// the same index as GetSaveControls. A baud value such as 3 is a list index, because
        /// ShowConfig uses the register as SelectedIndex.
        /// </summary>
        private ushort Rs1NumNew = 255;
        private ushort Rs2NumNew = 255;
        private ushort Rs3NumNew = 255;
        private ushort Rs1BaudNew = 3;
        private ushort Rs2BaudNew = 3;
        private ushort Rs3BaudNew = 3;
        /// <summary>
        /// Indicator parameter values count from 1; ShowConfig shows the register minus 1 as the
        /// list index.
        /// </summary>
        private ushort RS1Pu25ParNew = 1;
        private ushort RS2Pu25ParNew = 2;
        private ushort RS3Pu25ParNew = 3;
        /// <summary>
        /// Time values are in tenths: ShowConfig divides the register by 10, so 1 shows as "0,1".
        /// </summary>
        private ushort RS1Pu25TimeNew = 1;
        private ushort RS2Pu25TimeNew = 1;
        private ushort RS3Pu25TimeNew = 1;
        private ushort BrightNew = 31;
        /// <summary>
        /// Nominals and denominators are 4-byte floats written over two registers each;
        /// GetSaveValue multiplies a nominal by √3 when F_sqrt3 is set.
        /// </summary>
        private float K1nomNew = 10000f;
        private float K2nomNew = 10000f;
        private float K3nomNew = 10000f;
        private float K1denomNew = 100f;
        private float K2denomNew = 100f;
        private float K3denomNew = 100f;

        /// <summary>
        /// Only loads the saved window places and finishes setup. This constructor does not open
        /// the port, enable SendTimer or subscribe the BLE and search events.
        /// </summary>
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
                // With more than four arguments the XML file is not read, so window places stay at
                // their defaults and BasicForm_Load takes the port settings from inArgs.
                if (args.Length > 4)
                {
                    this.inArgs = args;
                    this.strNameXml = this.GetNameParamXml();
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
            // Opens the saved port for serial use; BasicForm_Load calls startOpenModbus again.
            if (!this.F_useBluetooth)
            {
                this.startOpenModbus();
            }
            // State 0 makes the first request read the device name and serial number.
            this.next_cntr_send = 0;
            this.SendTimer.Enabled = true;
            // BLE form events and the serial-number search start are routed to this form.
            this.bleForm.Event_BleStopScaning += new BleForm.StopScaning(this.BleForm_Event_BleStopScaning);
            this.bleForm.Event_BleStartScaning += new BleForm.StartScaning(this.BleForm_Event_BleStartScaning);
            this.bleForm.Event_SelectBleDev += new BleForm.SelectBleDev(this.BleForm_Event_SelectBleDev);
            this.findDev.Event_StartFind += new E8ConfBluetooth.FindDev.StartFind(this.FindDev_Event_StartFind);
        }

        /// <summary>
        /// Toggles the configuration window. Show(this) makes this form its owner, and hiding it
        /// gives focus back here.
        /// </summary>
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
        /// order must match the machine's. When byte 30, the low byte of register 13 (the √3 flag),
        /// is 1, the value is divided by √3 before it is rounded to the nearest whole number.
        /// Example: 17320.5 becomes 10000.
        /// </summary>
        private float getFloatFromRxConfig(byte[] rc, int pos)
        {
            float num = BitConverter.ToSingle(rc, pos);
            if (rc[30] == 1)
            {
                num /= (float) Math.Sqrt(3.0);
            }
            return (float) Math.Round(num);
        }

        /// <summary>
        /// Reads strNameXml + ".xml" relative to the working directory. If the file is missing,
        /// both windows are centered. If the XML is unreadable, both windows are centered and the
        /// reader is closed. If an attribute is bad, applying stops and the values already set
        /// stay.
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
                try
                {
                    reader.MoveToContent();
                    // The root element must be named "Parameters" + strNameXml, as
                    // BasicForm_FormClosing writes it. Any other root leaves every default and
                    // centers nothing.
                    if (reader.Name == ("Parameters" + this.strNameXml))
                    {
                        try
                        {
                            this.vers = reader.GetAttribute("Version");
                            this.NameComPort = reader.GetAttribute("COMport");
                            // A file without BaudRate keeps the current BaudRate.
                            this.BaudRate = Convert.ToInt32(reader.GetAttribute("BaudRate") ?? this.BaudRate.ToString());
                            // Convert.ToInt32 of a missing attribute (null) gives 0, so a file
                            // without window attributes puts the form at (0,0), which passes the
                            // screen check.
                            Point point = new Point {
                                X = Convert.ToInt32(reader.GetAttribute("BaseWindowX")),
                                Y = Convert.ToInt32(reader.GetAttribute("BaseWindowY"))
                            };
                            Size size = Screen.PrimaryScreen.Bounds.Size;
                            // Only a point inside the primary screen is used. On a 1920×1080
                            // screen, (-10, 50) or (1920, 0) fall back to centering.
                            if ((point.X >= 0) && (point.Y >= 0) && (point.X < size.Width) && (point.Y < size.Height))
                            {
                                base.Location = point;
                            }
                            else
                            {
                                base.StartPosition = FormStartPosition.CenterScreen;
                            }
                            point.X = Convert.ToInt32(reader.GetAttribute("DebugWindowX"));
                            point.Y = Convert.ToInt32(reader.GetAttribute("DebugWindowY"));
                            if ((point.X >= 0) && (point.Y >= 0) && (point.X < size.Width) && (point.Y < size.Height))
                            {
                                this.Debug_Window.Location = point;
                            }
                            else
                            {
                                this.Debug_Window.StartPosition = FormStartPosition.CenterScreen;
                            }
                            // Missing size attributes give a 0×0 size; a non-numeric one throws
                            // into the empty catch below.
                            this.Debug_Window.Size = new Size {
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
        /// the 1-based digit position, 1..5, after which a "." is inserted. Leading blanks (' ') are
        /// skipped until the first digit or point has been emitted, and
        /// from then on every byte is kept. Example: with data[7]=3, a leading filler byte and the
        /// digits '1','2','3','4', the text is "12.34".
        /// </summary>
        private void GetDataInd(byte[] data)
        {
            bool started = false;
            string str = "";
            // At position 1 the first byte is kept even when it is a blank, because the point
            // follows it.
            if (data[7] == 1)
            {
                str = str + Convert.ToChar(data[2]).ToString();
                str = str + ".";
                started = true;
            }
            else if (data[2] != ' ')
            {
                str = str + Convert.ToChar(data[2]).ToString();
                started = true;
            }
            if (data[7] == 2)
            {
                str = str + Convert.ToChar(data[3]).ToString();
                str = str + ".";
                started = true;
            }
            else if (started)
            {
                str = str + Convert.ToChar(data[3]).ToString();
            }
            else if (data[3] != ' ')
            {
                str = str + Convert.ToChar(data[3]).ToString();
                started = true;
            }
            if (data[7] == 3)
            {
                str = str + Convert.ToChar(data[4]).ToString();
                str = str + ".";
                started = true;
            }
            else if (started)
            {
                str = str + Convert.ToChar(data[4]).ToString();
            }
            else if (data[4] != ' ')
            {
                str = str + Convert.ToChar(data[4]).ToString();
                started = true;
            }
            if (data[7] == 4)
            {
                str = str + Convert.ToChar(data[5]).ToString();
                str = str + ".";
                started = true;
            }
            else if (started)
            {
                str = str + Convert.ToChar(data[5]).ToString();
            }
            else if (data[5] != ' ')
            {
                str = str + Convert.ToChar(data[5]).ToString();
                started = true;
            }
            // A data[7] outside 1..5 adds no point. For example, ' ','1','2','3','4' with
            // data[7]=0 gives "1234".
            if (data[7] == 5)
            {
                str = str + Convert.ToChar(data[6]).ToString();
                str = str + ".";
                started = true;
            }
            else if (started)
            {
                str = str + Convert.ToChar(data[6]).ToString();
            }
            else if (data[6] != ' ')
            {
                str = str + Convert.ToChar(data[6]).ToString();
                started = true;
            }
            this.Pu25textBox.Text = str;
        }

        /// <summary>
        /// Runs the protocol-reset sequence while cntrResProtRs is below 3. Each tick takes the new
        /// bytes, looks for an indicator frame among them and shows it. The request with function
        /// 0xE8 goes out once state 1 is reached or after more than wait4second ticks without data.
        /// The tick after sending sets ParityComboBox to 0 and returns to normal polling.
        /// </summary>
        private void ProcessSetModbus()
        {
            int startInd;
            // Returns how many bytes arrived and the ring index of the newest one in startInd.
            this.numReceive = this.ModBus.GetReceivedDataInd(ref this.receive, out startInd);
            // Ring index of the first new byte. For example, with Rx_Lenght 256, startInd 5 and 10
            // bytes: (5-10+1+256)%256 = 252, so the bytes are 252..255 and 0..5.
            this.indexRxInd = ((startInd - this.numReceive) + 1 + this.ModBus.Rx_Lenght) % this.ModBus.Rx_Lenght;
            // State 2 is the tick after the request: parity is reset and the sequence ends before
            // any data is looked at.
            if (this.cntrResProtRs == 2)
            {
                this.ParityComboBox.SelectedIndex = 0;
                this.cntrResProtRs = 3;
                return;
            }
            else if (this.numReceive > 0)
            {
                // A frame found in state 0 moves on to state 1, so the request goes out in this
                // same tick.
                if (this.ProcessPu25(this.receive, startInd) && (this.cntrResProtRs == 0))
                {
                    this.cntrResProtRs = 1;
                }
                if (this.TransmProgressBar.Value == this.TransmProgressBar.Maximum)
                {
                    this.TransmProgressBar.Value = 0;
                }
                else
                {
                    this.TransmProgressBar.Value++;
                    this.cntrNoAnswDev = 0;
                }
                this.SostToolStripStatusLabel.Text = "есть данные для E8DU";
                this.ShowAnswer();
            }
            else
            {
                if (this.TransmProgressBar.Value > 0)
                {
                    this.TransmProgressBar.Value = 0;
                }
                else
                {
                    this.TransmProgressBar.Value = 1;
                }
                this.SostToolStripStatusLabel.Text = "нет данных";
                // Counts ticks without data. Once the count passes wait4second (20), the request
                // is sent from state 0 even though no frame came.
                this.cntrWait4second++;
            }
            if (this.cntrResProtRs == 1)
            {
                // Address 254 is put both in the combo text and in NumDev before the request is
                // built.
                this.NumDev1ComboBox.Text = "254";
                this.NumDev = 0xfe;
                if (this.ModBus.PrepareSend(this.NumDev, 0xe8, 1, 0))
                {
                    this.ModBus.SendTx();
                    byte[] buffer = new byte[8];
                    string hex = "";
                    this.ModBus.GetSendData(ref buffer);
                    // Only the first 8 request bytes are logged. NumSend takes the address byte,
                    // which Process_Answer later matches against answers.
                    this.NumSend = buffer[0];
                    foreach (byte b in buffer)
                    {
                        hex = hex + b.ToString("X2") + " ";
                    }
                    this.Debug_Window.richTextBox1.AppendText(Environment.NewLine + "Запрос : " + hex + "  --->  ");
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
                // Same request as the state 1 branch, but sent to the current NumDev, which stays
                // as it is.
                if (this.ModBus.PrepareSend(this.NumDev, 0xe8, 1, 0))
                {
                    this.ModBus.SendTx();
                    byte[] buffer = new byte[8];
                    string hex = "";
                    this.ModBus.GetSendData(ref buffer);
                    this.NumSend = buffer[0];
                    foreach (byte b in buffer)
                    {
                        hex = hex + b.ToString("X2") + " ";
                    }
                    this.Debug_Window.richTextBox1.AppendText(Environment.NewLine + "Запрос : " + hex + "  --->  ");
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
            // State 2 reads configuration registers 0..48; Ask takes it on the next normal tick.
            this.next_cntr_send = 2;
        }

        private void setTimerInterval(int value)
        {
            // Disabling and re-enabling restarts the count, so the new interval runs from this
            // moment.
            this.SendTimer.Enabled = false;
            this.SendTimer.Interval = value;
            this.SendTimer.Enabled = true;
        }

        private void Pu25button_Click(object sender, EventArgs e)
        {
            // With Prot101CheckBox checked the sequence skips waiting for an indicator frame and
            // sends at once.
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
        /// Scans the whole array for a 0x01 byte followed by 0xDD whose 12 bytes, starting at the
        /// 0x01, pass crc16, and shows the first such frame. A match whose 12 bytes would run past
        /// the array end gives false.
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
        /// Scans only the bytes of this read, from indexRxInd to index, across the ring end. With
        /// Rx_Lenght 256, indexRxInd 252 and index 5, index becomes 261 and pos runs 252..255, then
        /// 0..5.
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
                int pos = this.indexRxInd + i;
                if (pos >= this.ModBus.Rx_Lenght)
                {
                    pos -= this.ModBus.Rx_Lenght;
                }
                // The byte before a match may lie at the end of the ring when pos is 0.
                int start = pos - 1;
                if (start < 0)
                {
                    start += this.ModBus.Rx_Lenght;
                }
                // crc16 is passed start, the ring index of the frame's first byte. It does not wrap,
                // so a frame that crosses the end of the ring fails the check.
                if ((data[pos] == 0xdd) && (data[start] == 1) && this.ModBus.crc16(ref data, start, 12, false))
                {
                    for (int j = 0; j < 12; j++)
                    {
                        int ringIndex = start + j;
                        if (ringIndex >= this.ModBus.Rx_Lenght)
                        {
                            ringIndex -= this.ModBus.Rx_Lenght;
                        }
                        src[j] = data[ringIndex];
                    }
                    this.GetDataInd(src);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Paints the same 42 controls that GetSaveControls lists, all in one color.
        /// </summary>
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

        /// <summary>
        /// Step 1 makes WatchDogTimer count one per tick from 0.
        /// </summary>
        private void StartWatchDogTimer()
        {
            this.cntrWdt = 0;
            this.stepWdt = 1;
        }

        /// <summary>
        /// Step 0 freezes the count at 0. Clearing F_wasWatchDog lets a later timeout be reported
        /// again.
        /// </summary>
        private void StopWatchDogTimer()
        {
            this.F_wasWatchDog = false;
            this.cntrWdt = 0;
            this.stepWdt = 0;
        }

        /// <summary>
        /// After 50 counted ticks without ClearWatchDogTimer, the link is shown as disconnected
        /// once. At a 225 ms interval that is 11.25 s.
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
        /// One timer tick. The serial-number search takes precedence over all else. Otherwise
        /// exactly one mode runs: the protocol-reset sequence, listening for indicator frames
        /// without sending, or normal request and answer.
        /// </summary>
        private void SendTimer_Tick(object sender, EventArgs e)
        {
            if (this.next_cntr_send == DEV_FIND_BY_SN)
            {
                this.WorkFind();
            }
            else
            {
                bool answered = false;
                if (this.cntrResProtRs < 3)
                {
                    this.ProcessSetModbus();
                }
                else if (this.Pu25checkBox.Checked)
                {
                    // Indicator mode only reads; no request is sent while Pu25checkBox is checked.
                    byte[] dataInd = this.ModBus.GetReceivedDataInd();
                    if (dataInd != null)
                    {
                        this.ProcessPu25(dataInd);
                    }
                    this.SostToolStripStatusLabel.Text = "";
                }
                else
                {
                    // The answer to the previous request is handled before the next is sent, so
                    // each tick pairs one answer with one request.
                    answered = this.Process_Answer();
                    if (this.F_notProcessSelectBleDev)
                    {
                        this.F_notProcessSelectBleDev = false;
                    }
                    // Over serial a request goes out every tick, answered or not, and the watchdog
                    // is kept stopped.
                    if (!this.F_useBluetooth)
                    {
                        this.StopWatchDogTimer();
                        this.Ask();
                    }
                    else if (!this.F_BleChangeDev)
                    {
                        if (this.bleExchange.isConnected())
                        {
                            if (answered)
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
                                // After more than 10 unanswered ticks a request is sent again.
                                // Before the first answer the counter is not reset, so every later
                                // tick asks again. After a first answer it is reset and the link
                                // is shown as disconnected.
                                if (++this.cntrNoAnswBleDev > 10)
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
                // The watchdog counts in every mode except the search.
                this.WatchDogTimer();
            }
        }

        private void ShowSendData()
        {
            byte[] sendData = new byte[8];
            string str = "";
            // States 13 and 11 build multi-register writes, which the link keeps apart from single
            // requests.
            if ((this.cntr_send == DEV_SAVE_NAME) || (this.cntr_send == DEV_AN_SAVE))
            {
                this.ModBus.GetSendArrData(ref sendData);
            }
            else
            {
                this.ModBus.GetSendData(ref sendData);
            }
            // The address byte of the request; Process_Answer rejects answers from any other
            // address.
            this.NumSend = sendData[0];
            foreach (byte b in sendData)
            {
                str = str + b.ToString("X2") + " ";
            }
            this.Debug_Window.richTextBox1.AppendText("Запрос : " + str + "  --->  ");
        }

        private void ShowAnswer()
        {
            // Logs the numReceive bytes of receive as hex after the request line.
            string str = "";
            for (int i = 0; i < this.numReceive; i++)
            {
                str = str + this.receive[i].ToString("X2") + " ";
            }
            this.Debug_Window.richTextBox1.AppendText("Ответ : " + str);
        }

        /// <summary>
        /// Command-line arguments need more than four entries: [0] the calling program or "-",
        /// [1] port, [2] baud, [3] parity o/e/other, and [4] device number. The constructor stores
        /// them only then.
        /// </summary>
        private void BasicForm_Load(object sender, EventArgs e)
        {
            if ((this.inArgs != null) && (this.inArgs.Length > 4))
            {
                this.NameComPort = this.inArgs[1];
                this.BaudRate = Convert.ToInt32(this.inArgs[2]);
                // Parity letter "o" selects 1, "e" selects 2, and anything else selects 0.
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
            // Fills listStrComPorts before startFindDevUsb probes it.
            this.ShowExComPorts();
            this.Debug_Window.Hide();
            if (!this.F_useBluetooth)
            {
                this.startOpenModbus();
            }
            // Probes every port only when no port was opened and BLE is not in use.
            this.startFindDevUsb();
        }

        /// <summary>
        /// Writes the same attributes that GetParamFromFile reads, as UTF-16 via Encoding.Unicode,
        /// on every close. The port is closed before any caller program is started.
        /// </summary>
        private void BasicForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = false;
            FileStream stream = new FileStream(this.strNameXml + ".xml", FileMode.Create);
            XmlTextWriter writer = new XmlTextWriter(stream, Encoding.Unicode) {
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
            if (this.ModBus.isOpenPort())
            {
                this.ModBus.CloseComPort();
            }
            // Unless inArgs[0] is "-" (no caller), the calling program inArgs[0] + ".exe" is started
            // again with the current port, baud, parity letter and device number. The parity
            // letter is rebuilt as n, o or e from the combo index.
            if ((this.inArgs != null) && (this.inArgs[0] != "-"))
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
                this.inArgs[4] = this.NumDev1ComboBox.Text;
                // For example, inArgs[0] "Prog", port COM3, rate 9600, parity index 2 and device
                // "5" start Prog.exe with the arguments "Prog COM3 9600 e 5". That is the layout
                // BasicForm_Load expects.
                System.Diagnostics.Process process = new System.Diagnostics.Process {
                    StartInfo = { FileName = this.inArgs[0] + ".exe", Arguments = this.inArgs[0] + " " + this.NameComPort + " " + this.BaudRate + " " + this.inArgs[3] + " " + this.inArgs[4] }
                };
                process.Start();
            }
        }

        /// <summary>
        /// Setting Checked in the loop raises this handler again for each item; F_clickPort makes
        /// those nested calls return at once. The item whose Tag matches becomes the rate, and the
        /// port is reopened.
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
        /// Ticks the port and rate menu items whose text matches the current port and rate and
        /// unticks all others.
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
            foreach (ToolStripMenuItem item in this.BaudToolStripMenuItem.DropDownItems)
            {
                if (item.Text == this.BaudRate.ToString())
                {
                    item.Checked = true;
                }
                else
                {
                    item.Checked = false;
                }
            }
        }

        /// <summary>
        /// Request states. Ask also uses the literals 0 (name and serial), 2 (configuration), 10
        /// and 12 (analog). EMPTY means nothing is queued.
        /// </summary>
        private const int EMPTY = 255;
        private const int DEV_READ_MEAS = 1;
        private const int DEV_AN_SAVE = 11;
        private const int DEV_SAVE_NAME = 13;
        private const int DEV_PASSW_ENTER = 14;
        private const int DEV_PASSW_NEW_SAVE = 15;
        private const int DEV_PASSW_RESET = 16;
        /// <summary>
        /// While next_cntr_send holds this value, ticks run WorkFind instead of Ask.
        /// </summary>
        private const int DEV_FIND_BY_SN = 17;
        /// <summary>
        /// States 18..59 are one per control of GetSaveControls, in that order, and Ask's default
        /// case sends all of them.
        /// </summary>
        private const int DEV_Ch1_NOM_SAVE = 18;
        private const int DEV_Ch1_DENOM_SAVE = 19;
        private const int DEV_Ch1_MULT_SAVE = 20;
        private const int DEV_Ch2_NOM_SAVE = 21;
        private const int DEV_Ch2_DENOM_SAVE = 22;
        private const int DEV_Ch2_MULT_SAVE = 23;
        private const int DEV_Ch3_NOM_SAVE = 24;
        private const int DEV_Ch3_DENOM_SAVE = 25;
        private const int DEV_Ch3_MULT_SAVE = 26;
        private const int DEV_SHEME_SAVE = 27;
        private const int DEV_RS1_NUM_SAVE = 28;
        private const int DEV_RS1_PROT_SAVE = 29;
        private const int DEV_RS1_BAUD_SAVE = 30;
        private const int DEV_RS1_CONF_SAVE = 31;
        private const int DEV_RS1_PU25_PAR_SAVE = 32;
        private const int DEV_RS1_PU25_TIME_SAVE = 33;
        private const int DEV_RS2_NUM_SAVE = 34;
        private const int DEV_RS2_PROT_SAVE = 35;
        private const int DEV_RS2_BAUD_SAVE = 36;
        private const int DEV_RS2_CONF_SAVE = 37;
        private const int DEV_RS2_PU25_PAR_SAVE = 38;
        private const int DEV_RS2_PU25_TIME_SAVE = 39;
        private const int DEV_RS3_NUM_SAVE = 40;
        private const int DEV_RS3_PROT_SAVE = 41;
        private const int DEV_RS3_BAUD_SAVE = 42;
        private const int DEV_RS3_CONF_SAVE = 43;
        private const int DEV_RS3_PU25_PAR_SAVE = 44;
        private const int DEV_RS3_PU25_TIME_SAVE = 45;
        private const int DEV_AN1_PAR_SAVE = 46;
        private const int DEV_AN1_TYPE_SAVE = 47;
        private const int DEV_AN1_BEG_SAVE = 48;
        private const int DEV_AN1_END_SAVE = 49;
        private const int DEV_AN2_PAR_SAVE = 50;
        private const int DEV_AN2_TYPE_SAVE = 51;
        private const int DEV_AN2_BEG_SAVE = 52;
        private const int DEV_AN2_END_SAVE = 53;
        private const int DEV_AN3_PAR_SAVE = 54;
        private const int DEV_AN3_TYPE_SAVE = 55;
        private const int DEV_AN3_BEG_SAVE = 56;
        private const int DEV_AN3_END_SAVE = 57;
        private const int DEV_BRIGHT_SAVE = 58;
        private const int DEV_PASSW_EN_SAVE = 59;

        /// <summary>The register written by save state DEV_Ch1_NOM_SAVE + i (a nominal or denominator: its first register).</summary>
        private static readonly ushort[] SaveRegs = new ushort[] {
            0, 2, 14, 4, 6, 15, 8, 10, 16, 12, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40, 41, 42, 43, 44, 45, 46,
            17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 47, 48 };

        /// <summary>
        /// Null unless more than four command-line arguments were given.
        /// </summary>
        private string[] inArgs;
        private string strNameXml = "";
        /// <summary>
        /// Address of normal requests; the reset and the search use 254.
        /// </summary>
        private byte NumDev = 1;
        private byte NumSend;
        /// <summary>
        /// cntr_send is the state of the request in flight. next_cntr_send is the one the next Ask
        /// sends; EMPTY there means measurements are polled.
        /// </summary>
        private int cntr_send;
        private int next_cntr_send;
        private int numReceive;
        /// <summary>
        /// Ring index of the first byte of the current read, set by ProcessSetModbus.
        /// </summary>
        private int indexRxInd;
        private int cntrNoAnswDev;
        private int cntrWait4second;
        /// <summary>
        /// Ticks without data that the reset sequence waits before sending anyway.
        /// </summary>
        private int wait4second = 20;
        /// <summary>
        /// cntrFind indexes arrFindBaudRate. cntrWaitFind is 0 to send at that rate, then counts
        /// the ticks spent waiting.
        /// </summary>
        private int cntrFind;
        private int cntrWaitFind;
        /// <summary>
        /// cntrSaveAll indexes queueDevSave. cntrSaveOnePar is the half of a float being written (0
        /// or 1), and numCnrtSaveOnePar is how many halves the current state needs.
        /// </summary>
        private int cntrSaveAll;
        private int cntrSaveOnePar;
        private int numCnrtSaveOnePar = 1;
        private bool F_saveAll;
        /// <summary>
        /// Set from the √3 flag of the last configuration read. Saving multiplies nominals by √3,
        /// undoing the division in getFloatFromRxConfig.
        /// </summary>
        private bool F_sqrt3;
        private bool F_wasButton;
        private bool F_clickPort;
        private bool F_noReactClickPort;
        private bool F_needStartSendTimer;
        /// <summary>
        /// AnNum selects the analog output: state 10 writes register 309+AnNum, and states 11 and
        /// 12 use 298+2·AnNum.
        /// </summary>
        private ushort AnNum = 1;
        private ushort AnData;
        private int[] anArr = new int[2];
        private short Ch1MultNew;
        private short Ch2MultNew;
        private short Ch3MultNew;
        private ushort ShemeNew;
        private ushort Rs1ProtNew;
        private ushort Rs2ProtNew;
        private ushort Rs3ProtNew;
        private ushort Rs1ConfNew;
        private ushort Rs2ConfNew;
        private ushort Rs3ConfNew;
        private ushort An1ParNew;
        private ushort An2ParNew;
        private ushort An3ParNew;
        private ushort An1TypeNew;
        private ushort An2TypeNew;
        private ushort An3TypeNew;
        private ushort An1BegNew;
        private ushort An2BegNew;
        private ushort An3BegNew;
        private ushort An1EndNew;
        private ushort An2EndNew;
        private ushort An3EndNew;
        private ushort PasswEnNew;
        private E104bt52exchange bleExchange;
        private bool F_useBluetooth;
        private bool F_BleChangeDev;
        private bool F_waitFirstAnsewBle;
        private bool F_wasWatchDog;
        private bool F_needStartScan;
        private bool F_needDisconnect;
        private bool F_needConnectBleDev;
        private bool F_notProcessSelectBleDev;
        private bool F_nowScaning;
        private int cntrNoAnswBleDev;
        private int cntrWdt;
        private int stepWdt;

        private void ShowExComPorts()
        {
            // OrderBy uses the default string order, so "COM10" sorts before "COM2".
            this.listStrComPorts = SerialPort.GetPortNames().OrderBy(name => name).ToList();
            this.ComToolStripMenuItem.DropDownItems.Clear();
            foreach (string name in this.listStrComPorts)
            {
                this.ComToolStripMenuItem.DropDownItems.Add(name, null, new EventHandler(this.ComPortToolStripMenuItem_Click));
            }
        }

        /// <summary>
        /// Opens NameComPort at BaudRate with the parity of ParityComboBox and times SendTimer to the
        /// baud. F_clickPort keeps the baud items' CheckedChanged from reopening the port.
        /// </summary>
        private void openComModbus()
        {
            if (this.ModBus.OpenComPort(this.NameComPort, this.BaudRate, this.ParityComboBox.SelectedIndex))
            {
                this.F_clickPort = true;
                this.RenewShowParComPort();
                this.F_clickPort = false;
            }
            else
            {
                this.ComLabel.Text = "No connection.";
                this.BaudLabel.Text = "Скорость: " + this.BaudRate;
            }
            // Answer wait grows as the rate drops: 9600 baud gives 100+125 = 225 ms, 115200 gives
            // 110 ms, 1200 gives 1100 ms.
            this.setTimerInterval(100 + (1200000 / this.BaudRate));
        }

        private void startOpenModbus()
        {
            if (!string.IsNullOrEmpty(this.NameComPort))
            {
                this.openComModbus();
            }
        }

        /// <summary>
        /// When no port is open, asks every listed port at once for the device info (state 0) and
        /// opens the first whose answer comes from NumDev.
        /// </summary>
        private void startFindDevUsb()
        {
            if (this.ModBus.isOpenPort() || this.F_useBluetooth)
            {
                return;
            }
            this.listUsbClassModBusRTU.Clear();
            foreach (string name in this.listStrComPorts)
            {
                // A link is added for every name, even when opening fails, so list index i keeps
                // naming listStrComPorts[i].
                ClassModBusRTU modBus = new ClassModBusRTU();
                if (modBus.OpenComPort(name, this.BaudRate, this.ParityComboBox.SelectedIndex) && modBus.PrepareSend(this.NumDev, 3, 100, 9))
                {
                    modBus.SendTx();
                }
                this.listUsbClassModBusRTU.Add(modBus);
            }
            this.nameComUsb = "";
            // Up to ten rounds of waiting; at 9600 baud each wait is 50+12 = 62 ms. The search
            // stops at the first valid answer.
            for (int wait = 0; (wait < 10) && (this.nameComUsb == ""); wait++)
            {
                System.Threading.Thread.Sleep(50 + (120000 / this.BaudRate));
                for (int i = 0; (i < this.listUsbClassModBusRTU.Count) && (this.nameComUsb == ""); i++)
                {
                    int num = this.listUsbClassModBusRTU[i].GetReceivedData(ref this.receive);
                    // 23 bytes are address, function, byte count, 18 data bytes (registers
                    // 100..108) and 2 CRC bytes; bytes 3..18 hold the name.
                    if ((num == 23) && (this.receive[0] == this.NumDev) && this.listUsbClassModBusRTU[i].crc16(ref this.receive, 0, num, false))
                    {
                        this.nameComUsb = this.listStrComPorts[i];
                        this.nameDevUsb = Encoding.ASCII.GetString(this.receive, 3, 16).Trim();
                    }
                }
            }
            // Every probe link is closed before the found port is reopened on ModBus.
            foreach (ClassModBusRTU modBus in this.listUsbClassModBusRTU)
            {
                modBus.CloseComPort();
            }
            this.listUsbClassModBusRTU.Clear();
            if (this.nameComUsb != "")
            {
                this.NameComPort = this.nameComUsb;
                this.openComModbus();
                this.SostToolStripStatusLabel.Text = this.nameDevUsb + ": " + this.nameComUsb;
            }
        }

        /// <summary>
        /// Takes next_cntr_send into cntr_send, or DEV_READ_MEAS when nothing is asked, sends its
        /// request and logs it.
        /// </summary>
        private void Ask()
        {
            // Taking the state and resetting next_cntr_send makes the following tick poll
            // measurements, unless a handler queues another state first.
            this.cntr_send = (this.next_cntr_send != EMPTY) ? this.next_cntr_send : DEV_READ_MEAS;
            this.next_cntr_send = EMPTY;
            bool sent;
            switch (this.cntr_send)
            {
                case 0:
                    // Registers 100..108: eight name registers, then the serial number register.
                    sent = this.ModBus.PrepareSend(this.NumDev, 3, 100, 9);
                    break;
                case DEV_READ_MEAS:
                    // 24 registers from 200 hold the 12 measurement floats.
                    sent = this.ModBus.PrepareSend(this.NumDev, 3, 200, 24);
                    break;
                case 2:
                    // Registers 0..48, the whole configuration that ShowConfig shows.
                    sent = this.ModBus.PrepareSend(this.NumDev, 3, 0, 49);
                    break;
                case 10:
                    sent = this.ModBus.PrepareSend(this.NumDev, 6, (ushort) (309 + this.AnNum), (short) this.AnData);
                    break;
                case DEV_AN_SAVE:
                    // Writes the two values of anArr to 298+2·AnNum and the register after it;
                    // AnNum 1 gives 300 and 301.
                    sent = this.ModBus.PrepareSendArr(this.NumDev, (ushort) (298 + (2 * this.AnNum)), new ushort[] { (ushort) this.anArr[0], (ushort) this.anArr[1] });
                    break;
                case 12:
                    sent = this.ModBus.PrepareSend(this.NumDev, 3, (ushort) (298 + (2 * this.AnNum)), 2);
                    break;
                case DEV_SAVE_NAME:
                    // Pads or cuts the name to 16 characters. Encoding.ASCII turns any non-ASCII
                    // character into '?'.
                    byte[] name = Encoding.ASCII.GetBytes(this.confForm.NameTextBox.Text.PadRight(16).Substring(0, 16));
                    ushort[] regs = new ushort[8];
                    for (int i = 0; i < 8; i++)
                    {
                        // Two characters per register, the first as the high byte, so "AB" becomes
                        // 0x4142.
                        regs[i] = (ushort) ((name[2 * i] << 8) | name[(2 * i) + 1]);
                    }
                    sent = this.ModBus.PrepareSendArr(this.NumDev, 100, regs);
                    break;
                case DEV_PASSW_ENTER:
                    sent = this.ModBus.PrepareSend(this.NumDev, 6, 400, (short) this.enterPass);
                    break;
                case DEV_PASSW_NEW_SAVE:
                    sent = this.ModBus.PrepareSend(this.NumDev, 6, 401, (short) this.newPass);
                    break;
                case DEV_PASSW_RESET:
                    sent = this.ModBus.PrepareSend(this.NumDev, 6, 402, 0);
                    break;
                default:
                    // The register is SaveRegs[index] + cntrSaveOnePar, so the second half of a
                    // float goes to the register after the first. For example, state 19 (channel 1
                    // denominator) with half 1 writes register 3.
                    int index = this.cntr_send - DEV_Ch1_NOM_SAVE;
                    sent = this.ModBus.PrepareSend(this.NumDev, 6, (ushort) (SaveRegs[index] + this.cntrSaveOnePar), (short) this.GetSaveValue(index));
                    break;
            }
            if (sent)
            {
                this.ModBus.SendTx();
                this.Debug_Window.richTextBox1.AppendText(Environment.NewLine);
                this.ShowSendData();
            }
        }

        /// <summary>
        /// Handles the answer to the last request. False when nothing came, the CRC is wrong or
        /// another device answered; an error answer shows its code and ends a running save.
        /// </summary>
        private bool Process_Answer()
        {
            // Handles the answer to the last request. Returns false when nothing came, the CRC is
            // wrong or another device answered. An error answer shows its code and ends a running
            // save.
            this.numReceive = this.ModBus.GetReceivedData(ref this.receive);
            if (this.numReceive == 0)
            {
                // The bar flips between 0 and 1 on each silent tick, so a missing answer still
                // shows movement.
                this.TransmProgressBar.Value = (this.TransmProgressBar.Value > 0) ? 0 : 1;
                this.SostToolStripStatusLabel.Text = "нет ответа";
                this.cntrNoAnswDev++;
                return false;
            }
            this.ShowAnswer();
            // The CRC is checked over every received byte, the two CRC bytes included.
            if (!this.ModBus.crc16(ref this.receive, 0, this.numReceive, false))
            {
                this.SostToolStripStatusLabel.Text = "ошибка CRC";
                this.cntrNoAnswDev++;
                return false;
            }
            if (this.receive[0] != this.NumSend)
            {
                this.SostToolStripStatusLabel.Text = "ответ другого устройства: " + this.receive[0];
                this.cntrNoAnswDev++;
                return false;
            }
            // Valid answers step the bar up to Maximum, then wrap it to 0.
            this.TransmProgressBar.Value = (this.TransmProgressBar.Value < this.TransmProgressBar.Maximum) ? (this.TransmProgressBar.Value + 1) : 0;
            if (this.cntrNoAnswDev > 0)
            {
                this.cntrNoAnswDev = 0;
                this.SostToolStripStatusLabel.Text = "";
            }
            // A set high bit in the function byte marks an error answer; byte 2 holds the code. A
            // running save stops, and its unsaved controls stay yellow.
            if ((this.receive[1] & 0x80) != 0)
            {
                this.SostToolStripStatusLabel.Text = "ошибка прибора, код " + this.receive[2];
                this.F_saveAll = false;
                this.F_wasButton = false;
                return true;
            }
            if (this.cntr_send == 0)
            {
                this.confForm.NameTextBox.Text = Encoding.ASCII.GetString(this.receive, 3, 16).Trim();
                // The answer starts at register 100, so register 8 of it is register 108.
                this.confForm.SerialLabel.Text = this.RxReg(8).ToString();
            }
            else if (this.cntr_send == DEV_READ_MEAS)
            {
                for (int i = 0; i < 12; i++)
                {
                    // Each float is read in the host's byte order from bytes 3+4i.
                    this.UdevMgArr[i] = BitConverter.ToSingle(this.receive, 3 + (4 * i));
                    this.UtextBoxArr[i].Text = this.UdevMgArr[i].ToString(this.formatter);
                }
            }
            else if (this.cntr_send == 2)
            {
                this.ShowConfig();
            }
            else if (this.cntr_send == 12)
            {
                this.AnPanel.ShowAnData(this.RxReg(0), this.RxReg(1));
            }
            else if (this.F_saveAll && (this.cntr_send >= DEV_Ch1_NOM_SAVE))
            {
                // A save state repeats until it has written all its halves. Then its control turns
                // white and the next queued state follows, each with cntrSaveOnePar starting again
                // at 0.
                this.cntrSaveOnePar++;
                if (this.cntrSaveOnePar < this.numCnrtSaveOnePar)
                {
                    this.next_cntr_send = this.cntr_send;
                    return true;
                }
                this.GetSaveControls()[this.cntr_send - DEV_Ch1_NOM_SAVE].BackColor = this.NoNeedSaveDevParam;
                this.cntrSaveAll++;
                this.cntrSaveOnePar = 0;
                this.next_cntr_send = this.queueDevSave[this.cntrSaveAll];
                // The two-register states are nominals and denominators below DEV_SHEME_SAVE.
                // State 19 gives (19-18)%3 = 1, so 2 halves; state 20 gives 2, so 1; EMPTY gives
                // 1.
                this.numCnrtSaveOnePar = ((this.next_cntr_send < DEV_SHEME_SAVE) && (((this.next_cntr_send - DEV_Ch1_NOM_SAVE) % 3) != 2)) ? 2 : 1;
                if (this.next_cntr_send != EMPTY)
                {
                    return true;
                }
                // When the queue is done, a configuration read follows and shows what the device
                // now holds.
                this.F_saveAll = false;
                this.next_cntr_send = 2;
            }
            // Only states from DEV_PASSW_ENTER upward report completion of a button action.
            if (this.F_wasButton && (this.cntr_send >= DEV_PASSW_ENTER))
            {
                this.SostToolStripStatusLabel.Text = "выполнено";
                this.F_wasButton = false;
            }
            return true;
        }

        /// <summary>Register reg of a read answer that starts at register 0 of the request.</summary>
        private ushort RxReg(int reg)
        {
            // Registers are big-endian: register 13's low byte is byte 4+26 = 30.
            return (ushort) ((this.receive[3 + (2 * reg)] << 8) | this.receive[4 + (2 * reg)]);
        }

        private void SetIndex(Control cb, int index)
        {
            ((ComboBox) cb).SelectedIndex = (index < ((ComboBox) cb).Items.Count) ? index : -1;
        }

        /// <summary>Shows the configuration (registers 0-48) in the parameter controls.</summary>
        private void ShowConfig()
        {
            Control[] c = this.GetSaveControls();
            // Byte 30 is the low byte of register 13.
            this.F_sqrt3 = this.receive[30] == 1;
            for (int i = 0; i < 3; i++)
            {
                // Channel i's nominal starts at register 4i, and its denominator at register 4i+2
                // (byte 7+8i).
                c[3 * i].Text = this.getFloatFromRxConfig(this.receive, 3 + (8 * i)).ToString(this.formatter);
                c[(3 * i) + 1].Text = BitConverter.ToSingle(this.receive, 7 + (8 * i)).ToString(this.formatter);
                // The multiplier register holds 0, 3 or 6; dividing by 3 gives the Multiple index,
                // so 6 selects entry 2.
                this.SetIndex(c[(3 * i) + 2], this.RxReg(14 + i) / 3);
                // RS port i uses controls 10+6i.. and registers 29+6i..34+6i: number, protocol,
                // baud, conf, indicator parameter and time.
                int rs = 10 + (6 * i);
                c[rs].Text = this.RxReg(29 + (6 * i)).ToString();
                this.SetIndex(c[rs + 1], this.RxReg(30 + (6 * i)));
                this.SetIndex(c[rs + 2], this.RxReg(31 + (6 * i)));
                this.SetIndex(c[rs + 3], this.RxReg(32 + (6 * i)));
                this.SetIndex(c[rs + 4], this.RxReg(33 + (6 * i)) - 1);
                c[rs + 5].Text = (this.RxReg(34 + (6 * i)) / 10f).ToString(this.formatter);
                // Analog output i uses controls 28+4i.. and registers 17+4i..20+4i; begin and end
                // are in tenths.
                int an = 28 + (4 * i);
                this.SetIndex(c[an], this.RxReg(17 + (4 * i)));
                this.SetIndex(c[an + 1], this.RxReg(18 + (4 * i)));
                c[an + 2].Text = (this.RxReg(19 + (4 * i)) / 10f).ToString(this.formatter);
                c[an + 3].Text = (this.RxReg(20 + (4 * i)) / 10f).ToString(this.formatter);
            }
            ushort sheme = this.RxReg(12);
            // Register 12 value 3 or 4 shows the matching scheme text; any other value shows the
            // dash entry.
            this.ShemeComboBox.Text = (sheme == 3) ? this.Sheme55n_49[0] : ((sheme == 4) ? this.Sheme55n_49[1] : this.Sheme54_55c[0]);
            this.BrightTextBox.Text = this.RxReg(47).ToString();
            this.SetIndex(this.PasswEnComboBox, this.RxReg(48));
            // White marks everything as read from the device, clearing any yellow marks left by a
            // stopped save.
            this.SetColorParameters(this.YesParam);
        }

        /// <summary>The parameter controls in the order of their save states, from DEV_Ch1_NOM_SAVE to DEV_PASSW_EN_SAVE.</summary>
        private Control[] GetSaveControls()
        {
            return new Control[] {
                this.Ch1NomTextBox, this.Ch1DenomTextBox, this.Ch1MultComboBox, this.Ch2NomTextBox, this.Ch2DenomTextBox, this.Ch2MultComboBox,
                this.Ch3NomTextBox, this.Ch3DenomTextBox, this.Ch3MultComboBox, this.ShemeComboBox,
                this.RS1NumComboBox, this.RS1ProtComboBox, this.RS1BaudComboBox, this.RS1ConfComboBox, this.Pu25ParRs1comboBox, this.Pu25TimeRs1TextBox,
                this.RS2NumComboBox, this.RS2ProtComboBox, this.RS2BaudComboBox, this.RS2ConfComboBox, this.Pu25ParRs2comboBox, this.Pu25TimeRs2TextBox,
                this.RS3NumComboBox, this.RS3ProtComboBox, this.RS3BaudComboBox, this.RS3ConfComboBox, this.Pu25ParRs3comboBox, this.Pu25TimeRs3TextBox,
                this.An1ParComboBox, this.An1TypeComboBox, this.An1BegTextBox, this.An1EndTextBox,
                this.An2ParComboBox, this.An2TypeComboBox, this.An2BegTextBox, this.An2EndTextBox,
                this.An3ParComboBox, this.An3TypeComboBox, this.An3BegTextBox, this.An3EndTextBox,
                this.BrightTextBox, this.PasswEnComboBox };
        }

        /// <summary>The value that save state DEV_Ch1_NOM_SAVE + index writes; a nominal or denominator by halves (cntrSaveOnePar). With the √3 flag of the last configuration read, a nominal is written multiplied by √3.</summary>
        private ushort GetSaveValue(int index)
        {
            // Indexes 0, 1, 3, 4, 6 and 7 are the float nominals and denominators; every other
            // index is a single register.
            if ((index < 8) && ((index % 3) != 2))
            {
                float[] floats = new float[] { this.K1nomNew, this.K1denomNew, 0f, this.K2nomNew, this.K2denomNew, 0f, this.K3nomNew, this.K3denomNew };
                // When the √3 flag is set, a nominal of 10000 is sent as about 17320.5, which
                // getFloatFromRxConfig reads back as 10000.
                byte[] bytes = BitConverter.GetBytes(((index % 3) == 0) && this.F_sqrt3 ? floats[index] * (float) Math.Sqrt(3.0) : floats[index]);
                // Takes bytes 0-1 or 2-2 +1 of the float's host-order bytes for halves 0 and 1,
                // the first byte of each pair being the high byte.
                return (ushort) ((bytes[2 * this.cntrSaveOnePar] << 8) | bytes[(2 * this.cntrSaveOnePar) + 1]);
            }
            ushort[] values = new ushort[] {
                0, 0, (ushort) this.Ch1MultNew, 0, 0, (ushort) this.Ch2MultNew, 0, 0, (ushort) this.Ch3MultNew, this.ShemeNew,
                this.Rs1NumNew, this.Rs1ProtNew, this.Rs1BaudNew, this.Rs1ConfNew, this.RS1Pu25ParNew, this.RS1Pu25TimeNew,
                this.Rs2NumNew, this.Rs2ProtNew, this.Rs2BaudNew, this.Rs2ConfNew, this.RS2Pu25ParNew, this.RS2Pu25TimeNew,
                this.Rs3NumNew, this.Rs3ProtNew, this.Rs3BaudNew, this.Rs3ConfNew, this.RS3Pu25ParNew, this.RS3Pu25TimeNew,
                this.An1ParNew, this.An1TypeNew, this.An1BegNew, this.An1EndNew, this.An2ParNew, this.An2TypeNew, this.An2BegNew, this.An2EndNew,
                this.An3ParNew, this.An3TypeNew, this.An3BegNew, this.An3EndNew, this.BrightNew, this.PasswEnNew };
            // The zeros stand at float slots, which the branch above always handles.
            return values[index];
        }

        /// <summary>queueDevSave gets the save state of every control that needs saving, in state order, then EMPTY.</summary>
        private void MakeQueueSaving()
        {
            Control[] c = this.GetSaveControls();
            int num = 0;
            for (int i = 0; i < c.Length; i++)
            {
                if (c[i].BackColor == this.NeedSaveDevParam)
                {
                    this.queueDevSave[num++] = DEV_Ch1_NOM_SAVE + i;
                }
            }
            // The EMPTY marker ends the queue, and Process_Answer ends saving when it reaches it.
            this.queueDevSave[num] = EMPTY;
        }

        /// <summary>
        /// One tick of the search by serial number: at each rate of arrFindBaudRate the find request
        /// goes to address 254, and the answer brings the device's address. With no answer at any
        /// rate, oldBaudRate comes back.
        /// </summary>
        private void WorkFind()
        {
            // The first tick at a rate opens the port at that rate and sends the serial number to
            // register 500 at address 254. The serial text must parse as 0..65535 for
            // Convert.ToUInt16.
            if (this.cntrWaitFind == 0)
            {
                this.BaudRate = this.arrFindBaudRate[this.cntrFind];
                this.ModBus.OpenComPort(this.NameComPort, this.BaudRate, this.ParityComboBox.SelectedIndex);
                if (this.ModBus.PrepareSend(0xfe, 6, 500, (short) Convert.ToUInt16(this.findDev.SerialTextBox.Text)))
                {
                    this.ModBus.SendTx();
                    this.Debug_Window.richTextBox1.AppendText(Environment.NewLine);
                    this.ShowSendData();
                }
                this.cntrWaitFind = 1;
                return;
            }
            this.numReceive = this.ModBus.GetReceivedData(ref this.receive);
            // A valid answer is an 8-byte echo of function 6; its address byte becomes NumDev.
            if ((this.numReceive == 8) && (this.receive[1] == 6) && this.ModBus.crc16(ref this.receive, 0, 8, false))
            {
                this.ShowAnswer();
                this.NumDev = this.receive[0];
                this.NumDev1ComboBox.Text = this.NumDev.ToString();
                this.openComModbus();
                this.findDev.ResultLabel.Text = "Найден: адрес " + this.NumDev + ", скорость " + this.BaudRate;
                // State 0 ends the search, since ticks run WorkFind only while next_cntr_send
                // holds DEV_FIND_BY_SN, and reads the found device's name.
                this.next_cntr_send = 0;
            }
            else if (++this.cntrWaitFind > 3)
            {
                this.cntrWaitFind = 0;
                if (++this.cntrFind >= this.arrFindBaudRate.Length)
                {
                    this.BaudRate = this.oldBaudRate;
                    this.openComModbus();
                    this.findDev.ResultLabel.Text = "не найден";
                    // EMPTY ends the search, and the next tick polls measurements at the restored
                    // rate.
                    this.next_cntr_send = EMPTY;
                }
            }
        }

        /// <summary>The indicator parameter number 1..3 of its name.</summary>
        private ushort getAnParamFromStr(string str)
        {
            // "I1" gives 1 and "I3" gives 3; an unknown name gives 0, since IndexOf returns -1.
            return (ushort) (Array.IndexOf(this.IndPU25Param54c, str) + 1);
        }

        /// <summary>
        /// After myWorkVsElements.OnlyFloatLength(sender, 5) has run, parses the text with the
        /// comma formatter. "2,5" gives 2.5, and empty text gives 0.
        /// </summary>
        private float Pu25TimeRsTextBox_TextChanged(object sender, EventArgs e)
        {
            this.myWorkVsElements.OnlyFloatLength(sender, 5);
            TextBox tb = (TextBox) sender;
            float ff = 0f;
            if (tb.Text.Length > 0)
            {
                ff = Convert.ToSingle(tb.Text, this.formatter);
            }
            return ff;
        }

        private bool CheckEnsDevices(string name)
        {
            // Prefix match: "C9254T-01" is accepted through "C9254T"; null is refused.
            return (name != null) && this.EnsDevices.Any(dev => name.StartsWith(dev));
        }

        private void StartConnectBleDev()
        {
            // The id comes from devBleNameIdList by the chosen name. If no entry has that name,
            // the connection attempt is given up.
            DevBle_Name_Id dev = this.devBleNameIdList.Find(d => d.Name == this.CheckBleDevName);
            this.showBleWait();
            this.bleForm.FindBleLabel.Text = "Подключение...";
            if (dev != null)
            {
                this.bleExchange.ConnectDevice(dev.Id);
            }
            else
            {
                this.CantConBleDev();
            }
        }

        /// <summary>
        /// Falls back to serial mode with no link. Any checked list item is unchecked with
        /// F_notProcessSelectBleDev set, marking the change as made here; the next normal tick
        /// clears the flag.
        /// </summary>
        private void CantConBleDev()
        {
            this.F_useBluetooth = false;
            this.F_BleChangeDev = false;
            this.StopWatchDogTimer();
            this.ComLabel.Text = "No connection.";
            this.BaudLabel.Text = "";
            this.bleForm.FindBleLabel.Text = "Нет подключения";
            for (int i = 0; i < this.bleForm.BleListBox.Items.Count; i++)
            {
                if (this.bleForm.BleListBox.GetItemChecked(i))
                {
                    this.F_notProcessSelectBleDev = true;
                    this.bleForm.BleListBox.SetItemChecked(i, false);
                }
            }
        }

        /// <summary>
        /// Only the labels change; the flags and the connection state stay as they are.
        /// </summary>
        private void ShowBleIsDisconnected()
        {
            this.ComLabel.Text = "No connection.";
            this.BaudLabel.Text = "";
            this.bleForm.FindBleLabel.Text = "Отключено";
        }

        /// <summary>After the first answer over BLE, the connected device is checked in the list.</summary>
        private void SelCheckConnectedDevice()
        {
            // The item is checked only if it is not already checked, and then with
            // F_notProcessSelectBleDev set.
            int i = this.bleForm.BleListBox.Items.IndexOf(this.CheckBleDevName);
            if ((i >= 0) && !this.bleForm.BleListBox.GetItemChecked(i))
            {
                this.F_notProcessSelectBleDev = true;
                this.bleForm.BleListBox.SetItemChecked(i, true);
            }
            this.bleForm.FindBleLabel.Text = "Подключено: " + this.CheckBleDevName;
        }

        /// <summary>
        /// From here ticks send over BLE. State 0 reads name and serial first, and the first answer
        /// checks the device in the list.
        /// </summary>
        private void BleExchange_Event_IsConnected()
        {
            this.F_useBluetooth = true;
            this.F_BleChangeDev = false;
            this.F_waitFirstAnsewBle = true;
            this.ComLabel.Text = this.CheckBleDevName + ": Connected";
            this.BaudLabel.Text = "Bluetooth";
            this.next_cntr_send = 0;
        }

        /// <summary>A disconnect that was asked for goes on to the scan or the connection that asked for it.</summary>
        private void BleExchange_Event_IsDisconnected()
        {
            // A scan request takes precedence over a pending connection. A disconnect that neither
            // asked for ends the device change and shows the link as down.
            this.F_useBluetooth = false;
            this.F_needDisconnect = false;
            if (this.F_needStartScan)
            {
                this.F_needStartScan = false;
                this.StopWatchDogTimer();
                this.StartSearchBleDev();
            }
            else if (this.F_needConnectBleDev)
            {
                this.F_needConnectBleDev = false;
                this.StartConnectBleDev();
            }
            else
            {
                this.F_BleChangeDev = false;
                this.ShowBleIsDisconnected();
            }
        }

        private void BleExchange_Event_RemovedScan(BluetoothLEDeviceDisplay bLDD)
        {
            // The same index is removed from both lists, keeping them in step.
            int i = this.devBleNameIdList.FindIndex(d => d.Id == bLDD.Id);
            if (i >= 0)
            {
                this.devBleNameIdList.RemoveAt(i);
                this.bleForm.BleListBox.Items.RemoveAt(i);
            }
        }

        private void BleExchange_Event_CantConnect()
        {
            // A failed connection leaves BLE mode the same way as a device that could not be
            // found.
            this.CantConBleDev();
        }
    }
}
