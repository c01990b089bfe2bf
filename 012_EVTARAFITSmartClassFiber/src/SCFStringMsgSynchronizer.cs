/*
 * Provides blocking request/response calls over an SCFStringMsgStream by wrapping a
 * MessageSynchronizer built with a CaseInsensitiveStringComparer. Each outcome is folded into an
 * SCFCmdResponse. SendAndReceive sends a command with an optional argument and waits for a reply,
 * while Receive only waits for a message under the given command. Detach and Dispose pass straight
 * to the wrapped synchronizer.
 */
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons.Collections;
using System;

namespace EVTARA.FIT.SmartClassFiber
{
	public class SCFStringMsgSynchronizer : IDetachable, IDisposable
	{
		private MessageSynchronizer<SCFStringMessage, string, string> _synchronizer;
		public SCFStringMsgSynchronizer(SCFStringMsgStream stream)
		{
			_synchronizer = new MessageSynchronizer<SCFStringMessage,string,string>(stream, new CaseInsensitiveStringComparer());
		}

		public SCFCmdResponse SendAndReceive(string cmd, string arg, int timeout = -1)
		{
            SCFStringMessage scfMsg = new SCFStringMessage(cmd, arg);
			var rcvMsg = _synchronizer.SendAndReceive(scfMsg, true, timeout);
			SCFCmdResponse response = new SCFCmdResponse();
			response.Cmd = cmd;
			response.Arg = arg;
			response.TimedOut = rcvMsg.TimedOut;
			response.TimeOut = timeout;
			// When no message came back, CmdError and Response keep their defaults while TimedOut
			// and TimeOut are already set, so TimedOut is the field to check first.
			if (rcvMsg.Message != null)
			{
				response.CmdError = rcvMsg.Message.CmdError;
				response.Response = rcvMsg.Message.Payload;
			}
			return response;
		}

		public SCFCmdResponse SendAndReceive(string cmd, int timeout = -1)
		{
			return SendAndReceive(cmd, null, timeout);
		}

		public SCFCmdResponse Receive(string cmd, int timeout = -1)
		{
			var rcvMsg = _synchronizer.Receive(cmd, false, timeout);
			SCFCmdResponse response = new SCFCmdResponse();
			response.Cmd = cmd;

			response.TimedOut = rcvMsg.TimedOut;
			response.TimeOut = timeout;
			if (rcvMsg.Message != null)
			{
				response.CmdError = rcvMsg.Message.CmdError;
				response.Response = rcvMsg.Message.Payload;
			}
			return response;
		}

		public void Detach(bool recursive = true)
		{
			_synchronizer.Detach(recursive);
		}

		public void Dispose()
		{
			_synchronizer.Dispose();
		}
	}
}
