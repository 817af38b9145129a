/*
 * Operations an archive player exposes; ServerUnit calls RestartPlay when its server reconnects.
 */
namespace GalvoRia.Archive.ReaderClient.Interfaces
{
	public interface IArchiveControl
	{
		bool Synchro();
		bool CheckSynchro();
		void SetArbiterEvent();
		void RestartPlay(int IP);
		void RestartArchChannels(int IP);
		void CloseArchStream(int IP, int cameraIndex);
		double GetSpeed();
	}
}
