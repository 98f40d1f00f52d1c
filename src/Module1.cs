/*
 * Exposes native objects (a ripper app, ripping-thread contexts, rippers, cut-track info, MFC maps
 * and archives) through static methods that read and write their fields at fixed byte offsets.
 * Native memory holds managed objects through GC roots. An Init method stores a new GCHandle with
 * a null target as a 32-bit int in the root. Set replaces the target, Get and Peek read it back,
 * and Free releases the handle and zeroes the root, so Init must run first and Free last. A
 * ripping-thread context keeps its configuration root at offset 4 and its business-logic root at
 * offset 8. The Forward methods read these roots, copy native wide strings and structs into
 * managed objects, and call the matching business-logic method.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using AutoRip;

internal partial class Module1 {
/// <summary>
/// Creates the handle for a gp root. The handle value goes into the root's first 4 bytes, and the
/// same pointer is returned so the call can be chained.
/// </summary>
[SecuritySafeCritical()]
[DebuggerStepThrough()]
internal static unsafe gp* InitGcRootGp(gp* root)
{
	IntPtr handle = (nint)GCHandle.Alloc(null);
	*(int*)root = handle.ToInt32();
	return root;
}

/// <summary>
/// Releases the handle stored in a gq root and writes zero back, so the root no longer names a
/// handle. The root must have been set up by InitGcRootGq first.
/// </summary>
[SecurityCritical()]
[DebuggerStepThrough()]
internal static unsafe void FreeGcRootGq(gq* root)
{
	nint handlePtr = new IntPtr(*(int*)root);
	GCHandle handle = (GCHandle)handlePtr;
	handle.Free();
	*(int*)root = 0;
}

/// <summary>
/// Follows the same pattern as InitGcRootGp, for a gq root.
/// </summary>
[SecuritySafeCritical()]
[DebuggerStepThrough()]
internal static unsafe gq* InitGcRootGq(gq* root)
{
	IntPtr handle = (nint)GCHandle.Alloc(null);
	*(int*)root = handle.ToInt32();
	return root;
}

/// <summary>
/// Frees a gr root's handle and zeroes the root, matching FreeGcRootGq.
/// </summary>
[SecurityCritical()]
[DebuggerStepThrough()]
internal static unsafe void FreeGcRootGr(gr* root)
{
	nint handlePtr = new IntPtr(*(int*)root);
	GCHandle handle = (GCHandle)handlePtr;
	handle.Free();
	*(int*)root = 0;
}

/// <summary>
/// Gives a gr root a new handle with a null target.
/// </summary>
[SecuritySafeCritical()]
[DebuggerStepThrough()]
internal static unsafe gr* InitGcRootGr(gr* root)
{
	IntPtr handle = (nint)GCHandle.Alloc(null);
	*(int*)root = handle.ToInt32();
	return root;
}

internal static unsafe std.element* AllocateElements(std.allocator* allocator, uint _Count)
{
	uint byteCount;
	void* memory;
	std.element* result;
	// 357913941 is 4294967295 / 12 rounded down: the largest count whose 12-byte total still fits
	// in a uint. Any larger count would wrap the multiplication below.
	if (_Count > 357913941u) {
		_Xlength_error();
	}
	byteCount = _Count * 12u;
	// Totals of 4096 bytes or more go through AllocateLargeBlock, smaller nonzero totals go
	// through @new, and a zero count yields null. For example, 400 elements need 4800 bytes and
	// take the large path, while 10 elements need 120 bytes.
	if (byteCount >= 4096u) {
		memory = AllocateLargeBlock(byteCount);
	} else if (byteCount != 0u) {
		memory = @new(byteCount);
	} else {
		memory = null;
	}
	result = (std.element*)memory;
	return result;
}

internal static unsafe void DestructRipperDllApp(CRipperDllApp* app)
{
	dtor((CWinApp*)app);
}

/// <summary>
/// Ignores the app pointer and passes the exception and message to BaseProcessWndProcException,
/// returning its result unchanged.
/// </summary>
internal static unsafe int ProcessWndProcException(CRipperDllApp* app, CException* exception, tagMSG* pMsg)
{
	int result = BaseProcessWndProcException(exception, pMsg);
	return result;
}

/// <summary>
/// The next three methods return fixed values whatever the app holds: a 5000 ping interval, no
/// recovery parameter, and restart flags of 0.
/// </summary>
internal static unsafe uint GetRecoveryPingInterval(CWinApp* app)
{
	uint interval = 5000u;
	return interval;
}

internal static unsafe void* GetRecoveryParameter(CWinApp* app)
{
	void* parameter = null;
	return parameter;
}

internal static unsafe uint GetRestartFlags(CWinApp* app)
{
	uint flags = 0u;
	return flags;
}

internal static unsafe int RestoreAutosavedFilesAtRestart(CWinApp* app)
{
	// The six restart queries all read the int at app offset 172 and mask one bit each: 32, 16, 8,
	// 4, 2 and 1. They return the masked value rather than 1, so callers must test for nonzero.
	// With flags 0x21, SupportsRestartManager returns 1, this method returns 32, and the others
	// return 0.
	int flag = *(int*)((nint)app + 172) & 32;
	return flag;
}

internal static unsafe int ReopenPreviousFilesAtRestart(CWinApp* app)
{
	int flag = *(int*)((nint)app + 172) & 16;
	return flag;
}

internal static unsafe int SupportsAutosaveAtInterval(CWinApp* app)
{
	int flag = *(int*)((nint)app + 172) & 8;
	return flag;
}

internal static unsafe int SupportsAutosaveAtRestart(CWinApp* app)
{
	int flag = *(int*)((nint)app + 172) & 4;
	return flag;
}

internal static unsafe int SupportsApplicationRecovery(CWinApp* app)
{
	int flag = *(int*)((nint)app + 172) & 2;
	return flag;
}

internal static unsafe int SupportsRestartManager(CWinApp* app)
{
	int flag = *(int*)((nint)app + 172) & 1;
	return flag;
}

/// <summary>
/// These two answers ignore the context. U1 marshalling passes each bool to native callers as a
/// single byte.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool GetFixedTrueSetting(CRippingThreadContextImpl* context)
{
	bool value = true;
	return value;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool GetFixedFalseSetting(CRippingThreadContextImpl* context)
{
	bool value = false;
	return value;
}

internal static unsafe int GetStopIfTrackIsLongerThan(CRippingThreadContextImpl* context)
{
	// The three stop settings come from the RippingContextConfig held by the GC root at context
	// offset 4. SetContextConfig must have given that root a target before these are read.
	int value = GetContextConfig((ContextConfigRoot*)((nint)context + 4)).StopIfTrackIsLongerThan;
	return value;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool GetStopIfTrackIsTooLong(CRippingThreadContextImpl* context)
{
	bool value = GetContextConfig((ContextConfigRoot*)((nint)context + 4)).StopIfTrackIsTooLong;
	return value;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool GetStopIfStationIsFarEast(CRippingThreadContextImpl* context)
{
	bool value = GetContextConfig((ContextConfigRoot*)((nint)context + 4)).StopIfStationIsFarEast;
	return value;
}

internal static unsafe void ForwardRipperStopped(CRippingThreadContextImpl* context, ATL.CStringW* streamUid, eServerStopCode stopCode)
{
	// Forwards only when the business-logic root at offset 8 has a target; otherwise the stop
	// notification is dropped. The stop code is passed on as its int value.
	if (PeekBusinessLogic((BusinessLogicRoot*)((nint)context + 8)) != null) {
		IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
		string uid = new string(GetString(streamUid));
		logic.OnRipperStopped(uid, (int)stopCode);
	}
}

internal static unsafe void ForwardRipperStarted(CRippingThreadContextImpl* context, ATL.CStringW* streamUid)
{
	if (PeekBusinessLogic((BusinessLogicRoot*)((nint)context + 8)) != null) {
		IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
		string uid = new string(GetString(streamUid));
		logic.OnRipperStarted(uid);
	}
}

internal static unsafe void ForwardFailedServer(CRippingThreadContextImpl* context, ATL.CStringW* streamUid)
{
	// Reports the failed server by its stream uid, copied into a managed string.
	IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
	string uid = new string(GetString(streamUid));
	logic.AddFailedServer(uid);
}

internal static unsafe void ForwardContinuousRippingEnd(CRippingThreadContextImpl* context, AudioCutterCore.ACStreamParams* @params, ATL.CStringW* streamUID, ATL.CStringW* filePath, long startTime, long endTime)
{
	ContinuousTrackEndInfo info = null;
	// A ContinuousTrackEndInfo is built only when business logic is attached. Its strings come
	// from CStringW fields of the stream params at offsets 8 and 24 through 44. The bitrate is the
	// int at offset 16, and the stream type is the int at offset 0.
	if (PeekBusinessLogic((BusinessLogicRoot*)((nint)context + 8)) != null) {
		info = new ContinuousTrackEndInfo();
		info.tormeraID = new string(GetString((ATL.CStringW*)((nint)@params + 24)));
		info.bitrate = *(int*)((nint)@params + 16);
		info.category = new string(GetString((ATL.CStringW*)((nint)@params + 32)));
		info.cover = new string(GetString((ATL.CStringW*)((nint)@params + 36)));
		info.endTime = endTime;
		info.startTime = startTime;
		info.filePath = new string(GetString(filePath));
		info.name = new string(GetString((ATL.CStringW*)((nint)@params + 28)));
		info.source = new string(GetString((ATL.CStringW*)((nint)@params + 44)));
		info.stationName = new string(GetString((ATL.CStringW*)((nint)@params + 8)));
		info.streamType = (ContinuousTrackEndInfo.StreamType)(*(int*)@params);
		info.streamuid = new string(GetString(streamUID));
		info.year = new string(GetString((ATL.CStringW*)((nint)@params + 40)));
		GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8)).OnContinousRippingEnd(info);
	}
}

internal static unsafe void ForwardMp3Buffer(CRippingThreadContextImpl* context, MP3_BUFFER* pMp3Buff)
{
	if (PeekBusinessLogic((BusinessLogicRoot*)((nint)context + 8)) != null) {
		// The MP3 buffer goes to the managed sub-logic as a raw IntPtr with no copy made here, so
		// the native buffer is what PlayMp3Buffer receives.
		IManagedRadioBussinessLogic managedLogic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8)).ManagedRadioBussinessLogic;
		IntPtr buffer = new IntPtr((void*)pMp3Buff);
		managedLogic.PlayMp3Buffer(buffer);
	}
}

internal static unsafe void ForwardRipModeChanged(CRippingThreadContextImpl* context, ATL.CStringW* streamUID, [MarshalAs(UnmanagedType.U1)] bool isRecording, [MarshalAs(UnmanagedType.U1)] bool isContinous, [MarshalAs(UnmanagedType.U1)] bool isPlaying)
{
	// The three mode flags arrive as single-byte bools and are passed on in the same order.
	IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
	string uid = new string(GetString(streamUID));
	logic.UpdateRipModeChanged(uid, isRecording, isContinous, isPlaying);
}

internal static unsafe void ForwardTrackName(CRippingThreadContextImpl* context, ATL.CStringW* streamUid, CCutTrack* cutTrack, [MarshalAs(UnmanagedType.U1)] bool startTrack, [MarshalAs(UnmanagedType.U1)] bool isContinous)
{
	TrackName track = null;
	track = new TrackName();
	track.isStarting = startTrack;
	// Artist, title and song id are CStringW fields of the cut track at offsets 112, 116 and 80.
	track.artist = new string(GetString((ATL.CStringW*)((nint)cutTrack + 112)));
	track.title = new string(GetString((ATL.CStringW*)((nint)cutTrack + 116)));
	track.songId = new string(GetString((ATL.CStringW*)((nint)cutTrack + 80)));
	track.isContinous = isContinous;
	IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
	string uid = new string(GetString(streamUid));
	logic.UpdateTrackName(uid, track);
}

internal static unsafe void ForwardServerStatus(CRippingThreadContextImpl* context, ATL.CStringW* streamUID, int status)
{
	// Forwards the status int unchanged, along with the copied stream uid.
	IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
	string uid = new string(GetString(streamUID));
	logic.UpdateServerStatus(uid, status);
}

internal static unsafe void ForwardJustStartedState(CRippingThreadContextImpl* context, ATL.CStringW* streamUID, [MarshalAs(UnmanagedType.U1)] bool justStatrted)
{
	IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
	string uid = new string(GetString(streamUID));
	logic.UpdateJustStartedState(uid, justStatrted);
}

internal static unsafe void ForwardDownloadedBytes(CRippingThreadContextImpl* context, ATL.CStringW* streamUID, uint dwnDytes)
{
	string uid;
	// The uint is widened through ulong before the cast to long, so every value stays
	// non-negative. For example, 4000000000 arrives as 4000000000, not as a negative number.
	ulong bytes = dwnDytes;
	IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
	uid = new string(GetString(streamUID));
	logic.UpdateDownloadedBytes(uid, (long)bytes);
}

internal static unsafe void ForwardRecordState(CRippingThreadContextImpl* context, ATL.CStringW* streamUid, uint ripMode, [MarshalAs(UnmanagedType.U1)] bool start)
{
	eRecordRipType ripType = default(eRecordRipType);
	// GetHiRipMode's result picks the record type: 1 gives Continuous, 2 gives WishHunt, 4 or 8
	// gives Manual, and any other value leaves default(eRecordRipType). The mode is recomputed for
	// each test.
	if (GetHiRipMode(ripMode) == 1) {
		ripType = eRecordRipType.eRecordRipType_Continuous;
	} else if (GetHiRipMode(ripMode) == 2) {
		ripType = eRecordRipType.eRecordRipType_WishHunt;
	} else if (GetHiRipMode(ripMode) == 4 || GetHiRipMode(ripMode) == 8) {
		ripType = eRecordRipType.eRecordRipType_Manual;
	}
	IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
	string uid = new string(GetString(streamUid));
	logic.ReportRecordState(uid, ripType, start);
}

internal static unsafe void ForwardPlayState(CRippingThreadContextImpl* context, ATL.CStringW* streamUid, [MarshalAs(UnmanagedType.U1)] bool start)
{
	// Reports play start or stop for the stream uid.
	IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
	string uid = new string(GetString(streamUid));
	logic.ReportPlayState(uid, start);
}

internal static unsafe Broadcast_TrackPosition ToManagedTrackPosition(BroadcastTrackPosition* pos)
{
	// Reads the native layout as follows: a CStringW at offset 0, 64-bit values at 8, 16, 24 and
	// 32, and 32-bit polluted-part values at 40 and 44. Each call returns a new managed object, so
	// later changes to the native position do not reach it.
	Broadcast_TrackPosition position = null;
	position = new Broadcast_TrackPosition();
	position.characteristicSequence = new string(GetString((ATL.CStringW*)pos));
	position.sequenceOffset = *(long*)((nint)pos + 8);
	position.bytecount = *(long*)((nint)pos + 16);
	position.bytecountLocal = *(long*)((nint)pos + 24);
	position.time = *(long*)((nint)pos + 32);
	position.pollutedPart = *(int*)((nint)pos + 40);
	position.pollutedPartMs = *(int*)((nint)pos + 44);
	Broadcast_TrackPosition result = position;
	return result;
}

internal static unsafe void ForwardConnectionSucceeded(CRippingThreadContextImpl* context, ATL.CStringW* streamUID, ATL.CStringW* mirrorUrl, ATL.CStringW* icyHeader, ulong timeStamp, [MarshalAs(UnmanagedType.U1)] bool isWishHunting, int requestNumber)
{
	IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
	string uid;
	string mirror;
	string header = new string(GetString(icyHeader));
	mirror = new string(GetString(mirrorUrl));
	uid = new string(GetString(streamUID));
	// The call's argument order differs from this method's parameters: requestNumber comes before
	// isWishHunting, and the timestamp is cast from ulong to long.
	logic.ReportBroadcastStreamConnectionSucceeded(uid, mirror, header, (long)timeStamp, requestNumber, isWishHunting);
}

internal static unsafe void ForwardConnectionEnded(CRippingThreadContextImpl* context, ATL.CStringW* streamUID, ATL.CStringW* reason, ATL.CStringW* mirrorUrl, int requestNumber)
{
	// Copies the mirror, reason and uid, then passes them as uid, reason, mirror and request
	// number.
	IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
	string uid;
	string reasonText;
	string mirror = new string(GetString(mirrorUrl));
	reasonText = new string(GetString(reason));
	uid = new string(GetString(streamUID));
	logic.ReportBroadcastStreamConnectionEnded(uid, reasonText, mirror, requestNumber);
}

internal static unsafe void ForwardConnectionFailed(CRippingThreadContextImpl* context, ATL.CStringW* streamUID, ATL.CStringW* mirrorUrl, ATL.CStringW* httpStatus, int requestNumber)
{
	// The HTTP status text is passed after the mirror URL.
	IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
	string uid;
	string mirror;
	string status = new string(GetString(httpStatus));
	mirror = new string(GetString(mirrorUrl));
	uid = new string(GetString(streamUID));
	logic.ReportBroadcastStreamConnectionFailed(uid, mirror, status, requestNumber);
}

internal static unsafe void ForwardTagChanged(CRippingThreadContextImpl* context, ATL.CStringW* streamUID, ATL.CStringW* tagstring, BroadcastTrackPosition* pos, int requestNumber)
{
	IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
	string uid;
	string tag;
	// The native position is converted to a managed Broadcast_TrackPosition before the tag and uid
	// are copied.
	Broadcast_TrackPosition position = ToManagedTrackPosition(pos);
	tag = new string(GetString(tagstring));
	uid = new string(GetString(streamUID));
	logic.ReportBroadcastTagChanged(uid, tag, position, requestNumber);
}

internal static unsafe void ForwardTrackCutBegin(CRippingThreadContextImpl* context, ATL.CStringW* streamId, ATL.CStringW* songId, BroadcastTrackPosition* pos, ATL.CStringW* quality, int silenceQualityThresholdLevel, int requestNumber)
{
	// The cut-begin and cut-end forwarders take the same inputs. Both pass the quality text and
	// the silence threshold level through unchanged.
	IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
	string stream;
	string song;
	Broadcast_TrackPosition position;
	string qualityText = new string(GetString(quality));
	position = ToManagedTrackPosition(pos);
	song = new string(GetString(songId));
	stream = new string(GetString(streamId));
	logic.ReportBroadcastTrackCutBegin(stream, song, position, qualityText, silenceQualityThresholdLevel, requestNumber);
}

internal static unsafe void ForwardTrackCutEnd(CRippingThreadContextImpl* context, ATL.CStringW* streamId, ATL.CStringW* songId, BroadcastTrackPosition* pos, ATL.CStringW* quality, int silenceQualityThresholdLevel, int requestNumber)
{
	IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
	string stream;
	string song;
	Broadcast_TrackPosition position;
	string qualityText = new string(GetString(quality));
	position = ToManagedTrackPosition(pos);
	song = new string(GetString(songId));
	stream = new string(GetString(streamId));
	logic.ReportBroadcastTrackCutEnd(stream, song, position, qualityText, silenceQualityThresholdLevel, requestNumber);
}

internal static unsafe void ForwardCutEndFailed(CRippingThreadContextImpl* context, ATL.CStringW* streamId, ATL.CStringW* songId, ATL.CStringW* medialoadItemId, ATL.CStringW* medialoadItemWishlistUid)
{
	// All four ids are copied to managed strings before ReportCutEndFailed is called.
	IRadioBussinessLogic logic = GetBusinessLogic((BusinessLogicRoot*)((nint)context + 8));
	string stream;
	string song;
	string itemId;
	string wishlistUid = new string(GetString(medialoadItemWishlistUid));
	itemId = new string(GetString(medialoadItemId));
	song = new string(GetString(songId));
	stream = new string(GetString(streamId));
	logic.ReportCutEndFailed(stream, song, itemId, wishlistUid);
}

[SecuritySafeCriticalAttribute()]
internal static unsafe IRadioBussinessLogic GetBusinessLogic(BusinessLogicRoot* root)
{
	// Reads the handle value from the root's first 4 bytes and returns its target as
	// IRadioBussinessLogic. The result is null while no logic has been set, and the cast throws if
	// the target has another type.
	IRadioBussinessLogic logic;
	nint handlePtr = new IntPtr(*(int*)root);
	GCHandle handle = (GCHandle)handlePtr;
	logic = (IRadioBussinessLogic)handle.Target;
	return logic;
}

[SecuritySafeCritical()]
internal static unsafe IRadioBussinessLogic PeekBusinessLogic(BusinessLogicRoot* root)
{
	// Performs the same read as GetBusinessLogic. The guarded Forward methods use it as a presence
	// test before fetching the logic.
	IRadioBussinessLogic logic;
	nint handlePtr = new IntPtr(*(int*)root);
	GCHandle handle = (GCHandle)handlePtr;
	logic = (IRadioBussinessLogic)handle.Target;
	return logic;
}

[SecurityCriticalAttribute()]
[DebuggerStepThrough()]
internal static unsafe BusinessLogicRoot* SetBusinessLogic(BusinessLogicRoot* root, IRadioBussinessLogic logic)
{
	// Replaces the target in place while the root keeps the same handle, so swapping the logic
	// object needs no Free or Init.
	BusinessLogicRoot* result;
	nint handlePtr = new IntPtr(*(int*)root);
	GCHandle handle = (GCHandle)handlePtr;
	handle.Target = logic;
	result = root;
	return result;
}

[DebuggerStepThroughAttribute()]
[SecurityCriticalAttribute()]
internal static unsafe void FreeBusinessLogicRoot(BusinessLogicRoot* root)
{
	// Frees the business-logic handle and zeroes the root. After this, Get, Peek and Set on the
	// root need a new InitBusinessLogicRoot.
	nint handlePtr = new IntPtr(*(int*)root);
	GCHandle handle = (GCHandle)handlePtr;
	handle.Free();
	*(int*)root = 0;
}

[SecuritySafeCriticalAttribute()]
[DebuggerStepThroughAttribute()]
internal static unsafe BusinessLogicRoot* InitBusinessLogicRoot(BusinessLogicRoot* root)
{
	// Allocates a handle with a null target, so PeekBusinessLogic returns null until
	// SetBusinessLogic runs.
	IntPtr handle = (nint)GCHandle.Alloc(null);
	*(int*)root = handle.ToInt32();
	return root;
}

[SecuritySafeCritical()]
internal static unsafe RippingContextConfig GetContextConfig(ContextConfigRoot* root)
{
	// Returns the RippingContextConfig held by the root. It is null until SetContextConfig has
	// stored one.
	RippingContextConfig config;
	nint handlePtr = new IntPtr(*(int*)root);
	GCHandle handle = (GCHandle)handlePtr;
	config = (RippingContextConfig)handle.Target;
	return config;
}

[DebuggerStepThrough()]
[SecurityCritical()]
internal static unsafe ContextConfigRoot* SetContextConfig(ContextConfigRoot* root, RippingContextConfig config)
{
	// Swaps the config object without changing the handle stored in the root.
	ContextConfigRoot* result;
	nint handlePtr = new IntPtr(*(int*)root);
	GCHandle handle = (GCHandle)handlePtr;
	handle.Target = config;
	result = root;
	return result;
}

[SecurityCritical()]
[DebuggerStepThrough()]
internal static unsafe void FreeContextConfigRoot(ContextConfigRoot* root)
{
	// Frees the config handle and zeroes the root.
	nint handlePtr = new IntPtr(*(int*)root);
	GCHandle handle = (GCHandle)handlePtr;
	handle.Free();
	*(int*)root = 0;
}

[SecuritySafeCritical()]
[DebuggerStepThrough()]
internal static unsafe ContextConfigRoot* InitContextConfigRoot(ContextConfigRoot* root)
{
	// Gives the config root a handle with a null target.
	IntPtr handle = (nint)GCHandle.Alloc(null);
	*(int*)root = handle.ToInt32();
	return root;
}

internal static unsafe void DestroyTrackPosition(BroadcastTrackPosition* position)
{
	// Runs the destructor of the CStringW at offset 0. The other fields read by
	// ToManagedTrackPosition are plain integers.
	dtor((ATL.CStringW*)position);
}

internal static unsafe void DestroyShoutcastTrackEndEvent(BroadcastTrackEnd_Shoutcast_Event* endEvent)
{
	// Both end-event kinds are destroyed through the BroadcastTrackEvent_Base destructor.
	dtor((BroadcastTrackEvent_Base*)endEvent);
}

internal static unsafe void DestroyFingerprintTrackEndEvent(BroadcastTrackEnd_Fingerprint_Event* endEvent)
{
	dtor((BroadcastTrackEvent_Base*)endEvent);
}

internal static unsafe int GetMirrorCount(CCutTrackDataInfo* info)
{
	// The mirror count is the int at offset 12. HasMirrors tests only whether it is nonzero.
	int count = *(int*)((nint)info + 12);
	return count;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool GetNextMirror(CCutTrackDataInfo* info, ATL.CStringW* mirror)
{
	CStringList.CNode* node;
	bool result;
	__POSITION** position;
	ATL.CStringW* value;
	// The int at offset 60 is an iteration cursor; when it is zero, it is loaded from the list
	// head at offset 4. After the last mirror has been returned, the cursor is zero again, so the
	// next call starts over at the first mirror. False comes back only when the head itself is
	// zero.
	if (*(int*)((nint)info + 60) == 0) {
		__POSITION* head = (__POSITION*)*(int*)((nint)info + 4);
		*(int*)((nint)info + 60) = (int)head;
	}
	if (*(int*)((nint)info + 60) != 0) {
		position = (__POSITION**)((nint)info + 60);
		node = (CStringList.CNode*)*(int*)position;
		if (node == null) {
			AfxThrowInvalidArgException();
		}
		*(int*)position = *(int*)node;
		value = (ATL.CStringW*)((nint)node + 8);
		AssignCString(mirror, value);
		result = true;
	} else {
		result = false;
	}
	return result;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool HasMirrors(CCutTrackDataInfo* info)
{
	bool result;
	if (GetMirrorCount(info) != 0) {
		result = true;
	} else {
		result = false;
	}
	return result;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool HasStateOne(CCutTrackDataInfo* info)
{
	bool result;
	// Returns true only when the int at offset 32 equals exactly 1.
	if (*(int*)((nint)info + 32) == 1) {
		result = true;
	} else {
		result = false;
	}
	return result;
}

internal static unsafe void EmptyRipperHandler(CRipperBase* ripper)
{
}

internal static unsafe uint GetServerKey(CRipperBase* ripper)
{
	// Passes the server-info pointer at offset 252, the same one GetServerInfo returns, to
	// HashServerInfo.
	uint key = HashServerInfo(*(int*)((nint)ripper + 252));
	return key;
}

internal static unsafe int GetRipperId(CRipperBase* ripper)
{
	// The ripper id, flags, mode and type are ints at offsets 256, 272, 276 and 280.
	int value = *(int*)((nint)ripper + 256);
	return value;
}

internal static unsafe CServerInfo* GetServerInfo(CRipperBase* ripper)
{
	CServerInfo* serverInfo = (CServerInfo*)*(int*)((nint)ripper + 252);
	return serverInfo;
}

internal static unsafe int GetRipperFlags(CRipperBase* ripper)
{
	int value = *(int*)((nint)ripper + 272);
	return value;
}

internal static unsafe CRipperBase.RipperType GetRipperType(CRipperBase* ripper)
{
	CRipperBase.RipperType type = (CRipperBase.RipperType)(*(int*)((nint)ripper + 280));
	return type;
}

internal static unsafe int GetRipperMode(CRipperBase* ripper)
{
	int value = *(int*)((nint)ripper + 276);
	return value;
}

/// <summary>
/// Stores the context pointer as a 32-bit int at offset 284.
/// </summary>
internal static unsafe void SetRippingThreadContext(CRipperBase* ripper, IRippingThreadContext* pRipperThreadContext)
{
	*(int*)((nint)ripper + 284) = (int)pRipperThreadContext;
}

internal static unsafe int SupportsRipping(CRipperBase* ripper)
{
	int value = 1;
	return value;
}

internal static int GetGlobalValue()
{
	int value = ReadGlobalValue();
	return value;
}

internal static unsafe int IsFound(CRipperBase* ripper)
{
	// The found flag at offset 352 is read and written as a plain int by IsFound and SetFound.
	int found = *(int*)((nint)ripper + 352);
	return found;
}

internal static unsafe void SetFound(CRipperBase* ripper, int bFound)
{
	*(int*)((nint)ripper + 352) = bFound;
}

internal static unsafe void StartWatchdogTimer(CRipperBase* ripper)
{
	// The timer value at offset 244 also acts as a running flag: a start while it is nonzero does
	// nothing, and StopWatchdogTimer zeroes it. SetTimer is called without a window, with id 101
	// and a 5000 ms period.
	if (0 == *(int*)((nint)ripper + 244)) {
		*(int*)((nint)ripper + 244) = (int)SetTimer(0, 101u, 5000u, 0);
	}
}

internal static unsafe void StopWatchdogTimer(CRipperBase* ripper)
{
	if (0 != *(int*)((nint)ripper + 244)) {
		// A timer without a window is killed by the id that SetTimer returned, not by 101.
		KillTimer(0, (uint)(*(int*)((nint)ripper + 244)));
		*(int*)((nint)ripper + 244) = 0;
	}
}

internal static unsafe void DeleteFileWithRetry(CRipperBase* ripper, ATL.CStringW* filePath)
{
	// Makes at most 3 delete attempts and stops once the file no longer exists or DeleteFileW
	// succeeds. Every failed delete waits 20 ms, including the last, so a file that stays locked
	// costs about 60 ms before the method returns without reporting anything.
	int attempts = 3;
	do {
		attempts = attempts - 1;
		if (!FileExists(filePath)) {
			break;
		}
		char* path = GetString(filePath);
		if (DeleteFileW(path) == 0) {
			Sleep(20u);
		} else {
			break;
		}
	} while (attempts > 0);
}

/// <summary>
/// Returns fixed values regardless of the ripper: no wave format, zero pending bytes, and not a
/// custom ripper.
/// </summary>
internal static unsafe tWAVEFORMATEX* GetWaveFormat(CRipperBase* ripper)
{
	tWAVEFORMATEX* format = null;
	return format;
}

internal static unsafe uint GetPendingBytes(CRipperBase* ripper)
{
	uint bytes = 0u;
	return bytes;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool IsCustomRipper(CRipperBase* ripper)
{
	bool result = false;
	return result;
}

/// <summary>
/// A begin event increments the counter at offset 532 and sets the byte at 528. OnTrackEnd
/// increments the counter at 536 and clears that byte, so the byte shows whether the last event was
/// a begin.
/// </summary>
internal static unsafe void OnShoutcastTrackBegin(CRipperBase* ripper, BroadcastTrackBegin_Shoutcast_Event* beginEvent)
{
	*(int*)((nint)ripper + 532) = *(int*)((nint)ripper + 532) + 1;
	*(sbyte*)((nint)ripper + 528) = 1;
}

internal static unsafe int OnFingerprintTrackBegin(CRipperBase* ripper, BroadcastTrackBegin_Fingerprint_Event* beginEvent)
{
	*(int*)((nint)ripper + 532) = *(int*)((nint)ripper + 532) + 1;
	*(sbyte*)((nint)ripper + 528) = 1;
	// Returns 0 after updating the counters.
	int result = 0;
	return result;
}

internal static unsafe void OnTrackEnd(CRipperBase* ripper, BroadcastTrackEndEvent* endEvent)
{
	*(int*)((nint)ripper + 536) = *(int*)((nint)ripper + 536) + 1;
	*(sbyte*)((nint)ripper + 528) = 0;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool StringEquals(std.wstring* text, char* _Ptr)
{
	uint remaining;
	// Walks to the terminating zero to measure _Ptr. The length in characters is the byte
	// difference shifted right by one, so "abc" spans 6 bytes and gives 3.
	char* end = _Ptr;
	while (*(short*)end != 0) {
		end = (char*)((nint)end + 2);
	}
	int compare;
	char* left;
	char* right;
	int equal;
	ushort rightChar;
	ushort leftChar;
	char* data;
	uint size;
	bool result;
	char* buffer;
	uint otherLength = (uint)(int)((nint)end - (nint)_Ptr >> 1);
	// The wstring keeps its length at offset 16 and its capacity at offset 20. With capacity 8 or
	// more, the characters live in a buffer whose pointer is at offset 0; otherwise they are
	// stored inline from offset 0.
	size = (uint)(*(int*)((nint)text + 16));
	data = (char*)text;
	int isLarge;
	if (8u <= (uint)(*(int*)((nint)text + 20))) {
		isLarge = 1;
	} else {
		isLarge = 0;
	}
	if ((byte)isLarge != 0) {
		data = (char*)*(int*)text;
	}
	buffer = data;
	equal = 0;
	// Lengths must match before any character is compared. Characters are then compared as
	// unsigned 16-bit values until a pair differs or the last one is checked. For "abc" against
	// "abd", the third pair sets compare to -1 and the result is false; two empty strings skip the
	// loop and count as equal.
	if (size == otherLength) {
		remaining = size;
		right = _Ptr;
		left = buffer;
		compare = 0;
		if (remaining != 0u) {
			while (true) {
				leftChar = *(ushort*)left;
				rightChar = *(ushort*)right;
				if ((uint)leftChar < (uint)rightChar) {
					compare = -1;
					break;
				}
				if ((uint)leftChar > (uint)rightChar) {
					compare = 1;
					break;
				}
				if (remaining == 1u) {
					break;
				}
				remaining = remaining - 1u;
				left = (char*)((nint)left + 2);
				right = (char*)((nint)right + 2);
			}
		}
		if (compare == 0) {
			equal = 1;
		}
	}
	result = equal != 0;
	return result;
}

internal static unsafe void FreeAssoc(CStringMap* map, CStringMap.CAssoc* assoc)
{
	// Destroys the key CStringW at the start of the association. It then links the association
	// onto the map's free list: its field at offset 8 takes the old head from map offset 16, and
	// it becomes the new head.
	dtor((ATL.CStringW*)assoc);
	*(int*)((nint)assoc + 8) = *(int*)((nint)map + 16);
	*(int*)((nint)map + 16) = (int)assoc;
	*(int*)((nint)map + 12) = *(int*)((nint)map + 12) - 1;
	// The count at map offset 12 drops by one, and FreeMapStorage runs when it reaches zero.
	if (*(int*)((nint)map + 12) == 0) {
		FreeMapStorage(map);
	}
}

internal static unsafe int CompareElements(ATL.CStringW* pElement1, char** pElement2)
{
	int argsValid;
	// Either null pointer leads to AfxThrowInvalidArgException. The second argument points to a
	// string pointer, which is dereferenced once before the comparison.
	if (pElement1 != null && pElement2 != null) {
		argsValid = 1;
	} else {
		argsValid = 0;
	}
	int result;
	char* text;
	int valid = argsValid;
	if (valid == 0) {
		AfxThrowInvalidArgException();
	}
	text = (char*)*(int*)pElement2;
	int equal;
	// A zero result from CompareCString is treated as a match, so the method returns 1 for a match and 0
	// otherwise.
	if (CompareCString(pElement1, text) == 0) {
		equal = 1;
	} else {
		equal = 0;
	}
	result = (byte)equal;
	return result;
}

internal static unsafe void SerializeCutTracks(CArchive* ar, CCutTrack* pElements, int nCount)
{
	uint readRemaining;
	uint writeRemaining;
	uint readChunk;
	CCutTrack* readCursor;
	uint writeChunk;
	CCutTrack* writeCursor;
	uint readBytes;
	int argsValid;
	// A null array is accepted only when nCount is 0. In that case both loops below are skipped.
	if (nCount != 0 && pElements == null) {
		argsValid = 0;
	} else {
		argsValid = 1;
	}
	uint bytesRead;
	int valid = argsValid;
	if (valid == 0) {
		AfxThrowInvalidArgException();
	}
	int isStoring;
	// Bit 1 of the archive's int at offset 24 is clear when storing and set when loading. Each
	// CCutTrack is copied as 128 raw bytes.
	if ((*(int*)((nint)ar + 24) & 1) == 0) {
		isStoring = 1;
	} else {
		isStoring = 0;
	}
	if (isStoring != 0) {
		writeRemaining = (uint)nCount;
		writeCursor = pElements;
		while (writeRemaining > 0u) {
			uint chunk;
			// Chunks hold at most 16777215 elements, so chunk * 128 = 2147483520 still fits in an
			// int for the pointer step. For 20,000,000 tracks, the first chunk is 16,777,215 and
			// the second is 3,222,785.
			if (writeRemaining < 16777215u) {
				chunk = writeRemaining;
			} else {
				chunk = 16777215u;
			}
			writeChunk = chunk;
			ArchiveWrite(ar, (void*)writeCursor, writeChunk * 128u);
			writeRemaining = writeRemaining - writeChunk;
			writeCursor = (CCutTrack*)((nint)writeCursor + (int)(writeChunk * 128u));
		}
	} else {
		readRemaining = (uint)nCount;
		readCursor = pElements;
		while (readRemaining > 0u) {
			uint chunk;
			if (readRemaining < 16777215u) {
				chunk = readRemaining;
			} else {
				chunk = 16777215u;
			}
			readChunk = chunk;
			readBytes = readChunk * 128u;
			bytesRead = ArchiveRead(ar, (void*)readCursor, readBytes);
			// A short read throws an archive exception rather than leaving the rest of the array
			// unread.
			if (bytesRead != readBytes) {
				AfxThrowArchiveException(3, 0);
			}
			readRemaining = readRemaining - readChunk;
			readCursor = (CCutTrack*)((nint)readCursor + (int)(readChunk * 128u));
		}
	}
}

/// <summary>
/// Uses the same scheme for an array of event pointers. Each element is written or read as its
/// 4-byte pointer value, not as the event it points to.
/// </summary>
internal static unsafe void SerializeFingerprintEvents(CArchive* ar, BroadcastTrackBegin_Fingerprint_Event** pElements, int nCount)
{
	uint readRemaining;
	uint writeRemaining;
	uint readChunk;
	BroadcastTrackBegin_Fingerprint_Event** readCursor;
	uint writeChunk;
	BroadcastTrackBegin_Fingerprint_Event** writeCursor;
	uint readBytes;
	int argsValid;
	if (nCount != 0 && pElements == null) {
		argsValid = 0;
	} else {
		argsValid = 1;
	}
	uint bytesRead;
	int valid = argsValid;
	if (valid == 0) {
		AfxThrowInvalidArgException();
	}
	int isStoring;
	if ((*(int*)((nint)ar + 24) & 1) == 0) {
		isStoring = 1;
	} else {
		isStoring = 0;
	}
	if (isStoring != 0) {
		writeRemaining = (uint)nCount;
		writeCursor = pElements;
		while (writeRemaining > 0u) {
			uint chunk;
			// 536870911 * 4 = 2147483644, which keeps the byte count and pointer step within an
			// int, as with the cut tracks.
			if (writeRemaining < 536870911u) {
				chunk = writeRemaining;
			} else {
				chunk = 536870911u;
			}
			writeChunk = chunk;
			ArchiveWrite(ar, (void*)writeCursor, writeChunk * 4u);
			writeRemaining = writeRemaining - writeChunk;
			writeCursor = (BroadcastTrackBegin_Fingerprint_Event**)((nint)writeCursor + (int)(writeChunk * 4u));
		}
	} else {
		readRemaining = (uint)nCount;
		readCursor = pElements;
		while (readRemaining > 0u) {
			uint chunk;
			if (readRemaining < 536870911u) {
				chunk = readRemaining;
			} else {
				chunk = 536870911u;
			}
			readChunk = chunk;
			readBytes = readChunk * 4u;
			bytesRead = ArchiveRead(ar, (void*)readCursor, readBytes);
			if (bytesRead != readBytes) {
				AfxThrowArchiveException(3, 0);
			}
			readRemaining = readRemaining - readChunk;
			readCursor = (BroadcastTrackBegin_Fingerprint_Event**)((nint)readCursor + (int)(readChunk * 4u));
		}
	}
}

/// <summary>
/// Runs the CSingleLock destructor on the given object without freeing its memory.
/// </summary>
internal static unsafe void DestroySingleLock(CSingleLock* singleLock)
{
	dtor(singleLock);
}

}
