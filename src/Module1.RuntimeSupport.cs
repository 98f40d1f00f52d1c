/*
 * Runtime helpers for the mixed module: per-domain exit-list setup, module handle and method-token
 * resolution, and registry-driven crash handling. Crash handling writes a report and terminates
 * only when both registry checks succeed.
 */
using System;
using System.Security;

internal unsafe partial class Module1
{
	[System.Diagnostics.DebuggerStepThrough]
	[SecurityCritical]
	internal static int _initatexit_app_domain()
	{
		if (IsInAppDomain())
		{
			// 128 bytes hold 32 exit entries of four bytes each; the start is stored encoded, and
			// begin equal to end marks an empty list.
			IntPtr unmanagedBlock = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(unmanagedBlock.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	[System.Diagnostics.DebuggerStepThrough]
	internal static ModuleHandle GetModuleHandle()
	{
		return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[SecurityCritical]
	internal static void* ResolveMethod(void* methodToken)
	{
		ModuleHandle moduleHandle = GetModuleHandle();
		return moduleHandle.ResolveMethodHandle((int)methodToken).GetFunctionPointer().ToPointer();
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsThisProcessDebugged()
	{
		// A query result of 0 counts as the value being present.
		return QueryRegistryValue(new string(s_szRipperDebugKey), new string(s_szIsDebuggedValue), null) == 0;
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsAutomaticExceptionReportingEnabled()
	{
		return QueryRegistryValue(new string(s_szRipperDebugKey), new string(s_szIsExceptionReportingEnabled), null) == 0;
	}

	internal static int RipperCrashHandler(uint exceptionCode, _EXCEPTION_POINTERS* pep)
	{
		// Returns 0, leaving the exception to other handlers, unless both registry checks pass;
		// otherwise it reports, then terminates the process with exit code 1.
		if (!IsAutomaticExceptionReportingEnabled())
		{
			return 0;
		}
		if (!IsThisProcessDebugged())
		{
			return 0;
		}
		crExceptionFilter(exceptionCode, pep);
		TerminateProcess(GetCurrentProcess(), 1u);
		return 1;
	}
}
