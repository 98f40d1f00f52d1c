/*
 * Sets up a single, lazily created component that connects the automatic ripper to the host.
 * setAudioCore passes the native audio core to the module. setTormeraInterfaces joins the counted
 * shared setup, takes the host's radio logic and attaches a new RadioBussinessLogic to it.
 * getInterfaces registers the component as the track cut realignment manager. shutDown stops
 * ripping through that attached logic and then releases the shared setup, so setTormeraInterfaces
 * must run before shutDown.
 */
using System;
using ManagedInterfaces;

namespace AutoRip
{
	public class AutoRipTormeraComponent : ITormeraComponent, IAutoRipper4TrackCutRealignmentManager
	{
		private static AutoRipTormeraComponent theComponent = null;

		private RipperCommandLineExecutor commandLineExecutor;

		private IRadioBussinessLogic bussinessLogic;

		private RadioBussinessLogic radioBussinessLogic;

		private ITormeraInterfaces tormeraInterfacesProvider;

		public static AutoRipTormeraComponent Instance()
		{
			if (null == theComponent)
			{
				theComponent = new AutoRipTormeraComponent();
			}
			return theComponent;
		}

		public override unsafe void setAudioCore(System.IntPtr audioCore)
		{
			Module1.initialize((IAudioCore*)audioCore.ToPointer());
			GC.KeepAlive(this);
		}

		public override void getInterfaces(InterfacesCollector collector)
		{
			collector.setAutoRipper4TrackCutRealignmentManager(this);
		}

		public override void setTormeraInterfaces(ITormeraInterfaces tormeraInterfaces)
		{
			tormeraInterfacesProvider = tormeraInterfaces;
			CommonTormeraComponent.InitializeComponent(tormeraInterfaces.getTormeraSettings());
			bussinessLogic = tormeraInterfaces.getRadioBussinessLogic();
			radioBussinessLogic = new RadioBussinessLogic(tormeraInterfaces, bussinessLogic);
			// The back-link is what StopOperations follows to reach OnTormeraIsClosing; without it
			// shutDown has nothing to stop.
			bussinessLogic.ManagedRadioBussinessLogic = radioBussinessLogic;
		}

		public override void shutDown()
		{
			StopOperations();
			CommonTormeraComponent.UninitializeComponent();
		}

		public IRadioBussinessLogic GetBussinessLogic()
		{
			return bussinessLogic;
		}

		private void StopOperations()
		{
			bussinessLogic.ManagedRadioBussinessLogic.OnTormeraIsClosing();
		}

		private AutoRipTormeraComponent()
		{
			bussinessLogic = null;
			radioBussinessLogic = null;
			// The executor is built here, but no business logic is given to it at this point.
			commandLineExecutor = new RipperCommandLineExecutor();
		}
	}
}
