using UsbLibrary;

namespace FS20_PCS_PCE_Demo
{
    /// <summary>
    /// USB-Stick FS20 PCE, meldet jeden empfangenen FS20-Befehl als Input-Report
    /// </summary>
    public class FS20PCEDevice : UsbHidDevice
    {
        public FS20PCEDevice() : base(0x18EF, 0xE014)
        {
        }
    }
}
