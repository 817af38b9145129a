/*
 * Playback states of a rollback: not playing, starting, playing, stepping, paused.
 */
namespace Universal.Common.Base
{
    public enum RollbackState
    {
        NotPlay,
        StartPlay,
        Play,
        Step,
        Pause
    }
}
