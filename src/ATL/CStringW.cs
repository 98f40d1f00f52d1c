/*
 * Native string type whose shown member frees a CStringW through the module's delete routine.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATL
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	public unsafe struct CStringW
	{
		public static void operator_delete(CStringW* pString)
		{
			Module1.delete(pString);
		}
	}
}
