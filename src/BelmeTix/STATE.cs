/*
 * Defines the states of a firmware-update state machine. A normal path runs from startup and
 * firmware download through device detection, info readout, reset, erase, program and verify. A
 * separate group holds one error state for each step that can fail.
 */
using System.Windows.Forms;
using System.Security.Principal;

using BRADEDEX.Deployment;
using BRADEDEX.UpdateInfo;
using BRADEDEX.Utils.FileHasher;

namespace BelmeTix
{
    enum STATE
    {
        
        // STATE MACHINE STATES

        startup,

        downloading_firmware,
        no_download_available,

        idle,
        wait_for_device,
        bootloader_detected,
        application_detected,

        get_info,
        reset,

        eraseAPP,
        programAPP,
        verifyAPP,
        successful_wait4app,
        update_successful,

        no_update_available,

        refresh_apnlist,

        // ERROR STATES

        err_connection_fail,
        err_no_APP_on_device,
        err_no_info_get,
        err_not_reset,
        err_eraseAPP,
        err_programAPP,
        err_verifyAPP,
        err_detatch_2_eary,
        err_update_failed
    }
}
