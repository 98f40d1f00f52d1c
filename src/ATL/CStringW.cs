using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATL
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	public unsafe struct CStringW
	{
		/// <summary>
		/// Frees the native storage behind the wrapper. The 4-byte struct must never be used after
		/// this call.
		/// </summary>
		public static void operator_delete(CStringW* A_0)
		{
			Module1.delete((void*)A_0);
		}
	}
}
