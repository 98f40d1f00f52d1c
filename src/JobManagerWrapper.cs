/*
 * Holds a native job section manager pointer behind IJobManagerWrapper; disposal releases nothing,
 * and the pointer is never freed here.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using JobLimit;

public class JobManagerWrapper : IJobManagerWrapper, IDisposable
{
	protected unsafe IJobSectionManager* m_pManager;

	public unsafe JobManagerWrapper(IJobSectionManager* pManager)
	{
		m_pManager = pManager;
	}

	private void DisposeManaged()
	{
	}

	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			DisposeManaged();
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
