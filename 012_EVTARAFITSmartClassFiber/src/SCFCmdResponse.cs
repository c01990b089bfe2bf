/*
 * Plain data holder for one text command: its argument, the device's response, a timeout, and
 * flags recording whether the command timed out or failed.
 */
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.SmartClassFiber
{
    public class SCFCmdResponse
    {
        public string Cmd { get; set; }

        public string Arg { get; set; }

        public string Response { get; set; }

        public int TimeOut { get; set; }

        public bool TimedOut { get; set; }

        public bool CmdError { get; set; }
    }
}
