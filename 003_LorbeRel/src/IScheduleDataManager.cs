/*
 * Exposes the scheduled media, playlist and schedule data, an app-in-use flag, run-time text, and
 * an interactable state that can be unblocked.
 */
namespace LorbeRel
{
	public interface IScheduleDataManager
	{
		Model.MMMedia MediaData { get; }

		Model.MMPlaylist PlaylistData { get; }

		Model.MMPlaylistSchedule PlaylistScheduleData { get; }

		bool AppInUse { get; set; }

		string AppDataString { get; }

		string GetEventTotalRunTime();

		bool IsInteractable { get; }

		void RemoveInteractableBlocker();
	}
}
