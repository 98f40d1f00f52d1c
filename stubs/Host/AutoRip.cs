// Stand-in for the host application's managed radio contract (namespace AutoRip): the radio
// business logic, the ripping interfaces and the event data the plug-in hands over, with only the
// members that the plug-in calls, plus a radio business logic that records every call it receives.
using System;
using System.Collections.Generic;
using System.Linq;
using TormeraItems;

namespace AutoRip
{
	public interface IManagedRadioBussinessLogic
	{
		void PlayMp3Buffer(IntPtr mp3Buffer);

		void OnTormeraIsClosing();
	}

	public interface IRTStreamItem
	{
		string StreamUID { get; }
	}

	public interface IRTRippingItem
	{
		IRTStreamItem StreamItem { get; }
	}

	/// <summary>Host stand-in: a radio stream to record, which is its own stream item.</summary>
	public class RTRippingItem : IRTRippingItem, IRTStreamItem
	{
		public string StreamUID { get; set; }

		public IRTStreamItem StreamItem => this;
	}

	public interface IRippingWrapper
	{
		void StartManual(bool countinous);

		void StartAutomatic();

		void StartPlayOnly();

		string StreamUID { get; }

		void ResetRequestNumber();
	}

	public interface IRipManagerWrapper
	{
		IRippingWrapper CreateRippingWrapper(IRTRippingItem itm);
	}

	public enum eRecordRipType
	{
		eRecordRipType_Continuous = 1,
		eRecordRipType_WishHunt = 2,
		eRecordRipType_Manual = 3
	}

	public class ManagedTrackEndBase_Event
	{
		public string streamUID;

		public string songUID;

		public bool silenceDetection;

		public bool fingerprintCutting;

		public string status;
	}

	public class ContinuousTrackEndInfo
	{
		public enum StreamType
		{
		}

		public string tormeraID;
		public int bitrate;
		public string category;
		public string cover;
		public long endTime;
		public long startTime;
		public string filePath;
		public string name;
		public string source;
		public string stationName;
		public StreamType streamType;
		public string streamuid;
		public string year;
	}

	public class TrackName
	{
		public bool isStarting;
		public string artist;
		public string title;
		public string songId;
		public bool isContinous;
	}

	public class Broadcast_TrackPosition
	{
		public string characteristicSequence;
		public long sequenceOffset;
		public long bytecount;
		public long bytecountLocal;
		public long time;
		public int pollutedPart;
		public int pollutedPartMs;
	}

	public interface IRadioBussinessLogic
	{
		IManagedRadioBussinessLogic ManagedRadioBussinessLogic { get; set; }

		IRipManagerWrapper RipManager { get; set; }

		bool CriticalOperationState { get; set; }

		bool IsCriticalOperationActive();

		void StopAllRipping();

		void StopAutomatic();

		void StopManual();

		void UpdateRippingLimits();

		void StopStreamWishHunting(string streamUID);

		void AddManualFavoriteStation(ManualAddedStation station);

		void AddToHistory(HistoryTrack track);

		void OnRipperStopped(string streamUID, int stopCode);

		void OnRipperStarted(string streamUID);

		void AddFailedServer(string streamUID);

		void OnContinousRippingEnd(ContinuousTrackEndInfo info);

		void UpdateRipModeChanged(string streamUID, bool isRecording, bool isContinous, bool isPlaying);

		void UpdateTrackName(string streamUID, TrackName track);

		void UpdateServerStatus(string streamUID, int status);

		void UpdateJustStartedState(string streamUID, bool justStarted);

		void UpdateDownloadedBytes(string streamUID, long bytes);

		void ReportRecordState(string streamUID, eRecordRipType ripType, bool start);

		void ReportPlayState(string streamUID, bool start);

		void ReportBroadcastStreamConnectionSucceeded(string streamUID, string mirrorUrl, string icyHeader, long timeStamp, int requestNumber, bool isWishHunting);

		void ReportBroadcastStreamConnectionEnded(string streamUID, string reason, string mirrorUrl, int requestNumber);

		void ReportBroadcastStreamConnectionFailed(string streamUID, string mirrorUrl, string httpStatus, int requestNumber);

		void ReportBroadcastTagChanged(string streamUID, string tag, Broadcast_TrackPosition position, int requestNumber);

		void ReportBroadcastTrackCutBegin(string streamUID, string songUID, Broadcast_TrackPosition position, string quality, int silenceQualityThresholdLevel, int requestNumber);

		void ReportBroadcastTrackCutEnd(string streamUID, string songUID, Broadcast_TrackPosition position, string quality, int silenceQualityThresholdLevel, int requestNumber);

		void ReportCutEndFailed(string streamUID, string songUID, string medialoadItemId, string medialoadItemWishlistUid);
	}

	/// <summary>Host stand-in: records every call it receives, with its arguments, in order.</summary>
	public class RecordingRadioBussinessLogic : IRadioBussinessLogic
	{
		public List<KeyValuePair<string, object[]>> Calls { get; } = new List<KeyValuePair<string, object[]>>();

		public IManagedRadioBussinessLogic ManagedRadioBussinessLogic { get; set; }

		public IRipManagerWrapper RipManager { get; set; }

		public bool CriticalOperationState { get; set; }

		/// <summary>The arguments of the last call of that name, or null when there was none.</summary>
		public object[] Last(string name) => Calls.LastOrDefault(c => c.Key == name).Value;

		private void Record(string name, params object[] args) => Calls.Add(new KeyValuePair<string, object[]>(name, args));

		public bool IsCriticalOperationActive()
		{
			Record(nameof(IsCriticalOperationActive));
			return CriticalOperationState;
		}

		public void StopAllRipping() => Record(nameof(StopAllRipping));
		public void StopAutomatic() => Record(nameof(StopAutomatic));
		public void StopManual() => Record(nameof(StopManual));
		public void UpdateRippingLimits() => Record(nameof(UpdateRippingLimits));
		public void StopStreamWishHunting(string streamUID) => Record(nameof(StopStreamWishHunting), streamUID);
		public void AddManualFavoriteStation(ManualAddedStation station) => Record(nameof(AddManualFavoriteStation), station);
		public void AddToHistory(HistoryTrack track) => Record(nameof(AddToHistory), track);
		public void OnRipperStopped(string streamUID, int stopCode) => Record(nameof(OnRipperStopped), streamUID, stopCode);
		public void OnRipperStarted(string streamUID) => Record(nameof(OnRipperStarted), streamUID);
		public void AddFailedServer(string streamUID) => Record(nameof(AddFailedServer), streamUID);
		public void OnContinousRippingEnd(ContinuousTrackEndInfo info) => Record(nameof(OnContinousRippingEnd), info);
		public void UpdateRipModeChanged(string streamUID, bool isRecording, bool isContinous, bool isPlaying) => Record(nameof(UpdateRipModeChanged), streamUID, isRecording, isContinous, isPlaying);
		public void UpdateTrackName(string streamUID, TrackName track) => Record(nameof(UpdateTrackName), streamUID, track);
		public void UpdateServerStatus(string streamUID, int status) => Record(nameof(UpdateServerStatus), streamUID, status);
		public void UpdateJustStartedState(string streamUID, bool justStarted) => Record(nameof(UpdateJustStartedState), streamUID, justStarted);
		public void UpdateDownloadedBytes(string streamUID, long bytes) => Record(nameof(UpdateDownloadedBytes), streamUID, bytes);
		public void ReportRecordState(string streamUID, eRecordRipType ripType, bool start) => Record(nameof(ReportRecordState), streamUID, ripType, start);
		public void ReportPlayState(string streamUID, bool start) => Record(nameof(ReportPlayState), streamUID, start);
		public void ReportBroadcastStreamConnectionSucceeded(string streamUID, string mirrorUrl, string icyHeader, long timeStamp, int requestNumber, bool isWishHunting) => Record(nameof(ReportBroadcastStreamConnectionSucceeded), streamUID, mirrorUrl, icyHeader, timeStamp, requestNumber, isWishHunting);
		public void ReportBroadcastStreamConnectionEnded(string streamUID, string reason, string mirrorUrl, int requestNumber) => Record(nameof(ReportBroadcastStreamConnectionEnded), streamUID, reason, mirrorUrl, requestNumber);
		public void ReportBroadcastStreamConnectionFailed(string streamUID, string mirrorUrl, string httpStatus, int requestNumber) => Record(nameof(ReportBroadcastStreamConnectionFailed), streamUID, mirrorUrl, httpStatus, requestNumber);
		public void ReportBroadcastTagChanged(string streamUID, string tag, Broadcast_TrackPosition position, int requestNumber) => Record(nameof(ReportBroadcastTagChanged), streamUID, tag, position, requestNumber);
		public void ReportBroadcastTrackCutBegin(string streamUID, string songUID, Broadcast_TrackPosition position, string quality, int silenceQualityThresholdLevel, int requestNumber) => Record(nameof(ReportBroadcastTrackCutBegin), streamUID, songUID, position, quality, silenceQualityThresholdLevel, requestNumber);
		public void ReportBroadcastTrackCutEnd(string streamUID, string songUID, Broadcast_TrackPosition position, string quality, int silenceQualityThresholdLevel, int requestNumber) => Record(nameof(ReportBroadcastTrackCutEnd), streamUID, songUID, position, quality, silenceQualityThresholdLevel, requestNumber);
		public void ReportCutEndFailed(string streamUID, string songUID, string medialoadItemId, string medialoadItemWishlistUid) => Record(nameof(ReportCutEndFailed), streamUID, songUID, medialoadItemId, medialoadItemWishlistUid);
	}
}
