// Stand-in for the E104-BT52 BLE module's exchange class and for Windows' BLE stack
// (Windows.Devices.Enumeration, BluetoothLEDeviceDisplay). There is no radio here: a scan ends
// with no device found, raised from a timer, and a connection attempt fails with Event_CantConnect.
namespace Windows.Devices.Enumeration
{
}

namespace E8conf101
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    /// <summary>A device seen by a BLE scan.</summary>
    public class BluetoothLEDeviceDisplay
    {
        public string Name { get; set; }

        public string Id { get; set; }
    }

    public class E104bt52exchange
    {
        public delegate void StartScan();

        public delegate void AddDevice(BluetoothLEDeviceDisplay device);

        public delegate void IsConnected();

        public delegate void IsDisconnected();

        public delegate void EnumEndScan();

        public delegate void StopScan();

        public delegate void RemovedScan(BluetoothLEDeviceDisplay device);

        public delegate void CantConnect();

        public event StartScan Event_StartScan;

        public event AddDevice Event_AddDevice;

        public event IsConnected Event_IsConnected;

        public event IsDisconnected Event_IsDisconnected;

        public event EnumEndScan Event_EnumEndScan;

        public event StopScan Event_StopScan;

        public event RemovedScan Event_RemovedScan;

        public event CantConnect Event_CantConnect;

        private Timer timer = new Timer { Interval = 1000 };
        private bool F_connecting;

        public E104bt52exchange()
        {
            this.timer.Tick += new EventHandler(this.Timer_Tick);
        }

        /// <summary>Starts a scan; with no radio it ends at the next timer tick with no device.</summary>
        public void ScanBleDevices()
        {
            this.F_connecting = false;
            this.timer.Start();
            if (this.Event_StartScan != null)
            {
                this.Event_StartScan();
            }
        }

        public void StopBleDeviceWatcher()
        {
            if (this.timer.Enabled && !this.F_connecting)
            {
                this.timer.Stop();
                if (this.Event_StopScan != null)
                {
                    this.Event_StopScan();
                }
            }
        }

        /// <summary>Starts connecting to the device with this id; with no radio it fails at the next timer tick.</summary>
        public void ConnectDevice(string id)
        {
            this.F_connecting = true;
            this.timer.Start();
        }

        public bool isConnected()
        {
            return false;
        }

        public void Disconnect()
        {
        }

        public Task WriteE104bleHex(byte[] data)
        {
            return Task.FromResult(0);
        }

        public bool GetReadDataE104(out byte[] data)
        {
            data = null;
            return false;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            this.timer.Stop();
            if (this.F_connecting)
            {
                this.F_connecting = false;
                if (this.Event_CantConnect != null)
                {
                    this.Event_CantConnect();
                }
            }
            else if (this.Event_EnumEndScan != null)
            {
                this.Event_EnumEndScan();
            }
        }
    }
}
