// Stand-ins for the native C++ types that the module names: opaque blocks sized for the byte
// offsets it reads, with named fields only where code reads or writes them by name. The layouts
// are those of the 32-bit build: pointers and handles are 4-byte ints.
using System.Runtime.InteropServices;

public struct HWND__ { }
public struct CWnd { }
public struct IAudioCore { }
public struct IJobSectionManager { }
public struct AutoRipJobLimitListener { }
public struct CMusicFinderTab { }
public struct CRipperDllApp { }
public struct CException { }
public struct tWAVEFORMATEX { }
public struct _EXCEPTION_POINTERS { }
public struct __POSITION { }
public struct IRippingThreadContext { }
public struct BroadcastTrackBegin_Shoutcast_Event { }
public struct BroadcastTrackBegin_Fingerprint_Event { }

/// <summary>GC roots: one 4-byte GCHandle value each.</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)] public struct gp { }
[StructLayout(LayoutKind.Sequential, Size = 4)] public struct gq { }
[StructLayout(LayoutKind.Sequential, Size = 4)] public struct gr { }
[StructLayout(LayoutKind.Sequential, Size = 4)] public struct BusinessLogicRoot { }
[StructLayout(LayoutKind.Sequential, Size = 4)] public struct ContextConfigRoot { }

/// <summary>vtable at 0, configuration root at 4, business-logic root at 8.</summary>
[StructLayout(LayoutKind.Sequential, Size = 12)] public struct CRippingThreadContextImpl { }

[StructLayout(LayoutKind.Sequential, Size = 64)] public struct RSConfig { }
[StructLayout(LayoutKind.Sequential, Size = 176)] public struct CWinApp { }
[StructLayout(LayoutKind.Sequential, Size = 128)] public struct CCutTrack { }

/// <summary>List head at 4, mirror count at 12, state at 32, iteration cursor at 60.</summary>
[StructLayout(LayoutKind.Sequential, Size = 64)] public struct CCutTrackDataInfo { }

/// <summary>A CString at 0, four 64-bit values from 8 to 32, two ints at 40 and 44.</summary>
[StructLayout(LayoutKind.Sequential, Size = 48)] public struct BroadcastTrackPosition { }

[StructLayout(LayoutKind.Explicit, Size = 24)]
public struct tagMSG
{
	[FieldOffset(0)] public int hwnd;
	[FieldOffset(4)] public uint message;
	[FieldOffset(8)] public uint wParam;
	[FieldOffset(12)] public int lParam;
}

/// <summary>The recording page: its window handle at 32, as the dialog's CWnd part holds it.</summary>
[StructLayout(LayoutKind.Explicit, Size = 48)]
public struct CRipPage
{
	[FieldOffset(32)] public int m_hWnd;
	[FieldOffset(36)] public int automaticRippingStopped;
	[FieldOffset(40)] public bool paused;
}

/// <summary>The host's tormera manager: the engine stand-in counts the rippers it started.</summary>
[StructLayout(LayoutKind.Explicit, Size = 16)]
public struct ITormeraManager
{
	[FieldOffset(0)] public int rippersStarted;
}

[StructLayout(LayoutKind.Explicit, Size = 8)]
public struct CServerInfo
{
	[FieldOffset(0)] public ATL.CStringW uid;
	[FieldOffset(4)] public ATL.CStringW recordingJobComment;
}

[StructLayout(LayoutKind.Explicit, Size = 544)]
public struct CRipperBase
{
	public enum RipperType { }

	[FieldOffset(244)] public int watchdogTimer;
	[FieldOffset(252)] public int serverInfo;
	[FieldOffset(256)] public int ripperId;
	[FieldOffset(276)] public uint ripMode;
	[FieldOffset(284)] public int rippingThreadContext;
	[FieldOffset(288)] public int requestNumber;
}

[StructLayout(LayoutKind.Explicit, Size = 40)]
public struct MP3_BUFFER
{
	[FieldOffset(0)] public int data;
	[FieldOffset(4)] public int size;
}

[StructLayout(LayoutKind.Explicit, Size = 208)]
public struct AutoRipFileProperties
{
	[FieldOffset(0)] public std.@string streamUID;
	[FieldOffset(4)] public std.@string artist;
	[FieldOffset(8)] public std.@string title;
	[FieldOffset(12)] public std.@string filePath;
	[FieldOffset(16)] public std.@string songUID;
	[FieldOffset(20)] public std.@string trackOccurrenceUID;
	[FieldOffset(24)] public long streamStartTime;
	[FieldOffset(32)] public int length;
	[FieldOffset(36)] public bool hasRealignment;
	[FieldOffset(40)] public uint ripMode;
}

[StructLayout(LayoutKind.Explicit, Size = 8)]
public struct BroadcastTrackEvent_Base
{
	[FieldOffset(0)] public ATL.CStringW streamUID;
	[FieldOffset(4)] public ATL.CStringW songUID;
}

[StructLayout(LayoutKind.Explicit, Size = 16)]
public struct BroadcastTrackEndEvent
{
	[FieldOffset(8)] public bool isHiddenDueSilenceDetection;
	[FieldOffset(9)] public bool fingerprintCuttingenabled;
	[FieldOffset(12)] public int recognitionResult;
}

[StructLayout(LayoutKind.Sequential, Size = 16)] public struct BroadcastTrackEnd_Shoutcast_Event { }
[StructLayout(LayoutKind.Sequential, Size = 16)] public struct BroadcastTrackEnd_Fingerprint_Event { }

/// <summary>The static ripping configuration that RippingContextConfig reads.</summary>
public struct StaticRippingContextConfig
{
	public bool stopIfTrackIsTooLong;
	public uint stopIfTrackIsLongerThan;
	public bool stopIfStationIsFarEast;
}

/// <summary>A memory archive: buffer, capacity, length and position, and the mode at 24 (bit 1 set when loading).</summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct CArchive
{
	[FieldOffset(0)] public int buffer;
	[FieldOffset(4)] public uint capacity;
	[FieldOffset(8)] public uint length;
	[FieldOffset(12)] public uint position;
	[FieldOffset(24)] public int m_nMode;
}

[StructLayout(LayoutKind.Explicit, Size = 12)]
public struct CSingleLock
{
	[FieldOffset(8)] public int m_bAcquired;
}

/// <summary>A CMap with CString keys: hash table at 4, count at 12, free list at 16.</summary>
[StructLayout(LayoutKind.Explicit, Size = 28)]
public struct CStringMap
{
	[FieldOffset(4)] public int m_pHashTable;

	/// <summary>A key CString at 0, the next link at 8.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)] public struct CAssoc { }
}

public enum eServerStopCode { }

/// <summary>The reason a recording starts, kept in the high part of the rip mode.</summary>
public enum RECORDING_REASON
{
	RM_AUTOMATIC = 2,
	RM_BUTTON = 4
}

public struct CStringList
{
	/// <summary>Next node at 0, previous at 4, the string at 8.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 12)] public struct CNode { }
}

namespace std
{
	/// <summary>A wide string: eight inline characters or a buffer pointer at 0, size at 16, capacity at 20.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)] public struct wstring { }
	/// <summary>A narrow string: here a 4-byte pointer to a zero-terminated buffer.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)] public struct @string { }
	public struct allocator { }
	[StructLayout(LayoutKind.Sequential, Size = 12)] public struct element { }
}

namespace AudioCutterCore
{
	/// <summary>Stream type at 0, station name at 8, bitrate at 16, then six CStrings from 24 to 44.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 48)] public struct ACStreamParams { }
}

namespace CrtImplementationDetails
{
	internal class ThisModule { }
}
