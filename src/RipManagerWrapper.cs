/*
 * Factory given to the host logic that creates one RippingWrapper per ripping item. Each wrapper
 * shares this object's native manager, thread context and host logic. Disposal releases nothing,
 * and the native pointers are not freed here.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using AutoRip;

internal class RipManagerWrapper : IRipManagerWrapper, IDisposable
{
	protected unsafe ITormeraManager* m_pTormeraManager;

	protected unsafe IRippingThreadContext* m_rippingThreadContext;

	protected IRadioBussinessLogic _bsLogic;

	public unsafe RipManagerWrapper(ITormeraManager* tormeraManager, IRippingThreadContext* ctx, IRadioBussinessLogic bsLogic)
	{
		m_pTormeraManager = tormeraManager;
		m_rippingThreadContext = ctx;
		_bsLogic = bsLogic;
	}

	private void DisposeManaged()
	{
	}

	public virtual unsafe IRippingWrapper CreateRippingWrapper(IRTRippingItem itm)
	{
		// Each call builds a fresh wrapper for the given item.
		return new RippingWrapper(itm, m_rippingThreadContext, _bsLogic, m_pTormeraManager);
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
