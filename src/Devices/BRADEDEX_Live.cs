/*
 * Drives a USB device in two modes: an application mode that answers info, reset and APN
 * read/write commands, and a bootloader mode that erases, programs and verifies flash from an S19
 * image. Attach and detach events from the two commanders set presence flags and copy the device
 * path across, so both expect the same unit through a mode switch. Long flash and APN jobs share
 * one BackgroundWorker: each starter checks the worker is idle, stores and attaches its handlers,
 * and the completion handler detaches those same stored handlers before raising the public
 * finished event. ReadS19File must fill the block list before programming or verifying; otherwise
 * those jobs report false. GetDownloadableFiles picks firmware from a zip package by comparing
 * device and package versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using System.Threading;
using System.ComponentModel;

using BRADEDEX.WinUSB;
using BRADEDEX.UpdateInfo;
using BRADEDEX.Compression;
using BRADEDEX.Utils.FileHasher;
using BRADEDEX.Devices.Live;

namespace BRADEDEX.Devices
{
    /// <summary>
    /// Vendor control-transfer request types in USB bmRequestType form: SEND is host-to-device and
    /// RECEIVE is device-to-host, used for every bootloader transfer.
    /// </summary>
    enum REQUEST_TYPE
    {
        SEND    = 64,
        RECEIVE = 128 + 64,
    }

    /// <summary>
    /// The first group goes to the bootloader over control transfers, where CHECK_VALIDITY polls
    /// the outcome of the preceding erase, program or verify. The second group goes to the running
    /// application through SendCommand, whose replies echo the code at CMD_INDEX.
    /// </summary>
    enum COMMAND
    {
        PROGRAM         = 129,
        ERASE_SECTOR    = 130,
        VERIFY          = 135,
        CHECK_VALIDITY  = 143,
                
#region used by application
        GET_INFO        = 1,
        RESET           = 8,
        READ_APN        = 64,
        WRITE_APN       = 65,
#endregion
    }

    /// <summary>
    /// Erasing covers BEGIN_FLASH..END_FLASH and then BEGIN_FLASH2..END_FLASH2, so the region from
    /// BEGIN_BOOTLOADER up is never erased. Verification treats image blocks at or above
    /// BEGIN_BOOTLOADER as passed without asking the device.
    /// </summary>
    enum MEMORY_ADDRESS
    {
        INCREMENT            = 0x1FF,
        BEGIN_FLASH          = 0x10B0,
        END_FLASH            = 0x17FF,
        BEGIN_FLASH2         = 0x1960,
        END_FLASH2           = 0xFBFF,
        BEGIN_APP            = 0x1960,
        BEGIN_BOOTLOADER     = 0xFC00,
    }

    class BRADEDEX_Live : SETTINGS
    {
        #region Definitions
            /// <summary>
            /// APN data is read and written in EEPROM pages of this size; GetAPNs reads at most 256
            /// pages, so its buffer holds 32768 bytes.
            /// </summary>
            private const int  PAGESIZE_EEPROM  = 128;
            /// <summary>
            /// GetAPNs stops reading at the first page containing either of these bytes:
            /// MEMORY_EMPTY is taken as the end of used memory, MEMORY_EOF as the end of the APN
            /// list, which SetAPNs writes after the last record.
            /// </summary>
            private const byte MEMORY_EMPTY     = 255;
            private const byte MEMORY_EOF       = 26;
        #endregion _Definitions__

        #region Private Class variables
            /// <summary>
            /// Firmware entries chosen by the last GetDownloadableFiles call, each Name being the
            /// extracted file's path in the temp directory; emptied at the start of every call.
            /// </summary>
            BRADEDEX.UpdateInfo.Firmware[] _ao_firmware = new UpdateInfo.Firmware[0];

            /// <summary>
            /// APN records as last read by GetAPNs; cleared and refilled only when a read finds the
            /// list terminator, and compared against by bgwDoSetAPNList and SetAPNs.
            /// </summary>
            private List<SETTINGS_APN>  _apn_list    = new List<SETTINGS_APN>();
            /// <summary>
            /// Talks to the device in bootloader mode, through control transfers for erase,
            /// program, verify and validity polling.
            /// </summary>
            private USBCommander m_o_Bootloader_Commander;
            /// <summary>
            /// access to the USB Device
            /// </summary>
            private BelmeTix.BRADEDEX_Live_Application_Commander m_o_Application_Commander;
            /// <summary>
            /// the backgroundworker to execute a command without blocking the programm flow
            /// </summary>
            private BackgroundWorker bgw_worker;
            /// <summary>
            /// The handlers currently attached to bgw_worker, stored so the completion handler can
            /// detach exactly these delegates. The IsBusy check in every starter keeps them from
            /// being replaced while a job runs.
            /// </summary>
            private ProgressChangedEventHandler bgw_worker_pceh;
            private RunWorkerCompletedEventHandler bgw_worker_rwceh;
            private DoWorkEventHandler bgw_worker_dweh;
            /// <summary>
            /// Number of blocks parsed by ReadS19File; DelegateMemoryTo divides by it to turn
            /// blocks done into a percentage.
            /// </summary>
            private int _i_MemoryLocations  = 0;
            /// <summary>
            /// flag to indicate whether bootloader is present or not
            /// </summary>
            private bool _g_bootloader_present   = false;
            /// <summary>
            /// flag to indicate whether APP is present or not
            /// </summary>
            private bool _g_application_present = false;
            /// <summary>
            /// Head of the linked block list built by ReadS19File, each node holding at most 8
            /// bytes; while it is null, program and verify report false.
            /// </summary>
            private Memory_Location m_o_toBe      = null;
        #endregion _Private_Class_variables_

        #region Events
            /// <summary>
            /// Bootloader Events
            /// </summary>
            public event EventHandler<CommanderEventArgs>       BootloaderEntered           = null;
            public event EventHandler<CommanderEventArgs>       BootloaderLeft              = null;
            /// <summary>
            /// Application Events
            /// </summary>
            public event EventHandler<CommanderEventArgs>       ApplicationEntered          = null;
            public event EventHandler<CommanderEventArgs>       ApplicationLeft             = null;
            /// <summary>
            /// Events 
            /// </summary>
            public event EventHandler<ProgressChangedEventArgs> ProgressUpdate_ErasingApp   = null;
            /// <summary>
            /// Each flash job has a progress event forwarded from the worker and a finished event
            /// whose Result is the job's bool outcome; setting APNs raises only a finished event.
            /// </summary>
            public event EventHandler<RunWorkerCompletedEventArgs> ProgressFinished_ErasingApp = null;
            public event EventHandler<ProgressChangedEventArgs> ProgressUpdate_ProgramApp   = null;
            public event EventHandler<RunWorkerCompletedEventArgs> ProgressFinished_ProgramApp = null;
            public event EventHandler<ProgressChangedEventArgs> ProgressUpdate_VerifyApp    = null;
            public event EventHandler<RunWorkerCompletedEventArgs> ProgressFinished_VerifyApp = null;
            public event EventHandler<RunWorkerCompletedEventArgs> ProgressFinished_SettingAPN = null;
        #endregion _Events_

        #region Class Methods
            /// <summary>
            /// class constructor
            /// </summary>
            public BRADEDEX_Live()
            {
                m_o_Bootloader_Commander         = new USBCommander();
                m_o_Bootloader_Commander.my_WINUSB_DEVICE_GUID_STRING = "5dcf57b0-59f9-432d-8ec9-4fa4b2a82e37";
                // Bootloader-mode attach and detach are forwarded through these handlers, which
                // keep _g_bootloader_present current.
                m_o_Bootloader_Commander.DeviceAttached += new EventHandler<CommanderEventArgs>(m_o_Bootloader_Commander_DeviceAttached);
                m_o_Bootloader_Commander.DeviceDetached += new EventHandler<CommanderEventArgs>(m_o_Bootloader_Commander_DeviceDetached);
                
                m_o_Application_Commander        = new BelmeTix.BRADEDEX_Live_Application_Commander();
                m_o_Application_Commander.DeviceAttached += new EventHandler<CommanderEventArgs>(m_o_Application_Commander_DeviceAttached);
                m_o_Application_Commander.DeviceDetached += new EventHandler<CommanderEventArgs>(m_o_Application_Commander_DeviceDetached);

                // One worker serves every long job, so only one of erase, program, verify or APN
                // write can run at a time. Progress reporting is on because the flash jobs report
                // percentages.
                bgw_worker                       = new BackgroundWorker();
                bgw_worker.WorkerReportsProgress = true;
                bgw_worker.WorkerSupportsCancellation = false;
            }
            private void m_o_Bootloader_Commander_DeviceAttached(object sender, CommanderEventArgs e)
            {
                // Hands the bootloader's device path to the application commander so that, after a
                // mode switch, both expect the same device.
                m_o_Application_Commander.expectedDevicePath   = m_o_Bootloader_Commander.expectedDevicePath;
                _g_bootloader_present = true;
                if (null != BootloaderEntered) BootloaderEntered(this, e);
            }
            private void m_o_Bootloader_Commander_DeviceDetached(object sender, CommanderEventArgs e)
            {
                _g_bootloader_present = false;
                if (null != BootloaderLeft) BootloaderLeft(this, e);
            }
            private void m_o_Application_Commander_DeviceAttached(object sender, CommanderEventArgs e)
            {
                // Mirror of the bootloader handler: the application's device path becomes the
                // bootloader commander's expected path.
                this.m_o_Bootloader_Commander.expectedDevicePath = this.m_o_Application_Commander.expectedDevicePath;
                this._g_application_present = true;
                if (null != this.ApplicationEntered) this.ApplicationEntered(this, e);
            }
            private void m_o_Application_Commander_DeviceDetached(object sender, CommanderEventArgs e)
            {
                _g_application_present = false;
                if (null != ApplicationLeft) ApplicationLeft(this, e);
            }


            /// <summary>
            /// This method represents the event of the backgroundworker on completion of
            /// processing the command.
            /// It is used to clean up the references to the delegates, so that objects 
            /// may be cleaned up by the GC.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void bgw_Completed_EraseMemory(object sender, RunWorkerCompletedEventArgs e)
            {
                // Detaching the stored handlers leaves the worker free for the next job; without
                // it, a later RunWorkerAsync would also run the erase handlers.
                this.bgw_worker.ProgressChanged  -= bgw_worker_pceh;
                this.bgw_worker.RunWorkerCompleted -= bgw_worker_rwceh;
                this.bgw_worker.DoWork             -= bgw_worker_dweh;

                if (null != ProgressFinished_ErasingApp) ProgressFinished_ErasingApp(this, e);
            }

            /// <summary>
            /// This method represents the progress change method which is called
            /// by the BackgroundWorker if progress has been reported to it.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void bgw_ProgressChanged_EraseMemory(object sender, ProgressChangedEventArgs e)
            {
                if (null != ProgressUpdate_ErasingApp) ProgressUpdate_ErasingApp(this, e);
            }
            /// <summary>
            /// This method performs the processing of a command in a separate thread to keep
            /// the event loop of the main thread running.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void bgwDoErase(object sender, DoWorkEventArgs e)
            {
                // Erases the two flash ranges in order; the second range is only touched if the
                // first erased completely.
                bool result = this.EraseMemory((int)MEMORY_ADDRESS.BEGIN_FLASH, (int)MEMORY_ADDRESS.END_FLASH);

                if (result)
                {
                    // Progress after the first range is scaled by the constant 59886: 100 *
                    // (0x17FF - 0x10B0) / 59886 = 187100 / 59886, which integer division makes 3
                    // percent.
                    this.bgw_worker.ReportProgress(100 * (MEMORY_ADDRESS.END_FLASH - MEMORY_ADDRESS.BEGIN_FLASH) / 59886);
                    result = this.EraseMemory((int)MEMORY_ADDRESS.BEGIN_FLASH2, (int)MEMORY_ADDRESS.END_FLASH2);
                }
                // The final 100 is reported only on success; a failure leaves the last partial
                // percentage and puts false in Result.
                if (result) this.bgw_worker.ReportProgress(100);


                e.Result = result;
            }

            /// <summary>
            /// This method represents the event of the backgroundworker on completion of
            /// processing the command.
            /// It is used to clean up the references to the delegates, so that objects 
            /// may be cleaned up by the GC.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void bgw_Completed_ProgramMemory(object sender, RunWorkerCompletedEventArgs e)
            {
                this.bgw_worker.ProgressChanged    -= bgw_worker_pceh;
                this.bgw_worker.RunWorkerCompleted -= bgw_worker_rwceh;
                this.bgw_worker.DoWork             -= bgw_worker_dweh;

                if (null != ProgressFinished_ProgramApp) ProgressFinished_ProgramApp(this, e);
            }

            /// <summary>
            /// This method represents the progress change method which is called
            /// by the BackgroundWorker if progress has been reported to it.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void bgw_ProgressChanged_ProgramMemory(object sender, ProgressChangedEventArgs e)
            {
                if (null != ProgressUpdate_ProgramApp) ProgressUpdate_ProgramApp(this, e);
            }
            /// <summary>
            /// This method performs the processing of a command in a separate thread to keep
            /// the event loop of the main thread running.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void bgwDoProgram(object sender, DoWorkEventArgs e)
            {
                // Sends every parsed block with the PROGRAM command. 100 is reported whether or
                // not the transfer succeeded, so listeners must read Result for the outcome.
                bool result = this.DelegateMemoryTo((byte)COMMAND.PROGRAM);
                this.bgw_worker.ReportProgress(100);
                e.Result = result;
            }

            /// <summary>
            /// This method represents the event of the backgroundworker on completion of
            /// processing the command.
            /// It is used to clean up the references to the delegates, so that objects 
            /// may be cleaned up by the GC.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void bgw_Completed_VerifyMemory(object sender, RunWorkerCompletedEventArgs e)
            {
                this.bgw_worker.ProgressChanged    -= bgw_worker_pceh;
                this.bgw_worker.RunWorkerCompleted -= bgw_worker_rwceh;
                this.bgw_worker.DoWork             -= bgw_worker_dweh;
                
                if (null != ProgressFinished_VerifyApp) ProgressFinished_VerifyApp(this, e);
            }

            /// <summary>
            /// This method represents the progress change method which is called
            /// by the BackgroundWorker if progress has been reported to it.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void bgw_ProgressChanged_VerifyMemory(object sender, ProgressChangedEventArgs e)
            {
                if (null != ProgressUpdate_VerifyApp) ProgressUpdate_VerifyApp(this, e);
            }
            /// <summary>
            /// This method performs the processing of a command in a separate thread to keep
            /// the event loop of the main thread running.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void bgwDoVerify(object sender, DoWorkEventArgs e)
            {
                // Same block walk as programming, with each block sent under the VERIFY command;
                // blocks from BEGIN_BOOTLOADER up are skipped.
                bool result = this.DelegateMemoryTo((byte)COMMAND.VERIFY);
                this.bgw_worker.ReportProgress(100);
                e.Result = result;
            }


            /// <summary>
            /// This method performs the processing of a command in a separate thread to keep
            /// the event loop of the main thread running.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void bgwDoSetAPNList(object sender, DoWorkEventArgs e)
            {
                // The worker argument is the XML file path given to SetAPNList. A file yielding an
                // empty list counts as success without touching the device.
                bool set_apn_list = false;
                List<SETTINGS_APN> new_apn_list = SETTINGS_APN.DeSerialize(e.Argument as string);

                if(new_apn_list.Count!=0)
                {
                    // If the new list has as many entries as the one last read and each new entry
                    // equals some current entry under ==, the write is skipped and the job
                    // succeeds; otherwise SetAPNs writes and checks the list.
                    if(new_apn_list.Count==this.APN_LIST.Count)
                    {
                        foreach(SETTINGS_APN new_APN in new_apn_list)
                        {
                            bool found=false;
                            foreach(SETTINGS_APN cur_APN in APN_LIST)
                            {
                                if(cur_APN == new_APN)
                                    set_apn_list=found=true;
                            }
                            // One unmatched entry forces a write, even if earlier entries matched.
                            if(!found)
                            {
                                set_apn_list = false;
                                break;
                            }

                        }
                    }

                    // The || short-circuits, so SetAPNs runs only when the comparison has not
                    // already succeeded.
                    set_apn_list = set_apn_list || SetAPNs(new_apn_list);
                }
                else
                {
                    set_apn_list = true;
                }

                Console.WriteLine(Thread.CurrentThread.ToString());
                e.Result = set_apn_list;
            }

            /// <summary>
            /// This method represents the event of the backgroundworker on completion of
            /// processing the command.
            /// It is used to clean up the references to the delegates, so that objects 
            /// may be cleaned up by the GC.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void bgw_Completed_SetAPNList(object sender, RunWorkerCompletedEventArgs e)
            {
                // Only the completion and DoWork handlers are removed, because SetAPNList never
                // attaches a progress handler.
                this.bgw_worker.RunWorkerCompleted -= this.bgw_worker_rwceh;
                this.bgw_worker.DoWork             -= this.bgw_worker_dweh;
                Console.WriteLine(Thread.CurrentThread.ToString());
                if (null!=this.ProgressFinished_SettingAPN) this.ProgressFinished_SettingAPN(this, e);
            }

            /// <summary>
            /// Erases the memory sector by sector, from startAddress up to endAddress.
            /// </summary>
            private bool EraseMemory(int startAddress, int endAddress)
            {
                bool result = false;

                int eraseStart;
                // eraseEnd carries the position between rounds: each round starts at the address
                // after the last one erased.
                int eraseEnd = startAddress;
                byte[] received = new byte[8];

                do
                {
                    eraseStart = eraseEnd;
                    // Rounds the start up to the end of its 512-byte sector. From 0x1960 (6496):
                    // 6496 / 512 = 12, so the sector ends at 12 * 512 + 511 = 6655 (0x19FF). The
                    // next round then covers 6656 to 7167.
                    eraseEnd   = (eraseStart / 512) * 512 + 511;
                    if (eraseEnd > endAddress) eraseEnd = endAddress; // take care not to erase to much

                    result = false;

                    // A sector of a single address, where capping makes start equal end, counts as
                    // erased without a request.
                    if (eraseEnd == eraseStart) result = true;

                    // Up to three ERASE_SECTOR requests; after each accepted one, CHECK_VALIDITY
                    // is polled up to 20 times until the device returns 1 in its first byte. The
                    // 10 ms pause follows every attempt, the successful last one included.
                    for(int i=0; !result && i<3; i++) // allow for retries
                    {
                        if (this.m_o_Bootloader_Commander.SendDataViaControlTransferToDevice((byte)REQUEST_TYPE.SEND, (byte)COMMAND.ERASE_SECTOR, (ushort)eraseStart, (ushort)eraseEnd, null))
                        {
                            for (int j = 0; !result && j < 20; j++)
                            {
                                if (this.m_o_Bootloader_Commander.ReceiveDataViaControlTransferFromDevice(ref received, (byte)REQUEST_TYPE.RECEIVE, (byte)COMMAND.CHECK_VALIDITY, 0, 0, 1)
                                    && received[0]==1)
                                    result = true;
                            }
                        }
                        Thread.Sleep(10);
                    }


                    // Progress is measured from the start of the first range; for the second range
                    // the size of the first is added. Example: the first sector from 0x10B0 ends
                    // at 0x11FF, giving 100 * 336 / 59886 = 0 percent.
                    if (startAddress == (int)MEMORY_ADDRESS.BEGIN_FLASH)
                        bgw_worker.ReportProgress(100*(eraseEnd-startAddress+1)/59886);
                    else
                        bgw_worker.ReportProgress(100*(eraseEnd-startAddress+1+(MEMORY_ADDRESS.END_FLASH-MEMORY_ADDRESS.BEGIN_FLASH))/59886);

                    // Steps past the sector just erased; the loop ends on a failed sector or once
                    // the range end has been passed.
                    eraseEnd++;

                } while (result && eraseEnd <= endAddress);
                return result;
            }
            private bool DelegateMemoryTo(byte command)
            {
                bool retVal      = false;
                bool chunkResult = false;

                // Walks the list from m_o_toBe with one control transfer per block, and returns
                // false as soon as a block fails after its retries.
                Memory_Location currentBlock = this.m_o_toBe;

                byte[] received  = new byte[8];

                int alreadyProgrammed = 0;

                int current = 0;
                int old     = 0;

                if (m_o_toBe == null) return retVal;

                do
                {
                    // During verification, blocks at or above BEGIN_BOOTLOADER are taken as passed
                    // and never sent; programming sends them like any other block.
                    if ((byte)COMMAND.VERIFY == command && currentBlock.memory_Address >= (int)MEMORY_ADDRESS.BEGIN_BOOTLOADER)
                        chunkResult = true;
                    else
                        chunkResult = false;
               
                    for (int i = 0; !chunkResult && i < 3;i++)// allow for retires
                    {
                        // The first address argument is the block's last address (start + length -
                        // 1) and the second its start. For an 8-byte block at 0x1960 that is
                        // 0x1967 and 0x1960, with the block's bytes as payload.
                        chunkResult = this.m_o_Bootloader_Commander.SendDataViaControlTransferToDevice((byte)REQUEST_TYPE.SEND, command, (ushort)(currentBlock.memory_Address + currentBlock.length - 1), (ushort)currentBlock.memory_Address, currentBlock.data);
                        if (chunkResult)
                        {
                            chunkResult = false;
                            for (int j = 0; !chunkResult && j < 20; j++)
                            {
                                chunkResult = this.m_o_Bootloader_Commander.ReceiveDataViaControlTransferFromDevice(ref received, (byte)REQUEST_TYPE.RECEIVE, (byte)COMMAND.CHECK_VALIDITY, 0, 0, 1);
                                // A poll counts only if the transfer succeeds and the device
                                // answers 1; anything else keeps polling, up to 20 times per
                                // attempt, and three failed attempts abort the job.
                                if (!chunkResult || received[0] != 1)
                                    chunkResult = false;
                            }
                        }
                        if (!chunkResult)
                            Thread.Sleep(10);
                    }
                    if (!chunkResult) {return retVal;}

                    alreadyProgrammed++;

                    // Percentage of blocks done, reported only when it changes. With 400 blocks,
                    // the fourth block gives 1 percent and the next report comes at the eighth.
                    current = (int)(100.0 * alreadyProgrammed / this._i_MemoryLocations);
                    if (current != old)
                    {
                        this.bgw_worker.ReportProgress(current);
                        old = current;
                    }
                    currentBlock = currentBlock.next;
                } while (currentBlock != null);
                retVal = true;

                return retVal;
            }

            private bool GetInfo()
            {
                bool retVal = false;
                
                byte[] received;

                // Seven tries at most: the test retries++ < 6 passes for retries 0 through 5. The
                // 200 ms wait after the first try and 1000 ms after later ones comes before the
                // reply is checked, so even a prompt answer costs a pause.
                int retries = 0;
                do
                {
                    received = this.m_o_Application_Commander.SendCommand((byte)COMMAND.GET_INFO, new byte[2]);
                    if (retries < 1)
                    {
                        Thread.Sleep(200);
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                    if (received != null && received.Length != 0)
                    {
                        break;
                    }
                } while (retries++ < 6);
                if (received == null)
                    return retVal;
    
                // A valid reply is exactly 26 bytes, echoes GET_INFO at CMD_INDEX and has status 0
                // at STA_INDEX. Anything else returns false and leaves the previous identity
                // strings in place.
                if(received.Length != 26)
                    return retVal;
    
                if (received[CMD_INDEX] == (byte)COMMAND.GET_INFO && received[STA_INDEX] == 0)
                {
                    // Fixed reply layout: bytes 6–11 serial number, 12–15 software version, 16
                    // test version, 17 hardware version, 18–24 reserved.
                    char[] tmp = new char[6];
                    Array.Copy(received, 6, tmp, 0 , 6);
                    this._s_Serialnumber = new string(tmp);
    
                    tmp = new char[4];
                    Array.Copy(received, 12, tmp, 0, 4);
                    this._s_SoftwareVersion = new string(tmp);

                    tmp = new char[1];
                    Array.Copy(received, 16,  tmp, 0 ,1);
                    this._s_Testversion = new string( tmp );

                    Array.Copy(received, 17, tmp, 0 , 1);
                    // The hardware byte holds two nibbles, each printed as two digits: 0x23
                    // becomes "02" + "03" = "0203", which GetDownloadableFiles later reads as 2.3.
                    this._s_HardwareVersion =((tmp[0]&0xF0)>>4).ToString("00")
                                              + (tmp[0]&0x0F).ToString("00");

                    tmp = new char[7];
                    Array.Copy(received, 18, tmp, 0, 7);
                    this._s_Reserved = new string(tmp);

                    retVal = true;
                } 

                return retVal;
            }

            private bool GetAPNs()
            {
                // Reads pages into one buffer until a page holds the list terminator or an
                // empty-memory byte, a read fails, or 256 pages are done. Success needs the
                // terminator; the list is then rebuilt from the buffer.
                bool retVal = true;
  
                byte[] received = new byte[PAGESIZE_EEPROM * 256];

                bool endofAPNsFound   = false;
                bool endofMemoryFound = false;

                short address = 0;
                int pagenumber = 0;
                int count = 0;

                do
                {
                    address = (short)(pagenumber++ * PAGESIZE_EEPROM);
                    // Request: address high byte, address low byte, byte count. The count
                    // min(32767 - address, 128) is 128 for every page but the last possible one at
                    // 32640, where it is 127; the third page asks for address 0x0100.
                    byte[] command = new byte[] { (byte)(address >> 8), (byte)(address & 0xFF), (byte)Math.Min(32767 - address, PAGESIZE_EEPROM) };
                    byte[] ret;
                    count = 0;
                    // Same retry pattern as GetInfo: up to seven sends, with 200 ms then 1000 ms
                    // pauses.
                    do
                    {
                        ret = this.m_o_Application_Commander.SendCommand((byte)COMMAND.READ_APN, command);
                        if (count < 1)
                        {
                            Thread.Sleep(200);
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                        if (ret != null && ret.Length != 0)
                        {
                            break;
                        }
                    } while (count++ < 6);
                    // After seven empty replies count is 7, which short-circuits before ret is
                    // read. A failed read, wrong command echo or nonzero status clears retVal, and
                    // continue jumps to the loop test, which then ends the loop.
                    if (count > 6 || ret[CMD_INDEX]!=(byte)COMMAND.READ_APN || ret[STA_INDEX] != 0)
                    {
                        // error occured get out here
                        retVal = false;
                        continue;
                    }

                    // Copies 128 bytes from the reply's data start into the buffer at this page's
                    // address, so pages land in order.
                    Array.Copy(ret, DAT_INDEX, received, address, PAGESIZE_EEPROM);
                    // Both markers are searched for in the whole reply, header bytes included.
                    if (-1 < Array.IndexOf(ret, MEMORY_EOF))
                    {
                        endofAPNsFound = true;
                    }

                    if (-1 < Array.IndexOf(ret, MEMORY_EMPTY))
                    {
                        endofMemoryFound = true;
                    }
                } while (retVal && !endofAPNsFound && !endofMemoryFound && pagenumber < 256);

                // Reaching empty memory or the page limit without a terminator counts as failure,
                // and the current APN_LIST is kept.
                retVal &= endofAPNsFound;

                if(retVal)
                {
                    _apn_list.Clear();
                    // The first terminator in the assembled buffer bounds the records handed to
                    // the splitter.
                    int endofAPN = Array.IndexOf(received, MEMORY_EOF);
                    retVal = retVal && ExtractAPNsFromByteArray(received, endofAPN);
                }

                return retVal;
            }

            private bool ExtractAPNsFromByteArray(byte[] received, int indexEndOfAPNs)
            {
                bool retVal = true;
                try
                {
                    // Splits at each byte 30, each record keeping its closing 30. With bytes [a,
                    // b, 30, c, 30] and the terminator at 5, the records are bytes 0–2 and 3–4;
                    // next then reaches 5 and the loop stops.
                    int next = 0;
                    int endsAt = 0;
                    while (next < indexEndOfAPNs)
                    {
                        endsAt = Array.IndexOf(received, (byte)30, next);
                        // No further separator anywhere after next ends the split.
                        if (-1 == endsAt) 
                            break;
                        SETTINGS_APN tmp = new SETTINGS_APN( SubArray<byte>(received, next, endsAt-next+1) );
                        _apn_list.Add(tmp); 
                        next = endsAt + 1;
                    }
                }
                catch { retVal = false; }
                return retVal;
            }

            private bool SetAPNs(List<SETTINGS_APN> APNs)
            {
                bool result = true;

                // An empty list writes nothing and reports success.
                if (APNs.Count == 0) return result;

                byte[] received;
                int intCount = 0;

                short address = 0;

                int length = 1; //at least the 0x1A has to be added to it

                foreach (SETTINGS_APN APN in APNs)
                {
                    length += APN.ByteArrayLength;
                }

                // The buffer holds every record's bytes back to back, followed by one MEMORY_EOF
                // byte.
                byte[] buffer = new byte[length];

                int position = 0;
                foreach (SETTINGS_APN APN in APNs)
                {
                    Array.Copy(APN.GetByteArray(), 0, buffer, position, APN.ByteArrayLength);
                    position += APN.ByteArrayLength;
                }

                buffer[position] = MEMORY_EOF;

                // Writes the buffer in 128-byte pages and stops after the first page that fails. A
                // 300-byte buffer goes out as pages at 0, 128 and 256, the last carrying min(128,
                // 300 - 256) = 44 bytes.
                for (int i = 0; (i * PAGESIZE_EEPROM) < buffer.Length & result; i++)
                {
                    address = (short)(PAGESIZE_EEPROM * i);
                    
                    Byte amount = (Byte)Math.Min(PAGESIZE_EEPROM, buffer.Length-address);

                    byte[] APN_Block = new byte[amount+3]; // amount, 2 Bytes address and payload
                    APN_Block[0]     = (byte)(address >> 8);
                    APN_Block[1]     = (byte)(address & 255);
                    APN_Block[2]     = amount;
                    
                    Array.Copy(buffer, address, APN_Block, 3, amount);

                    intCount = 0;
                    do
                    {
                        received = this.m_o_Application_Commander.SendCommand((byte)COMMAND.WRITE_APN, APN_Block);
                        if (intCount < 1)
                        {
                            Thread.Sleep(200);
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                        if (received != null && received.Length != 0)
                        {
                            break;
                        }
                    } while (intCount++ < 6);
                    
                    // A page counts as written only if a reply arrived, echoes WRITE_APN and has
                    // status 0.
                    if (received != null && received.Length != 0 && received[CMD_INDEX]==(byte)COMMAND.WRITE_APN && received[STA_INDEX] == 0)
                    {
                        result = true;
                    }
                    else
                    {
                        // for debugging
                        result = false;
                    }
                }

                // Reads the list back with GetAPNs, which replaces APN_LIST, then requires the
                // same count and every new record to equal, under ==, some record read back.
                result = result && GetAPNs() && (APNs.Count == APN_LIST.Count);

                if (result)
                {
                    
                    foreach (SETTINGS_APN newAPN in APNs)
                    {
                        bool found = false; 
                        foreach (SETTINGS_APN curAPN in APN_LIST)
                        {
                            if (newAPN == curAPN)
                            {
                                found = true;
                                break;
                            }
                        }

                        result &= found;
                    }

                }

                return result;
            }
            private bool Reset()
            {
                // Sends RESET with payload {0, 10}; any non-null reply counts as success, whatever
                // its status byte.
                if (this._g_application_present && null != this.m_o_Application_Commander.SendCommand((byte)COMMAND.RESET, new byte[2] { 0, 10 })) return true;
                return false;
            }
        #endregion _Class_Methods_

        #region Old Bootloaderfiles programming methods

            /// <summary>
            /// This is the method which is called to erase the application part of the memory.
            /// Before programming the new Firmware, we have to erase the current one.
            /// </summary>
            /// <returns></returns>
            public bool EraseApplication()
            {
                // Refused with false while another job runs or no bootloader is attached; on true
                // the outcome arrives later through ProgressFinished_ErasingApp.
                bool bRetVal = !this.bgw_worker.IsBusy && this._g_bootloader_present;
                if (bRetVal)
                {
                    // Set method pointers
                    this.bgw_worker_pceh   = new ProgressChangedEventHandler(this.bgw_ProgressChanged_EraseMemory);
                    this.bgw_worker_rwceh  = new RunWorkerCompletedEventHandler(this.bgw_Completed_EraseMemory);
                    this.bgw_worker_dweh = new DoWorkEventHandler(this.bgwDoErase);

                    // Add methods to worker
                    this.bgw_worker.ProgressChanged += this.bgw_worker_pceh;
                    this.bgw_worker.RunWorkerCompleted += this.bgw_worker_rwceh;
                    this.bgw_worker.DoWork += this.bgw_worker_dweh;
 
                    // DoWork runs on a pool thread; with a synchronization context such as a
                    // WinForms UI thread, the progress and completion handlers run on the thread
                    // that started the job.
                    this.bgw_worker.RunWorkerAsync();
                }
                return bRetVal;
            }

            /// <summary>
            /// interprets a S19 file and creates a Memory_location object out of it
            /// </summary>
            /// <param name="filepath"></param>
            /// <returns></returns>
            public bool ReadS19File(string filepath)
            {
                // A fresh head node replaces any earlier image, so the previous block list is
                // dropped even if parsing fails.
                m_o_toBe                = new Memory_Location();
                string strS19           = null;
                StreamReader streamReader = null;

                Memory_Location curBlock = m_o_toBe;
                try
                {
                    streamReader = new StreamReader(filepath, Encoding.ASCII);
                    this._i_MemoryLocations     = 0;
                    if (null == streamReader) return false;
                    while (-1 != streamReader.Peek())
                    {
                        strS19 = streamReader.ReadLine();
                        // Only S1 records, with 16-bit addresses, are used; other record types are
                        // ignored. A one-character line throws, and the whole read fails.
                        if ("" != strS19 && "S1" == strS19.Substring(0, 2))
                        {
                            // The address is the four hex digits after the type and byte count, at
                            // characters 4–7.
                            int address = int.Parse(strS19.Substring(4, 4), System.Globalization.NumberStyles.HexNumber);
                            // cut off bytes for address, length and checksum
                            strS19 = strS19.Remove(strS19.Length - 2).Substring(8);
                            // Splits the data into blocks of at most 8 bytes (16 hex digits) at
                            // the running address. A record with 20 data bytes at 0x1960 gives
                            // 8-byte blocks at 0x1960 and 0x1968 and a 4-byte one at 0x1970.
                            while (strS19.Length >= 2)
                            {
                                // The head node is filled first; new nodes are appended only once
                                // the head holds a nonzero address.
                                if (m_o_toBe.memory_Address != 0)
                                {
                                    curBlock.next = new Memory_Location();
                                    curBlock = curBlock.next;
                                }

                                this._i_MemoryLocations++;

                                curBlock.memory_Address = address;
                                curBlock.length = (byte)(Math.Min(16, strS19.Length) / 2);

                                address += curBlock.length;

                                curBlock.data = new Byte[curBlock.length];

                                for (int i = 0; i < curBlock.length; i++)
                                {
                                    curBlock.data[i] = byte.Parse(strS19.Substring(0,2), System.Globalization.NumberStyles.HexNumber);

                                    strS19 = strS19.Substring(2);
                                }
                            }
                        }
                    }
                }
                catch 
                { 
                    if (null != streamReader) streamReader.Close();
                    return false; 
                }

                streamReader.Close();
                // The S19 file is deleted after a successful read; on failure it is kept and only
                // the reader is closed.
                File.Delete(filepath);

                return true;
            }
            
            /// <summary>
            /// These are the methods needed to actually program the Memory of the device.
            /// The data is transferred block by block from the memory locations read
            /// out of the S19 file.
            /// </summary>
            /// <returns></returns>
            public bool LoadApplicationIntoDevice()
            {
                // Same start pattern as EraseApplication; the block list from ReadS19File is sent,
                // and a missing list shows up as a false Result.
                bool bRetVal = !this.bgw_worker.IsBusy && this._g_bootloader_present;
                if (bRetVal)
                {
                    // Set method pointers
                    this.bgw_worker_pceh   = new ProgressChangedEventHandler(this.bgw_ProgressChanged_ProgramMemory);
                    this.bgw_worker_rwceh  = new RunWorkerCompletedEventHandler(this.bgw_Completed_ProgramMemory);
                    this.bgw_worker_dweh = new DoWorkEventHandler(this.bgwDoProgram);

                    // Add methods to worker
                    this.bgw_worker.ProgressChanged += this.bgw_worker_pceh;
                    this.bgw_worker.RunWorkerCompleted += this.bgw_worker_rwceh;
                    this.bgw_worker.DoWork += this.bgw_worker_dweh;
 
                    this.bgw_worker.RunWorkerAsync();
                }
                return bRetVal;
            }

            public bool VerifyApplicationInDevice()
            {
                // Same start pattern again, for verification of the block list from ReadS19File.
                bool bRetVal = !this.bgw_worker.IsBusy && this._g_bootloader_present;
                if (bRetVal)
                {
                    // Set method pointers
                    this.bgw_worker_pceh   = new ProgressChangedEventHandler(this.bgw_ProgressChanged_VerifyMemory);
                    this.bgw_worker_rwceh  = new RunWorkerCompletedEventHandler(this.bgw_Completed_VerifyMemory);
                    this.bgw_worker_dweh = new DoWorkEventHandler(this.bgwDoVerify);

                    // Add methods to worker
                    this.bgw_worker.ProgressChanged += this.bgw_worker_pceh;
                    this.bgw_worker.RunWorkerCompleted += this.bgw_worker_rwceh;
                    this.bgw_worker.DoWork += this.bgw_worker_dweh;
 
                    this.bgw_worker.RunWorkerAsync();
                }
                return bRetVal;
            }
        #endregion _memory_methods_

        #region New rugged application industry bullshit methods

            /// <summary>
            /// Tries to get the appropriate information from the device on Firmware etc.
            /// </summary>
            /// <returns>false if fails.</returns>
            public bool GetDeviceInformations()
            {
                // GetInfo must succeed before the APNs are read; the short-circuit skips GetAPNs
                // otherwise.
                return (this._g_application_present && this.GetInfo() && this.GetAPNs());
            }
            /// <summary>
            /// Tries to set the Settings from a file to the device.
            /// </summary>
            /// <param name="XMLFilePath">The path to the file where the settings are found.</param>
            /// <returns>true if successful</returns>
            public bool SetAPNList(string XMLFilePath)
            {
                // The file path reaches the worker as its argument; only completion and DoWork
                // handlers are attached, so no progress event is raised.
                bool retVal = (File.Exists(XMLFilePath) && this._g_application_present && !bgw_worker.IsBusy);

                if(retVal)
                {
                    bgw_worker_rwceh = new System.ComponentModel.RunWorkerCompletedEventHandler(bgw_Completed_SetAPNList);
                    bgw_worker_dweh = new DoWorkEventHandler(this.bgwDoSetAPNList);
                    this.bgw_worker.RunWorkerCompleted += this.bgw_worker_rwceh;
                    this.bgw_worker.DoWork += this.bgw_worker_dweh;
                    
                    this.bgw_worker.RunWorkerAsync(XMLFilePath);
                }

                return retVal;
            }
            /// <summary>
            /// Resets the device using the appropriate command.
            /// </summary>
            /// <returns>true if sent succesfully</returns>
            public bool RestartDevice()
            {
                return (this._g_application_present && this.Reset());
            }
        #endregion _new_application_code_

        #region Software downloadability 

            /// <summary>
            /// Lets extract the Zip File and find out which files we can download.
            /// The Zip File contains the firmware files and an index.xml-File which has all
            /// Versions and contains all Information on the firmware.
            /// The index.xml is a Temp.File, that is deleted after processing.
            /// </summary>
            /// <param name="FirmwareFile">Path to .zip file containing firmware</param>
            /// <param name="TempDirectory">Path to temporary directory</param>
            /// <returns></returns>
            public Firmware[] GetDownloadableFiles(string FirmwareFile, string TempDirectory)
            {
                // Results of earlier calls are discarded; the array grows by one entry for each
                // firmware file that extracts and matches its MD5.
                this._ao_firmware = new Firmware[0];
                Zipper zipper = new Zipper(FirmwareFile,TempDirectory);
                
                // The finally block deletes index.xml whether the scan succeeds or throws; the
                // extracted firmware files stay in TempDirectory for the caller.
                try
                {
                    if (zipper.UnCompressFile("index.xml"))
                    {
                        UpdateInfo.UpdateInfo updateInfo = UpdateInfo.UpdateInfo.DeSerialize(TempDirectory + @"\index.xml");
                        Console.WriteLine(String.Format("\nFileversion: {0:d}\t Relesedate: {1:d}", updateInfo.Fileversion, updateInfo.Releasedate));
                        Console.WriteLine("Enthaltene Vesrionen:\n");

                        foreach (Country Country in updateInfo.Country)
                        {                            
                            // A country applies if its name equals the device's Country or the
                            // universal "XX"; a null or empty SpecificSerials list admits every
                            // serial number.
                            if (Country.Name == this.Country || Country.Name == UNIVERSALCOUNTRY)
                            {
                                if (null == Country.SpecificSerials || 0 == Country.SpecificSerials.Count || Country.SpecificSerials.Contains(this.Serialnumber))
                                {
                                    // Device versions become numbers: software "0105" gives 1 +
                                    // 5/100 = 1.05, hardware "0203" gives 2 + 3/10 = 2.3. If a
                                    // string is missing or not numeric, as with the "XXXX" from
                                    // DeviceIsDamaged, the value stays 1.0.
                                    double currentSW = 1.0; 
                                    try{
                                        currentSW   = Convert.ToDouble(this.SoftwareVersion.Substring(0,2)) 
                                                    + (Convert.ToDouble(this.SoftwareVersion.Substring(2, 2)) / 100);
                                    }catch{}

                                    double currentHW = 1.0;
                                    try{
                                        currentHW = Convert.ToDouble(this.HardwareVersion.Substring(0,2))
                                                     + (Convert.ToDouble(this.HardwareVersion.Substring(2, 2)) / 10);
                                    }catch{}

                                    foreach (Software soft in Country.Software)
                                    {

                                        // Package versions are read differently: Version takes
                                        // characters 0–1 and 3–4, so "01.07" gives 1.07, while
                                        // Hardwareversion takes single digits, so "23" gives 2.3.
                                        // The minimum comes from the first firmware entry in
                                        // Version's format and stays 0 if absent.
                                        double  nextSW  = Convert.ToDouble(soft.Version.Substring(0,2))
                                                        + (Convert.ToDouble(soft.Version.Substring(3, 2)) / 100);
                                        double  nextHW  = Convert.ToDouble(soft.Hardwareversion.Substring(0,1))
                                                        + (Convert.ToDouble(soft.Hardwareversion.Substring(1, 1)) / 10);
                                        double  reqdSW  = 0;

                                        try
                                        {
                                            reqdSW = Convert.ToDouble(soft.Firmware[0].MinimumRequiredVersion.Substring(0, 2))
                                                   + (Convert.ToDouble(soft.Firmware[0].MinimumRequiredVersion.Substring(3, 2)) / 100);
                                        }
                                        catch { }
                                        
                                        // Software needing newer hardware is never offered.
                                        // Otherwise it must meet its minimum and be newer than the
                                        // device's, or else is offered only where the country
                                        // allows downgrades. Device 1.05 with package 1.07 and
                                        // minimum 1.00 qualifies; package 1.05 does not, being
                                        // equal.
                                        if(nextHW> currentHW)
                                            Console.WriteLine("No update with this hardware possible!");                               
                                        else
                                        {
                                            if (currentSW < reqdSW || nextSW <= currentSW)
                                            {
                                                // no regular update, only offered if a downgrade is allowed
                                                if (!Country.DowngradeAllowed)
                                                    continue;
                                            }
                                            Console.WriteLine(soft.Testversion);
                                            foreach (Firmware firm in soft.Firmware)
                                            {

                                                // Each firmware file is extracted and kept only if
                                                // its MD5 matches; Name is stored as the full path
                                                // in TempDirectory.
                                                if (zipper.UnCompressFile(firm.Name))
                                                {
                                                    if (FileHasher.GetMD5Hash(TempDirectory + "\\" + firm.Name) == firm.MD5)
                                                    {
                                                        // lets resize our team
                                                        Array.Resize(ref this._ao_firmware, _ao_firmware.Length + 1);
                                                        // fill it
                                                        this._ao_firmware[this._ao_firmware.Length - 1] = new Firmware();
                                                        this._ao_firmware[this._ao_firmware.Length - 1].Name = TempDirectory + "\\" + firm.Name;
                                                        this._ao_firmware[this._ao_firmware.Length - 1].Language = firm.Language;
                                                        this._ao_firmware[this._ao_firmware.Length - 1].MD5 = firm.MD5;
                                                        this._ao_firmware[this._ao_firmware.Length - 1].Comment = firm.Comment;
                                                        this._ao_firmware[this._ao_firmware.Length - 1].MinimumRequiredVersion = firm.MinimumRequiredVersion;
                                                        this._ao_firmware[this._ao_firmware.Length - 1].WithCost = firm.WithCost;
                                                    }
                                                    else
                                                    {
                                                        Console.WriteLine("File is corrupt!");
                                                    }
                                                }
                                                else
                                                {
                                                    Console.WriteLine("File not found!");
                                                }
                                            }

                                        }
                                        
                                    }
                                }
                            }
                        }
                    }
                    return this._ao_firmware;
                }
                catch(Exception ex) { throw ex; }
                finally { File.Delete(TempDirectory + @"\index.xml");}
            }
        #endregion _Software_downloadability_

        #region Class Properties / Variables
            /// <summary>
            /// Country name whose package entries apply to every device.
            /// </summary>
            private const String UNIVERSALCOUNTRY       = "XX";
            #region private

            /// <summary>
            /// Identity strings come from GetInfo's device reply or from DeviceIsDamaged's
            /// placeholders; they keep their values when a later read fails.
            /// </summary>
            private String _s_Country = null;
            private String _s_SoftwareVersion = null;
            private String _s_HardwareVersion = null;
            private String _s_Serialnumber = null; 
            private String _s_Reserved = null;
            private String _s_Testversion = null;

            #endregion _private_
            #region public

            public String Country
            {
                get { return this._s_Country; }
            }
            public String SoftwareVersion
            {
                get { return this._s_SoftwareVersion; }
            }
            public String HardwareVersion
            {
                get { return this._s_HardwareVersion; }
            }
            public String Serialnumber
            {
                get { return this._s_Serialnumber; }
            }
            public String Reserved
            {
                get { return this._s_Reserved; }
            }
            public String Testversion
            {
                get { return this._s_Testversion; }
            }

            public List<SETTINGS_APN> APN_LIST
            {
                get { return this._apn_list; }
            }
            #endregion _public_

            /// <summary>
            /// Positions in an application reply: byte 2 echoes the command, byte 4 holds a status
            /// that must be 0, and data starts at byte 5.
            /// </summary>
            private const int CMD_INDEX = 2;
            private const int LEN_INDEX = 3;
            private const int STA_INDEX = 4;
            private const int DAT_INDEX = 5;

        #endregion _class_properties_
        public void activate()
        {
            this.m_o_Bootloader_Commander.Find_Device_In_Devicepool();
            this.m_o_Application_Commander.b_deviceDetected = false;
        }
        public void DeviceIsDamaged()
        {
            // Placeholder identity for a unit without a readable application: the "XXXX" versions
            // fail number parsing and count as 1.0, and Country "Recovery" matches only "Recovery"
            // or "XX" package entries.
            this._s_SoftwareVersion = "XXXX";
            this._s_HardwareVersion = "XXXX";
            this._s_Serialnumber = "XXXXXX";
            this._s_Country = "Recovery";
            this._s_Testversion = " ";
        }
        public void LooseDeviceLock()
        {
            // Clearing both paths drops the link to one particular unit that the attach handlers
            // set up.
            this.m_o_Application_Commander.expectedDevicePath = "";
            this.m_o_Bootloader_Commander.expectedDevicePath = "";
        }
        public void DisableHardware()
        {
            // Builds the device instance ID from a fixed prefix and the application device path;
            // EnableHardware calls the same routine with false.
            BelmeTix.DisableHardware.DisableDevice("USB\\VID_13E7&PID_0006\\" + m_o_Application_Commander.expectedDevicePath, true);
        }
        public void EnableHardware()
        {
            BelmeTix.DisableHardware.DisableDevice("USB\\VID_13E7&PID_0006\\" + m_o_Application_Commander.expectedDevicePath, false);
        }
    }
}
