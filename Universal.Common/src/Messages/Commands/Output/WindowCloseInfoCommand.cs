namespace Universal.Common.Messages.Commands.Output
{
    /// <summary>
    /// A video window closed, with its place for the sender to restore it when RememberWindow.
    /// </summary>
    public abstract class WindowCloseInfoCommand : OutputCommandBase
    {
        protected WindowCloseInfoCommand(MessageCommands commands) : base(commands)
        {
        }

        public int? CameraIndex { get; set; }
        public string CameraId { get; set; }
        public double CoordinateX { get; set; }
        public double CoordinateY { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public bool RememberWindow { get; set; }
        public string RegistratorIP { get; set; }
    }
}
