using Universal.BaseTypes.Enums;

namespace Universal.Common
{
    public interface IPtzCamera
    {
        /// <summary>
        /// speed applies to the PTZ command.
        /// </summary>
        void ExecutePtzCommand(PtzCommand command, int speed);

        void GoToPtzPreset(int presetNum);

        void ClosePtzSession();
    }
}
