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
            loc.Y += DEV_PASSW_RESET;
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
            string str = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            int iCount = str.Length - 1;

            for (; iCount > 0; iCount--)
            {
                if (str[iCount] == '\\')
                    break;
            }
            iCount += 1;
            int len = str.Length - 4 - iCount;
            return (str.Substring(iCount, len));

        }
    }
}
