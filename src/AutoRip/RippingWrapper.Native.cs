using System;
using ATL;

namespace AutoRip
{
	/// <summary>
	/// The native half of the ripping wrapper: the server info it builds for the stream, the ripper
	/// it asks the tormera manager to start, and the release of what it owns.
	/// </summary>
	public partial class RippingWrapper
	{
		~RippingWrapper()
		{
			Dispose(disposing: false);
		}

		protected unsafe CServerInfo* RTStreamItemToServerInfo(IRTStreamItem streamItem)
		{
			CServerInfo* info = (CServerInfo*)Module1.@new((uint)sizeof(CServerInfo));
			Module1.SetCString(&info->uid, streamItem.StreamUID);
			return info;
		}

		/// <summary>
		/// The wrapper owns the server info of its latest start; the engine keeps its own copy and
		/// reports the start through this wrapper's ripping thread context.
		/// </summary>
		protected unsafe CRipperBase* Start(uint ripMode, CServerInfo* serverInfo, CStringW* recordingJobComment)
		{
			if (recordingJobComment != null)
			{
				Module1.SetRecordingJobComment(serverInfo, recordingJobComment);
			}
			ReleaseNativeResources();
			m_pInfo = serverInfo;
			return Module1.StartRippingNew(m_pTormeraManager, serverInfo, ripMode, m_rippingThreadContext);
		}

		private unsafe void ReleaseNativeResources()
		{
			if (m_pInfo != null)
			{
				Module1.DestroyServerInfo(m_pInfo);
				m_pInfo = null;
			}
		}

		protected unsafe static void ManagedBaseEvent_to_UnmanagedBaseEvent(ManagedTrackEndBase_Event e, BroadcastTrackEvent_Base* @out)
		{
			Module1.SetCString(&@out->streamUID, e.streamUID);
			Module1.SetCString(&@out->songUID, e.songUID);
		}
	}
}
