namespace IntellectModels
{
    /// <summary>
    /// The host's type codes of the driver's devices: driver, recorder (a server), camera and the
    /// camera's licence child.
    /// </summary>
    public enum DevType
    {
        Driver = DevTypeCode.Driver,
        Camera = DevTypeCode.Camera,
        Registrator = DevTypeCode.Server,
        License = DevTypeCode.Virtual1
    }
}
