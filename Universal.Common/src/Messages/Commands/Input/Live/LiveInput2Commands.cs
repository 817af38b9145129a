namespace Universal.Common.Messages.Commands.Input.Live
{
    /// <summary>
    /// Live video commands by number.
    /// </summary>
    public static class LiveInput2Commands
    {
        public const int COMMAND_LIVE_RESTART = (int)MessageCommands.RestartVideo;
        public const int COMMAND_LIVE_CLOSE_DISPLAY = (int)MessageCommands.CloseViewVideoWindow;
    }
}
