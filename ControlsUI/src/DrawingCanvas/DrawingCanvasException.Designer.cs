namespace ControlsUI.DrawingCanvas {
    /// <summary>
    /// Class encapsulating DrawingCanvas exceptions.
    /// </summary>
    [global::System.Serializable()]
    public class DrawingCanvasException : System.Exception
    {
        /// <summary>
        /// Initialize a new instance of the DrawingCanvasException class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public DrawingCanvasException(string message) : base(message) { }
        /// <summary>
        /// Initialize a new instance of the DrawingCanvasException class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference (Nothing in Visual Basic), the current exception is raised in a catch block that handles the inner exception.</param>
        public DrawingCanvasException(string message, System.Exception innerException): base(message, innerException) { }
    }
}
