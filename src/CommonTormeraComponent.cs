/*
 * Counts component setups, so the first InitializeComponent starts the XML parser and native
 * settings and the last UninitializeComponent cleans the parser up.
 */
using ManagedInterfaces;

internal class CommonTormeraComponent
{
	public static int componentsCount = 0;

	public unsafe static void InitializeComponent(ITormeraSettings tormeraSettings)
	{
		int previousCount = componentsCount;
		componentsCount = componentsCount + 1;
		if (0 >= previousCount)
		{
			Module1.xmlInitParser();
			Module1.xmlCheckVersion(20631);
			*Module1.__xmlSaveNoEmptyTags() = 1;
			RSConfig* rSConfig = (RSConfig*)tormeraSettings.getUnmanagedRSConfig().ToPointer();
			tormeraSettings.SetLanguageInDll(1);
			Module1._AtlWin32Trace(rSConfig);
			Module1._AtlWinTrace(rSConfig, false);
			Module1.GetMiniPlayerWindowSettings(rSConfig);
			Module1.GetPreflistWindowSettings(rSConfig);
		}
	}

	public static void UninitializeComponent()
	{
		componentsCount = componentsCount - 1;
		if (0 == componentsCount)
		{
			Module1.xmlCleanupParser();
		}
	}

	public CommonTormeraComponent()
	{
	}
}
