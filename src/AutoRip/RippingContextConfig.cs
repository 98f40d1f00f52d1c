/*
 * Gives a read-only view of the ripping limits held in the module's static ripping context config.
 * Each property reads the static config on every access, so the values follow the native side with
 * no caching. Dispose has nothing to release.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AutoRip
{
	public class RippingContextConfig : IDisposable
	{
		public RippingContextConfig()
		{
		}

		private void DisposeManaged()
		{
		}

		public virtual unsafe bool StopIfTrackIsTooLong
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = Module1.get_StopIfTrackIsTooLong(Module1.get_StaticRippingContextConfig());
				GC.KeepAlive(this);
				return result;
			}
		}

		public virtual unsafe int StopIfTrackIsLongerThan
		{
			get
			{
				uint limit = Module1.get_StopIfTrackIsLongerThan(Module1.get_StaticRippingContextConfig());
				GC.KeepAlive(this);
				// The unsigned native limit is cast to int, so values above int.MaxValue come out
				// negative.
				return (int)limit;
			}
		}

		public virtual unsafe bool StopIfStationIsFarEast
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = Module1.get_StopIfStationIsFarEast(Module1.get_StaticRippingContextConfig());
				GC.KeepAlive(this);
				return result;
			}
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
}
