/*
 * Controls playback of several archive readers together: start at a time, restart, pause, play,
 * change speed, and look up a reader channel by IP.
 */
using System;
using System.Windows.Forms;
using GalvoRia.Archive.ReaderClient;

namespace Universal.Common
{
    public interface IVnRender
    {    
        void StartPlayMultyReaders(DateTime dtStart, bool sequal);
        void MultyReaderRestartPlay(int ip);
        void MultyReadersPause();
        void MultyReadersPlay();
        void MultyReadersSetSpeed();
        void MultyReadersSlowly();
        void MultyReadersFaster();
        ReaderChannel GetReaderChannel(string ip);
    }
}
