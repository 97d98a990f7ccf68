using UsbLibrary;

namespace FS20_PCS_PCE_Demo
{
    /// <summary>
    /// USB-Stick FS20 PCS, sendet FS20-Befehle
    /// </summary>
    public class FS20PCSDevice : UsbHidDevice
    {
        public FS20PCSDevice() : base(0x18EF, 0xE015)
        {
        }

        public void GetFirmwareVersion()
        {
            Write(0x01, 0x01, 0xF0);
        }

        /// <summary>
        /// Sendet den Befehl einmal, mit Command und Time als Erweiterungs-Byte
        /// </summary>
        public void SendFS20Command(FS20Command command)
        {
            int houseCode = DigitsToBits(command.HouseCode);
            Write(0x01, 0x06, 0xF1, (byte)(houseCode >> 8), (byte)houseCode,
                (byte)DigitsToBits(command.Adress), command.Command, command.Time);
        }

        /// <summary>
        /// Ziffern 1-4 zu je zwei Bit (Ziffer - 1), erste Ziffer höchstwertig
        /// </summary>
        private static int DigitsToBits(string digits)
        {
            int bits = 0;
            foreach (char digit in digits)
                bits = bits * 4 + (digit - '1');
            return bits;
        }
    }
}
