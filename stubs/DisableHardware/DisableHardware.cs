// STAND-IN: Windows' device manager (disabling and enabling a device by its instance id) can't be
// had here. DisableDevice acts on the simulated BRADEDEX Live of stubs/WinUSB: for
// "USB\VID_13E7&PID_0006\" + its path, disabling takes its application interface away until it is
// enabled again.
using BRADEDEX.WinUSB;

namespace BelmeTix
{
    class DisableHardware
    {
        public static void DisableDevice(string instanceId, bool disable)
        {
            SimulatedLive.SetDisabled(instanceId, disable);
        }
    }
}
