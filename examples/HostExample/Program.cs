// The host's part, and no more: creates the host stand-ins, loads both components, records a
// stream through the rip manager the plug-in handed over, and closes the components.
using System;
using AutoRip;
using ManagedInterfaces;
using Wishlist;

internal static class Program
{
	private static void Main()
	{
		var host = new HostTormeraInterfaces();
		var collector = new InterfacesCollector();
		ITormeraComponent[] components = { AutoRipTormeraComponent.Instance(), new WishlistTormeraComponent() };
		foreach (ITormeraComponent component in components)
		{
			component.setAudioCore(host.AudioCore);
			component.setTormeraInterfaces(host);
			component.getInterfaces(collector);
			component.startUp().Wait();
		}
		RecordingRadioBussinessLogic logic = host.RadioBussinessLogic;
		Console.WriteLine("track-cut realignment manager: " + collector.AutoRipper4TrackCutRealignmentManager);
		Console.WriteLine("host logic handed: " + logic.ManagedRadioBussinessLogic + ", " + logic.RipManager);
		Console.WriteLine("wishes logic started: " + host.AutoMusicTabBusinessLogic.IsStarted);

		logic.RipManager.CreateRippingWrapper(new RTRippingItem { StreamUID = "example-stream" }).StartManual(false);
		foreach (var call in logic.Calls)
		{
			Console.WriteLine("host logic heard: " + call.Key + "(" + string.Join(", ", call.Value) + ")");
		}

		foreach (ITormeraComponent component in components)
		{
			component.shutDown();
		}
		Console.WriteLine("closed; host logic heard: " + logic.Calls[logic.Calls.Count - 1].Key);
	}
}
