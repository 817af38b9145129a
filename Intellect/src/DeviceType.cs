using IntellectModels;

namespace Intellect
{
    /// <summary>
    /// Device type codes that ControlDevice receives. A recorder's directives come under License:
    /// they are carried out while the recorder's cameras hold their licence.
    /// </summary>
    public static class DeviceType
    {
        public const int Driver = (int)DevType.Driver;
        public const int Camera = (int)DevType.Camera;
        public const int License = (int)DevType.Registrator;
    }
}
