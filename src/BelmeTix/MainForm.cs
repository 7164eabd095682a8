/*
 * Drives a firmware update of a BRADEDEX Live from one window through a state machine stepped by a
 * Windows Forms timer every 100 ms. At start the deployment client checks for a newer release of
 * the tool and downloads it if one exists. After that, device events from BRADEDEX_Live move the
 * machine through reading device information, writing the APN list and offering the packaged
 * firmware. Pressing Update then restarts the device into its bootloader, where the application is
 * erased, programmed and verified. Post marshals events from other threads onto the window thread,
 * so every state change happens there. NextState queues the new state's step for the next tick,
 * while SetState only waits for an event.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using BRADEDEX.Deployment;
using BRADEDEX.Devices;
using BRADEDEX.UpdateInfo;

namespace BelmeTix
{
    partial class MainForm : Form
    {
        /// <summary>
        /// Status text for each state. SetState indexes this table directly, so any state passed to
        /// SetState needs an entry here or a KeyNotFoundException is thrown.
        /// </summary>
        private static readonly Dictionary<STATE, string> STATUS = new Dictionary<STATE, string>()
        {
            { STATE.startup,               "Suche nach neuer Firmware..." },
            { STATE.downloading_firmware,  "Lade Firmware vom Server..." },
            { STATE.no_download_available, "Server nicht erreichbar, die vorhandene Firmware wird verwendet." },
            { STATE.idle,                  "Bereit." },
            { STATE.wait_for_device,       "Warte auf Gerät..." },
            { STATE.bootloader_detected,   "Bootloader erkannt." },
            { STATE.application_detected,  "Gerät erkannt, Firmware wählen und Update drücken." },
            { STATE.get_info,              "Lese Geräteinformationen..." },
            { STATE.reset,                 "Gerät wird neu gestartet..." },
            { STATE.eraseAPP,              "Lösche Applikation..." },
            { STATE.programAPP,            "Programmiere Applikation..." },
            { STATE.verifyAPP,             "Prüfe Applikation..." },
            { STATE.successful_wait4app,   "Programmiert, warte auf Applikation..." },
            { STATE.update_successful,     "Update erfolgreich." },
            { STATE.no_update_available,   "Kein Update für dieses Gerät verfügbar." },
            { STATE.refresh_apnlist,       "Aktualisiere APN-Liste..." },
            { STATE.err_connection_fail,   "Fehler: Verbindung zum Gerät fehlgeschlagen." },
            { STATE.err_no_APP_on_device,  "Keine Applikation auf dem Gerät, Wiederherstellungs-Firmware wählen und Update drücken." },
            { STATE.err_no_info_get,       "Fehler: Geräteinformationen konnten nicht gelesen werden." },
            { STATE.err_not_reset,         "Fehler: Gerät konnte nicht neu gestartet werden." },
            { STATE.err_eraseAPP,          "Fehler beim Löschen der Applikation." },
            { STATE.err_programAPP,        "Fehler beim Programmieren der Applikation." },
            { STATE.err_verifyAPP,         "Fehler beim Prüfen der Applikation." },
            { STATE.err_detatch_2_eary,    "Fehler: Gerät wurde zu früh getrennt." },
            { STATE.err_update_failed,     "Fehler: APN-Liste konnte nicht geschrieben werden." },
        };

        private BRADEDEX_Live m_o_Live;
        private DeploymentClient m_o_DeploymentClient;
        private STATE m_state = STATE.startup;
        /// <summary>
        /// Schritt des aktuellen Zustands, der beim nächsten Tick ausgeführt wird
        /// </summary>
        private bool m_b_step_pending = false;
        /// <summary>
        /// Time of the last SetState. The no_download_available step compares against it to keep
        /// its message on screen for two seconds.
        /// </summary>
        private DateTime m_dt_state = DateTime.Now;
        /// <summary>
        /// Firmware offered for the connected device, in the same order as the rows of lv_Firmware,
        /// so a selected row index picks the matching entry. An empty array keeps the Update button
        /// disabled.
        /// </summary>
        private Firmware[] m_ao_Firmware = new Firmware[0];

        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            m_o_Live = new BRADEDEX_Live();
            // ApplicationLeft goes straight to Live_DeviceLeft, while BootloaderLeft first checks
            // whether a flash step was running.
            m_o_Live.ApplicationEntered += delegate { Post(Live_ApplicationEntered); };
            m_o_Live.ApplicationLeft += delegate { Post(Live_DeviceLeft); };
            m_o_Live.BootloaderEntered += delegate { Post(Live_BootloaderEntered); };
            m_o_Live.BootloaderLeft += delegate { Post(Live_BootloaderLeft); };
            // Progress handlers are attached directly because Live_ProgressUpdate posts to the
            // window thread itself.
            m_o_Live.ProgressUpdate_ErasingApp += Live_ProgressUpdate;
            m_o_Live.ProgressUpdate_ProgramApp += Live_ProgressUpdate;
            m_o_Live.ProgressUpdate_VerifyApp += Live_ProgressUpdate;
            // Each completion is tagged with the state its work belongs to, so Live_Finished can
            // drop completions that arrive after the state has moved on.
            m_o_Live.ProgressFinished_SettingAPN += delegate(object s, RunWorkerCompletedEventArgs args) { Post(delegate { Live_Finished(STATE.refresh_apnlist, args); }); };
            m_o_Live.ProgressFinished_ErasingApp += delegate(object s, RunWorkerCompletedEventArgs args) { Post(delegate { Live_Finished(STATE.eraseAPP, args); }); };
            m_o_Live.ProgressFinished_ProgramApp += delegate(object s, RunWorkerCompletedEventArgs args) { Post(delegate { Live_Finished(STATE.programAPP, args); }); };
            m_o_Live.ProgressFinished_VerifyApp += delegate(object s, RunWorkerCompletedEventArgs args) { Post(delegate { Live_Finished(STATE.verifyAPP, args); }); };

            m_o_DeploymentClient = new DeploymentClient("BelmeTix", Properties.Settings.Default.ReleaseServer, Application.StartupPath);
            // Appends the name of the file being downloaded to the download status text.
            m_o_DeploymentClient.StartDownloadFile += delegate(object s, DeploymentClientEventArgs args) { Post(delegate { lbl_Status.Text = STATUS[STATE.downloading_firmware] + " " + args.FileName; }); };
            m_o_DeploymentClient.DownloadStateChanged += delegate(object s, DeploymentClientEventArgs args) { Post(delegate { SetProgress(args.PercentDone); }); };
            m_o_DeploymentClient.UpdateComplete += delegate { Post(Deployment_UpdateComplete); };

            // Marks the startup step as pending, so the first tick after the timer starts runs the
            // update check.
            NextState(STATE.startup);
            tmr_StateMachine.Start();
        }

        #region state machine
        /// <summary>
        /// Zustand setzen und anzeigen
        /// </summary>
        private void SetState(STATE state)
        {
            Console.WriteLine("State: " + state);
            m_state = state;
            m_dt_state = DateTime.Now;
            // Clearing the flag means a plain SetState leaves the machine waiting for a device or
            // worker event; NextState sets the flag again afterwards.
            m_b_step_pending = false;
            lbl_Status.Text = STATUS[state];
            // Update is clickable only while waiting for the user in application_detected or
            // err_no_APP_on_device, and only with at least one firmware entry to pick.
            btn_Update.Enabled = (STATE.application_detected == state || STATE.err_no_APP_on_device == state) && m_ao_Firmware.Length > 0;
        }

        /// <summary>
        /// Zustand setzen, sein Schritt wird beim nächsten Tick ausgeführt
        /// </summary>
        private void NextState(STATE state)
        {
            SetState(state);
            m_b_step_pending = true;
        }

        private void tmr_StateMachine_Tick(object sender, EventArgs e)
        {
            // Each queued step runs once because the flag is cleared before the switch. A step
            // that must repeat, as no_download_available does, sets the flag again. States without
            // a case here just wait.
            if (!m_b_step_pending) return;
            m_b_step_pending = false;
            switch (m_state)
            {
                case STATE.startup:
                    switch (m_o_DeploymentClient.Check_Updates())
                    {
                        case DeploymentClient.returnvalues.UPDATE_AVAILABLE:
                            SetState(STATE.downloading_firmware);
                            // SetState rather than NextState, because the machine waits for
                            // UpdateComplete, which is handled in Deployment_UpdateComplete.
                            m_o_DeploymentClient.UpdateAsync(m_o_DeploymentClient.restart_application);
                            break;
                        case DeploymentClient.returnvalues.NO_UPDATE_AVAILABLE:
                            NextState(STATE.idle);
                            break;
                        default:
                            // Any other result from Check_Updates goes to no_download_available,
                            // which moves on to idle after its pause.
                            NextState(STATE.no_download_available);
                            break;
                    }
                    break;
                case STATE.no_download_available:
                    // Meldung eine Weile stehen lassen
                    if ((DateTime.Now - m_dt_state).TotalSeconds < 2) m_b_step_pending = true;
                    else NextState(STATE.idle);
                    break;
                case STATE.idle:
                    // From here on IsStartingUp no longer drops device events. wait_for_device has
                    // no step, so the next move comes from Live_ApplicationEntered or
                    // Live_BootloaderEntered.
                    m_o_Live.activate();
                    SetState(STATE.wait_for_device);
                    break;
                case STATE.application_detected:
                    NextState(STATE.get_info);
                    break;
                case STATE.get_info:
                    if (!m_o_Live.GetDeviceInformations())
                    {
                        SetState(STATE.err_no_info_get);
                        break;
                    }
                    ShowDeviceInformations();
                    NextState(STATE.refresh_apnlist);
                    break;
                case STATE.refresh_apnlist:
                    // If writing the APN list starts, the state stays refresh_apnlist until its
                    // completion reaches Live_Finished. With no XML file, or a refused start, the
                    // firmware is offered at once.
                    string s_apnlist = FirmwareDirectoryFile("*.xml");
                    if (null == s_apnlist || !m_o_Live.SetAPNList(s_apnlist))
                    {
                        OfferFirmware(STATE.application_detected);
                    }
                    break;
                case STATE.err_no_APP_on_device:
                    m_o_Live.DeviceIsDamaged();
                    OfferFirmware(STATE.err_no_APP_on_device);
                    break;
                case STATE.bootloader_detected:
                    // Erasing runs in the background; its completion, tagged eraseAPP, continues
                    // the chain in Live_Finished.
                    if (m_o_Live.EraseApplication()) SetState(STATE.eraseAPP);
                    else SetState(STATE.err_connection_fail);
                    break;
                case STATE.update_successful:
                    // The state stays update_successful until the device is unplugged, and
                    // Live_DeviceLeft then turns it back into idle.
                    m_o_Live.GetDeviceInformations();
                    ShowDeviceInformations();
                    break;
            }
        }

        private void Live_ApplicationEntered()
        {
            if (IsStartingUp()) return;
            // An application appearing while in successful_wait4app is the newly programmed one
            // starting up.
            if (STATE.successful_wait4app == m_state) NextState(STATE.update_successful);
            else NextState(STATE.application_detected);
        }

        private void Live_BootloaderEntered()
        {
            if (IsStartingUp()) return;
            // The bootloader is expected only after the button has restarted the device. Anywhere
            // else it means the device has no application to start.
            if (STATE.reset == m_state) NextState(STATE.bootloader_detected);
            else NextState(STATE.err_no_APP_on_device);
        }

        private void Live_BootloaderLeft()
        {
            // Leaving the bootloader while erase, program or verify is running ends the update
            // with err_detatch_2_eary.
            if (STATE.eraseAPP == m_state || STATE.programAPP == m_state || STATE.verifyAPP == m_state)
                SetState(STATE.err_detatch_2_eary);
            else
                Live_DeviceLeft();
        }

        /// <summary>
        /// Gerät ist weg: Sperre lösen und auf das nächste Gerät warten
        /// </summary>
        private void Live_DeviceLeft()
        {
            // Only a finished state releases the device lock and returns to idle:
            // update_successful, no_update_available, or any state whose name starts with err_,
            // for example err_eraseAPP. An unplug in any other state is ignored, so a new error
            // state must keep the err_ prefix to be covered.
            if (STATE.update_successful == m_state || STATE.no_update_available == m_state || m_state.ToString().StartsWith("err_"))
            {
                m_o_Live.LooseDeviceLock();
                NextState(STATE.idle);
            }
        }

        private void Live_ProgressUpdate(object sender, ProgressChangedEventArgs e)
        {
            Post(delegate { SetProgress(e.ProgressPercentage); });
        }

        /// <summary>
        /// Ein Arbeitsschritt des Geräts ist fertig
        /// </summary>
        /// <param name="state">Zustand, in dem der Schritt lief</param>
        private void Live_Finished(STATE state, RunWorkerCompletedEventArgs e)
        {
            // Drops a completion whose work no longer matches the current state.
            if (state != m_state) return;
            // Error is tested first because reading Result on a RunWorkerCompletedEventArgs whose
            // Error is set throws. A non-null error and a false result both count as failure.
            bool b_result = null == e.Error && (bool)e.Result;
            switch (state)
            {
                case STATE.refresh_apnlist:
                    if (!b_result)
                    {
                        SetState(STATE.err_update_failed);
                        break;
                    }
                    OfferFirmware(STATE.application_detected);
                    break;
                case STATE.eraseAPP:
                    // Each successful step starts the next background step and moves to its state;
                    // a step that cannot be started ends in err_connection_fail.
                    if (!b_result) SetState(STATE.err_eraseAPP);
                    else if (m_o_Live.LoadApplicationIntoDevice()) SetState(STATE.programAPP);
                    else SetState(STATE.err_connection_fail);
                    break;
                case STATE.programAPP:
                    if (!b_result) SetState(STATE.err_programAPP);
                    else if (m_o_Live.VerifyApplicationInDevice()) SetState(STATE.verifyAPP);
                    else SetState(STATE.err_connection_fail);
                    break;
                case STATE.verifyAPP:
                    SetState(b_result ? STATE.successful_wait4app : STATE.err_verifyAPP);
                    // Re-enables the hardware that btn_Update_Click disabled, whether or not
                    // verification passed.
                    m_o_Live.EnableHardware();
                    break;
            }
        }

        private void Deployment_UpdateComplete()
        {
            // When update_failed is set, the firmware already present is used. Otherwise the tool
            // restarts itself when restart_application is set, or else continues to idle.
            if (m_o_DeploymentClient.update_failed) NextState(STATE.no_download_available);
            else if (m_o_DeploymentClient.restart_application) Application.Restart();
            else NextState(STATE.idle);
        }

        private void btn_Update_Click(object sender, EventArgs e)
        {
            // Guards against a click arriving after SetState has disabled the button.
            if (!btn_Update.Enabled) return;
            // With no row selected, the first firmware entry is used.
            int i_selected = (lv_Firmware.SelectedIndices.Count > 0) ? lv_Firmware.SelectedIndices[0] : 0;
            // A firmware file that cannot be read is shown as a programming error before the
            // device is touched.
            if (!m_o_Live.ReadS19File(m_ao_Firmware[i_selected].Name))
            {
                SetState(STATE.err_programAPP);
                return;
            }
            if (STATE.application_detected == m_state)
            {
                if (!m_o_Live.RestartDevice())
                {
                    SetState(STATE.err_not_reset);
                    return;
                }
                // The reset state makes the next bootloader arrival lead to bootloader_detected
                // instead of err_no_APP_on_device.
                SetState(STATE.reset);
                // die Applikation darf nicht mitten im Update hochkommen
                m_o_Live.DisableHardware();
            }
            else
            {
                // The device already sits in its bootloader, so the erase starts on the next tick
                // without a restart.
                NextState(STATE.bootloader_detected);
            }
        }
        #endregion

        #region helpers
        private bool IsStartingUp()
        {
            // During these states the tool's own update is running, and device events are dropped.
            return STATE.startup == m_state || STATE.downloading_firmware == m_state || STATE.no_download_available == m_state;
        }

        /// <summary>
        /// Geräteinformationen zeigen und die Firmware anbieten, die zum Gerät passt
        /// </summary>
        /// <param name="waitState">Zustand, in dem auf Update gewartet wird</param>
        private void OfferFirmware(STATE waitState)
        {
            ShowDeviceInformations();
            string s_package = FirmwareDirectoryFile("*.zip");
            // Cleared first, so a missing package or a failed read leaves nothing to offer.
            m_ao_Firmware = new Firmware[0];
            try
            {
                if (null != s_package)
                    m_ao_Firmware = m_o_Live.GetDownloadableFiles(s_package, Application.StartupPath + @"\tmp");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Could not read firmware package -> " + ex.Message);
            }
            lv_Firmware.Items.Clear();
            foreach (Firmware firmware in m_ao_Firmware)
            {
                lv_Firmware.Items.Add(new ListViewItem(new string[] { Path.GetFileName(firmware.Name), firmware.Language, firmware.Comment, firmware.WithCost ? "ja" : "nein" }));
            }
            // Preselects the first row, matching the fallback index used in btn_Update_Click.
            if (lv_Firmware.Items.Count > 0) lv_Firmware.Items[0].Selected = true;
            // No entries gives no_update_available, and SetState then keeps the Update button
            // disabled.
            SetState(m_ao_Firmware.Length == 0 ? STATE.no_update_available : waitState);
        }

        /// <summary>
        /// Vom Release geliefert: das Firmware-Paket (*.zip) und die APN-Liste (*.xml)
        /// </summary>
        private static string FirmwareDirectoryFile(string s_pattern)
        {
            string s_directory = Application.StartupPath + @"\firmware";
            // Returns null when the firmware folder is missing or nothing matches. With several
            // matches, the first name returned by Directory.GetFiles is used.
            if (!Directory.Exists(s_directory)) return null;
            string[] files = Directory.GetFiles(s_directory, s_pattern);
            return (files.Length > 0) ? files[0] : null;
        }

        private void ShowDeviceInformations()
        {
            lbl_Serial.Text = m_o_Live.Serialnumber;
            lbl_Software.Text = m_o_Live.SoftwareVersion;
            lbl_Hardware.Text = m_o_Live.HardwareVersion;
            lbl_Testversion.Text = m_o_Live.Testversion;
            lbl_APNs.Text = m_o_Live.APN_LIST.Count.ToString();
        }

        private void SetProgress(int i_percent)
        {
            // Clamps into the bar's range because setting Value outside it throws. With the
            // default range of 0 to 100, 120 becomes 100 and -5 becomes 0.
            pb_Progress.Value = Math.Max(pb_Progress.Minimum, Math.Min(pb_Progress.Maximum, i_percent));
        }

        /// <summary>
        /// Ereignisse der anderen Threads in den Thread des Fensters bringen
        /// </summary>
        private void Post(MethodInvoker method)
        {
            try
            {
                // BeginInvoke queues the call on the window thread without waiting. Before the
                // handle exists, or after disposal, the event is dropped.
                if (IsHandleCreated && !IsDisposed) BeginInvoke(method);
            }
            catch (InvalidOperationException)
            {
                // Fenster wird gerade geschlossen
            }
        }
        #endregion
    }
}
