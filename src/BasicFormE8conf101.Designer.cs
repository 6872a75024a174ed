using System;
using System.Drawing;
using System.Windows.Forms;

namespace E8conf101
{
    public partial class BasicFormE8conf101 : Form
    {
        //---------------------------------------Обработка событий созданных уже при создании формы--------------
        private void BleExchange_Event_AddDevice(BluetoothLEDeviceDisplay bLDD)
        {
            bleForm.Invoke(new MethodInvoker(delegate
            {
                bool F_nash = false;
                string Name = bLDD.Name;
                string Id = bLDD.Id;

                int oldNum = 0;
                for (int i = 0; i < devBleNameIdList.Count; i++)
                {
                    if (devBleNameIdList[i].Name == Name && devBleNameIdList[i].Id == Id)
                    {
                        F_nash = true;
                        oldNum = i;
                    }
                }

                if (F_nash)
                {
                    bleForm.BleListBox.Items.RemoveAt(oldNum);
                    devBleNameIdList.RemoveAt(oldNum);

                }

                if (CheckEnsDevices(Name)) 
                {
                    bleForm.BleListBox.Items.Add(Name);
                    DevBle_Name_Id dbni = new DevBle_Name_Id();
                    dbni.Name = bLDD.Name;
                    dbni.Id = bLDD.Id;
                    devBleNameIdList.Add(dbni);
                }
            }));
        }

        private void BleExchange_Event_StopScan()
        {
            bleForm.Invoke(new MethodInvoker(delegate
            {
                bleForm.ScanProgressBar.Value = 0;
            }));

            if (F_nowScaning) 
            {
                bleExchange.ScanBleDevices();
            }

        }

        private void BleExchange_Event_EnumEndScan()
        {
            bleForm.Invoke(new MethodInvoker(delegate
            {
                bleForm.ScanProgressBar.Value = 0;
            }));

            if (F_nowScaning) 
            {
                bleExchange.ScanBleDevices();
            }
        }

        private void BleExchange_Event_StartScan()
        {
            //нечего не обрабатывем - ждём приход сообщения что конец поиска
        }
        //---------------------------------------------------------------------------
        void MakeNewObjectBleExchange() 
        {
            bleExchange = new E104bt52exchange();

            bleExchange.Event_StartScan += new E104bt52exchange.StartScan(BleExchange_Event_StartScan);
            bleExchange.Event_AddDevice += new E104bt52exchange.AddDevice(BleExchange_Event_AddDevice);
            bleExchange.Event_IsConnected += new E104bt52exchange.IsConnected(BleExchange_Event_IsConnected);
            bleExchange.Event_IsDisconnected += new E104bt52exchange.IsDisconnected(BleExchange_Event_IsDisconnected);
            bleExchange.Event_EnumEndScan += new E104bt52exchange.EnumEndScan(BleExchange_Event_EnumEndScan);
            bleExchange.Event_StopScan += new E104bt52exchange.StopScan(BleExchange_Event_StopScan);
            bleExchange.Event_RemovedScan += new E104bt52exchange.RemovedScan(BleExchange_Event_RemovedScan);
            bleExchange.Event_CantConnect += new E104bt52exchange.CantConnect(BleExchange_Event_CantConnect);
        }

        private void StartSearchBleDev() 
        {

            F_nowScaning = true;

            MakeNewObjectBleExchange();

            bleExchange.ScanBleDevices();
        }

        private void showBleWait() 
        {
            ComLabel.Text = "Bluetooth wait";
            BaudLabel.Text = "";
        }
        //--------------Обработчики событий на форме выбора блютуса--------------------------
        private void BleForm_Event_BleStartScaning()
        {
            showBleWait();
            bleForm.BleListBox.Items.Clear();
            devBleNameIdList.Clear();

            if (!F_wasWatchDog)
            {
                if (bleExchange != null)
                {
                    if (bleExchange.isConnected())
                    {
                        F_needStartScan = true;
                        F_needDisconnect = true;
                        bleExchange.Disconnect();
                        StartWatchDogTimer();
                        return;
                    }
                }

                F_needStartScan = false;
                StartSearchBleDev();
            }
            else
            {
                StopWatchDogTimer();
                F_needStartScan = false;
                StartSearchBleDev();
            }
        }

        private void BleForm_Event_BleStopScaning()
        {
            F_nowScaning = false;
            bleExchange.StopBleDeviceWatcher();
        }

        private void BleForm_Event_SelectBleDev(string bleName, bool check)
        {
            this.Invoke(new MethodInvoker(delegate
            {
                if (!F_notProcessSelectBleDev)
                {
                    CheckBleDevName = bleName;
                    ComLabel.Text = "Bluetooth wait";
                    BaudLabel.Text = "";
                    bleExchange.StopBleDeviceWatcher();
                    StartWatchDogTimer();
                    F_BleChangeDev = true;

                    if (check)
                    {
                        if (bleExchange.isConnected())
                        {
                            F_needConnectBleDev = true;
                            F_needDisconnect = true;
                            bleExchange.Disconnect();
                        }
                        else
                        {
                            F_needConnectBleDev = false;
                            StartConnectBleDev();
                        }
                    }

                    else
                    {
                        if (bleExchange.isConnected())
                        {

                            F_needConnectBleDev = false;
                            F_needDisconnect = true;
                            bleForm.FindBleLabel.Text = "Отключение...";
                            bleExchange.Disconnect();
                        }
                    }

                }
                F_notProcessSelectBleDev = false;
            }));
        }

        //-----------------------------------------------------------------------------------
        //--------------------------------События меню-------------------------------------------------
        private void scanBluetoothToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            if (ModBus.isOpenPort())
            {
                F_noReactClickPort = true;
                ModBus.CloseComPort();
                ComLabel.Text = "No connection.";
                BaudLabel.Text = "____________";
                foreach (var item in ComToolStripMenuItem.DropDownItems)
                {
                    ToolStripMenuItem tsmi = item as ToolStripMenuItem;

                    tsmi.Checked = false;
                }
            }

            if (devBleNameIdList == null)
            {
                bleForm.FindBleLabel.Text = "Нажмите Поиск.";
            }
            else
            {
                if (devBleNameIdList.Count > 0)
                {
                    bleForm.FindBleLabel.Text = "Найденные:";
                }
                else
                {
                    bleForm.FindBleLabel.Text = "Нажмите Поиск.";
                }
            }
            bleForm.ScanProgressBar.Value = 0;

            bleForm.BringToFront();
            bleForm.Show();
            Point loc = this.Location;
            loc.X += 350;
            loc.Y += 16;
            bleForm.Location = loc;

            bleForm.Show();

            F_noReactClickPort = false;
        }

        //---------------------------------Элементы на форме----------------------------------------
        // список, чтоб выбирать число главных фидеров
        private void Ch3MultComboBox_TextChanged(object sender, System.EventArgs e)
        {
            myWorkVsElements.ComboBoxAll_TextChanged(sender);
            short qq = (short)(sender as ComboBox).SelectedIndex;
            if (qq >= 0)
                Ch3MultNew = (short)(qq * 3);
        }

        private void Pu25TimeRs2TextBox_TextChanged(object sender, System.EventArgs e)
        {
        }

        private ushort GetNewSheme(ComboBox com) 
        {
            ushort retVal = 0;
            string com_text = com.Text;

            if (com_text.Equals(Sheme55n_49[0]))
            {
                retVal = 3;
            }
            else if (com_text.Equals(Sheme55n_49[1]))
            {
                retVal = 4;
            }

            return retVal;

        }
        //----------------------------------------------------------------------
         /// <summary>
        ///  Кнопка Сохранить
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveButton_Click_1(object sender, System.EventArgs e)
        {
            MakeQueueSaving();

            if (queueDevSave[0] != EMPTY)
            {
                next_cntr_send = queueDevSave[0];
                F_wasButton = true;
                cntrSaveOnePar = 0;

                switch (next_cntr_send)
                {
                    case DEV_Ch1_NOM_SAVE: case DEV_Ch1_DENOM_SAVE: case DEV_Ch2_NOM_SAVE: case DEV_Ch2_DENOM_SAVE: case DEV_Ch3_NOM_SAVE: case DEV_Ch3_DENOM_SAVE: numCnrtSaveOnePar = 2; break;
                    default: numCnrtSaveOnePar = 1; break;
                }

                cntrSaveAll = 0;
                F_saveAll = true;
            }
        }
        //------------------работа с выводом программы----------------------------
        private async void SendData(byte[] buffer, int offset, int count)
        {
            if (F_useBluetooth)
            {
                byte[] write_hex = new byte[count];
                for (int i = offset; i < (count + offset); i++)
                {
                    write_hex[i - offset] = buffer[i];
                }

                try
                {
                    await bleExchange.WriteE104bleHex(write_hex);
                }
                catch
                {
                }
            }
            else
            {
                if (ModBus.isOpenPort())
                {
                    ModBus.OnlyWrite(buffer, offset, count);
                }
            }
        }

        /// <summary>
        /// функция чтения
        /// </summary>
        /// <param name="buffer"> для чтения значений</param>
        /// <param name="offset"> смещение</param>
        /// <param name="count">сколько записывать максимум</param>
        /// <param name="lenRd">сколько надо читать</param>
        /// <returns></returns>
        private int ReadData(ref byte[] buffer, int offset, int count, int lenRd)
        {
            int retVal = 0;
            if (F_useBluetooth)
            {
                byte[] buf;
                if (bleExchange.GetReadDataE104(out buf))
                {
                    buffer = buf;
                    retVal = buf.Length;
                }
                else
                {
                    retVal = 0;
                }
            }
            else
            {
                if (ModBus.isOpenPort())
                {
                    retVal = ModBus.OnlyRead( ref buffer, offset, count, lenRd);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Запуск конфигуратора реле, цифр входов
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RelayDIConfButton_Click(object sender, System.EventArgs e)
        {
            string par = "n";
            if (ParityComboBox.SelectedIndex == 1)
                par = "o";
            else if (ParityComboBox.SelectedIndex == 2)
                par = "e";

            this.Hide();
            string[] args = new string[6];
            args[0] = "-";
            args[1] = "-";
            args[2] = NameComPort;
            args[3] = BaudRate.ToString();
            args[4] = par;
            args[5] = NumDev.ToString();

            E8_SetRelay.Form1 Form1 = new E8_SetRelay.Form1(this, args);
            Form1.Event_ComPortWriteForm1 += new E8_SetRelay.Form1.ComPortWrite(RelayDIform_Event_ComPortWriteForm1);
            Form1.Event_ComPortReadForm1 += new E8_SetRelay.Form1.ComPortRead(RelayDIform_Event_ComPortReadForm1);
            SendTimer.Enabled = false;
            F_needStartSendTimer = true;
            Form1.Show();
            Form1.Activate();
        }

        private int RelayDIform_Event_ComPortReadForm1(ref byte[] buffer, int offset, int count, int lenRd)
        {
            return ReadData(ref buffer,offset,count,lenRd);
        }

        private void RelayDIform_Event_ComPortWriteForm1(byte[] buffer, int offset, int count)
        {
            SendData(buffer, offset, count);
        }

        /// <summary>
        /// Запуск для подстроек протокола МЭК 101
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Prot101tunButton_Click(object sender, System.EventArgs e)
        {
            string par = "n";

            if (ParityComboBox.SelectedIndex == 1)
                par = "o";
            else if (ParityComboBox.SelectedIndex == 2)
                par = "e";

            this.Hide();
            string[] args = new string[6];
            args[0] = "-";
            args[1] = "-";
            args[2] = NameComPort;
            args[3] = BaudRate.ToString();
            args[4] = par;
            args[5] = NumDev.ToString();

            E8_Trimm_101.FormIEC101 formIec101 = new E8_Trimm_101.FormIEC101(this, args);
            formIec101.Event_ComPortWriteFormIEC101 += new E8_Trimm_101.FormIEC101.ComPortWrite(FormIEC101_Event_ComPortWriteFormIEC101);
            formIec101.Event_ComPortReadFormIEC101 += new E8_Trimm_101.FormIEC101.ComPortRead(FormIEC101_Event_ComPortReadFormIEC101);
            SendTimer.Enabled = false;
            F_needStartSendTimer = true;
            formIec101.Show();
            formIec101.Activate();
        }

        private int FormIEC101_Event_ComPortReadFormIEC101(ref byte[] buffer, int offset, int count, int lenRd)
        {
            return ReadData(ref buffer, offset, count, lenRd);
        }

        private void FormIEC101_Event_ComPortWriteFormIEC101(byte[] buffer, int offset, int count)
        {
            SendData(buffer, offset, count);
        }

        /// <summary>
        /// кнопка запуска конфииурятора индикации
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IndConfButton_Click(object sender, System.EventArgs e)
        {
            string par="n";
            if (ParityComboBox.SelectedIndex == 1)
                par = "o";
            else if (ParityComboBox.SelectedIndex == 2)
                par = "e";

            this.Hide();
            string[] args = new string[6];
            args[0] = "-";
            args[1] = "-";
            args[2] = NameComPort;
            args[3] = BaudRate.ToString();
            args[4] = par;
            args[5] = NumDev.ToString();

            TrimmInd_3c.FormIND1 formIND1 = new TrimmInd_3c.FormIND1(this, args);
            formIND1.Event_ComPortReadFormIND1 += new TrimmInd_3c.FormIND1.ComPortRead(FormIND1_Event_ComPortReadFormIND1);
            formIND1.Event_ComPortWriteFormIND1 += new TrimmInd_3c.FormIND1.ComPortWrite(FormIND1_Event_ComPortWriteFormIND1);
            SendTimer.Enabled = false;
            F_needStartSendTimer = true;
            formIND1.Show();
            formIND1.Activate();
        }

        private void FormIND1_Event_ComPortWriteFormIND1(byte[] buffer, int offset, int count)
        {
            SendData(buffer, offset, count);
        }
        //---------------------------------------НАстройки сети (IP, MAC)------------------------------
        /// <summary>
        /// кнопка запуска конфигуратора сети
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EthConfButton_Click(object sender, System.EventArgs e)
        {
            string par = "n";
            if (ParityComboBox.SelectedIndex == 1)
                par = "o";
            else if (ParityComboBox.SelectedIndex == 2)
                par = "e";

            this.Hide();
            string[] args = new string[6];
            args[0] = "-";
            args[1] = "-";
            args[2] = NameComPort;
            args[3] = BaudRate.ToString();
            args[4] = par;
            args[5] = NumDev.ToString();
            SettingEthernet.SetEthernet SetEth = new SettingEthernet.SetEthernet(this, args);
            SetEth.Event_ComPortReadFormEthernet += new SettingEthernet.SetEthernet.ComPortRead(SetEthernet_Event_ComPortReadFormEthernet);
            SetEth.Event_ComPortWriteFormEthernet += new SettingEthernet.SetEthernet.ComPortWrite(SetEthernet_Event_ComPortWriteFormEthernet);
            SendTimer.Enabled = false;
            F_needStartSendTimer = true;
            SetEth.Show();
            SetEth.Activate();
        }

        private void SetEthernet_Event_ComPortWriteFormEthernet(byte[] buffer, int offset, int count)
        {
            SendData(buffer, offset, count);
        }

        private int SetEthernet_Event_ComPortReadFormEthernet(ref byte[] buffer, int offset, int count, int lenRd)
        {
            return ReadData(ref buffer, offset, count, lenRd);
        }
        //------------------------------------------------------------------------------------
        private void ShemeComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            myWorkVsElements.ComboBoxAll_TextChanged(sender);
            ComboBox com = sender as ComboBox;
            ShemeNew = GetNewSheme(com);
        }

        private int FormIND1_Event_ComPortReadFormIND1(ref byte[] buffer, int offset, int count, int lenRd)
        {
            return ReadData( ref buffer , offset , count, lenRd);
        }
        //****************************************Действия с элементами на форме**************************
        private void Pu25TimeRs1TextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                float qq = Pu25TimeRsTextBox_TextChanged(sender, e);
                RS1Pu25TimeNew = (ushort)(qq*10);
            }
        }

        private void Pu25TimeRs1TextBox_Leave(object sender, System.EventArgs e)
        {
            {
                float qq = Pu25TimeRsTextBox_TextChanged(sender, e);
                RS1Pu25TimeNew = (ushort)(qq*10);
            }
        }

        private void Pu25TimeRs2TextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                float qq = Pu25TimeRsTextBox_TextChanged(sender, e);
                RS2Pu25TimeNew = (ushort)(qq*10);
            }
        }

        private void Pu25TimeRs2TextBox_Leave(object sender, System.EventArgs e)
        {
            float qq = Pu25TimeRsTextBox_TextChanged(sender, e);
            RS2Pu25TimeNew = (ushort)(qq*10);
        }

        private void Pu25TimeRs3TextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                float qq = Pu25TimeRsTextBox_TextChanged(sender, e);
                RS3Pu25TimeNew = (ushort)(qq*10);
            }
        }

        private void Pu25TimeRs3TextBox_Leave(object sender, System.EventArgs e)
        {
            float qq = Pu25TimeRsTextBox_TextChanged(sender, e);
            RS3Pu25TimeNew = (ushort)(qq*10);
        }

        private void An1BegTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                myWorkVsElements.OnlyFloatLength(sender, 6);
                TextBox tb = sender as TextBox;
                float ff = 0;
                if (tb.Text.Length > 0)
                    ff = Convert.ToSingle(tb.Text, formatter);
                ff *= 10;
                An1BegNew = (ushort)ff;
            }
        }

        private void An1BegTextBox_Leave(object sender, System.EventArgs e)
        {
            myWorkVsElements.OnlyFloatLength(sender, 6);
            TextBox tb = sender as TextBox;
            float ff = 0;
            if (tb.Text.Length > 0)
                ff = Convert.ToSingle(tb.Text, formatter);
            ff *= 10;
            An1BegNew = (ushort)ff;
        }

        private void An2BegTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                myWorkVsElements.OnlyFloatLength(sender, 6);
                TextBox tb = sender as TextBox;
                float ff = 0;
                if (tb.Text.Length > 0)
                    ff = Convert.ToSingle(tb.Text, formatter);
                ff *= 10;
                An2BegNew = (ushort)ff;
            }
        }

        private void An2BegTextBox_Leave(object sender, System.EventArgs e)
        {
            myWorkVsElements.OnlyFloatLength(sender, 6);
            TextBox tb = sender as TextBox;
            float ff = 0;
            if (tb.Text.Length > 0)
                ff = Convert.ToSingle(tb.Text, formatter);
            ff *= 10;
            An2BegNew = (ushort)ff;
        }

        private void An3BegTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                myWorkVsElements.OnlyFloatLength(sender, 6);
                TextBox tb = sender as TextBox;
                float ff = 0;
                if (tb.Text.Length > 0)
                    ff = Convert.ToSingle(tb.Text, formatter);
                ff *= 10;
                An3BegNew = (ushort)ff;
            }
        }

        private void An3BegTextBox_Leave(object sender, System.EventArgs e)
        {
            myWorkVsElements.OnlyFloatLength(sender, 6);
            TextBox tb = sender as TextBox;
            float ff = 0;
            if (tb.Text.Length > 0)
               ff = Convert.ToSingle(tb.Text, formatter);
            ff *= 10;
            An3BegNew = (ushort)ff;
        }

        private void An1EndTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                myWorkVsElements.OnlyFloatLength(sender, 6);
                TextBox tb = sender as TextBox;
                float ff = 0;
                if (tb.Text.Length > 0)
                    ff = Convert.ToSingle(tb.Text, formatter);
                ff *= 10;
                An1EndNew = (ushort)ff;
            }
        }

        private void An1EndTextBox_Leave(object sender, System.EventArgs e)
        {
            myWorkVsElements.OnlyFloatLength(sender, 6);
            TextBox tb = sender as TextBox;
            float ff = 0;
            if (tb.Text.Length > 0)
                ff = Convert.ToSingle(tb.Text, formatter);
            ff *= 10;
            An1EndNew = (ushort)ff;
        }

        private void An2EndTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                myWorkVsElements.OnlyFloatLength(sender, 6);
                TextBox tb = sender as TextBox;
                float ff = 0;
                if (tb.Text.Length > 0)
                    ff = Convert.ToSingle(tb.Text, formatter);
                ff *= 10;
                An2EndNew = (ushort)ff;
            }
        }

        private void An2EndTextBox_Leave(object sender, System.EventArgs e)
        {
            myWorkVsElements.OnlyFloatLength(sender, 6);
            TextBox tb = sender as TextBox;
            float ff = 0;
            if (tb.Text.Length > 0)
                ff = Convert.ToSingle(tb.Text, formatter);
            ff *= 10;
            An2EndNew = (ushort)ff;
        }

        private void An3EndTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                myWorkVsElements.OnlyFloatLength(sender, 6);
                TextBox tb = sender as TextBox;
                float ff = 0;
                if (tb.Text.Length > 0)
                    ff = Convert.ToSingle(tb.Text, formatter);
                ff *= 10;
                An3EndNew = (ushort)ff;
            }
        }

        private void An3EndTextBox_Leave(object sender, System.EventArgs e)
        {
            myWorkVsElements.OnlyFloatLength(sender, 6);
            TextBox tb = sender as TextBox;
            float ff = 0;
            if (tb.Text.Length > 0)
                ff = Convert.ToSingle(tb.Text, formatter);
            ff *= 10;
            An3EndNew = (ushort)ff;
        }

        private void Ch1NomTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                myWorkVsElements.OnlyFloatLength(sender, 9);
                TextBox tb = sender as TextBox;
                if (tb.Text.Length > 0)
                {
                    K1nomNew = Convert.ToSingle(tb.Text, formatter);
                }
            }
        }

        private void Ch1NomTextBox_Leave(object sender, System.EventArgs e)
        {
            myWorkVsElements.OnlyFloatLength(sender, 9);
            TextBox tb = sender as TextBox;
            if (tb.Text.Length > 0)
            {
                K1nomNew = Convert.ToSingle(tb.Text, formatter);
            }
        }

        private void Ch2NomTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                myWorkVsElements.OnlyFloatLength(sender, 9);
                TextBox tb = sender as TextBox;
                if (tb.Text.Length > 0)
                {
                    K2nomNew = Convert.ToSingle(tb.Text, formatter);
                }
            }
        }

        private void Ch2NomTextBox_Leave(object sender, System.EventArgs e)
        {
            myWorkVsElements.OnlyFloatLength(sender, 9);
            TextBox tb = sender as TextBox;
            if (tb.Text.Length > 0)
            {
                K2nomNew = Convert.ToSingle(tb.Text, formatter);
            }
        }

        private void Ch3NomTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                myWorkVsElements.OnlyFloatLength(sender, 9);
                TextBox tb = sender as TextBox;
                if (tb.Text.Length > 0)
                {
                    K3nomNew = Convert.ToSingle(tb.Text, formatter);
                }
            }
        }

        private void Ch3NomTextBox_Leave(object sender, System.EventArgs e)
        {
            myWorkVsElements.OnlyFloatLength(sender, 9);
            TextBox tb = sender as TextBox;
            if (tb.Text.Length > 0)
            {
                K3nomNew = Convert.ToSingle(tb.Text, formatter);
            }
        }

        private void Ch1DenomTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                myWorkVsElements.OnlyFloatLength(sender, 9);
                TextBox tb = sender as TextBox;
                if (tb.Text.Length > 0)
                {
                    K1denomNew = Convert.ToSingle(tb.Text, formatter);
                }
            }
        }

        private void Ch1DenomTextBox_Leave(object sender, System.EventArgs e)
        {
            myWorkVsElements.OnlyFloatLength(sender, 9);
            TextBox tb = sender as TextBox;
            if (tb.Text.Length > 0)
            {
                K1denomNew = Convert.ToSingle(tb.Text, formatter);
            }
        }

        private void Ch2DenomTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                myWorkVsElements.OnlyFloatLength(sender, 9);
                TextBox tb = sender as TextBox;
                if (tb.Text.Length > 0)
                {
                    K2denomNew = Convert.ToSingle(tb.Text, formatter);
                }
            }
        }

        private void Ch2DenomTextBox_Leave(object sender, System.EventArgs e)
        {
            myWorkVsElements.OnlyFloatLength(sender, 9);
            TextBox tb = sender as TextBox;
            if (tb.Text.Length > 0)
            {
                K2denomNew = Convert.ToSingle(tb.Text, formatter);
            }
        }

        private void Ch3DenomTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                myWorkVsElements.OnlyFloatLength(sender, 9);
                TextBox tb = sender as TextBox;
                if (tb.Text.Length > 0)
                {
                    K3denomNew = Convert.ToSingle(tb.Text, formatter);
                }
            }
        }

        private void Ch3DenomTextBox_Leave(object sender, System.EventArgs e)
        {
            myWorkVsElements.OnlyFloatLength(sender, 9);
            TextBox tb = sender as TextBox;
            if (tb.Text.Length > 0)
            {
                K3denomNew = Convert.ToSingle(tb.Text, formatter);
            }
        }

        private void PassResetButton_Click(object sender, System.EventArgs e)
        {
            F_wasButton = true;
            next_cntr_send = DEV_PASSW_RESET;
        }

        /// <summary>
        /// Запуск конфигуратора часиков
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RtcButton_Click(object sender, System.EventArgs e)
        {

            string par = "n";
            if (ParityComboBox.SelectedIndex == 1)
                par = "o";
            else if (ParityComboBox.SelectedIndex == 2)
                par = "e";

            this.Hide();
            string[] args = new string[6];
            args[0] = "-";
            args[1] = "-";
            args[2] = NameComPort;
            args[3] = BaudRate.ToString();
            args[4] = par;
            args[5] = NumDev.ToString();

            TrimmRTC.FormRTC1 rtcform = new TrimmRTC.FormRTC1(this, args);
            rtcform.Event_ComPortWriteFormIEC101 += new TrimmRTC.FormRTC1.ComPortWrite(FormIEC101_Event_ComPortWriteFormIEC101);
            rtcform.Event_ComPortReadFormIEC101 += new TrimmRTC.FormRTC1.ComPortRead(FormIEC101_Event_ComPortReadFormIEC101);
            SendTimer.Enabled = false;
            F_needStartSendTimer = true;
            rtcform.Show();
            rtcform.Activate();
        }

        private void BasicForm_Activated(object sender, EventArgs e)
        {
            if (F_useBluetooth)
            {
                if (!bleExchange.isConnected())
                {
                    CantConBleDev();
                }
            }

            F_waitFirstAnsewBle = true;
            cntrNoAnswBleDev = 10;

            if (F_needStartSendTimer)
            {
                next_cntr_send = 0;
                SendTimer.Enabled = true;
                F_needStartSendTimer = false;
            }
            this.Enabled = true;
        }    
        private void PassEnterButton_Click(object sender, System.EventArgs e)
        {
            F_wasButton = true;
            next_cntr_send = DEV_PASSW_ENTER;
        }

        private void BrightTextBox_TextChanged(object sender, System.EventArgs e)
        {
            TextBox tb = (TextBox)sender;

            string s = myWorkVsElements.OnlyDigitsLength(tb.Text, 2);
            int cc = tb.SelectionStart;
            tb.BackColor = NeedSaveDevParam;
            if (!s.Equals(""))
            {
                uint qq = Convert.ToUInt32(s);
                if (qq > 31) qq = 31;
                if (qq < 1) qq = 1;
                BrightNew = (ushort)qq;
                tb.Text = qq.ToString();

                if ((cc >= 0) && (cc < tb.Text.Length))
                {
                    tb.SelectionStart = cc;
                }
                else
                {
                    tb.SelectionStart = tb.Text.Length;
                }
            }
        }

        private void PassNewButton_Click(object sender, System.EventArgs e)
        {
           F_wasButton = true;
           next_cntr_send = DEV_PASSW_NEW_SAVE;
        }

        private string PassTextBox_TextChanged(object sender, System.EventArgs e)
        {

            TextBox tb = (TextBox)sender;

            string s = myWorkVsElements.OnlyDigitsLength(tb.Text, 5);
            int cc = tb.SelectionStart;
            int textLength = tb.Text.Length;
 
 
            // if text ready after "Cut/Delete/OnlyDigits
            if (!s.Equals(""))
            {
                uint qq = Convert.ToUInt32(s);
                if (qq > 65535) qq = 65535;
                tb.Text = qq.ToString();
 
                if ((cc >= 0) && (cc < tb.Text.Length))
                {
                    tb.SelectionStart = cc;
                }
                else
                {
                    tb.SelectionStart = tb.Text.Length;
                }
            }
            return tb.Text;
        }

        private void PassNewTextBox_TextChanged(object sender, System.EventArgs e)
        {
            TextBox tb = (TextBox)sender;

            string s = PassTextBox_TextChanged(sender, e);
            if (!s.Equals(""))
            {
                 newPass = Convert.ToUInt16(s);
            }
        }
 
        private void Pu25TimeRs3TextBox_TextChanged(object sender, System.EventArgs e)
        {

        }

        private void SearchToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            if (!findDev.Visible)
            {
                findDev.Show();
                findDev.Activate();
            }
            else
            {
                findDev.Hide();
                this.Activate();
            }
        }

        private void FindDev_Event_StartFind()
        {
            oldBaudRate = BaudRate;
            next_cntr_send = DEV_FIND_BY_SN;
            cntrWaitFind = 0;
            cntrFind = 0;
        }

        private void PassEnterTextBox_TextChanged(object sender, System.EventArgs e)
        {
            TextBox tb = (TextBox)sender;

            string s = PassTextBox_TextChanged(sender, e);
            if (!s.Equals(""))
            {
                enterPass = Convert.ToUInt16(s);
            }
        }
 
        private void Pu25ParRs1comboBox_TextChanged(object sender, System.EventArgs e)
        {
            myWorkVsElements.ComboBoxAll_TextChanged(sender);
            ComboBox cb = sender as ComboBox;
            RS1Pu25ParNew = getAnParamFromStr(cb.Text);
        }

        private void Pu25ParRs2comboBox_TextChanged(object sender, System.EventArgs e)
        {
            myWorkVsElements.ComboBoxAll_TextChanged(sender);
            ComboBox cb = sender as ComboBox;
            RS2Pu25ParNew = getAnParamFromStr(cb.Text);
        }

        private void Pu25ParRs3comboBox_TextChanged(object sender, System.EventArgs e)
        {
            myWorkVsElements.ComboBoxAll_TextChanged(sender);
            ComboBox cb = sender as ComboBox;
            RS3Pu25ParNew = getAnParamFromStr(cb.Text);
        }

        //------------------------------------------------------------------------------------------------
        //*******************************Обработка событий от панелей***************************
        private void AnPanel_TrackBarEvent(int N, int D)
        {
            AnNum = (ushort)N;
            AnData = (ushort)D;
            next_cntr_send = 10;
        }

        private void AnPanel_SaveButtonEvent(int[] arr, int NumAn)
        {
            anArr = arr;
            AnNum = (ushort)NumAn;
            next_cntr_send = DEV_AN_SAVE;
        }

        private void AnPanel_GetAnData(int N)
        {
            AnNum = (ushort)N;
            next_cntr_send = 12;
        }

        internal void ConfForm_SaveButtonEvent()
        {
            next_cntr_send = DEV_SAVE_NAME;
        }

        internal void ConfForm_ReadButtonEvent()
        {
            next_cntr_send = 0;
        }
        //-------------------------------------------------------------------------------------------------

        private string GetNameParamXml()
        {
            string str = Application.ExecutablePath;
            int iCount = str.Length - 1;

            for (; iCount > 0; iCount--)
            {
                if (str[iCount] == '\\' || str[iCount] == '/')
                    break;
            }
            iCount += 1;
            int len = str.Length - 4 - iCount;
            return (str.Substring(iCount, len));

        }

        //------------------------------------Обработчики новых элементов-----------------------------
        private void ComPortToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            if (!F_noReactClickPort)
            {
                NameComPort = (sender as ToolStripMenuItem).Text;
                openComModbus();
            }
        }

        private void DebugToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            Debug_Window.Visible = !Debug_Window.Visible;
        }

        private void ParityComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (ModBus.isOpenPort())
                openComModbus();
        }

        private void NumDev1ComboBox_TextChanged(object sender, System.EventArgs e)
        {
            byte num;
            if (byte.TryParse(NumDev1ComboBox.Text, out num))
                NumDev = num;
        }

        private void Ch1MultComboBox_TextChanged(object sender, System.EventArgs e)
        {
            myWorkVsElements.ComboBoxAll_TextChanged(sender);
            short qq = (short)(sender as ComboBox).SelectedIndex;
            if (qq >= 0)
                Ch1MultNew = (short)(qq * 3);
        }

        private void Ch2MultComboBox_TextChanged(object sender, System.EventArgs e)
        {
            myWorkVsElements.ComboBoxAll_TextChanged(sender);
            short qq = (short)(sender as ComboBox).SelectedIndex;
            if (qq >= 0)
                Ch2MultNew = (short)(qq * 3);
        }

        private void RS1NumComboBox_TextChanged(object sender, System.EventArgs e)
        {
            myWorkVsElements.ComboBoxAll_TextChanged(sender);
            string s = myWorkVsElements.OnlyDigitsLength((sender as ComboBox).Text, 3);
            if (!s.Equals(""))
                Rs1NumNew = Convert.ToUInt16(s);
        }

        private void RS2NumComboBox_TextChanged(object sender, System.EventArgs e)
        {
            myWorkVsElements.ComboBoxAll_TextChanged(sender);
            string s = myWorkVsElements.OnlyDigitsLength((sender as ComboBox).Text, 3);
            if (!s.Equals(""))
                Rs2NumNew = Convert.ToUInt16(s);
        }

        private void RS3NumComboBox_TextChanged(object sender, System.EventArgs e)
        {
            myWorkVsElements.ComboBoxAll_TextChanged(sender);
            string s = myWorkVsElements.OnlyDigitsLength((sender as ComboBox).Text, 3);
            if (!s.Equals(""))
                Rs3NumNew = Convert.ToUInt16(s);
        }

        // списки, где параметр - номер выбранной строки
        private void IndexComboBox_TextChanged(object sender, System.EventArgs e)
        {
            myWorkVsElements.ComboBoxAll_TextChanged(sender);
            short qq = (short)(sender as ComboBox).SelectedIndex;
            if (qq < 0)
                return;
            if (sender == RS1ProtComboBox) Rs1ProtNew = (ushort)qq;
            else if (sender == RS1BaudComboBox) Rs1BaudNew = (ushort)qq;
            else if (sender == RS1ConfComboBox) Rs1ConfNew = (ushort)qq;
            else if (sender == RS2ProtComboBox) Rs2ProtNew = (ushort)qq;
            else if (sender == RS2BaudComboBox) Rs2BaudNew = (ushort)qq;
            else if (sender == RS2ConfComboBox) Rs2ConfNew = (ushort)qq;
            else if (sender == RS3ProtComboBox) Rs3ProtNew = (ushort)qq;
            else if (sender == RS3BaudComboBox) Rs3BaudNew = (ushort)qq;
            else if (sender == RS3ConfComboBox) Rs3ConfNew = (ushort)qq;
            else if (sender == An1ParComboBox) An1ParNew = (ushort)qq;
            else if (sender == An1TypeComboBox) An1TypeNew = (ushort)qq;
            else if (sender == An2ParComboBox) An2ParNew = (ushort)qq;
            else if (sender == An2TypeComboBox) An2TypeNew = (ushort)qq;
            else if (sender == An3ParComboBox) An3ParNew = (ushort)qq;
            else if (sender == An3TypeComboBox) An3TypeNew = (ushort)qq;
            else if (sender == PasswEnComboBox) PasswEnNew = (ushort)qq;
        }

        //------------------------------------Элементы формы------------------------------------------
        private Timer SendTimer = new Timer();
        private MenuStrip menuStrip1 = new MenuStrip();
        private ToolStripMenuItem ComToolStripMenuItem = new ToolStripMenuItem("COM"), BaudToolStripMenuItem = new ToolStripMenuItem("Скорость"),
            SearchToolStripMenuItem = new ToolStripMenuItem("Поиск"), DebugToolStripMenuItem = new ToolStripMenuItem("Отладка"),
            scanBluetoothToolStripMenuItem = new ToolStripMenuItem("Bluetooth");
        private StatusStrip statusStrip1 = new StatusStrip();
        private ToolStripStatusLabel SostToolStripStatusLabel = new ToolStripStatusLabel();
        private Label ComLabel = new Label(), BaudLabel = new Label();
        private ProgressBar TransmProgressBar = new ProgressBar();
        private ComboBox NumDev1ComboBox = new ComboBox(), ParityComboBox = new ComboBox();
        private GroupBox ChGroupBox = new GroupBox(), AnGroupBox = new GroupBox(), RsGroupBox = new GroupBox(), UGroupBox = new GroupBox(), PassGroupBox = new GroupBox();
        private TextBox Ch1NomTextBox = new TextBox(), Ch2NomTextBox = new TextBox(), Ch3NomTextBox = new TextBox(),
            Ch1DenomTextBox = new TextBox(), Ch2DenomTextBox = new TextBox(), Ch3DenomTextBox = new TextBox();
        private ComboBox Ch1MultComboBox = new ComboBox(), Ch2MultComboBox = new ComboBox(), Ch3MultComboBox = new ComboBox(), ShemeComboBox = new ComboBox();
        private ComboBox An1ParComboBox = new ComboBox(), An2ParComboBox = new ComboBox(), An3ParComboBox = new ComboBox(),
            An1TypeComboBox = new ComboBox(), An2TypeComboBox = new ComboBox(), An3TypeComboBox = new ComboBox();
        private TextBox An1BegTextBox = new TextBox(), An2BegTextBox = new TextBox(), An3BegTextBox = new TextBox(),
            An1EndTextBox = new TextBox(), An2EndTextBox = new TextBox(), An3EndTextBox = new TextBox();
        private ComboBox RS1NumComboBox = new ComboBox(), RS2NumComboBox = new ComboBox(), RS3NumComboBox = new ComboBox(),
            RS1ProtComboBox = new ComboBox(), RS2ProtComboBox = new ComboBox(), RS3ProtComboBox = new ComboBox(),
            RS1BaudComboBox = new ComboBox(), RS2BaudComboBox = new ComboBox(), RS3BaudComboBox = new ComboBox(),
            RS1ConfComboBox = new ComboBox(), RS2ConfComboBox = new ComboBox(), RS3ConfComboBox = new ComboBox(),
            Pu25ParRs1comboBox = new ComboBox(), Pu25ParRs2comboBox = new ComboBox(), Pu25ParRs3comboBox = new ComboBox();
        private TextBox Pu25TimeRs1TextBox = new TextBox(), Pu25TimeRs2TextBox = new TextBox(), Pu25TimeRs3TextBox = new TextBox();
        private TextBox BrightTextBox = new TextBox(), PassEnterTextBox = new TextBox(), PassNewTextBox = new TextBox();
        private ComboBox PasswEnComboBox = new ComboBox();
        private Button PassEnterButton = new Button(), PassNewButton = new Button(), PassResetButton = new Button();
        private TextBox U1textBox = new TextBox(), U2textBox = new TextBox(), U3textBox = new TextBox(), U4textBox = new TextBox(),
            U5textBox = new TextBox(), U6textBox = new TextBox(), U7textBox = new TextBox(), U8textBox = new TextBox(),
            U9textBox = new TextBox(), U10textBox = new TextBox(), U11textBox = new TextBox(), U12textBox = new TextBox();
        private Label U1label = new Label(), U2label = new Label(), U3label = new Label(), U4label = new Label(),
            U5label = new Label(), U6label = new Label(), U7label = new Label(), U8label = new Label(),
            U9label = new Label(), U10label = new Label(), U11label = new Label(), U12label = new Label();
        private Button ReadButton = new Button(), SaveButton = new Button(), ConfButton = new Button(), RtcButton = new Button(),
            Prot101tunButton = new Button(), IndConfButton = new Button(), RelayDIConfButton = new Button(), EthConfButton = new Button(),
            ModbusSetButton = new Button();
        private CheckBox Pu25checkBox = new CheckBox(), Prot101CheckBox = new CheckBox();
        private TextBox Pu25textBox = new TextBox();
        private AnPanelE8conf101 AnPanel = new AnPanelE8conf101();

        private void AddLabel(Control parent, string text, int x, int y)
        {
            parent.Controls.Add(new Label { Text = text, Location = new Point(x, y), AutoSize = true });
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            foreach (int baud in arrFindBaudRate)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(baud.ToString()) { Tag = baud.ToString(), CheckOnClick = true };
                item.CheckedChanged += new EventHandler(ToolStripMenuItem_CheckedChanged);
                BaudToolStripMenuItem.DropDownItems.Add(item);
            }
            SearchToolStripMenuItem.Click += new EventHandler(SearchToolStripMenuItem_Click);
            DebugToolStripMenuItem.Click += new EventHandler(DebugToolStripMenuItem_Click);
            scanBluetoothToolStripMenuItem.Click += new EventHandler(scanBluetoothToolStripMenuItem_Click);
            menuStrip1.Items.AddRange(new ToolStripItem[] { ComToolStripMenuItem, BaudToolStripMenuItem, SearchToolStripMenuItem, DebugToolStripMenuItem, scanBluetoothToolStripMenuItem });
            statusStrip1.Items.Add(SostToolStripStatusLabel);

            ComLabel.SetBounds(10, 30, 180, 20);
            ComLabel.Text = "No connection.";
            BaudLabel.SetBounds(195, 30, 130, 20);
            AddLabel(this, "Адрес", 330, 30);
            NumDev1ComboBox.SetBounds(380, 27, 60, 21);
            NumDev1ComboBox.Text = "1";
            NumDev1ComboBox.TextChanged += new EventHandler(NumDev1ComboBox_TextChanged);
            AddLabel(this, "Четность", 450, 30);
            ParityComboBox.SetBounds(515, 27, 90, 21);
            ParityComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            ParityComboBox.Items.AddRange(Parity);
            ParityComboBox.SelectedIndex = 0;
            ParityComboBox.SelectedIndexChanged += new EventHandler(ParityComboBox_SelectedIndexChanged);
            TransmProgressBar.SetBounds(615, 30, 100, 15);
            TransmProgressBar.Maximum = 10;
            ConfButton.SetBounds(725, 25, 90, 25);
            ConfButton.Text = "Прибор";
            ConfButton.Click += new EventHandler(ConfButton_Click);

            ChGroupBox.SetBounds(10, 55, 330, 150);
            ChGroupBox.Text = "Каналы";
            AddLabel(ChGroupBox, "Номинал", 40, 18);
            AddLabel(ChGroupBox, "Делитель", 140, 18);
            AddLabel(ChGroupBox, "Множ.", 240, 18);
            TextBox[] nom = { Ch1NomTextBox, Ch2NomTextBox, Ch3NomTextBox };
            TextBox[] denom = { Ch1DenomTextBox, Ch2DenomTextBox, Ch3DenomTextBox };
            ComboBox[] mult = { Ch1MultComboBox, Ch2MultComboBox, Ch3MultComboBox };
            for (int i = 0; i < 3; i++)
            {
                AddLabel(ChGroupBox, "K" + (i + 1), 10, 40 + 28 * i);
                nom[i].SetBounds(40, 37 + 28 * i, 95, 20);
                denom[i].SetBounds(140, 37 + 28 * i, 95, 20);
                mult[i].SetBounds(240, 37 + 28 * i, 75, 21);
                ChGroupBox.Controls.AddRange(new Control[] { nom[i], denom[i], mult[i] });
            }
            AddLabel(ChGroupBox, "Схема", 10, 124);
            ShemeComboBox.SetBounds(140, 121, 95, 21);
            ChGroupBox.Controls.Add(ShemeComboBox);
            Ch1NomTextBox.KeyPress += new KeyPressEventHandler(Ch1NomTextBox_KeyPress);
            Ch1NomTextBox.Leave += new EventHandler(Ch1NomTextBox_Leave);
            Ch2NomTextBox.KeyPress += new KeyPressEventHandler(Ch2NomTextBox_KeyPress);
            Ch2NomTextBox.Leave += new EventHandler(Ch2NomTextBox_Leave);
            Ch3NomTextBox.KeyPress += new KeyPressEventHandler(Ch3NomTextBox_KeyPress);
            Ch3NomTextBox.Leave += new EventHandler(Ch3NomTextBox_Leave);
            Ch1DenomTextBox.KeyPress += new KeyPressEventHandler(Ch1DenomTextBox_KeyPress);
            Ch1DenomTextBox.Leave += new EventHandler(Ch1DenomTextBox_Leave);
            Ch2DenomTextBox.KeyPress += new KeyPressEventHandler(Ch2DenomTextBox_KeyPress);
            Ch2DenomTextBox.Leave += new EventHandler(Ch2DenomTextBox_Leave);
            Ch3DenomTextBox.KeyPress += new KeyPressEventHandler(Ch3DenomTextBox_KeyPress);
            Ch3DenomTextBox.Leave += new EventHandler(Ch3DenomTextBox_Leave);
            Ch1MultComboBox.TextChanged += new EventHandler(Ch1MultComboBox_TextChanged);
            Ch2MultComboBox.TextChanged += new EventHandler(Ch2MultComboBox_TextChanged);
            Ch3MultComboBox.TextChanged += new EventHandler(Ch3MultComboBox_TextChanged);
            ShemeComboBox.SelectedIndexChanged += new EventHandler(ShemeComboBox_SelectedIndexChanged);

            AnGroupBox.SetBounds(350, 55, 330, 150);
            AnGroupBox.Text = "Аналоговые выходы";
            AddLabel(AnGroupBox, "Параметр", 40, 18);
            AddLabel(AnGroupBox, "Тип", 115, 18);
            AddLabel(AnGroupBox, "Начало", 205, 18);
            AddLabel(AnGroupBox, "Конец", 265, 18);
            ComboBox[] anPar = { An1ParComboBox, An2ParComboBox, An3ParComboBox };
            ComboBox[] anType = { An1TypeComboBox, An2TypeComboBox, An3TypeComboBox };
            TextBox[] anBeg = { An1BegTextBox, An2BegTextBox, An3BegTextBox };
            TextBox[] anEnd = { An1EndTextBox, An2EndTextBox, An3EndTextBox };
            for (int i = 0; i < 3; i++)
            {
                AddLabel(AnGroupBox, "A" + (i + 1), 10, 40 + 28 * i);
                anPar[i].SetBounds(40, 37 + 28 * i, 70, 21);
                anType[i].SetBounds(115, 37 + 28 * i, 85, 21);
                anBeg[i].SetBounds(205, 37 + 28 * i, 55, 20);
                anEnd[i].SetBounds(265, 37 + 28 * i, 55, 20);
                anPar[i].TextChanged += new EventHandler(IndexComboBox_TextChanged);
                anType[i].TextChanged += new EventHandler(IndexComboBox_TextChanged);
                AnGroupBox.Controls.AddRange(new Control[] { anPar[i], anType[i], anBeg[i], anEnd[i] });
            }
            An1BegTextBox.KeyPress += new KeyPressEventHandler(An1BegTextBox_KeyPress);
            An1BegTextBox.Leave += new EventHandler(An1BegTextBox_Leave);
            An2BegTextBox.KeyPress += new KeyPressEventHandler(An2BegTextBox_KeyPress);
            An2BegTextBox.Leave += new EventHandler(An2BegTextBox_Leave);
            An3BegTextBox.KeyPress += new KeyPressEventHandler(An3BegTextBox_KeyPress);
            An3BegTextBox.Leave += new EventHandler(An3BegTextBox_Leave);
            An1EndTextBox.KeyPress += new KeyPressEventHandler(An1EndTextBox_KeyPress);
            An1EndTextBox.Leave += new EventHandler(An1EndTextBox_Leave);
            An2EndTextBox.KeyPress += new KeyPressEventHandler(An2EndTextBox_KeyPress);
            An2EndTextBox.Leave += new EventHandler(An2EndTextBox_Leave);
            An3EndTextBox.KeyPress += new KeyPressEventHandler(An3EndTextBox_KeyPress);
            An3EndTextBox.Leave += new EventHandler(An3EndTextBox_Leave);

            RsGroupBox.SetBounds(10, 210, 670, 120);
            RsGroupBox.Text = "RS-485";
            AddLabel(RsGroupBox, "Адрес", 40, 18);
            AddLabel(RsGroupBox, "Протокол", 110, 18);
            AddLabel(RsGroupBox, "Скорость", 270, 18);
            AddLabel(RsGroupBox, "Четность", 360, 18);
            AddLabel(RsGroupBox, "Параметр инд.", 460, 18);
            AddLabel(RsGroupBox, "Период, с", 570, 18);
            ComboBox[] rsNum = { RS1NumComboBox, RS2NumComboBox, RS3NumComboBox };
            ComboBox[] rsProt = { RS1ProtComboBox, RS2ProtComboBox, RS3ProtComboBox };
            ComboBox[] rsBaud = { RS1BaudComboBox, RS2BaudComboBox, RS3BaudComboBox };
            ComboBox[] rsConf = { RS1ConfComboBox, RS2ConfComboBox, RS3ConfComboBox };
            ComboBox[] rsPar = { Pu25ParRs1comboBox, Pu25ParRs2comboBox, Pu25ParRs3comboBox };
            TextBox[] rsTime = { Pu25TimeRs1TextBox, Pu25TimeRs2TextBox, Pu25TimeRs3TextBox };
            for (int i = 0; i < 3; i++)
            {
                AddLabel(RsGroupBox, "RS" + (i + 1), 5, 40 + 25 * i);
                rsNum[i].SetBounds(40, 37 + 25 * i, 65, 21);
                rsProt[i].SetBounds(110, 37 + 25 * i, 155, 21);
                rsBaud[i].SetBounds(270, 37 + 25 * i, 85, 21);
                rsConf[i].SetBounds(360, 37 + 25 * i, 95, 21);
                rsPar[i].SetBounds(460, 37 + 25 * i, 100, 21);
                rsTime[i].SetBounds(570, 37 + 25 * i, 60, 20);
                for (int n = 1; n <= 247; n++)
                    rsNum[i].Items.Add(n.ToString());
                foreach (int baud in arrFindBaudRate)
                    rsBaud[i].Items.Add(baud.ToString());
                rsPar[i].Items.AddRange(IndPU25Param54c);
                rsProt[i].TextChanged += new EventHandler(IndexComboBox_TextChanged);
                rsBaud[i].TextChanged += new EventHandler(IndexComboBox_TextChanged);
                rsConf[i].TextChanged += new EventHandler(IndexComboBox_TextChanged);
                RsGroupBox.Controls.AddRange(new Control[] { rsNum[i], rsProt[i], rsBaud[i], rsConf[i], rsPar[i], rsTime[i] });
            }
            for (int n = 1; n <= 247; n++)
                NumDev1ComboBox.Items.Add(n.ToString());
            RS1NumComboBox.TextChanged += new EventHandler(RS1NumComboBox_TextChanged);
            RS2NumComboBox.TextChanged += new EventHandler(RS2NumComboBox_TextChanged);
            RS3NumComboBox.TextChanged += new EventHandler(RS3NumComboBox_TextChanged);
            Pu25ParRs1comboBox.TextChanged += new EventHandler(Pu25ParRs1comboBox_TextChanged);
            Pu25ParRs2comboBox.TextChanged += new EventHandler(Pu25ParRs2comboBox_TextChanged);
            Pu25ParRs3comboBox.TextChanged += new EventHandler(Pu25ParRs3comboBox_TextChanged);
            Pu25TimeRs1TextBox.KeyPress += new KeyPressEventHandler(Pu25TimeRs1TextBox_KeyPress);
            Pu25TimeRs1TextBox.Leave += new EventHandler(Pu25TimeRs1TextBox_Leave);
            Pu25TimeRs2TextBox.KeyPress += new KeyPressEventHandler(Pu25TimeRs2TextBox_KeyPress);
            Pu25TimeRs2TextBox.Leave += new EventHandler(Pu25TimeRs2TextBox_Leave);
            Pu25TimeRs2TextBox.TextChanged += new EventHandler(Pu25TimeRs2TextBox_TextChanged);
            Pu25TimeRs3TextBox.KeyPress += new KeyPressEventHandler(Pu25TimeRs3TextBox_KeyPress);
            Pu25TimeRs3TextBox.Leave += new EventHandler(Pu25TimeRs3TextBox_Leave);
            Pu25TimeRs3TextBox.TextChanged += new EventHandler(Pu25TimeRs3TextBox_TextChanged);

            PassGroupBox.SetBounds(10, 335, 670, 50);
            AddLabel(PassGroupBox, "Яркость", 5, 20);
            BrightTextBox.SetBounds(60, 17, 35, 20);
            BrightTextBox.TextChanged += new EventHandler(BrightTextBox_TextChanged);
            AddLabel(PassGroupBox, "Защита", 105, 20);
            PasswEnComboBox.SetBounds(155, 17, 60, 21);
            PasswEnComboBox.Items.AddRange(new object[] { "выкл.", "вкл." });
            PasswEnComboBox.TextChanged += new EventHandler(IndexComboBox_TextChanged);
            AddLabel(PassGroupBox, "Пароль", 225, 20);
            PassEnterTextBox.SetBounds(275, 17, 55, 20);
            PassEnterTextBox.TextChanged += new EventHandler(PassEnterTextBox_TextChanged);
            PassEnterButton.SetBounds(335, 15, 70, 25);
            PassEnterButton.Text = "Ввести";
            PassEnterButton.Click += new EventHandler(PassEnterButton_Click);
            PassNewTextBox.SetBounds(415, 17, 55, 20);
            PassNewTextBox.TextChanged += new EventHandler(PassNewTextBox_TextChanged);
            PassNewButton.SetBounds(475, 15, 90, 25);
            PassNewButton.Text = "Новый";
            PassNewButton.Click += new EventHandler(PassNewButton_Click);
            PassResetButton.SetBounds(575, 15, 85, 25);
            PassResetButton.Text = "Сброс";
            PassResetButton.Click += new EventHandler(PassResetButton_Click);
            PassGroupBox.Controls.AddRange(new Control[] { BrightTextBox, PasswEnComboBox, PassEnterTextBox, PassEnterButton, PassNewTextBox, PassNewButton, PassResetButton });

            UGroupBox.SetBounds(690, 55, 180, 330);
            UGroupBox.Text = "Измерения";
            TextBox[] uBox = { U1textBox, U2textBox, U3textBox, U4textBox, U5textBox, U6textBox, U7textBox, U8textBox, U9textBox, U10textBox, U11textBox, U12textBox };
            Label[] uLabel = { U1label, U2label, U3label, U4label, U5label, U6label, U7label, U8label, U9label, U10label, U11label, U12label };
            for (int i = 0; i < 12; i++)
            {
                uLabel[i].SetBounds(10, 23 + 25 * i, 40, 20);
                uLabel[i].Text = "U" + (i + 1);
                uBox[i].SetBounds(55, 20 + 25 * i, 110, 20);
                uBox[i].ReadOnly = true;
                UGroupBox.Controls.AddRange(new Control[] { uLabel[i], uBox[i] });
            }

            Button[] buttons = { ReadButton, SaveButton, RtcButton, Prot101tunButton, IndConfButton, RelayDIConfButton, EthConfButton };
            string[] texts = { "Прочитать", "Сохранить", "Часы", "МЭК 101", "Индикация", "Реле, входы", "Ethernet" };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].SetBounds(10 + 95 * i, 392, 90, 27);
                buttons[i].Text = texts[i];
            }
            ReadButton.Click += new EventHandler(ReadButton_Click);
            SaveButton.Click += new EventHandler(SaveButton_Click_1);
            RtcButton.Click += new EventHandler(RtcButton_Click);
            Prot101tunButton.Click += new EventHandler(Prot101tunButton_Click);
            IndConfButton.Click += new EventHandler(IndConfButton_Click);
            RelayDIConfButton.Click += new EventHandler(RelayDIConfButton_Click);
            EthConfButton.Click += new EventHandler(EthConfButton_Click);

            Pu25checkBox.SetBounds(10, 430, 95, 22);
            Pu25checkBox.Text = "Индикатор";
            Pu25textBox.SetBounds(110, 430, 90, 20);
            Pu25textBox.ReadOnly = true;
            Prot101CheckBox.SetBounds(215, 430, 160, 22);
            Prot101CheckBox.Text = "Сразу (МЭК 101)";
            ModbusSetButton.SetBounds(380, 427, 120, 27);
            ModbusSetButton.Text = "В MODBUS";
            ModbusSetButton.Click += new EventHandler(Pu25button_Click);

            AnPanel.Location = new Point(10, 465);
            AnPanel.TrackBarEvent += new AnPanelE8conf101.TrackBarChange(AnPanel_TrackBarEvent);
            AnPanel.GetAnData += new AnPanelE8conf101.GetData(AnPanel_GetAnData);
            AnPanel.SaveButtonEvent += new AnPanelE8conf101.SaveCodes(AnPanel_SaveButtonEvent);

            SendTimer.Interval = 225;
            SendTimer.Tick += new EventHandler(SendTimer_Tick);
            ClientSize = new Size(880, 545);
            StartPosition = FormStartPosition.Manual;
            Controls.AddRange(new Control[] { ComLabel, BaudLabel, NumDev1ComboBox, ParityComboBox, TransmProgressBar, ConfButton, ChGroupBox, AnGroupBox, RsGroupBox, PassGroupBox, UGroupBox });
            Controls.AddRange(buttons);
            Controls.AddRange(new Control[] { Pu25checkBox, Pu25textBox, Prot101CheckBox, ModbusSetButton, AnPanel, statusStrip1, menuStrip1 });
            MainMenuStrip = menuStrip1;
            Load += new EventHandler(BasicForm_Load);
            FormClosing += new FormClosingEventHandler(BasicForm_FormClosing);
            Activated += new EventHandler(BasicForm_Activated);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
