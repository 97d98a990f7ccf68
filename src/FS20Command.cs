/*
 * Holds one FS20 command as WPF dependency properties so the UI can bind to it: house code,
 * address, command byte, timer byte, and result and event text. Read-only properties turn the
 * command and timer bytes into display text. Static helpers map a command byte to its resource
 * text and back, and map a number of seconds to a timer byte through FS20Time.
 */
using System.Windows;
using System.Collections.Generic;

namespace FS20_PCS_PCE_Demo
{
    public class FS20Command : DependencyObject
    {
        #region Properties
        public static readonly DependencyProperty HouseCodeProperty = DependencyProperty.Register("HouseCode", typeof(string), typeof(FS20Command), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty AdressProperty = DependencyProperty.Register("Adress", typeof(string), typeof(FS20Command), new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// The defaults are cast to byte because WPF rejects a default whose type differs from the
        /// registered type, so a plain int 0 would throw.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(byte), typeof(FS20Command), new UIPropertyMetadata((byte)0));
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof(byte), typeof(FS20Command), new UIPropertyMetadata((byte)0));
        public static readonly DependencyProperty ErgebnisProperty = DependencyProperty.Register("Ergebnis", typeof(string), typeof(FS20Command), new UIPropertyMetadata(string.Empty));
        public static readonly DependencyProperty EventProperty = DependencyProperty.Register("Event", typeof(string), typeof(FS20Command), new UIPropertyMetadata(string.Empty));

        public string HouseCode
        {
            get { return (string)GetValue(HouseCodeProperty); }
            set { SetValue(HouseCodeProperty, value); }
        }

        public string Adress
        {
            get { return (string)GetValue(AdressProperty); }
            set { SetValue(AdressProperty, value); }
        }

        public byte Command
        {
            get { return (byte)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public byte Time
        {
            get { return (byte)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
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

        /// <summary>
        /// Computed from Command on every read; as a plain property it raises no change
        /// notification of its own.
        /// </summary>
        public string CommandString
        {
            get { return CommandToString(Command); }
        }

        public string TimeString
        {
            get { return new FS20Time(Time).TimeToString(); }
        }
        #endregion

        /// <summary>
        /// Text des Befehls aus den Ressourcen, für unbekannte Befehle der Text von CodeFF
        /// </summary>
        public static string CommandToString(byte command)
        {
            // The key is "Code" plus two uppercase hex digits, so command 0x11 looks up "Code11"
            // in the resource culture; a missing key yields null.
            string text = Properties.Resources.ResourceManager.GetString("Code" + command.ToString("X2"), Properties.Resources.Culture);
            return text ?? Properties.Resources.CodeFF;
        }

        public static byte StringToCommand(string text)
        {
            // Only bytes 0x00 to 0x3F are searched, and the lowest match wins if several share a
            // text; text with no match yields 0xFF.
            for (byte i = 0x00; i <= 0x3f; i++)
                if (CommandToString(i) == text)
                    return i;
            return 0xff;
        }

        /// <summary>
        /// Timer-Byte der kürzesten Timerzeit, die mindestens so lang ist wie die Sekunden;
        /// die längste, wenn keine so lang ist
        /// </summary>
        public static byte GetTimeFromSeconds(int seconds)
        {
            if (seconds == 0)
                return 0x00; // mehrere Timer-Bytes ergeben 0s
            // Takes the first entry in list order whose seconds reach the request, so a negative
            // request gets the first entry; if none reaches it, the last entry is used.
            List<FS20Time> times = FS20Time.GetPossibleUnicTimes();
            foreach (FS20Time time in times)
                if (time.TimeSeconds >= seconds)
                    return time.TimeByte;
            return times[times.Count - 1].TimeByte;
        }
    }
}
