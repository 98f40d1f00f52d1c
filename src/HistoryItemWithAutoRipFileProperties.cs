/*
 * Represents the history entry for one finished ripped track. The constructor copies strings and
 * numbers from the native file properties into the base history fields and keeps the native block,
 * which Dispose or the finalizer frees once. Post-processing results arrive later through
 * UpdateAutoRipFileDataFromPPQ, which marks the entry savable and mirrors the realignment flag
 * into the native block while it still exists.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using TormeraItems;
using AutoRip;

internal class HistoryItemWithAutoRipFileProperties : HistoryTrack, IDisposable
{
	private unsafe AutoRipFileProperties* m_pFileProp;

	private RippedFileData m_rippedFileData;

	public unsafe HistoryItemWithAutoRipFileProperties(AutoRipFileProperties* pFileProp, [MarshalAs(UnmanagedType.U1)] bool listenOnly, [MarshalAs(UnmanagedType.U1)] bool isFromContinous)
	{
		m_rippedFileData = null;
		m_pFileProp = pFileProp;
		// Each native string is copied through c_str into a managed string decoded as
		// null-terminated 8-bit text, so later changes to the native block do not affect these
		// fields.
		base.StreamUID = new string((sbyte*)Module1.c_str(&pFileProp->streamUID));
		base.Artist = new string((sbyte*)Module1.c_str(&pFileProp->artist));
		base.Title = new string((sbyte*)Module1.c_str(&pFileProp->title));
		base.FilePath = new string((sbyte*)Module1.c_str(&pFileProp->filePath));
		base.PlayOnly = listenOnly;
		base.StartTime = pFileProp->streamStartTime;
		base.SongUID = new string((sbyte*)Module1.c_str(&pFileProp->songUID));
		base.Length = pFileProp->length;
		base.IstrackFromContinuousRipping = isFromContinous;
		base.TrackOccurrenceUID = new string((sbyte*)Module1.c_str(&pFileProp->trackOccurrenceUID));
		// Continuous-ripping tracks start out marked as realigned; other tracks leave
		// HasRealignment unset here.
		if (isFromContinous)
		{
			base.HasRealignment = true;
		}
		GC.KeepAlive(this);
	}

	~HistoryItemWithAutoRipFileProperties()
	{
		Dispose(disposing: false);
	}

	private void DisposeManaged()
	{
		ReleaseFileProperties();
	}

	/// <summary>
	/// Runs the native destructor and then frees the 208-byte block. The pointer is cleared, so a
	/// second call frees nothing.
	/// </summary>
	private unsafe void ReleaseFileProperties()
	{
		if (m_pFileProp != null)
		{
			AutoRipFileProperties* pFileProp = m_pFileProp;
			m_pFileProp = null;
			Module1.dtor(pFileProp);
			Module1.delete(pFileProp, 208u);
		}
		GC.KeepAlive(this);
	}

	public unsafe AutoRipFileProperties* extractAutoRipFileProperties()
	{
		// Returns the stored pointer without giving up ownership; after disposal it is null.
		return m_pFileProp;
	}

	public override unsafe void UpdateAutoRipFileDataFromPPQ(RippedFileData f)
	{
		m_rippedFileData = f;
		m_rippedFileData.isHiddenItemForPPQ = false;
		base.IsSavable = true;
		base.HasRealignment = f.hasRealignment;
		// The native mirror is updated only while the block has not yet been released.
		if (m_pFileProp != null)
		{
			m_pFileProp->hasRealignment = f.hasRealignment;
		}
	}

	public RippedFileData GetRippedFileData()
	{
		return m_rippedFileData;
	}

	public void SetRippedFileData(RippedFileData f)
	{
		m_rippedFileData = f;
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			DisposeManaged();
		}
		else
		{
			ReleaseFileProperties();
		}
	}

	public sealed override void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
