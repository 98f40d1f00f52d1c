// Plain stand-ins for the native half of the plug-in that is not here: the ripping engine (rippers
// started by the tormera manager, which report through the ripping thread context), the recording
// page, the track-cut statistics uploader, the static ripping configuration, the window settings,
// the native item destructors, and libxml2, which is Debian's real library.
using System;
using System.Runtime.InteropServices;
using ATL;

internal unsafe partial class Module1
{
	/// <summary>The recording page's message that carries an MP3 buffer to play (WM_APP + 1).</summary>
	internal static readonly uint WM_PLAY_MP3 = 0x8001u;

	internal static IAudioCore* s_pAudioCore;

	internal static StaticRippingContextConfig* s_pStaticRippingContextConfig;

	internal static RSConfig* s_pMiniPlayerWindowSettings;

	internal static RSConfig* s_pPreflistWindowSettings;

	/// <summary>Where the engine reports a finished track's file properties.</summary>
	internal static OnTrackDoneDelegate s_onTrackDone;

	internal static bool s_trackUploaderCreated;

	internal static int s_cutStatisticsUploads;

	private static int s_nextWindowHandle = 0x100;

	[DllImport("libxml2.so.2")]
	internal static extern void xmlInitParser();

	[DllImport("libxml2.so.2")]
	internal static extern void xmlCheckVersion(int version);

	[DllImport("libxml2.so.2")]
	internal static extern int* __xmlSaveNoEmptyTags();

	[DllImport("libxml2.so.2")]
	internal static extern void xmlCleanupParser();

	internal static void initialize(IAudioCore* audioCore)
	{
		s_pAudioCore = audioCore;
	}

	/// <summary>ATL trace set-up from the settings: tracing is off in this build.</summary>
	internal static void _AtlWin32Trace(RSConfig* config)
	{
	}

	internal static void _AtlWinTrace(RSConfig* config, bool enable)
	{
	}

	internal static void GetMiniPlayerWindowSettings(RSConfig* config)
	{
		s_pMiniPlayerWindowSettings = config;
	}

	internal static void GetPreflistWindowSettings(RSConfig* config)
	{
		s_pPreflistWindowSettings = config;
	}

	/// <summary>Creates the recording page with its window.</summary>
	internal static CRipPage* new_CRipPage()
	{
		CRipPage* page = (CRipPage*)@new((uint)sizeof(CRipPage));
		page->m_hWnd = s_nextWindowHandle++;
		return page;
	}

	internal static void StopAutomaticRippingNew(CRipPage* page)
	{
		page->automaticRippingStopped = 1;
	}

	internal static void AutomaticTabPlayPauseHandlerNew(CRipPage* page, bool pause)
	{
		page->paused = pause;
	}

	internal static CRippingThreadContextImpl* new_CRippingThreadContextImpl()
	{
		return (CRippingThreadContextImpl*)@new((uint)sizeof(CRippingThreadContextImpl));
	}

	internal static void SetTrackDoneCallback(OnTrackDoneDelegate onTrackDone)
	{
		s_onTrackDone = onTrackDone;
	}

	/// <summary>
	/// Starts a ripper for a copy of the server info, and reports the start through the context as
	/// the engine does: started, then the record state, or the play state for listen-only (128).
	/// </summary>
	internal static CRipperBase* StartRippingNew(ITormeraManager* manager, CServerInfo* serverInfo, uint ripMode, IRippingThreadContext* context)
	{
		CRipperBase* ripper = (CRipperBase*)@new((uint)sizeof(CRipperBase));
		CServerInfo* info = (CServerInfo*)@new((uint)sizeof(CServerInfo));
		AssignCString(&info->uid, &serverInfo->uid);
		AssignCString(&info->recordingJobComment, &serverInfo->recordingJobComment);
		ripper->serverInfo = (int)info;
		ripper->ripperId = ++manager->rippersStarted;
		ripper->ripMode = ripMode;
		ripper->requestNumber = 1;
		SetRippingThreadContext(ripper, context);
		CRippingThreadContextImpl* impl = (CRippingThreadContextImpl*)context;
		ForwardRipperStarted(impl, &info->uid);
		if ((ripMode & 128u) != 0)
		{
			ForwardPlayState(impl, &info->uid, true);
		}
		else
		{
			ForwardRecordState(impl, &info->uid, ripMode, true);
		}
		return ripper;
	}

	internal static void ResetRequestNumberNew(CRipperBase* ripper)
	{
		ripper->requestNumber = 0;
	}

	internal static void SetRecordingJobComment(CServerInfo* serverInfo, CStringW* comment)
	{
		AssignCString(&serverInfo->recordingJobComment, comment);
	}

	internal static void DestroyServerInfo(CServerInfo* serverInfo)
	{
		dtor(&serverInfo->uid);
		dtor(&serverInfo->recordingJobComment);
		delete(serverInfo, (uint)sizeof(CServerInfo));
	}

	/// <summary>The statistics uploader stand-in: an upload starts only once it exists, and sends nothing.</summary>
	internal static void new_TrackWithItunesSupportUploader()
	{
		s_trackUploaderCreated = true;
	}

	internal static void StartUploadOfTrackCutStatisticsDataNew()
	{
		if (s_trackUploaderCreated)
		{
			s_cutStatisticsUploads++;
		}
	}

	internal static StaticRippingContextConfig* get_StaticRippingContextConfig()
	{
		if (s_pStaticRippingContextConfig == null)
		{
			s_pStaticRippingContextConfig = (StaticRippingContextConfig*)@new((uint)sizeof(StaticRippingContextConfig));
		}
		return s_pStaticRippingContextConfig;
	}

	internal static bool get_StopIfTrackIsTooLong(StaticRippingContextConfig* config)
	{
		return config->stopIfTrackIsTooLong;
	}

	internal static uint get_StopIfTrackIsLongerThan(StaticRippingContextConfig* config)
	{
		return config->stopIfTrackIsLongerThan;
	}

	internal static bool get_StopIfStationIsFarEast(StaticRippingContextConfig* config)
	{
		return config->stopIfStationIsFarEast;
	}

	internal static byte* c_str(std.@string* s)
	{
		return (byte*)*(int*)s;
	}

	/// <summary>Frees the buffer of the MP3 data.</summary>
	internal static void dtor(MP3_BUFFER* buffer)
	{
		delete((void*)buffer->data);
		buffer->data = 0;
	}

	/// <summary>Frees the buffers of the file properties' strings.</summary>
	internal static void dtor(AutoRipFileProperties* properties)
	{
		std.@string* strings = &properties->streamUID;
		for (int i = 0; i < 6; i++)
		{
			delete((void*)*(int*)&strings[i]);
			*(int*)&strings[i] = 0;
		}
	}
}
