namespace IntellectModels
{
    /// <summary>
    /// Unknown is the default value but GetInternalType never returns it.
    /// </summary>
    public enum InternalDevType
    {
        Unknown,
        Driver,
        Registrator,
        RecognizeServer,
        Camera,
        AnalyticLicense
    }
}
