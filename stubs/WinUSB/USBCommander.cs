// STAND-IN: the WinUSB driver library (BRADEDEX.WinUSB) and the BRADEDEX Live behind it can't
// be had here. USBCommander keeps the members that BRADEDEX_Live calls and talks to ONE simulated
// device (SimulatedLive), shared by all commanders, instead of a real USB device. The device keeps
// its own flash, EEPROM, serial number and hardware version and runs either its bootloader or its
// application; its interfaces come and go as Windows' device notifications would announce them.
// At start it is plugged in; BRADEDEX_LIVE_SOFTWARE (e.g. 0100) is the version of its application,
// without it the device has no application and comes up in its bootloader (a damaged device).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace BRADEDEX.WinUSB
{
    public class CommanderEventArgs : EventArgs
    {
    }

    public class USBCommander
    {
        /// <summary>
        /// the device interface this commander talks to
        /// </summary>
        public string my_WINUSB_DEVICE_GUID_STRING = "";
        /// <summary>
        /// the path of the device this commander is locked to, empty: any device
        /// </summary>
        public string expectedDevicePath = "";

        public event EventHandler<CommanderEventArgs> DeviceAttached;
        public event EventHandler<CommanderEventArgs> DeviceDetached;

        public USBCommander()
        {
            SimulatedLive.Register(this);
        }

        /// <summary>
        /// raises DeviceAttached if the interface is there now
        /// </summary>
        public void Find_Device_In_Devicepool()
        {
            SimulatedLive.Find(this);
        }

        public bool SendDataViaControlTransferToDevice(byte requestType, byte request, ushort value, ushort index, byte[] data)
        {
            return SimulatedLive.Send(this, request, value, index, data);
        }

        public bool ReceiveDataViaControlTransferFromDevice(ref byte[] buffer, byte requestType, byte request, ushort value, ushort index, ushort length)
        {
            byte[] answer = SimulatedLive.Receive(this, request);
            if (null == answer) return false;
            buffer = new byte[Math.Min(answer.Length, (int)length)];
            Array.Copy(answer, buffer, buffer.Length);
            return true;
        }

        protected virtual void OnDeviceAttached(CommanderEventArgs e)
        {
            if (null != DeviceAttached) DeviceAttached(this, e);
        }

        protected virtual void OnDeviceDetached(CommanderEventArgs e)
        {
            if (null != DeviceDetached) DeviceDetached(this, e);
        }

        internal void Notify(bool attached)
        {
            if (attached) OnDeviceAttached(new CommanderEventArgs());
            else OnDeviceDetached(new CommanderEventArgs());
        }
    }

    /// <summary>
    /// the simulated BRADEDEX Live: 64 KiB flash, 32 KiB EEPROM with the APN list
    /// </summary>
    internal class SimulatedLive
    {
        internal const string BOOTLOADER_GUID  = "5dcf57b0-59f9-432d-8ec9-4fa4b2a82e37";
        internal const string APPLICATION_GUID = "8a3c1f52-7d4e-4b9a-a6f0-2e5b9c7d1a43";
        private const string INSTANCE_PREFIX   = "USB\\VID_13E7&PID_0006\\";
        private const int BEGIN_APP        = 0x1960;
        private const int BEGIN_BOOTLOADER = 0xFC00;
        private const byte ERASED          = 0xFF;

        private static readonly object sync   = new object(); // the device's state
        private static readonly object notify = new object(); // the order of notifications
        private static readonly List<USBCommander> commanders = new List<USBCommander>();
        private static SimulatedLive device;
        private static readonly Timer timer = new Timer(Tick, null, 100, 100);

        private readonly byte[] flash  = new byte[0x10000];
        private readonly byte[] eeprom = new byte[0x8000];
        private readonly string path;
        private readonly byte hardware;
        private bool runsApplication;
        private bool disabled;
        private bool resetPending;
        private bool lastOperationOk;
        private byte[] answer;
        private DateTime lastRequest = DateTime.Now;

        static SimulatedLive()
        {
            PlugIn("100001", 0x10, Environment.GetEnvironmentVariable("BRADEDEX_LIVE_SOFTWARE"));
        }

        private SimulatedLive(string serial, byte hardware, string software)
        {
            this.path = serial;
            this.hardware = hardware;
            for (int i = 0; i < flash.Length; i++) flash[i] = ERASED;
            for (int i = 0; i < eeprom.Length; i++) eeprom[i] = ERASED;
            eeprom[0] = 0x1A; // empty APN list
            if (!string.IsNullOrEmpty(software))
                Encoding.ASCII.GetBytes(software.PadRight(4).Substring(0, 4), 0, 4, flash, BEGIN_APP);
            runsApplication = HasApplication;
        }

        private bool HasApplication
        {
            get { return flash[BEGIN_APP] != ERASED; }
        }

        /// <summary>
        /// unplugs the device there is and plugs in a fresh one (software null: no application)
        /// </summary>
        internal static void PlugIn(string serial, byte hardware, string software)
        {
            SimulatedLive fresh = new SimulatedLive(serial, hardware, software);
            Change(delegate { device = null; });
            Change(delegate { device = fresh; });
        }

        /// <summary>
        /// Windows' device manager: disabling takes the application interface away
        /// </summary>
        internal static void SetDisabled(string instanceId, bool disable)
        {
            Change(delegate
            {
                if (null != device && string.Equals(instanceId, INSTANCE_PREFIX + device.path, StringComparison.OrdinalIgnoreCase))
                    device.disabled = disable;
            });
        }

        internal static void Register(USBCommander commander)
        {
            lock (sync) commanders.Add(commander);
        }

        internal static void Find(USBCommander commander)
        {
            lock (notify)
            {
                lock (sync)
                {
                    if (!VisibleTo(commander)) return;
                    commander.expectedDevicePath = device.path;
                }
                commander.Notify(true);
            }
        }

        internal static bool Send(USBCommander commander, byte request, ushort value, ushort index, byte[] data)
        {
            lock (sync)
            {
                if (!VisibleTo(commander)) return false;
                return device.runsApplication ? device.Command(request, data) : device.Operation(request, value, index, data);
            }
        }

        internal static byte[] Receive(USBCommander commander, byte request)
        {
            lock (sync)
            {
                if (!VisibleTo(commander)) return null;
                if (!device.runsApplication)
                {
                    device.lastRequest = DateTime.Now;
                    if (143 != request) return null; // CHECK_VALIDITY
                    return new byte[] { (byte)(device.lastOperationOk ? 1 : 0) };
                }
                byte[] frame = device.answer ?? new byte[0];
                device.answer = null;
                if (frame.Length > 2 && 8 == frame[2]) device.resetPending = true; // RESET answered
                return frame;
            }
        }

        private static bool VisibleTo(USBCommander commander)
        {
            if (null == device) return false;
            if (!string.IsNullOrEmpty(commander.expectedDevicePath) && commander.expectedDevicePath != device.path) return false;
            string guid = device.runsApplication ? (device.disabled ? null : APPLICATION_GUID) : BOOTLOADER_GUID;
            return string.Equals(commander.my_WINUSB_DEVICE_GUID_STRING, guid, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// changes the device's state and announces the interfaces that came or went, in order
        /// </summary>
        private static void Change(Action change)
        {
            lock (notify)
            {
                List<USBCommander> detached = new List<USBCommander>();
                List<USBCommander> attached = new List<USBCommander>();
                lock (sync)
                {
                    List<bool> before = commanders.ConvertAll(VisibleTo);
                    change();
                    for (int i = 0; i < before.Count; i++)
                    {
                        bool now = VisibleTo(commanders[i]);
                        if (before[i] && !now) detached.Add(commanders[i]);
                        if (!before[i] && now)
                        {
                            commanders[i].expectedDevicePath = device.path;
                            attached.Add(commanders[i]);
                        }
                    }
                }
                foreach (USBCommander commander in detached) commander.Notify(false);
                foreach (USBCommander commander in attached) commander.Notify(true);
            }
        }

        /// <summary>
        /// after a reset the bootloader comes; after about 3 s without a request it starts the application
        /// </summary>
        private static void Tick(object state)
        {
            Change(delegate
            {
                if (null == device) return;
                if (device.resetPending)
                {
                    device.resetPending = false;
                    device.runsApplication = false;
                    device.lastRequest = DateTime.Now;
                }
                else if (!device.runsApplication && device.HasApplication && (DateTime.Now - device.lastRequest).TotalSeconds >= 3)
                {
                    device.runsApplication = true;
                }
            });
        }

        /// <summary>
        /// bootloader: ERASE_SECTOR, PROGRAM and VERIFY; CHECK_VALIDITY tells whether the last one succeeded
        /// </summary>
        private bool Operation(byte request, ushort value, ushort index, byte[] data)
        {
            lastRequest = DateTime.Now;
            switch (request)
            {
                case 130: // ERASE_SECTOR: value = first, index = last address
                    lastOperationOk = value <= index;
                    for (int address = value; lastOperationOk && address <= index && address < BEGIN_BOOTLOADER; address++)
                        flash[address] = ERASED;
                    return true;
                case 129: // PROGRAM: value = last, index = first address
                    lastOperationOk = null != data && data.Length == value - index + 1;
                    for (int i = 0; lastOperationOk && i < data.Length; i++)
                        lastOperationOk = index + i >= BEGIN_BOOTLOADER || ERASED == flash[index + i];
                    for (int i = 0; lastOperationOk && i < data.Length && index + i < BEGIN_BOOTLOADER; i++)
                        flash[index + i] = data[i];
                    return true;
                case 135: // VERIFY
                    lastOperationOk = null != data && data.Length == value - index + 1;
                    for (int i = 0; lastOperationOk && i < data.Length; i++)
                        lastOperationOk = flash[index + i] == data[i];
                    return true;
            }
            return false;
        }

        /// <summary>
        /// application: the answer frame [0x02, 0x00, command, data length, status, data...]
        /// </summary>
        private bool Command(byte command, byte[] data)
        {
            byte status = 0;
            byte[] payload = new byte[0];
            int address = (null != data && data.Length >= 3) ? (data[0] << 8) | data[1] : -1;
            int count = (address >= 0) ? data[2] : 0;
            switch (command)
            {
                case 1: // GET_INFO
                    payload = new byte[21];
                    Encoding.ASCII.GetBytes(path.PadRight(6).Substring(0, 6), 0, 6, payload, 1);
                    Array.Copy(flash, BEGIN_APP, payload, 7, 4);
                    payload[11] = (byte)' ';
                    payload[12] = hardware;
                    break;
                case 8: // RESET
                    break;
                case 64: // READ_APN [address high, address low, count]
                    if (address < 0 || address + count > eeprom.Length) { status = 1; break; }
                    payload = new byte[count];
                    Array.Copy(eeprom, address, payload, 0, count);
                    break;
                case 65: // WRITE_APN [address high, address low, count, bytes]
                    if (address < 0 || address + count > eeprom.Length || data.Length != count + 3) { status = 1; break; }
                    Array.Copy(data, 3, eeprom, address, count);
                    break;
                default:
                    status = 1;
                    break;
            }
            answer = new byte[5 + payload.Length];
            answer[0] = 0x02;
            answer[2] = command;
            answer[3] = (byte)payload.Length;
            answer[4] = status;
            Array.Copy(payload, 0, answer, 5, payload.Length);
            return true;
        }
    }
}
