using System;
using System.Threading;

using BRADEDEX.Devices;
using BRADEDEX.WinUSB;

namespace BelmeTix
{
    /// <summary>
    /// access to the application of the BRADEDEX Live
    /// </summary>
    class BRADEDEX_Live_Application_Commander : USBCommander
    {
        private const string WINUSB_DEVICE_GUID_APPLICATION = "8a3c1f52-7d4e-4b9a-a6f0-2e5b9c7d1a43";
        private const ushort FRAME_LENGTH                   = 5 + 255;

        /// <summary>
        /// true while the device is announced; while false the device is looked for every half second
        /// </summary>
        public volatile bool b_deviceDetected = false;
        private Timer m_o_SearchTimer;

        public BRADEDEX_Live_Application_Commander()
        {
            this.my_WINUSB_DEVICE_GUID_STRING = WINUSB_DEVICE_GUID_APPLICATION;
            this.m_o_SearchTimer = new Timer(new TimerCallback(this.SearchDevice), null, 500, 500);
        }

        private void SearchDevice(object state)
        {
            if (!this.b_deviceDetected) this.Find_Device_In_Devicepool();
        }

        protected override void OnDeviceAttached(CommanderEventArgs e)
        {
            lock (this)
            {
                if (this.b_deviceDetected) return;
                this.b_deviceDetected = true;
            }
            base.OnDeviceAttached(e);
        }

        protected override void OnDeviceDetached(CommanderEventArgs e)
        {
            this.b_deviceDetected = false;
            base.OnDeviceDetached(e);
        }

        /// <summary>
        /// Sends a command to the application and returns its answer frame
        /// [0x02, 0x00, command, data length, status, data...].
        /// </summary>
        /// <returns>null if a transfer fails</returns>
        public byte[] SendCommand(byte command, byte[] data)
        {
            byte[] received = new byte[FRAME_LENGTH];
            if (!this.SendDataViaControlTransferToDevice((byte)REQUEST_TYPE.SEND, command, 0, 0, data)) return null;
            if (!this.ReceiveDataViaControlTransferFromDevice(ref received, (byte)REQUEST_TYPE.RECEIVE, command, 0, 0, FRAME_LENGTH)) return null;
            return received;
        }
    }
}
