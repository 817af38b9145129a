/*
 * Reads and writes PolyscreenSettings as UTF-8 XML in PolyscreenSettings.xml under the common data
 * directory. Load treats a missing file or directory as a first run and writes defaults. On any
 * other failure, including an undeserializable file, it returns defaults and leaves the file
 * untouched. Save logs errors and reports success as a bool instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Intellect.Common;
using IntellectModels.ConfigModels;

namespace Intellect.LocalSettings
{
    internal static class PolyscreenSettingsFactory
    {
        private static readonly string FILE_NAME = "PolyscreenSettings.xml";

        internal static string FileDir
        {
            get { return DriverConst.CommonDataDir; }
        }

        private static bool SaveSettings(Object obj, string filename)
        {
            bool bret = false;
            string path = Path.GetDirectoryName(filename);
            // Creates the target directory on demand so that the first save works when it does not
            // exist yet.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            using (var sw = new StreamWriter(filename, false, Encoding.UTF8))
            {
                try
                {
                    // Mapping an empty prefix to an empty namespace keeps the default xsi and xsd
                    // declarations off the root element.
                    var ns = new XmlSerializerNamespaces();
                    ns.Add(string.Empty, string.Empty);
                    var serializer = new XmlSerializer(obj.GetType());
                    serializer.Serialize(sw, obj, ns);
                    bret = true;
                }
                catch (Exception ex)
                {
                    Common.Utils.SendDebugMessage(ex.Message + ex.StackTrace + ex.InnerException);
                }
                finally
                {
                    sw.Close();
                }
            }
            return bret;
        }

        private static Object LoadSettings(Type type, string filename)
        {
            Object retval = null;
            // The reader is opened outside the try, so a missing file or directory throws
            // FileNotFoundException or DirectoryNotFoundException up to Load; only deserialization
            // errors are logged here, and they yield null.
            using (var sr = new StreamReader(filename, Encoding.UTF8))
            {
                try
                {
                    var serializer = new XmlSerializer(type);
                    retval = serializer.Deserialize(sr);
                }
                catch (Exception ex)
                {
                    Common.Utils.SendDebugMessage(ex.Message + ex.StackTrace + ex.InnerException);
                }
                finally
                {
                    sr.Close();
                }
            }
            return retval;
        }

        internal static bool Save(PolyscreenSettings polyscreen)
        {
            try
            {
                return SaveSettings(polyscreen, Path.Combine(FileDir, FILE_NAME));
            }
            catch (Exception ex)
            {
                Common.Utils.SendDebugMessage(ex.Message + ex.StackTrace + ex.InnerException);
                return false;
            }
        }

        internal static PolyscreenSettings Load()
        {
            try
            {
                var res = LoadSettings(typeof(PolyscreenSettings), Path.Combine(FileDir, PolyscreenSettingsFactory.FILE_NAME));
                // A null or mismatched result falls through to fresh defaults at the end without
                // saving them.
                var res2 = res as PolyscreenSettings;
                if (res2 != null)
                {
                    return res2;
                }
            }
            catch (DirectoryNotFoundException)
            {
                // Missing directory or file: a default file is written, and new defaults are
                // returned below.
                Save(new PolyscreenSettings());
            }
            catch (FileNotFoundException)
            {
                Save(new PolyscreenSettings());
            }
            catch (Exception ex)
            {
                Common.Utils.SendDebugMessage(ex.Message + ex.StackTrace + ex.InnerException);
            }
            return new PolyscreenSettings();
        }
    }
}
