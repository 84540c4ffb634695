using System.Runtime.InteropServices;

namespace InstWorkflow
{
    /// <summary>
    /// Keeps the machine and the display awake while the flow runs.
    /// </summary>
    public static class PowerState
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Asks Windows to stay awake; previous is the state before, and false means it failed.
        /// </summary>
        public static bool SetPowerState(out uint previous)
        {
            previous = SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
            return previous != 0;
        }
    }
}
