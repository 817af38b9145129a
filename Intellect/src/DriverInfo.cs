/*
 * COM-registered descriptor that reports the driver id and the CLSID of DriverClass. On
 * registration it marks itself as implementing the IBCustomDeviceClass category.
 */
using System;
using System.Runtime.InteropServices;
using Fors.Bastion.Com;
using Intellect.Common;
using Microsoft.Win32;

namespace Intellect
{
  [Guid("537976ED-9151-49AC-A5F7-64EBC57D9081")]
  [ComVisible(true)]
  public class DriverInfo : IBDriverInfo2
  {
    public Int32 DRIVERID => DriverConst.DriverId;

    public Guid DriverClassCLSID => typeof(DriverClass).GUID;

    [ComRegisterFunction]
    public static void Reg(Type t)
    {
      // Creates CLSID\{DriverInfo GUID}\Implemented Categories\{IBCustomDeviceClass GUID} under
      // HKEY_CLASSES_ROOT; the B format specifier wraps each GUID in braces.
      Registry.ClassesRoot.CreateSubKey(
        $"CLSID\\{typeof(DriverInfo).GUID:B}\\Implemented Categories\\{typeof(IBCustomDeviceClass).GUID:B}");
    }

    [ComUnregisterFunction]
    public static void Unreg(Type t)
    {
      try
      {
        // Removes the whole category subtree for the type being unregistered. A missing key raises
        // an exception, which is ignored.
        Registry.ClassesRoot.DeleteSubKeyTree("CLSID\\" + t.GUID.ToString("B") + "\\Implemented Categories");
      }
      catch
      {
      }
    }
  }
}
