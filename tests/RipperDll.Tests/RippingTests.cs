/*
 * Loads the AutoRip component for each test and shuts it down in Dispose, as RecordingTests does.
 * The tests start a stream through a ripping wrapper in each mode and check the rip mode, the
 * server info and the host reports. They also turn AutoRipFileProperties into a history item and
 * check that it is freed, and convert a managed track-end event to its native layout through a
 * subclass that exposes the protected conversion.
 */
using System;
using System.Text;
using AutoRip;
using ManagedInterfaces;
using TormeraItems;
using Xunit;

namespace RipperDll.Tests
{
	/// <summary>Recording a stream, a ripped track's history entry and the track-end conversion.</summary>
	public unsafe class RippingTests : IDisposable
	{
		private readonly RecordingRadioBussinessLogic logic;
		private readonly AutoRipTormeraComponent component;

		public RippingTests()
		{
			logic = ComponentTests.LoadAutoRip(out component).RadioBussinessLogic;
		}

		public void Dispose()
		{
			component.shutDown();
		}

		[Fact]
		public void RecordingAStreamStartsARipperThatReportsToTheHost()
		{
			IRippingWrapper wrapper = logic.RipManager.CreateRippingWrapper(new RTRippingItem { StreamUID = "stream-1" });
			Assert.Equal("stream-1", wrapper.StreamUID);
			// Each start sets the rip mode to the reason in the high 16 bits and a low part.
			// Manual with true gives 4<<16|32 = 262176, manual with false 4<<16|64, automatic
			// 2<<16|64, and play-only 4<<16|128, which reports play state instead of record state.
			var starts = new (Action Start, uint Mode, string Report, object[] Args)[]
			{
				(() => wrapper.StartManual(true), 4u << 16 | 32, "ReportRecordState", new object[] { "stream-1", eRecordRipType.eRecordRipType_Manual, true }),
				(() => wrapper.StartManual(false), 4u << 16 | 64, "ReportRecordState", new object[] { "stream-1", eRecordRipType.eRecordRipType_Manual, true }),
				(wrapper.StartAutomatic, 2u << 16 | 64, "ReportRecordState", new object[] { "stream-1", eRecordRipType.eRecordRipType_WishHunt, true }),
				(wrapper.StartPlayOnly, 4u << 16 | 128, "ReportPlayState", new object[] { "stream-1", true }),
			};
			foreach (var start in starts)
			{
				// Calls are cleared before each start so that Calls[0] is the OnRipperStarted
				// report of that start.
				logic.Calls.Clear();
				start.Start();
				var ripper = (CRipperBase*)RecordingTests.Native(wrapper, "m_pRipper");
				Assert.Equal(start.Mode, (uint)Module1.GetRipperMode(ripper));
				Assert.Equal("stream-1", new string(Module1.GetString(&Module1.GetServerInfo(ripper)->uid)));
				Assert.Equal("OnRipperStarted", logic.Calls[0].Key);
				Assert.Equal(start.Args, logic.Last(start.Report));
			}

			// ResetRequestNumber zeroes requestNumber at offset 288 of the wrapper's ripper.
			wrapper.ResetRequestNumber();
			Assert.Equal(0, ((CRipperBase*)RecordingTests.Native(wrapper, "m_pRipper"))->requestNumber);
			// The m_pInfo block is read before Dispose so the test can check that Dispose freed
			// it.
			void* info = RecordingTests.Native(wrapper, "m_pInfo");
			((IDisposable)wrapper).Dispose();
			Assert.False(Module1.IsLiveBlock(info));
		}

		/// <summary>
		/// Here std.@string is only a pointer, so the text is UTF-8 encoded with a terminating
		/// zero, copied into a heap block, and that block's address is stored in the 4-byte field.
		/// </summary>
		private static void SetNarrow(std.@string* s, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text + "\0");
			byte* buffer = (byte*)Module1.@new((uint)bytes.Length);
			for (int i = 0; i < bytes.Length; i++)
			{
				buffer[i] = bytes[i];
			}
			*(int*)s = (int)buffer;
		}

		[Fact]
		public void FinishedTrackBecomesAHistoryEntry()
		{
			var properties = (AutoRipFileProperties*)Module1.@new(208);
			string[] texts = { "stream-2", "Artist", "Title", "/music/t.mp3", "song-2", "occurrence-2" };
			for (int i = 0; i < texts.Length; i++)
			{
				// The six string fields are consecutive 4-byte slots from 0 to 20, so &streamUID +
				// i reaches each of them in order.
				SetNarrow(&properties->streamUID + i, texts[i]);
			}
			// The artist buffer's address is kept to check later that it is freed with the item.
			void* artist = (void*)*(int*)&properties->artist;
			properties->streamStartTime = 1234;
			properties->length = 180;
			properties->ripMode = 4u << 16 | 32;

			// s_onTrackDone takes the properties as an IntPtr and is expected to add one history
			// item. With mode 4<<16|32 that item is not play-only, comes from continuous ripping,
			// and starts with HasRealignment true.
			Module1.s_onTrackDone(new IntPtr(properties));
			var item = (HistoryItemWithAutoRipFileProperties)logic.Last("AddToHistory")[0];
			Assert.Equal(texts, new[] { item.StreamUID, item.Artist, item.Title, item.FilePath, item.SongUID, item.TrackOccurrenceUID });
			Assert.Equal((1234L, 180, false, true, true), (item.StartTime, item.Length, item.PlayOnly, item.IstrackFromContinuousRipping, item.HasRealignment));

			var data = new RippedFileData { hasRealignment = false };
			// An update with hasRealignment false clears the flag on both the item and the native
			// properties, marks the item savable, and leaves it not hidden.
			item.UpdateAutoRipFileDataFromPPQ(data);
			Assert.Equal((false, true, false, false), (data.isHiddenItemForPPQ, item.IsSavable, item.HasRealignment, properties->hasRealignment));

			// Dispose frees the properties and the string buffers they point to, and a second
			// Dispose does not throw.
			item.Dispose();
			Assert.False(Module1.IsLiveBlock(properties));
			Assert.False(Module1.IsLiveBlock(artist));
			item.Dispose();
			// Freed blocks are reused by size, so this 208-byte block can be the one that
			// properties held; the update after Dispose must leave its zeroed hasRealignment
			// false.
			var reused = (AutoRipFileProperties*)Module1.@new(208);
			item.UpdateAutoRipFileDataFromPPQ(new RippedFileData { hasRealignment = true });
			Assert.False(reused->hasRealignment);
		}

		/// <summary>Reaches the wrapper's protected conversion; never constructed.</summary>
		private class TrackEndConversion : RippingWrapper
		{
			private TrackEndConversion()
				: base(null, null, null, null)
			{
			}

			internal static void Convert(ManagedTrackEndBase_Event e, BroadcastTrackEndEvent* @out) => ManagedEndEvent_to_UnmanagedEndEvent(e, @out);
		}

		[Fact]
		public void TrackEndStatusMapsFineAndThrowAwayInAnyCase()
		{
			var native = (BroadcastTrackEndEvent*)Module1.@new(16);
			// Status matching ignores case: fINE gives 0, THROWAWAY gives 1, and the unknown
			// Unsure also gives 1.
			foreach (var (status, expected) in new[] { ("fINE", 0), ("THROWAWAY", 1), ("Unsure", 1) })
			{
				var e = new ManagedTrackEndBase_Event { streamUID = "stream-3", songUID = "song-3", silenceDetection = true, fingerprintCutting = true, status = status };
				TrackEndConversion.Convert(e, native);
				Assert.Equal(expected, native->recognitionResult);
			}
			// The native event begins with its base part, so the cast reads the two uid CStrings
			// at 0 and 4.
			var baseEvent = (BroadcastTrackEvent_Base*)native;
			Assert.Equal(("stream-3", "song-3"), (new string(Module1.GetString(&baseEvent->streamUID)), new string(Module1.GetString(&baseEvent->songUID))));
			Assert.True(native->isHiddenDueSilenceDetection && native->fingerprintCuttingenabled);
		}
	}
}
