/*
 * Enumerates a component's lifecycle states as unsigned codes.
 */
namespace jalderia.system
{
    public class tLifecycle
    {
        public enum tStates : uint
        {
            sUnknown = 0xffff,
            /// <summary>
            /// Transitional states set this 0x1000 bit on the matching steady code, so sStarting
            /// 0x1005 is sTransition 0x1000 plus sStarted 0x0005.
            /// </summary>
            sTransition = 0x1000, // 中间态
            sOffline = 0x0000,
            sConstructing = 0x1001,
            sConstructed = 0x0001,
            sInitializing = 0x1002,
            sInitialized = 0x0002,
            sStopping = 0x1003,
            sStopped = 0x0003,
            sPausing = 0x1004,
            sPaused = 0x0004,
            sStarting = 0x1005,
            sStarted = 0x0005,
            sTerminating = 0x1006,
            sTerminated = 0x0006,
            sFailed = 0x0007,
            eMessage = 0x0100,
        }
    }
}
