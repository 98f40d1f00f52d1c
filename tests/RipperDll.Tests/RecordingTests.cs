/*
 * Each test gets a fresh host and AutoRip component from the constructor and shuts the component
 * down in Dispose. The constructor reads the RadioBussinessLogic's native page and
 * ripping-thread-context pointers out of private fields. Host calls are recorded by
 * RecordingRadioBussinessLogic and queried with Last for a method's latest arguments, while native
 * effects are read back from CRipPage and context fields.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using ATL;
using AutoRip;
using ManagedInterfaces;
using TormeraItems;
using Xunit;

namespace RipperDll.Tests
{
	/// <summary>Recording and its controls, through the RadioBussinessLogic and the ripping thread context that the joined program creates.</summary>
	public unsafe class RecordingTests : IDisposable
	{
		private readonly HostTormeraInterfaces host;
		private readonly RecordingRadioBussinessLogic logic;
		private readonly RadioBussinessLogic radio;
		private readonly CRipPage* page;
		private readonly CRippingThreadContextImpl* context;
		private readonly AutoRipTormeraComponent component;

		public RecordingTests()
		{
			host = ComponentTests.LoadAutoRip(out component);
			logic = host.RadioBussinessLogic;
			radio = (RadioBussinessLogic)logic.ManagedRadioBussinessLogic;
			// m_pRipperDlg and pRipContext hold native addresses rather than objects, which is why
			// Native reads them.
			page = (CRipPage*)Native(radio, "m_pRipperDlg");
			context = (CRippingThreadContextImpl*)Native(radio, "pRipContext");
		}

		public void Dispose()
		{
			component.shutDown();
		}

		/// <summary>
		/// Emits a one-off method that loads the field from the object and returns it as IntPtr;
		/// the last DynamicMethod argument skips visibility checks so a private field can be read.
		/// </summary>
		internal static void* Native(object owner, string field)
		{
			// Mono's FieldInfo.GetValue crashes on pointer fields, so the field is read through IL.
			FieldInfo info = owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
			var read = new DynamicMethod(field, typeof(IntPtr), new[] { typeof(object) }, typeof(RecordingTests).Module, true);
			ILGenerator il = read.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, info);
			il.Emit(OpCodes.Ret);
			return (void*)(IntPtr)read.Invoke(null, new[] { owner });
		}

		internal static CStringW* Text(string text)
		{
			// A CStringW is a single 4-byte pointer, so 4 bytes hold it before SetCString fills
			// it.
			var s = (CStringW*)Module1.@new(4);
			Module1.SetCString(s, text);
			return s;
		}

		[Fact]
		public void StopsReachTheHostAndThePage()
		{
			// StopAllRipping both reaches the host and sets the page's automaticRippingStopped to
			// 1.
			radio.StopAllRipping();
			Assert.NotNull(logic.Last("StopAllRipping"));
			Assert.Equal(1, page->automaticRippingStopped);

			// StopCurrentJob is expected to reach the host as both a StopAutomatic and a
			// StopManual call.
			radio.StopCurrentJob();
			Assert.NotNull(logic.Last("StopAutomatic"));
			Assert.NotNull(logic.Last("StopManual"));

			radio.StopStreamWishHunting("stream-7");
			Assert.Equal(new object[] { "stream-7" }, logic.Last("StopStreamWishHunting"));
		}

		[Fact]
		public void LicenceChangeStopsAllUnlessAutomaticRecordingIsAllowed()
		{
			// Without the automatic-recording feature, a licence change stops all ripping and
			// updates the limits; with it allowed, only the limits are updated.
			radio.OnLicenseChanged();
			Assert.NotNull(logic.Last("StopAllRipping"));
			Assert.NotNull(logic.Last("UpdateRippingLimits"));

			// The calls are cleared so the later Null check cannot see the first StopAllRipping.
			logic.Calls.Clear();
			host.FeaturesValidator.Allow(EnumTormeraFeatures.ENUM_FEATURE_AUTOMATIC_RECORDING);
			radio.OnLicenseChanged();
			Assert.Null(logic.Last("StopAllRipping"));
			Assert.NotNull(logic.Last("UpdateRippingLimits"));
		}

		[Fact]
		public void PauseAndResumeReachThePage()
		{
			// The page's paused flag at 40 follows the value passed to OnPlayPause.
			radio.OnPlayPause(true);
			Assert.True(page->paused);
			radio.OnPlayPause(false);
			Assert.False(page->paused);
		}

		[Fact]
		public void Mp3BufferIsPostedToThePageWindowOrFreed()
		{
			var buffer = (MP3_BUFFER*)Module1.@new(40);
			// s_postedMessages is a shared static queue, so it is emptied before this post is
			// checked.
			Module1.s_postedMessages.Clear();
			// With a page window present, the buffer is posted to it as WM_PLAY_MP3 with the
			// buffer address in wParam.
			Module1.ForwardMp3Buffer(context, buffer);
			tagMSG msg = Module1.s_postedMessages.Dequeue();
			Assert.Equal(page->m_hWnd, msg.hwnd);
			Assert.Equal(Module1.WM_PLAY_MP3, msg.message);
			Assert.Equal((uint)buffer, msg.wParam);

			// With the window handle 0, nothing is posted, and both the buffer and its data block
			// are deleted instead.
			page->m_hWnd = 0;
			buffer->data = (int)Module1.@new(16);
			void* data = (void*)buffer->data;
			Module1.ForwardMp3Buffer(context, buffer);
			Assert.Empty(Module1.s_postedMessages);
			Assert.False(Module1.IsLiveBlock(buffer));
			Assert.False(Module1.IsLiveBlock(data));
		}

		[Fact]
		public void CriticalOperationFlagFollowsInitAndEnd()
		{
			// InitCO sets, and EndCO clears, the state that both IsCOInit and
			// IsCriticalOperationActive report.
			radio.InitCO();
			Assert.True(radio.IsCOInit());
			Assert.True(radio.IsCriticalOperationActive());
			radio.EndCO();
			Assert.False(radio.IsCOInit());
			Assert.False(radio.IsCriticalOperationActive());
		}

		[Fact]
		public void ManualStationReachesTheHost()
		{
			var station = new ManualAddedStation();
			radio.AddManualStationLocaly(station);
			Assert.Same(station, logic.Last("AddManualFavoriteStation")[0]);
		}

		[Fact]
		public void CutStatisticsUploadStarts()
		{
			// The upload counter is shared static state, so the test checks for one more than its
			// value beforehand.
			int uploads = Module1.s_cutStatisticsUploads;
			radio.UploadCutStatistics();
			Assert.Equal(uploads + 1, Module1.s_cutStatisticsUploads);
		}

		[Fact]
		public void EngineEventsReachTheHostThroughTheContext()
		{
			// Stream type goes at 0 and bitrate at 16; the seven CStrings sit at 8 and at 24
			// through 44, matching the offsets array.
			var stream = (AudioCutterCore.ACStreamParams*)Module1.@new(48);
			*(int*)stream = 1;
			*(int*)((byte*)stream + 16) = 128;
			string[] names = { "station", "id", "name", "category", "cover", "1999", "source" };
			int[] offsets = { 8, 24, 28, 32, 36, 40, 44 };
			for (int i = 0; i < names.Length; i++)
			{
				Module1.SetCString((CStringW*)((byte*)stream + offsets[i]), names[i]);
			}
			// The CStrings and the start and end times land in ContinuousTrackEndInfo field by
			// field, with streamuid and filePath taken from the extra arguments.
			Module1.ForwardContinuousRippingEnd(context, stream, Text("s1"), Text("/music/a.mp3"), 10, 20);
			var info = (ContinuousTrackEndInfo)logic.Last("OnContinousRippingEnd")[0];
			Assert.Equal(new[] { "station", "id", "name", "category", "cover", "1999", "source", "s1", "/music/a.mp3" },
				new[] { info.stationName, info.tormeraID, info.name, info.category, info.cover, info.year, info.source, info.streamuid, info.filePath });
			Assert.Equal((1, 128, 10L, 20L), ((int)info.streamType, info.bitrate, info.startTime, info.endTime));

			var pos = (BroadcastTrackPosition*)Module1.@new(48);
			Module1.SetCString((CStringW*)pos, "seq");
			// The four 64-bit values at 8 to 32 map in order to sequenceOffset, bytecount,
			// bytecountLocal and time, and the ints at 40 and 44 map to pollutedPart and
			// pollutedPartMs.
			long* values = (long*)((byte*)pos + 8);
			values[0] = 1; values[1] = 2; values[2] = 3; values[3] = 4;
			*(int*)((byte*)pos + 40) = 5;
			*(int*)((byte*)pos + 44) = 6;
			Module1.ForwardTagChanged(context, Text("s1"), Text("Artist - Title"), pos, 9);
			object[] tag = logic.Last("ReportBroadcastTagChanged");
			var position = (Broadcast_TrackPosition)tag[2];
			Assert.Equal(("s1", "Artist - Title", 9), ((string)tag[0], (string)tag[1], (int)tag[3]));
			Assert.Equal(("seq", 1L, 2L, 3L, 4L, 5, 6), (position.characteristicSequence, position.sequenceOffset, position.bytecount, position.bytecountLocal, position.time, position.pollutedPart, position.pollutedPartMs));

			// 4000000000 is above int.MaxValue but fits the uint argument, and the host receives
			// it as the long 4000000000 with no sign wrap.
			Module1.ForwardDownloadedBytes(context, Text("s1"), 4000000000u);
			Assert.Equal(new object[] { "s1", 4000000000L }, logic.Last("UpdateDownloadedBytes"));

			// The record type comes from the high 16 bits of the rip mode: 1 is continuous, 2 is
			// wish hunt, 4 and 8 are manual, and 3, which is not a single flag, gives the default
			// value. The low part 64 has no effect; for example, 2<<16|64 is 131136 and reports
			// wish hunt.
			var expected = new[] { eRecordRipType.eRecordRipType_Continuous, eRecordRipType.eRecordRipType_WishHunt, eRecordRipType.eRecordRipType_Manual, eRecordRipType.eRecordRipType_Manual, default };
			uint[] highModes = { 1, 2, 4, 8, 3 };
			for (int i = 0; i < highModes.Length; i++)
			{
				Module1.ForwardRecordState(context, Text("s1"), highModes[i] << 16 | 64, true);
				Assert.Equal(new object[] { "s1", expected[i], true }, logic.Last("ReportRecordState"));
			}

			// Clearing the business-logic root at context offset 8 cuts the link to the host. The
			// started, stopped and MP3 forwards then record nothing, even with a null buffer,
			// while ForwardFailedServer throws NullReferenceException.
			Module1.SetBusinessLogic((BusinessLogicRoot*)((byte*)context + 8), null);
			logic.Calls.Clear();
			Module1.ForwardRipperStarted(context, Text("s1"));
			Module1.ForwardRipperStopped(context, Text("s1"), 0);
			Module1.ForwardMp3Buffer(context, null);
			Assert.Empty(logic.Calls);
			Assert.Throws<NullReferenceException>(() => Module1.ForwardFailedServer(context, Text("s1")));
		}

		[Fact]
		public void RecordingLimitsComeFromTheStaticConfiguration()
		{
			StaticRippingContextConfig* config = Module1.get_StaticRippingContextConfig();
			*config = new StaticRippingContextConfig { stopIfTrackIsTooLong = true, stopIfTrackIsLongerThan = 3000000000u, stopIfStationIsFarEast = true };
			var limits = new RippingContextConfig();
			Assert.True(limits.StopIfTrackIsTooLong);
			Assert.True(limits.StopIfStationIsFarEast);
			// 3000000000 is above int.MaxValue, so it comes back as its unchecked int value,
			// -1294967296.
			Assert.Equal(unchecked((int)3000000000u), limits.StopIfTrackIsLongerThan);

			// Values changed after construction are seen by the context getters, so the getters
			// read the shared configuration when they are called.
			config->stopIfTrackIsLongerThan = 600;
			config->stopIfStationIsFarEast = false;
			Assert.True(Module1.GetStopIfTrackIsTooLong(context));
			Assert.Equal(600, Module1.GetStopIfTrackIsLongerThan(context));
			Assert.False(Module1.GetStopIfStationIsFarEast(context));
		}
	}
}
