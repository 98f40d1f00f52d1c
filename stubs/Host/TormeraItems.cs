// Stand-in for the host application's TormeraItems contract: history entries, ripped file data,
// stations and the wishes business logic, with only the members that the plug-in calls.
using System.Threading.Tasks;

namespace TormeraItems
{
	public class HistoryTrack
	{
		public string StreamUID { get; set; }

		public string Artist { get; set; }

		public string Title { get; set; }

		public string FilePath { get; set; }

		public bool PlayOnly { get; set; }

		public long StartTime { get; set; }

		public string SongUID { get; set; }

		public int Length { get; set; }

		public bool IstrackFromContinuousRipping { get; set; }

		public string TrackOccurrenceUID { get; set; }

		public bool HasRealignment { get; set; }

		public bool IsSavable { get; set; }

		public virtual void UpdateAutoRipFileDataFromPPQ(RippedFileData f)
		{
		}

		public virtual void Dispose()
		{
		}
	}

	public class RippedFileData
	{
		public bool isHiddenItemForPPQ = true;

		public bool hasRealignment;
	}

	public interface IRadioDataModel
	{
	}

	public class ManualAddedStation
	{
	}

	public class WishesAndSearchBusinessLogicBase
	{
		public bool IsStarted { get; private set; }

		public virtual Task startUpAsync()
		{
			IsStarted = true;
			return Task.CompletedTask;
		}
	}

	/// <summary>Host stand-in: the wishes business logic of the automatic music tab.</summary>
	public class AutoMusicTabBusinessLogic : WishesAndSearchBusinessLogicBase
	{
	}
}

namespace GlobalPlayer
{
	public interface IVolumeControlListener
	{
	}
}

namespace PostProcessing
{
	public interface IPostProcessing
	{
	}
}

namespace JobLimit
{
	public interface IJobManagerWrapper
	{
	}
}
