/*
 * Drives Module1's native helpers directly on blocks from Module1.@new, which are zeroed, so any
 * field not written reads as 0. It covers archive serialization in both directions, the mirror
 * list walk, wide-string and element comparison, module-load exception text and serialization, the
 * uninitializer's handler order, the crash handler, the watchdog timer and file deletion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using ATL;
using CrtImplementationDetails;
using Xunit;

namespace RipperDll.Tests
{
	/// <summary>The rules in Module1's native helpers and the module plumbing, which the engine calls.</summary>
	public unsafe class NativeHelperTests
	{
		[Fact]
		public void SerializationRoundTripsAndRefusesShortReadsAndMissingArrays()
		{
			// A zeroed CArchive has m_nMode 0, so the first two calls store into its buffer;
			// setting the mode to 1 later makes the same archive load.
			var ar = (CArchive*)Module1.@new(28);
			var tracks = (byte*)Module1.@new(256);
			// Two 128-byte CCutTrack records fill the 256 bytes; since 7 is odd, i*7 mod 256
			// differs for every i, so a shifted or truncated copy would show up.
			for (int i = 0; i < 256; i++)
			{
				tracks[i] = (byte)(i * 7);
			}
			var events = (int*)Module1.@new(12);
			// Only the first and third event pointers are set, so the middle entry checks that a
			// zero entry round-trips as 0.
			events[0] = 0x11;
			events[2] = 0x33;
			Module1.SerializeCutTracks(ar, (CCutTrack*)tracks, 2);
			Module1.SerializeFingerprintEvents(ar, (BroadcastTrackBegin_Fingerprint_Event**)events, 3);

			ar->m_nMode = 1;
			var loadedTracks = (byte*)Module1.@new(256);
			var loadedEvents = (int*)Module1.@new(12);
			Module1.SerializeCutTracks(ar, (CCutTrack*)loadedTracks, 2);
			Module1.SerializeFingerprintEvents(ar, (BroadcastTrackBegin_Fingerprint_Event**)loadedEvents, 3);
			for (int i = 0; i < 256; i++)
			{
				Assert.Equal(tracks[i], loadedTracks[i]);
			}
			Assert.Equal(new[] { 0x11, 0, 0x33 }, new[] { loadedEvents[0], loadedEvents[1], loadedEvents[2] });

			// Both loads have consumed the stored data, so a further read of one track is expected
			// to fail with CArchiveException cause 3.
			Assert.Equal(3, Assert.Throws<CArchiveException>(() => Module1.SerializeCutTracks(ar, (CCutTrack*)loadedTracks, 1)).m_cause);
			// A null array is refused with ArgumentException even for a count of 1, in both
			// helpers.
			Assert.Throws<ArgumentException>(() => Module1.SerializeCutTracks(ar, null, 1));
			Assert.Throws<ArgumentException>(() => Module1.SerializeFingerprintEvents(ar, null, 1));
		}

		[Fact]
		public void MirrorWalkYieldsEachMirrorThenRestartsFromTheHead()
		{
			// A zeroed info has list head 0 and mirror count 0, so HasMirrors is false and
			// GetNextMirror yields nothing.
			var info = (CCutTrackDataInfo*)Module1.@new(64);
			var mirror = RecordingTests.Text("");
			Assert.False(Module1.HasMirrors(info));
			Assert.False(Module1.GetNextMirror(info, mirror));

			// Each CStringList node has its next link at 0 and its string at 8; first links to
			// second, and second's link stays 0 from zeroing, which ends the list.
			byte* first = (byte*)Module1.@new(12), second = (byte*)Module1.@new(12);
			*(int*)first = (int)second;
			Module1.SetCString((CStringW*)(first + 8), "http://a");
			Module1.SetCString((CStringW*)(second + 8), "http://b");
			*(int*)((byte*)info + 4) = (int)first;
			*(int*)((byte*)info + 12) = 2;
			Assert.True(Module1.HasMirrors(info));
			var walk = new List<string>();
			// Three calls over two mirrors: the third, past the last node, restarts from the head,
			// giving a, b, a.
			for (int i = 0; i < 3; i++)
			{
				Assert.True(Module1.GetNextMirror(info, mirror));
				walk.Add(new string(Module1.GetString(mirror)));
			}
			Assert.Equal(new[] { "http://a", "http://b", "http://a" }, walk);
		}

		/// <summary>
		/// Builds a std.wstring in both storage forms: below capacity 8 the characters sit inline
		/// at 0, otherwise offset 0 holds a pointer to a CString's text; size goes at 16 and
		/// capacity at 20.
		/// </summary>
		private static std.wstring* WideString(string text, int capacity)
		{
			var s = (std.wstring*)Module1.@new(24);
			if (capacity < 8)
			{
				for (int i = 0; i < text.Length; i++)
				{
					((char*)s)[i] = text[i];
				}
			}
			else
			{
				*(int*)s = (int)Module1.GetString(RecordingTests.Text(text));
			}
			*(int*)((byte*)s + 16) = text.Length;
			*(int*)((byte*)s + 20) = capacity;
			return s;
		}

		[Fact]
		public void StringsCompareByLengthAndCharacters()
		{
			// Capacity 7 picks the inline form and 15 the pointer form, so StringEquals is checked
			// on both.
			std.wstring* inline = WideString("abc", 7), large = WideString("a longer text", 15);
			fixed (char* abc = "abc", abd = "abd", ab = "ab", longer = "a longer text", longest = "a longer text!")
			{
				Assert.True(Module1.StringEquals(inline, abc));
				Assert.False(Module1.StringEquals(inline, abd));
				// ab differs only in length, so a matching prefix does not count as equal.
				Assert.False(Module1.StringEquals(inline, ab));
				Assert.True(Module1.StringEquals(large, longer));
				Assert.False(Module1.StringEquals(large, longest));
			}

			var element = (int*)Module1.@new(4);
			*element = (int)Module1.GetString(RecordingTests.Text("x"));
			// CompareElements returns 1 when the texts match and 0 when they differ, and rejects a
			// null CString with ArgumentException.
			Assert.Equal(1, Module1.CompareElements(RecordingTests.Text("x"), (char**)element));
			Assert.Equal(0, Module1.CompareElements(RecordingTests.Text("y"), (char**)element));
			Assert.Throws<ArgumentException>(() => Module1.CompareElements(null, (char**)element));
		}

		[Fact]
		public void ModuleLoadExceptionsPrintAndSerializeTheirNestedException()
		{
			// With null exceptions, ToString still writes empty start and end blocks for both the
			// primary and the nested exception, with lines separated by \n.
			string text = new ModuleLoadExceptionHandlerException("load failed", null, null).ToString();
			Assert.Contains("load failed\n--- Start of primary exception ---\n\n--- End of primary exception ---", text);
			Assert.Contains("--- Start of nested exception ---\n\n--- End of nested exception ---", text);

			// Binary serialization keeps the nested exception, including its type, alongside the
			// inner exception.
			var formatter = new BinaryFormatter();
			var stream = new MemoryStream();
			formatter.Serialize(stream, new ModuleLoadExceptionHandlerException("load failed", new Exception("primary"), new InvalidOperationException("nested")));
			stream.Position = 0;
			var copy = (ModuleLoadExceptionHandlerException)formatter.Deserialize(stream);
			Assert.Equal(("primary", "nested"), (copy.InnerException.Message, copy.NestedException.Message));
			Assert.IsType<InvalidOperationException>(copy.NestedException);
		}

		[Fact]
		public void UninitializerRunsHandlersInReverseOrder()
		{
			var order = new List<int>();
			ModuleUninitializer uninitializer = ModuleUninitializer._ModuleUninitializer;
			uninitializer.AddHandler((s, e) => order.Add(1));
			uninitializer.AddHandler((s, e) => order.Add(2));
			// SingletonDomainUnload is non-public, so reflection calls it; the handler added last
			// runs first.
			typeof(ModuleUninitializer).GetMethod("SingletonDomainUnload", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(uninitializer, new object[] { null, EventArgs.Empty });
			Assert.Equal(new[] { 2, 1 }, order);
		}

		[Fact]
		public void CrashHandlerReportsNothingWhileTheRegistryFlagsAreAbsent()
		{
			// The report count is read first because it is shared static state; with the flags
			// absent the handler returns 0 and leaves the count unchanged.
			int reports = Module1.s_crashReports;
			Assert.Equal(0, Module1.RipperCrashHandler(0xC0000005u, null));
			Assert.Equal(reports, Module1.s_crashReports);
		}

		[Fact]
		public void WatchdogTimerRunsOnceAndFilesAreDeleted()
		{
			var ripper = (CRipperBase*)Module1.@new(544);
			// Starting twice still leaves one timer, and the single key of s_timers equals the id
			// stored in watchdogTimer.
			Module1.StartWatchdogTimer(ripper);
			Module1.StartWatchdogTimer(ripper);
			Assert.Equal(((uint)ripper->watchdogTimer, 1), (Module1.s_timers.Keys.Single(), Module1.s_timers.Count));
			// Stopping removes the timer and clears watchdogTimer to 0.
			Module1.StopWatchdogTimer(ripper);
			Assert.Equal((0, 0), (ripper->watchdogTimer, Module1.s_timers.Count));

			// GetTempFileName creates the file, so its absence afterwards shows that
			// DeleteFileWithRetry deleted it.
			string file = Path.GetTempFileName();
			Module1.DeleteFileWithRetry(ripper, RecordingTests.Text(file));
			Assert.False(File.Exists(file));
		}
	}
}
