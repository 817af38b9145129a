/*
 * Adds a `List<ArchiveSupported>.IsSupported` extension that reports whether the given value is in
 * the list.
 */
using System.Collections.Generic;
using Universal.BaseTypes.Enums;

namespace UniversalClient.GUI.UserControls
{
    //NOTE методы расширения

    public static class ArchiveSupportedEx
    {
        public static bool IsSupported(this List<ArchiveSupported> list, ArchiveSupported supported) => list.Contains(supported);
    }
}
