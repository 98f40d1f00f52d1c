// Stand-in for the host application's ManagedInterfaces contract: the component base class, the
// collector and the interfaces the host hands to its components, with only the members that the
// plug-in calls, plus the plain host implementations the example and tests hand in.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AutoRip;
using TormeraItems;

namespace ManagedInterfaces
{
	public abstract class ITormeraComponent
	{
		public abstract void setAudioCore(IntPtr audioCore);

		public abstract void getInterfaces(InterfacesCollector collector);

		/// <summary>The host hands its interfaces to the component before getInterfaces.</summary>
		public virtual void setTormeraInterfaces(ITormeraInterfaces tormeraInterfaces)
		{
		}

		public virtual Task startUp()
		{
			return Task.CompletedTask;
		}

		/// <summary>The host calls this once when it closes.</summary>
		public virtual void shutDown()
		{
		}
	}

	public interface IAutoRipper4TrackCutRealignmentManager
	{
	}

	public class InterfacesCollector
	{
		public IAutoRipper4TrackCutRealignmentManager AutoRipper4TrackCutRealignmentManager { get; private set; }

		public void setAutoRipper4TrackCutRealignmentManager(IAutoRipper4TrackCutRealignmentManager manager)
		{
			AutoRipper4TrackCutRealignmentManager = manager;
		}
	}

	public interface ITormeraInterfaces
	{
		ITormeraSettings getTormeraSettings();

		IFeaturesValidator getFeaturesValidator();

		IRadioBussinessLogic getRadioBussinessLogic();

		AutoMusicTabBusinessLogic getAutoMusicTabBusinessLogic();

		/// <summary>The host's native tormera manager (ITormeraManager*).</summary>
		IntPtr getTormeraManager();
	}

	public interface ITormeraSettings
	{
		IntPtr getUnmanagedRSConfig();

		void SetLanguageInDll(int language);
	}

	public interface ICommandLineExecutor
	{
	}

	public enum ECommandType
	{
	}

	public interface IWishlistComponent
	{
	}

	public interface IUnmanagedDialogWrapper
	{
	}

	public enum EnumTormeraFeatures
	{
		ENUM_FEATURE_AUTOMATIC_RECORDING
	}

	public interface IFeaturesValidator
	{
		bool isFeatureAllowed(EnumTormeraFeatures feature, bool showMessage);
	}

	/// <summary>Host stand-in: refuses every feature unless the caller's own Allow call allows it.</summary>
	public class HostFeaturesValidator : IFeaturesValidator
	{
		private readonly HashSet<EnumTormeraFeatures> allowed = new HashSet<EnumTormeraFeatures>();

		public void Allow(EnumTormeraFeatures feature)
		{
			allowed.Add(feature);
		}

		public bool isFeatureAllowed(EnumTormeraFeatures feature, bool showMessage)
		{
			return allowed.Contains(feature);
		}
	}

	/// <summary>Host stand-in: settings that own a zeroed native configuration block.</summary>
	public class HostTormeraSettings : ITormeraSettings
	{
		private readonly IntPtr config = Marshal.AllocHGlobal(64);

		public List<int> Languages { get; } = new List<int>();

		public HostTormeraSettings()
		{
			Marshal.Copy(new byte[64], 0, config, 64);
		}

		public IntPtr getUnmanagedRSConfig()
		{
			return config;
		}

		public void SetLanguageInDll(int language)
		{
			Languages.Add(language);
		}
	}

	/// <summary>Host stand-in: what the host hands to its components.</summary>
	public class HostTormeraInterfaces : ITormeraInterfaces
	{
		public HostTormeraSettings Settings { get; } = new HostTormeraSettings();

		public HostFeaturesValidator FeaturesValidator { get; } = new HostFeaturesValidator();

		public RecordingRadioBussinessLogic RadioBussinessLogic { get; } = new RecordingRadioBussinessLogic();

		public AutoMusicTabBusinessLogic AutoMusicTabBusinessLogic { get; } = new AutoMusicTabBusinessLogic();

		/// <summary>The host's native objects, opaque to it: zeroed blocks.</summary>
		public IntPtr TormeraManager { get; } = Marshal.AllocHGlobal(64);

		public IntPtr AudioCore { get; } = Marshal.AllocHGlobal(64);

		public HostTormeraInterfaces()
		{
			Marshal.Copy(new byte[64], 0, TormeraManager, 64);
			Marshal.Copy(new byte[64], 0, AudioCore, 64);
		}

		public ITormeraSettings getTormeraSettings() => Settings;

		public IFeaturesValidator getFeaturesValidator() => FeaturesValidator;

		public IRadioBussinessLogic getRadioBussinessLogic() => RadioBussinessLogic;

		public AutoMusicTabBusinessLogic getAutoMusicTabBusinessLogic() => AutoMusicTabBusinessLogic;

		public IntPtr getTormeraManager() => TormeraManager;
	}
}
