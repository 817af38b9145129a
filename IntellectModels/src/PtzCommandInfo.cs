/*
 * Payload classes for PTZ messages: each except ShowAllCommandInfo names a camera by Sdn and adds
 * a command and speed, a preset number, or a speed.
 */
namespace IntellectModels
{
    public class PtzCommandInfo
    {
        public PtzCommand Cmd { get; set; }
        public int Sdn { get; set; }
        public int Speed { get; set; }
    }

    public class ShowAllCommandInfo
    {
        public bool Visible { set; get; }
    }

    public class PtzPresetCommandInfo
    {
        public int Preset{ get; set; }
        public int Sdn { get; set; }
    }

    public class PtzOpenSessionCommand
    {
        public int Sdn { get; set; }
        public int Speed { get; set; }
    }

    public class PtzCloseSessionCommand
    {
        public int Sdn { get; set; }
    }
}
