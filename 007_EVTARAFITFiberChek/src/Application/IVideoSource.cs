using System;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application
{
	/// <summary>
	/// Common interface for all video sources (camera feeds in Live/Combined views)
	/// </summary>
	public interface IVideoSource
	{
		/// <summary>
		/// Event raised when new frame data is available
		/// </summary>
		event System.Action<IVideoFrameData> NewVideoFrame;
	}
}
