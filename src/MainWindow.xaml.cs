/*
 * Hosts a WPF demo window that sends FS20 radio commands through a PCS USB device and shows the
 * commands received by a PCE USB device. The window is its own DataContext, so the dependency
 * properties below carry the input and display values. Device reports arrive on a report thread
 * and are moved to the UI thread with Dispatcher.BeginInvoke. A received command is added to
 * ReceivedList and compared with EventList. The first matching rule increments its counter and
 * triggers HandleEvent, which uses the shared doorOpen flag to decide whether to send a shutter
 * command back through the PCS device.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UsbLibrary;

namespace FS20_PCS_PCE_Demo
{
    public partial class MainWindow : Window
    {
        private FS20PCSDevice fs20pcs;
        private FS20PCEDevice fs20pce;
        /// <summary>
        /// Shared between HandleEvent calls: one rule sets or clears it, and another rule reads it
        /// after a delay.
        /// </summary>
        private bool doorOpen = false;
        /// <summary>
        /// Sorted distinct timer durations. The slider value is used as an index into this list.
        /// </summary>
        private List<FS20Time> possibleTimes;

        #region Properties

        #region Dependency Properties
        public static readonly DependencyProperty HauscodeProperty = DependencyProperty.Register("Hauscode", typeof(string), typeof(MainWindow), new UIPropertyMetadata("11111111"));
        public static readonly DependencyProperty AdresseProperty = DependencyProperty.Register("Adresse", typeof(string), typeof(MainWindow), new UIPropertyMetadata("1111"));
        public static readonly DependencyProperty BefehlProperty = DependencyProperty.Register("Befehl", typeof(string), typeof(MainWindow), new UIPropertyMetadata(null));
        /// <summary>
        /// Raw FS20 timer byte that goes into sent commands and event rules. It is set from the
        /// slider or from a selected list entry.
        /// </summary>
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof(byte), typeof(MainWindow), new UIPropertyMetadata((byte)0));
        public static readonly DependencyProperty TimeStringProperty = DependencyProperty.Register("TimeString", typeof(string), typeof(MainWindow), new UIPropertyMetadata("Timerzeit"));
        public static readonly DependencyProperty ErgebnisProperty = DependencyProperty.Register("Ergebnis", typeof(string), typeof(MainWindow), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty EventProperty = DependencyProperty.Register("Event", typeof(string), typeof(MainWindow), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty FVersionPCSProperty = DependencyProperty.Register("FVersionPCS", typeof(string), typeof(MainWindow), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty FVersionPCEProperty = DependencyProperty.Register("FVersionPCE", typeof(string), typeof(MainWindow), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty ReceivedListProperty = DependencyProperty.Register("ReceivedList", typeof(ObservableCollection<FS20Command>), typeof(MainWindow),new UIPropertyMetadata(null));
        public static readonly DependencyProperty EventListProperty = DependencyProperty.Register("EventList", typeof(ObservableCollection<FS20Command>), typeof(MainWindow), new UIPropertyMetadata(null));
        #endregion

        #region CLR Properties Wrapper von Dependency Properties
        public string Hauscode
        {
            get { return (string)GetValue(HauscodeProperty); }
            set { SetValue(HauscodeProperty, value); }
        }

        public string Adresse
        {
            get { return (string)GetValue(AdresseProperty); }
            set { SetValue(AdresseProperty, value); }
        }
        public string Befehl
        {
            get { return (string)GetValue(BefehlProperty); }
            set { SetValue(BefehlProperty, value); }
        }
        public byte Time
        {
            get { return (byte)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }
        
        public string TimeString
        {
            get { return (string)GetValue(TimeStringProperty); }
            set { SetValue(TimeStringProperty, value); }
        }

        public string Ergebnis
        {
            get { return (string)GetValue(ErgebnisProperty); }
            set { SetValue(ErgebnisProperty, value); }
        }

        public string Event
        {
            get { return (string)GetValue(EventProperty); }
            set { SetValue(EventProperty, value); }
        }

        public string FVersionPCS
        {
            get { return (string)GetValue(FVersionPCSProperty); }
            set { SetValue(FVersionPCSProperty, value); }
        }

        public string FVersionPCE
        {
            get { return (string)GetValue(FVersionPCEProperty); }
            set { SetValue(FVersionPCEProperty, value); }
        }
        public ObservableCollection<FS20Command> ReceivedList
        {
            get { return (ObservableCollection<FS20Command>)GetValue(ReceivedListProperty); }
            set { SetValue(ReceivedListProperty, value); }
        }
        public ObservableCollection<FS20Command> EventList
        {
            get { return (ObservableCollection<FS20Command>)GetValue(EventListProperty); }
            set { SetValue(EventListProperty, value); }
        }
        #endregion

        #endregion

        public MainWindow()
        {
            InitializeComponent();

            ReceivedList = new ObservableCollection<FS20Command>();
            EventList = new ObservableCollection<FS20Command>();
            DataContext = this; // for binding to Properties of this class

            fs20pcs = new FS20PCSDevice();
            fs20pcs.ReportReceived += new DataRecievedEventHandler(Fs20pcs_ReportReceived);
            fs20pcs.DeviceDisconnected += new EventHandler(Fs20pcs_DeviceDisconnected);

            fs20pce = new FS20PCEDevice();
            fs20pce.ReportReceived += new DataRecievedEventHandler(Fs20pce_ReportReceived);
            fs20pce.DeviceDisconnected += new EventHandler(Fs20pce_DeviceDisconnected);

            possibleTimes = FS20Time.GetPossibleUnicTimes();
            // A maximum of Count − 1 keeps every integer slider position a valid index into
            // possibleTimes.
            slTimerzeit.Maximum = possibleTimes.Count - 1;

            // combobox with possible commands
            string noCommand = FS20Command.CommandToString(0xff);
            // Command codes whose text equals the text for 0xFF are treated as undefined and left
            // out of the combobox.
            for (byte i = 0x00; i <= 0x3f; i++)
            {
                string command = FS20Command.CommandToString(i);
                if (command != noCommand)
                    cbChoiceCommands.Items.Add(command);
            }
            // Firmware-Version
            if (fs20pcs.DeviceConnected)
                fs20pcs.GetFirmwareVersion();

            // HandleEvent compares these exact strings, so a changed item text must also be
            // changed there.
            cbZustand.Items.Add("Kein Ereignis");
            cbZustand.Items.Add("Terassentür auf");
            cbZustand.Items.Add("Terassentür zu");
            cbZustand.Items.Add("Rolläden runter wenn Tür zu");

            // Starts on the no-op event string that HandleEvent ignores.
            Event = "Kein Ereignis";
            Befehl = FS20Command.CommandToString(0x00);
        }
                
        private delegate void FVersionPCSChangeDelegate(string version);

       
        /// <summary>
        /// Aus thread des Input-Reports von fs20pcs heraus wird die Oberfläche gezeichnet
        /// </summary>
        /// <remarks>
        /// Siehe FS20CommandReceived, da dort dieselbe Problematik vorhanden ist.
        /// </remarks>
        private void Fs20pcs_ReportReceived(object sender, DataRecievedEventArgs args)
        {
            string text = string.Empty;
            text += "FS20 PCS ReportID: " + args.data[0].ToString("X2");
            text += " Länge: " + args.data[1].ToString("X2");
            text += " AntwortID: " + args.data[2].ToString("X2");
            // Only response ID 0xA0 carries the firmware version. Other responses are only logged.
            if (args.data[2] == 0xa0)
            {
                text += " ErrorID: " + args.data[3].ToString("X2");
                text += " FW-Version: " + args.data[4].ToString("X2");
                // The version byte is split into nibbles, so 0x12 becomes "1.2". Only this new
                // string is passed to the UI thread, not the report buffer.
                this.Dispatcher.BeginInvoke(new FVersionPCSChangeDelegate(FirmwareVersionChanged), string.Format("{0}.{1}", args.data[4] / 16, args.data[4] % 16));
            }
            Console.WriteLine(text);
        }
       
        private void Fs20pcs_DeviceDisconnected(object sender, EventArgs e)
        {
            
        }

        private void FirmwareVersionChanged(string version)
        {
            FVersionPCS = version;
        }

        private delegate void FS20CommandReceivedDelegate(byte[] data);

        /// <summary>
        /// Aus Thread des Input-Reports von fs20pce heraus, wird die Oberfläche aktualisiert.
        /// </summary>
        /// <remarks>
        /// der eigentliche Report-Thread wird vom aufrufenden thread angehalten
        /// bis db von fs20pce geliefert wurde.
        /// Daher den Dispatcher invoken ohne auf Ergebnis zu warten, da sonst nach Exit der Funktion
        /// durch Signalisieren von IOResetEvent im report-Thread auf undefinierte Objekt zugegriffen wird
        /// das Dispatcherobjekt muss ein eigenes Objekt sein, das nicht in Abhängigkeit zum übergebenen Report steht
        /// Absicherung ob thread des Dispatcher läuft erforderlich, doch nicht in sample implementiert
        /// </remarks>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Fs20pce_ReportReceived(object sender, DataRecievedEventArgs args)
        {
            Dispatcher.BeginInvoke(new FS20CommandReceivedDelegate(FS20CommandReceived), args.data);
        }

        private void FS20CommandReceived(byte[] data)
        {
            // HouseCode and Adress are the raw bytes written as two hex digits each. For example
            // 0x11,0x11,0x11,0x11 gives "11111111".
            FS20Command command = new FS20Command(); // neues Objekt, damit bestehende Objekt nicht unter Bindung überschrieben wird

            command.HouseCode = data[2].ToString("X2") + data[3].ToString("X2") +
                                    data[4].ToString("X2") + data[5].ToString("X2");
            command.Adress = data[6].ToString("X2") + data[7].ToString("X2");
            // byte.Parse reads the two hex digits as a decimal number, so 0x17 becomes 17.
            command.Command = byte.Parse(data[8].ToString("X2"));
            // Any bit set in the upper nibble of data[9] raises the command code by 32.
            if ((data[9] & 0xf0) != 0)
                command.Command += 32;

            
            // The low nibble of data[9] and bytes 10 and 11 are joined as hex digits and read as a
            // decimal number. For example 0x01, 0x23, 0x45 gives "012345", which is 12345 seconds.
            string seconds = (data[9] & 0x0f).ToString("X2");
            seconds += data[10].ToString("X2");
            seconds += data[11].ToString("X2");
            command.Time = FS20Command.GetTimeFromSeconds(int.Parse(seconds));

            FVersionPCE = string.Format("{0}.{1}", data[12] / 16, data[12] % 16);

            command.Ergebnis = "empfangen";
            ReceivedList.Add(command);  // Anhängen an ListView

            // The search stops at the first matching rule, so when duplicate rules exist only the
            // first one counts and fires.
            int number = -1;
            for (int i = 0; i < EventList.Count; i++)
                if (EventList[i].HouseCode == command.HouseCode && // für Ausloesung der Evente
                    EventList[i].Adress == command.Adress &&
                    EventList[i].CommandString == command.CommandString)
                {
                    // Ergebnis is used as a counter string. ButtonEreignis_Click starts it at "0",
                    // and here it goes up by one on each match.
                    number = Convert.ToInt32(EventList[i].Ergebnis);
                    number++;
                    EventList[i].Ergebnis = number.ToString();
                    HandleEvent(EventList[i].Event);
                    break;
                }
        }

        /// <summary>
        /// This runs on the UI thread through the dispatcher, so the code after the await continues
        /// there and reads doorOpen on that thread.
        /// </summary>
        private async void HandleEvent(string eventName)
        {
            if (eventName == "Kein Ereignis")
                return;
            else
                if (eventName == "Terassentür auf")
                {
                    doorOpen = true;
                }
                else
                    if (eventName == "Terassentür zu")
                    {
                        doorOpen = false;
                    }
                    else
                        if (eventName == "Rolläden runter wenn Tür zu")
                        {
                            // Wartezeit, falls Tür gerade erst geöffnet wurde
                            await System.Threading.Tasks.Task.Delay(300);
                            // A "door open" event that arrives within the 300 ms delay prevents
                            // the shutter command from being sent.
                            if (doorOpen == false)
                            {
                                // The target is fixed: house code 11111111, address 1113, command
                                // 0x11. It does not depend on the matched rule.
                                FS20Command command = new FS20Command();
                                command.HouseCode = "11111111";
                                command.Adress = "1113";
                                command.Command = 0x11;
                                fs20pcs.SendFS20Command(command);
                            }
                        }
        }

        private void Fs20pce_DeviceDisconnected(object sender, EventArgs e)
        {
            
        }

        private void ButtonSend_Click(object sender, RoutedEventArgs e)
        {
            // A red background marks the last text as invalid. Hauscode and Adresse are only
            // updated from valid text, so this check keeps an earlier valid value from being sent.
            // A state selection is also required here, even though sending does not use it.
            if (txbHauscode.Background != Brushes.Red && txbAdresse.Background != Brushes.Red &&
                cbChoiceCommands.SelectedItem != null && cbZustand.SelectedItem != null)
            {
                FS20Command command = new FS20Command();
                command.HouseCode = Hauscode;
                command.Adress = Adresse;
                command.Command = FS20Command.StringToCommand(cbChoiceCommands.SelectedItem.ToString());
                command.Time = Time;
                command.Ergebnis = "gesendet";
                fs20pcs.SendFS20Command(command);
            }
        }

        private void ButtonEreignis_Click(object sender, RoutedEventArgs e)
        {
            if (txbHauscode.Background != Brushes.Red && txbAdresse.Background != Brushes.Red &&
                cbChoiceCommands.SelectedItem != null && cbZustand.SelectedItem != null)
            {
                // The command code comes from the selected combobox text rather than from Befehl.
                FS20Command command = new FS20Command();
                command.HouseCode = Hauscode;
                command.Adress = Adresse;
                command.Command = FS20Command.StringToCommand(cbChoiceCommands.SelectedItem.ToString());
                command.Time = Time;
                // This is the start value for the match counter that FS20CommandReceived parses
                // with Convert.ToInt32.
                command.Ergebnis = "0";
                command.Event = Event;
                EventList.Add(command);
            }
        }

        private void TxbHauscode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Accepts exactly eight digits, each from 1 to 4. Any other text turns the box red and
            // leaves Hauscode unchanged.
            Regex regex = new Regex(@"^([1-4]{8})$"); // Hauscode 
            if (regex.IsMatch(txbHauscode.Text))
            {
                txbHauscode.Background = Brushes.White;
                Hauscode = txbHauscode.Text;
            }
            else
                txbHauscode.Background = Brushes.Red;
        }

        private void TxbAdresse_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Accepts exactly four digits, each from 1 to 4.
            Regex regex = new Regex(@"^([1-4]{4})$");   // Adresscode
            if (regex.IsMatch(txbAdresse.Text))
            {
                txbAdresse.Background = Brushes.White;
                Adresse = txbAdresse.Text;
            }
            else
                txbAdresse.Background = Brushes.Red;
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FS20Command command = (FS20Command)((ListView)sender).SelectedItem;
            // SelectedItem is null when the selection is cleared, so nothing is copied then.
            if (command == null)
                return;
            Hauscode = command.HouseCode;
            Adresse = command.Adress;
            Befehl = command.CommandString;
            // A zero timer byte leaves the current Time and TimeString as they are.
            if (command.Time != 0x00)
            {
                Time = command.Time;
                TimeString = "Timerzeit (" + command.TimeString + ")";
            }
        }

        private void SlTimerzeit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int i = (int)slTimerzeit.Value;
            // possibleTimes is null until the constructor assigns it. This check covers
            // ValueChanged calls that happen before that.
            if (possibleTimes != null && i < possibleTimes.Count)
            {
                Time = possibleTimes[i].TimeByte;
                TimeString = "Timerzeit (" + possibleTimes[i].TimeToString() + ")";
            }
        }
    }
}
