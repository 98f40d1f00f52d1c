/*
 * Wraps the native recording page pointer so it can be passed on as an IUnmanagedDialogWrapper.
 */
using AutoRip;
using ManagedInterfaces;

namespace RipperDialogs
{
	internal class RipperDlgWrapper : IUnmanagedDialogWrapper
	{
		private unsafe CRipPage* m_pRipperDlg;

		public unsafe RipperDlgWrapper(CRipPage* pRipperDlg)
		{
			m_pRipperDlg = pRipperDlg;
		}
	}
}
