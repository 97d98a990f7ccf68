// Ersatz für die USB-HID-Bibliothek "UsbLibrary", die keine Paketquelle anbietet.
// Enthält nur, was die beiden FS20-Sticks aufrufen; die HID-Arbeit erledigt das NuGet-Paket HidSharp.
using System;
using System.IO;
using System.Threading;
using HidSharp;

namespace UsbLibrary
{
    public class DataRecievedEventArgs : EventArgs
    {
        public byte[] data;

        public DataRecievedEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);

    /// <summary>
    /// HID-Gerät, das beim Erzeugen über Vendor- und Product-ID gesucht und geöffnet wird
    /// </summary>
    public class UsbHidDevice
    {
        private HidStream stream;
        private int inputReportLength;
        private int outputReportLength;

        /// <summary>
        /// Jeder Input-Report, mit der Report-ID in data[0]; kommt aus dem Lese-Thread
        /// </summary>
        public event DataRecievedEventHandler ReportReceived;
        public event EventHandler DeviceDisconnected;

        public UsbHidDevice(int vendorId, int productId)
        {
            HidDevice device = DeviceList.Local.GetHidDeviceOrNull(vendorId, productId);
            if (device == null || !device.TryOpen(out stream))
                return;

            stream.ReadTimeout = Timeout.Infinite;
            inputReportLength = device.GetMaxInputReportLength();
            outputReportLength = device.GetMaxOutputReportLength();
            Thread reader = new Thread(ReadReports);
            reader.IsBackground = true;
            reader.Start();
        }

        public bool DeviceConnected
        {
            get { return stream != null; }
        }

        /// <summary>
        /// Schreibt einen Output-Report (Report-ID zuerst), aufgefüllt auf die Report-Länge des Geräts
        /// </summary>
        protected void Write(params byte[] report)
        {
            HidStream current = stream;
            if (current == null)
                return; // Gerät nicht verbunden

            byte[] buffer = new byte[outputReportLength];
            report.CopyTo(buffer, 0);
            current.Write(buffer);
        }

        private void ReadReports()
        {
            try
            {
                while (true)
                {
                    // je Report ein eigenes Array, da die Empfänger es an den Dispatcher weiterreichen
                    byte[] data = new byte[inputReportLength];
                    stream.Read(data, 0, data.Length);
                    if (ReportReceived != null)
                        ReportReceived(this, new DataRecievedEventArgs(data));
                }
            }
            catch (IOException) // Gerät abgezogen
            {
                stream.Dispose();
                stream = null;
                if (DeviceDisconnected != null)
                    DeviceDisconnected(this, EventArgs.Empty);
            }
        }
    }
}
