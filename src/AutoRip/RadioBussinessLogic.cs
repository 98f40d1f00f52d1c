/*
 * Forms the managed half of radio ripping. The constructor builds the native recording page and
 * ripping thread context, stores the config and host logic in that context, registers OnTrackDone
 * and gives the host a RipManagerWrapper over the same context. Stop, license, critical-operation
 * and station calls are forwarded to the host logic. Play/pause, MP3 playback and stop-all also
 * reach the native page.
 */
using System;
using System.Runtime.InteropServices;
using TormeraItems;
using GlobalPlayer;
using ManagedInterfaces;
using PostProcessing;

namespace AutoRip
{
	public class RadioBussinessLogic : IManagedRadioBussinessLogic, IVolumeControlListener
	{
		private IRadioDataModel _dataModel;

		private IFeaturesValidator featuresValidator;

		private IPostProcessing postProcessing;

		private IRadioBussinessLogic _bsLogic;

		private ITormeraInterfaces _tormeraInterfaces;

		private Action _notificationOnWishHuntingStopped;

		private unsafe ITormeraManager* pTormeraManager;

		private unsafe CRipPage* m_pRipperDlg;

		private unsafe CRippingThreadContextImpl* pRipContext;

		private unsafe AutoRipJobLimitListener* pJobLimitListener;

		/// <summary>
		/// Joins the host logic to the native side: the recording page, and the ripping thread
		/// context whose roots hold the host logic (+8) and the ripping configuration (+4).
		/// </summary>
		public unsafe RadioBussinessLogic(ITormeraInterfaces tormeraInterfaces, IRadioBussinessLogic bsLogic)
		{
			_tormeraInterfaces = tormeraInterfaces;
			_bsLogic = bsLogic;
			featuresValidator = tormeraInterfaces.getFeaturesValidator();
			pTormeraManager = (ITormeraManager*)tormeraInterfaces.getTormeraManager().ToPointer();
			m_pRipperDlg = Module1.new_CRipPage();
			pRipContext = Module1.new_CRippingThreadContextImpl();
			Module1.SetContextConfig(Module1.InitContextConfigRoot((ContextConfigRoot*)((nint)pRipContext + 4)), new RippingContextConfig());
			Module1.SetBusinessLogic(Module1.InitBusinessLogicRoot((BusinessLogicRoot*)((nint)pRipContext + 8)), bsLogic);
			// From now on each track the engine finishes becomes a history entry through
			// OnTrackDone.
			Module1.SetTrackDoneCallback(OnTrackDone);
			bsLogic.RipManager = new RipManagerWrapper(pTormeraManager, (IRippingThreadContext*)pRipContext, bsLogic);
		}

		public virtual void OnTormeraIsClosing()
		{
			StopAllRipping();
		}

		/// <summary>
		/// The engine's report of a finished track. The history entry takes ownership of the native
		/// file properties; the ripper's mode tells listen-only (128) and continuous (32) tracks.
		/// </summary>
		private unsafe void OnTrackDone(IntPtr p)
		{
			AutoRipFileProperties* pFileProp = (AutoRipFileProperties*)p.ToPointer();
			_bsLogic.AddToHistory(new HistoryItemWithAutoRipFileProperties(pFileProp, (pFileProp->ripMode & 128) != 0, (pFileProp->ripMode & 32) != 0));
		}

		public virtual unsafe void StopAllRipping()
		{
			// The host logic stops first, then the native page's automatic ripping.
			_bsLogic.StopAllRipping();
			Module1.StopAutomaticRippingNew(m_pRipperDlg);
			// Keeps this object reachable until the native call has returned.
			GC.KeepAlive(this);
		}

		public virtual unsafe void StopCurrentJob()
		{
			// A current job may be either kind, so both automatic and manual ripping are stopped.
			_bsLogic.StopAutomatic();
			_bsLogic.StopManual();
		}

		public virtual unsafe void OnLicenseChanged()
		{
			// Ripping stops only when automatic recording is no longer licensed; the limits are
			// refreshed in either case.
			if (!featuresValidator.isFeatureAllowed(EnumTormeraFeatures.ENUM_FEATURE_AUTOMATIC_RECORDING, false))
			{
				StopAllRipping();
			}
			_bsLogic.UpdateRippingLimits();
		}

		public virtual unsafe IUnmanagedDialogWrapper getRipperDlgWrapper()
		{
			return new RipperDialogs.RipperDlgWrapper(m_pRipperDlg);
		}

		public virtual void StopStreamWishHunting(string streamUID)
		{
			_bsLogic.StopStreamWishHunting(streamUID);
		}

		public virtual unsafe void OnPlayPause([MarshalAs(UnmanagedType.U1)] bool bPause)
		{
			// Play/pause reaches the page only once the page exists.
			if (m_pRipperDlg != null)
			{
				Module1.AutomaticTabPlayPauseHandlerNew(m_pRipperDlg, bPause);
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Reads the page's window handle from offset 32. If a window exists, the buffer pointer
		/// travels in WM_PLAY_MP3's wParam and is not freed here. Otherwise the 40-byte buffer is
		/// destroyed at once, so it is not left behind.
		/// </summary>
		public virtual unsafe void PlayMp3Buffer(IntPtr mp3Buffer)
		{
			MP3_BUFFER* pMp3Buff = (MP3_BUFFER*)mp3Buffer.ToPointer();
			CWnd* pWnd = (CWnd*)m_pRipperDlg;
			int value;
			if (pWnd == null)
			{
				value = 0;
			}
			else
			{
				value = *(int*)((byte*)pWnd + 32);
			}
			HWND__* hWnd = (HWND__*)value;
			if (hWnd != null)
			{
				HWND__* windowHandle = (HWND__*)(*(int*)((byte*)m_pRipperDlg + 32));
				// The pointer is cast to a 32-bit wParam, so the receiving window gets the same
				// address back.
				Module1.PostMessageW(windowHandle, Module1.WM_PLAY_MP3, (uint)pMp3Buff, 0);
			}
			else if (pMp3Buff != null)
			{
				Module1.dtor(pMp3Buff);
				Module1.delete(pMp3Buff, 40u);
			}
			GC.KeepAlive(this);
		}

		public virtual unsafe void UploadCutStatistics()
		{
			Module1.new_TrackWithItunesSupportUploader();
			// The uploader is created before the upload of track-cut statistics begins.
			Module1.StartUploadOfTrackCutStatisticsDataNew();
			GC.KeepAlive(this);
		}

		/// <summary>
		/// The critical-operation flag lives in the host logic: InitCO and EndCO set it and
		/// IsCOInit reads it back. IsCriticalOperationActive asks the host separately.
		/// </summary>
		public virtual void InitCO()
		{
			_bsLogic.CriticalOperationState = true;
		}

		public virtual void EndCO()
		{
			_bsLogic.CriticalOperationState = false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsCOInit()
		{
			return _bsLogic.CriticalOperationState;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsCriticalOperationActive()
		{
			return _bsLogic.IsCriticalOperationActive();
		}

		public virtual void AddManualStationLocaly(ManualAddedStation st)
		{
			_bsLogic.AddManualFavoriteStation(st);
		}
	}
}
