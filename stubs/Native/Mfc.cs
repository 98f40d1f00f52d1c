// Small working replacements for the MFC, ATL, Win32 and CRT calls that the module makes: CString
// over the native heap, a memory CArchive, single locks, map storage, the MFC exception throwers,
// timers, files, the registry, a message queue, the crash reporter, and the CRT's app-domain helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using ATL;

/// <summary>CArchiveException: an archive read or write failed; cause 3 is an early end of file.</summary>
internal class CArchiveException : Exception
{
	public readonly int m_cause;

	public CArchiveException(int cause)
		: base("CArchiveException " + cause)
	{
		m_cause = cause;
	}
}

internal unsafe partial class Module1
{
	private static char* s_emptyString;

	/// <summary>Hidden strings: no text stands behind them here.</summary>
	internal static char* s_szRipperDebugKey;

	internal static char* s_szIsDebuggedValue;

	internal static char* s_szIsExceptionReportingEnabled;

	internal static delegate*<void>* __onexitbegin_app_domain;

	internal static delegate*<void>* __onexitend_app_domain;

	internal static uint __exit_list_size_app_domain;

	/// <summary>Messages posted with PostMessageW, oldest first.</summary>
	internal static readonly Queue<tagMSG> s_postedMessages = new Queue<tagMSG>();

	internal static readonly Dictionary<uint, Timer> s_timers = new Dictionary<uint, Timer>();

	private static uint s_lastSystemTimerId = 0x7FF0;

	/// <summary>Crash reports handed to the crash reporter.</summary>
	internal static int s_crashReports;

	/// <summary>CString::GetString: the characters, or an empty string when none are set.</summary>
	internal static char* GetString(CStringW* s)
	{
		char* text = (char*)*(int*)s;
		if (text == null && s_emptyString == null)
		{
			s_emptyString = (char*)@new(2);
		}
		return text != null ? text : s_emptyString;
	}

	/// <summary>Sets a CString to a copy of the text, in a buffer on the native heap.</summary>
	internal static void SetCString(CStringW* s, string text)
	{
		dtor(s);
		char* buffer = (char*)@new((uint)(text.Length + 1) * 2u);
		for (int i = 0; i < text.Length; i++)
		{
			buffer[i] = text[i];
		}
		*(int*)s = (int)buffer;
	}

	/// <summary>CString assignment.</summary>
	internal static CStringW* AssignCString(CStringW* dst, CStringW* src)
	{
		SetCString(dst, new string(GetString(src)));
		return dst;
	}

	/// <summary>CString destructor: frees the buffer.</summary>
	internal static void dtor(CStringW* s)
	{
		delete((void*)*(int*)s);
		*(int*)s = 0;
	}

	/// <summary>CString::Compare: ordinal, 0 on a match.</summary>
	internal static int CompareCString(CStringW* s, char* text)
	{
		return Math.Sign(string.CompareOrdinal(new string(GetString(s)), new string(text)));
	}

	/// <summary>Destroys a track event's strings.</summary>
	internal static void dtor(BroadcastTrackEvent_Base* e)
	{
		dtor(&e->streamUID);
		dtor(&e->songUID);
	}

	/// <summary>CMap::RemoveAll's storage release: the hash table goes and the free list empties.</summary>
	internal static void FreeMapStorage(CStringMap* map)
	{
		delete((void*)map->m_pHashTable);
		map->m_pHashTable = 0;
		*(int*)((nint)map + 16) = 0;
	}

	/// <summary>The hash key of a server info: a hash of its UID.</summary>
	internal static uint HashServerInfo(int serverInfo)
	{
		uint key = 0;
		for (char* c = GetString(&((CServerInfo*)serverInfo)->uid); *c != 0; c++)
		{
			key = key * 33u + *c;
		}
		return key;
	}

	/// <summary>CArchive::Write into the memory buffer, which grows as needed.</summary>
	internal static void ArchiveWrite(CArchive* ar, void* data, uint count)
	{
		if (ar->length + count > ar->capacity)
		{
			uint capacity = Math.Max(ar->capacity * 2u, ar->length + count);
			byte* buffer = (byte*)@new(capacity);
			Buffer.MemoryCopy((void*)ar->buffer, buffer, capacity, ar->length);
			delete((void*)ar->buffer);
			ar->buffer = (int)buffer;
			ar->capacity = capacity;
		}
		Buffer.MemoryCopy(data, (byte*)ar->buffer + ar->length, count, count);
		ar->length += count;
	}

	/// <summary>CArchive::Read from the memory buffer: returns how many bytes were there.</summary>
	internal static uint ArchiveRead(CArchive* ar, void* data, uint count)
	{
		uint read = Math.Min(count, ar->length - ar->position);
		Buffer.MemoryCopy((byte*)ar->buffer + ar->position, data, count, read);
		ar->position += read;
		return read;
	}

	/// <summary>CSingleLock destructor: releases the lock if it is held.</summary>
	internal static void dtor(CSingleLock* singleLock)
	{
		singleLock->m_bAcquired = 0;
	}

	/// <summary>CWinApp::ProcessWndProcException: the exception is not handled here.</summary>
	internal static int BaseProcessWndProcException(CException* exception, tagMSG* pMsg)
	{
		return 0;
	}

	/// <summary>CWinApp destructor: this application object holds nothing to release.</summary>
	internal static void dtor(CWinApp* app)
	{
	}

	/// <summary>The module's global value, which nothing sets here.</summary>
	internal static int ReadGlobalValue()
	{
		return 0;
	}

	internal static void AfxThrowInvalidArgException()
	{
		throw new ArgumentException("CInvalidArgException");
	}

	internal static void AfxThrowArchiveException(int cause, int fileName)
	{
		throw new CArchiveException(cause);
	}

	/// <summary>
	/// Timers post WM_TIMER (0x113) for their window into the message queue. Without a window the
	/// id is chosen here, unless it names a running timer.
	/// </summary>
	internal static uint SetTimer(int hWnd, uint id, uint elapse, int timerProc)
	{
		lock (s_timers)
		{
			if (hWnd == 0 && !s_timers.ContainsKey(id))
			{
				id = ++s_lastSystemTimerId;
			}
			KillTimer(hWnd, id);
			s_timers[id] = new Timer(_ => PostMessageW((HWND__*)hWnd, 0x113u, id, 0), null, elapse, elapse);
		}
		return id;
	}

	internal static int KillTimer(int hWnd, uint id)
	{
		lock (s_timers)
		{
			if (!s_timers.TryGetValue(id, out Timer timer))
			{
				return 0;
			}
			timer.Dispose();
			s_timers.Remove(id);
			return 1;
		}
	}

	internal static int PostMessageW(HWND__* hWnd, uint msg, uint wParam, int lParam)
	{
		lock (s_postedMessages)
		{
			s_postedMessages.Enqueue(new tagMSG { hwnd = (int)hWnd, message = msg, wParam = wParam, lParam = lParam });
		}
		return 1;
	}

	internal static int DeleteFileW(char* path)
	{
		string file = new string(path);
		if (!File.Exists(file))
		{
			return 0;
		}
		File.Delete(file);
		return 1;
	}

	internal static bool FileExists(CStringW* path)
	{
		return File.Exists(new string(GetString(path)));
	}

	internal static void Sleep(uint milliseconds)
	{
		Thread.Sleep((int)milliseconds);
	}

	/// <summary>Reads a value under HKEY_CURRENT_USER: 0 when it is there, 2 (not found) otherwise.</summary>
	internal static int QueryRegistryValue(string key, string valueName, uint* value)
	{
		using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(key))
		{
			object found = subKey?.GetValue(valueName);
			if (found == null)
			{
				return 2;
			}
			if (value != null)
			{
				*value = Convert.ToUInt32(found);
			}
			return 0;
		}
	}

	/// <summary>The crash reporter stand-in counts the reports it is handed.</summary>
	internal static int crExceptionFilter(uint exceptionCode, _EXCEPTION_POINTERS* pep)
	{
		Interlocked.Increment(ref s_crashReports);
		return 1;
	}

	internal static void* GetCurrentProcess()
	{
		return (void*)-1;
	}

	internal static int TerminateProcess(void* process, uint exitCode)
	{
		Environment.Exit((int)exitCode);
		return 1;
	}

	internal static bool IsInAppDomain()
	{
		return !AppDomain.CurrentDomain.IsDefaultAppDomain();
	}

	internal static void* EncodePointer(void* p)
	{
		return p;
	}
}
