/*
 * Lists writer command tags. Last equals SetExternalEventRecord's value 8, and Error is pinned at
 * 255.
 */
namespace GalvoRia.Archive.WriterBase.Enums
{
    // Enums
    public enum WriterTag
    {
        GetWriterParam,
        SetWriterParam,
        SaveAllSettingsCam,
        SaveAllSettingsAllCam,
        LoadAllSettingsCam,
        CheckWriter,
        GetFACount,
        SetWorkState,
        SetExternalEventRecord,
        Last = SetExternalEventRecord,
        Error = 255
    }

}
