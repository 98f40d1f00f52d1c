/*
 * Sets up the wishlist host component. setTormeraInterfaces joins the shared counted setup and
 * takes the host's auto-music logic, which also serves as the wishes-tab logic. startUp runs that
 * logic's async startup, so setTormeraInterfaces must come first. shutDown only releases the
 * shared setup, and getInterfaces registers nothing.
 */
using System;
using System.Threading.Tasks;
using TormeraItems;
using ManagedInterfaces;

namespace Wishlist
{
	public class WishlistTormeraComponent : ITormeraComponent, ICommandLineExecutor, IWishlistComponent
	{
		private WishesAndSearchBusinessLogicBase wishesTabBusinessLogic;

		private AutoMusicTabBusinessLogic autoMusicBusinessLogic;

		private unsafe CMusicFinderTab* m_pMusicFinderTab;

		private string delayedOpenArtistBrowserCommand_ArtistName;

		public unsafe WishlistTormeraComponent()
		{
			m_pMusicFinderTab = null;
			delayedOpenArtistBrowserCommand_ArtistName = null;
		}

		public override unsafe void setAudioCore(IntPtr audioCore)
		{
			Module1.initialize((IAudioCore*)audioCore.ToPointer());
			GC.KeepAlive(this);
		}

		public override void setTormeraInterfaces(ITormeraInterfaces tormeraInterfaces)
		{
			CommonTormeraComponent.InitializeComponent(tormeraInterfaces.getTormeraSettings());
			autoMusicBusinessLogic = tormeraInterfaces.getAutoMusicTabBusinessLogic();
			// One object fills both fields, since the auto-music logic is also a wishes-and-search
			// logic.
			wishesTabBusinessLogic = autoMusicBusinessLogic;
		}

		public override void shutDown()
		{
			CommonTormeraComponent.UninitializeComponent();
		}

		public override void getInterfaces(InterfacesCollector collector)
		{
		}

		public override Task startUp()
		{
			return wishesTabBusinessLogic.startUpAsync();
		}
	}
}
