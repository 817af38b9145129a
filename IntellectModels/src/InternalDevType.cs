/*
 * Node kinds 0 to 5 reported by GetInternalType; the remaining members are aliases, so DVR, Dvr
 * and INTERNAL_DEVICE_DVR all equal Registrator.
 */
namespace IntellectModels
{
    public enum InternalDevType
    {
        Unknown,
        Driver,
        Registrator,
        RecognizeServer,
        Camera,
        AnalyticLicense,
        License = AnalyticLicense,
        DVR = Registrator,
        Dvr = Registrator,
        INTERNAL_DEVICE_UNKNOWN = Unknown,
        INTERNAL_DEVICE_DVR = Registrator,
        INTERNAL_DEVICE_NEURO = RecognizeServer,
        INTERNAL_DEVICE_CAMERA = Camera
    }
}
