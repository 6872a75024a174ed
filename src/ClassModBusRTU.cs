namespace E8conf101
{
    using System;
    using System.IO.Ports;

    /// <summary>
    /// Modbus RTU over a serial port. Mono's SerialPort raises no DataReceived, so every call that
    /// asks for received data first moves what BytesToRead holds into the receive ring.
    /// </summary>
    public class ClassModBusRTU
    {
        public int Rx_Lenght = 512;
        private SerialPort port;
        private byte[] rxRing;
        private int rxWrite;
        private int rxAnswerStart;
        private int rxAnswerCount;
        private int rxIndCount;
        private byte[] sendBuf = new byte[8];
        private byte[] sendArrBuf = new byte[256];
        private int sendArrLen;
        private bool F_sendArr;

        public ClassModBusRTU()
        {
            this.rxRing = new byte[this.Rx_Lenght];
        }

        public bool OpenComPort(string name, int baud, int parity)
        {
            this.CloseComPort();
            try
            {
                this.port = new SerialPort(name, baud, (parity == 1) ? Parity.Odd : ((parity == 2) ? Parity.Even : Parity.None), 8, StopBits.One);
                this.port.Open();
                return true;
            }
            catch
            {
                this.port = null;
                return false;
            }
        }

        public bool isOpenPort()
        {
            return (this.port != null) && this.port.IsOpen;
        }

        public void CloseComPort()
        {
            if (this.port != null)
            {
                try
                {
                    this.port.Close();
                }
                catch
                {
                }
                this.port = null;
            }
        }

        public bool PrepareSend(byte dev, byte func, ushort reg, short value)
        {
            if (!this.isOpenPort())
            {
                return false;
            }
            this.sendBuf[0] = dev;
            this.sendBuf[1] = func;
            this.sendBuf[2] = (byte) (reg >> 8);
            this.sendBuf[3] = (byte) reg;
            this.sendBuf[4] = (byte) (value >> 8);
            this.sendBuf[5] = (byte) value;
            this.crc16(ref this.sendBuf, 0, 8, true);
            this.F_sendArr = false;
            return true;
        }

        public bool PrepareSendArr(byte dev, ushort reg, ushort[] values)
        {
            if (!this.isOpenPort())
            {
                return false;
            }
            this.sendArrBuf[0] = dev;
            this.sendArrBuf[1] = 0x10;
            this.sendArrBuf[2] = (byte) (reg >> 8);
            this.sendArrBuf[3] = (byte) reg;
            this.sendArrBuf[4] = (byte) (values.Length >> 8);
            this.sendArrBuf[5] = (byte) values.Length;
            this.sendArrBuf[6] = (byte) (values.Length * 2);
            for (int i = 0; i < values.Length; i++)
            {
                this.sendArrBuf[7 + (2 * i)] = (byte) (values[i] >> 8);
                this.sendArrBuf[8 + (2 * i)] = (byte) values[i];
            }
            this.sendArrLen = 9 + (2 * values.Length);
            this.crc16(ref this.sendArrBuf, 0, this.sendArrLen, true);
            this.F_sendArr = true;
            return true;
        }

        public void SendTx()
        {
            if (this.isOpenPort())
            {
                this.ReadPort();
                this.rxAnswerStart = this.rxWrite;
                this.rxAnswerCount = 0;
                try
                {
                    if (this.F_sendArr)
                    {
                        this.port.Write(this.sendArrBuf, 0, this.sendArrLen);
                    }
                    else
                    {
                        this.port.Write(this.sendBuf, 0, 8);
                    }
                }
                catch
                {
                }
            }
        }

        public void GetSendData(ref byte[] buf)
        {
            Array.Copy(this.sendBuf, buf, Math.Min(buf.Length, this.sendBuf.Length));
        }

        public void GetSendArrData(ref byte[] buf)
        {
            Array.Copy(this.sendArrBuf, buf, Math.Min(buf.Length, this.sendArrBuf.Length));
        }

        /// <summary>Copies the answer received since SendTx to buf from index 0 and returns its length.</summary>
        public int GetReceivedData(ref byte[] buf)
        {
            this.ReadPort();
            int count = Math.Min(this.rxAnswerCount, buf.Length);
            this.CopyFromRing(this.rxAnswerStart, buf, count);
            return count;
        }

        /// <summary>Copies the whole ring to buf; startInd is the ring index of the last byte. Returns the count new since the last call.</summary>
        public int GetReceivedDataInd(ref byte[] buf, out int startInd)
        {
            this.ReadPort();
            this.CopyFromRing(0, buf, Math.Min(buf.Length, this.Rx_Lenght));
            startInd = ((this.rxWrite - 1) + this.Rx_Lenght) % this.Rx_Lenght;
            int count = this.rxIndCount;
            this.rxIndCount = 0;
            return count;
        }

        /// <summary>The bytes new since the last call, or null when none came.</summary>
        public byte[] GetReceivedDataInd()
        {
            this.ReadPort();
            if (this.rxIndCount == 0)
            {
                return null;
            }
            byte[] buf = new byte[this.rxIndCount];
            this.CopyFromRing(((this.rxWrite - this.rxIndCount) + this.Rx_Lenght) % this.Rx_Lenght, buf, buf.Length);
            this.rxIndCount = 0;
            return buf;
        }

        /// <summary>
        /// CRC-16/Modbus of buf[start .. start + len - 2), low byte first in the last two bytes. add
        /// writes it there; else it is checked. False when start + len passes the buffer.
        /// </summary>
        public bool crc16(ref byte[] buf, int start, int len, bool add)
        {
            if ((start < 0) || (len < 3) || ((start + len) > buf.Length))
            {
                return false;
            }
            ushort crc = 0xffff;
            for (int i = start; i < ((start + len) - 2); i++)
            {
                crc ^= buf[i];
                for (int j = 0; j < 8; j++)
                {
                    crc = ((crc & 1) != 0) ? ((ushort) ((crc >> 1) ^ 0xa001)) : ((ushort) (crc >> 1));
                }
            }
            if (add)
            {
                buf[(start + len) - 2] = (byte) crc;
                buf[(start + len) - 1] = (byte) (crc >> 8);
                return true;
            }
            return (buf[(start + len) - 2] == ((byte) crc)) && (buf[(start + len) - 1] == ((byte) (crc >> 8)));
        }

        public void OnlyWrite(byte[] buffer, int offset, int count)
        {
            try
            {
                this.port.Write(buffer, offset, count);
            }
            catch
            {
            }
        }

        public int OnlyRead(ref byte[] buffer, int offset, int count, int lenRd)
        {
            try
            {
                int num = Math.Min(this.port.BytesToRead, Math.Min(count, lenRd));
                return (num > 0) ? this.port.Read(buffer, offset, num) : 0;
            }
            catch
            {
                return 0;
            }
        }

        private void ReadPort()
        {
            if (!this.isOpenPort())
            {
                return;
            }
            try
            {
                int num = this.port.BytesToRead;
                while (num > 0)
                {
                    byte[] buf = new byte[num];
                    num = this.port.Read(buf, 0, num);
                    for (int i = 0; i < num; i++)
                    {
                        this.rxRing[this.rxWrite] = buf[i];
                        this.rxWrite = (this.rxWrite + 1) % this.Rx_Lenght;
                    }
                    this.rxAnswerCount = Math.Min(this.rxAnswerCount + num, this.Rx_Lenght);
                    this.rxIndCount = Math.Min(this.rxIndCount + num, this.Rx_Lenght);
                    num = this.port.BytesToRead;
                }
            }
            catch
            {
            }
        }

        private void CopyFromRing(int start, byte[] buf, int count)
        {
            for (int i = 0; i < count; i++)
            {
                buf[i] = this.rxRing[(start + i) % this.Rx_Lenght];
            }
        }
    }
}
