/*
 * Wraps one stream's ripping job: it keeps the stream UID, the shared thread context, the host
 * logic and the native manager. Each start method converts the stream item into native server
 * info, builds a rip mode from a reason and a mode flag, and stores the ripper that Start returns.
 * Flag 32 marks continuous and 128 listen-only tracks, matching how OnTrackDone reads them back;
 * manual single and automatic jobs use 64.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using TormeraItems;
using ATL;

namespace AutoRip
{
	public partial class RippingWrapper : IRippingWrapper, IDisposable
	{
		protected unsafe ITormeraManager* m_pTormeraManager;

		protected unsafe IRippingThreadContext* m_rippingThreadContext;

		protected unsafe CRipperBase* m_pRipper;

		protected IRTRippingItem m_rippingItem;

		protected IRadioBussinessLogic m_bsLogic;

		protected unsafe CServerInfo* m_pInfo;

		protected string m_strUID;

		public unsafe RippingWrapper(IRTRippingItem itm, IRippingThreadContext* context, IRadioBussinessLogic bsLogic, ITormeraManager* pTormeraManager)
		{
			m_pTormeraManager = pTormeraManager;
			m_pInfo = null;
			m_pRipper = null;
			m_rippingThreadContext = context;
			m_bsLogic = bsLogic;
			m_rippingItem = itm;
			// The UID is read once here, so StreamUID keeps this value even if the item's stream
			// changes later.
			m_strUID = itm.StreamItem.StreamUID;
		}

		private void DisposeManaged()
		{
			ReleaseNativeResources();
		}

		public virtual unsafe void StartManual([MarshalAs(UnmanagedType.U1)] bool countinous)
		{
			int ripModeFlag;
			CServerInfo* serverInfo = RTStreamItemToServerInfo(m_rippingItem.StreamItem);
			// For example, a continuous manual start gives flag 32 with reason RM_BUTTON, and a
			// non-continuous one gives 64.
			if (countinous)
			{
				ripModeFlag = 32;
			}
			else
			{
				ripModeFlag = 64;
			}
			// The returned ripper is what later calls such as ResetRequestNumber act on.
			m_pRipper = Start(Module1.MakeRipMode(RECORDING_REASON.RM_BUTTON, (ushort)ripModeFlag), serverInfo, null);
			GC.KeepAlive(this);
		}

		public virtual unsafe void StartAutomatic()
		{
			CServerInfo* serverInfo = RTStreamItemToServerInfo(m_rippingItem.StreamItem);
			m_pRipper = Start(Module1.MakeRipMode(RECORDING_REASON.RM_AUTOMATIC, 64), serverInfo, null);
			GC.KeepAlive(this);
		}

		public virtual unsafe void StartPlayOnly()
		{
			CServerInfo* serverInfo = RTStreamItemToServerInfo(m_rippingItem.StreamItem);
			m_pRipper = Start(Module1.MakeRipMode(RECORDING_REASON.RM_BUTTON, 128), serverInfo, null);
			GC.KeepAlive(this);
		}

		public virtual string StreamUID => m_strUID;

		public virtual unsafe void ResetRequestNumber()
		{
			// Before any start method has run, m_pRipper is still the null set in the constructor.
			Module1.ResetRequestNumberNew(m_pRipper);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Copies a managed end event into the native struct: the two flags first, then the shared
		/// base fields, then the status. "Fine" gives 0 and "ThrowAway" gives 1, both compared
		/// ignoring case. Any other status leaves recognitionResult as the caller set it.
		/// </summary>
		protected unsafe static void ManagedEndEvent_to_UnmanagedEndEvent(ManagedTrackEndBase_Event e, BroadcastTrackEndEvent* @out)
		{
			@out->isHiddenDueSilenceDetection = e.silenceDetection;
			@out->fingerprintCuttingenabled = e.fingerprintCutting;
			ManagedBaseEvent_to_UnmanagedBaseEvent(e, (BroadcastTrackEvent_Base*)@out);
			if (string.Compare(e.status, "Fine", ignoreCase: true) == 0)
			{
				@out->recognitionResult = 0;
			}
			else if (string.Compare(e.status, "ThrowAway", ignoreCase: true) == 0)
			{
				@out->recognitionResult = 1;
			}
		}

		/// <summary>
		/// Builds the server info like the one-argument overload and also attaches the recording
		/// job comment to it.
		/// </summary>
		protected unsafe CServerInfo* RTStreamItemToServerInfo(IRTStreamItem streamItem, CStringW* recordingJobComment)
		{
			CServerInfo* serverInfo = RTStreamItemToServerInfo(streamItem);
			Module1.SetRecordingJobComment(serverInfo, recordingJobComment);
			GC.KeepAlive(this);
			return serverInfo;
		}

		/// <summary>
		/// Native resources are released on both paths: an explicit Dispose through the managed
		/// path, and finalization directly.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DisposeManaged();
			}
			else
			{
				ReleaseNativeResources();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
