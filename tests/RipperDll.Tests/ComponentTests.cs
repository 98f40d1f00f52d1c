using System;
using AutoRip;
using ManagedInterfaces;
using Wishlist;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RipperDll.Tests
{
	public unsafe class ComponentTests
	{
		/// <summary>Loads the AutoRip component as the host does, and gives back what the host handed in.</summary>
		internal static HostTormeraInterfaces LoadAutoRip(out AutoRipTormeraComponent component)
		{
			// The audio core and host interfaces are set before getInterfaces, the same order the
			// tests below use; after getInterfaces, componentsCount is expected to be 1.
			var host = new HostTormeraInterfaces();
			component = AutoRipTormeraComponent.Instance();
			component.setAudioCore(host.AudioCore);
			component.setTormeraInterfaces(host);
			component.getInterfaces(new InterfacesCollector());
			return host;
		}

		[Fact]
		public void SharedStartAndStopRunOnceForAllComponents()
		{
			var first = new HostTormeraSettings();
			var second = new HostTormeraSettings();
			// The first call sets the no-empty-tags flag to 1, the languages to {1} and both
			// window-settings pointers to first's RSConfig. The flag is then cleared so the second
			// call can show it does not set it again.
			CommonTormeraComponent.InitializeComponent(first);
			Assert.Equal(1, *Module1.__xmlSaveNoEmptyTags());
			*Module1.__xmlSaveNoEmptyTags() = 0;
			CommonTormeraComponent.InitializeComponent(second);

			Assert.Equal(0, *Module1.__xmlSaveNoEmptyTags());
			Assert.Equal(new[] { 1 }, first.Languages);
			// The second settings object gets no languages: the shared setup ran only for the
			// first one.
			Assert.Empty(second.Languages);
			Assert.Equal(first.getUnmanagedRSConfig(), (IntPtr)Module1.s_pMiniPlayerWindowSettings);
			Assert.Equal(first.getUnmanagedRSConfig(), (IntPtr)Module1.s_pPreflistWindowSettings);

			// Each UninitializeComponent drops componentsCount by one, going from 2 to 1 to 0, so
			// the count matched the two InitializeComponent calls.
			CommonTormeraComponent.UninitializeComponent();
			Assert.Equal(1, CommonTormeraComponent.componentsCount);
			CommonTormeraComponent.UninitializeComponent();
			Assert.Equal(0, CommonTormeraComponent.componentsCount);
		}

		[Fact]
		public void AutoRipComponentJoinsTheHostAndStopsOnClose()
		{
			var host = new HostTormeraInterfaces();
			var component = AutoRipTormeraComponent.Instance();
			// Instance returns the same object on each call, so every test that loads AutoRip
			// shares one component; RecordingTests and RippingTests shut it down in Dispose for
			// that reason.
			Assert.Same(component, AutoRipTormeraComponent.Instance());
			component.setAudioCore(host.AudioCore);
			component.setTormeraInterfaces(host);
			var collector = new InterfacesCollector();
			component.getInterfaces(collector);

			Assert.Equal(host.AudioCore, (IntPtr)Module1.s_pAudioCore);
			Assert.Equal(1, CommonTormeraComponent.componentsCount);
			Assert.Same(component, collector.AutoRipper4TrackCutRealignmentManager);
			Assert.Same(host.RadioBussinessLogic, component.GetBussinessLogic());
			Assert.IsType<RadioBussinessLogic>(host.RadioBussinessLogic.ManagedRadioBussinessLogic);
			Assert.IsType<RipManagerWrapper>(host.RadioBussinessLogic.RipManager);

			// shutDown stops all ripping through the host's business logic and brings
			// componentsCount back to zero.
			component.shutDown();
			Assert.NotNull(host.RadioBussinessLogic.Last("StopAllRipping"));
			Assert.Equal(0, CommonTormeraComponent.componentsCount);
		}

		[Fact]
		public void WishlistComponentStartsTheWishesLogic()
		{
			var host = new HostTormeraInterfaces();
			var component = new WishlistTormeraComponent();
			component.setAudioCore(host.AudioCore);
			component.setTormeraInterfaces(host);
			component.getInterfaces(new InterfacesCollector());
			Assert.Equal(1, CommonTormeraComponent.componentsCount);

			// The task from startUp is expected to be complete on return, so nothing is awaited.
			Assert.True(component.startUp().IsCompleted);
			Assert.True(host.AutoMusicTabBusinessLogic.IsStarted);

			component.shutDown();
			Assert.Equal(0, CommonTormeraComponent.componentsCount);
		}
	}
}
