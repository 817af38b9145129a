namespace Universal.Common.Polyscreen
{
    /// <summary>
    /// The polyscreen settings the Intellect driver writes to PolyscreenSettings.xml, under the
    /// name the client reads them by.
    /// </summary>
    public class PolyscreenSettings : IntellectModels.ConfigModels.PolyscreenSettings
    {
    }
}
