/*
 * Saves and loads `PolyscreenSettings` as XML through `XmlSerializer`. By default the file is
 * `PolyscreenSettings.xml` in the entry assembly's directory. That directory is found lazily on
 * first use and cached in a static field. `Save` and both `Load` overloads resolve the path and
 * call the private `SaveSettings` or `LoadSettings` helpers. Those helpers log serializer failures
 * and report them as `false` or `null`. Errors that happen while opening the file reach the public
 * wrappers, which log them (`Save`) or swallow them (`Load`) and return `false`.
 */
using System;
using System.IO;
using Universal.Common.Polyscreen;
using UniversalClient.Implements;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace UniversalClient.NewDriver
{
    /// <summary> Расширения для чтения/сохранения в файл PolyscreenSettings.xml </summary>
    internal static class PolyscreenSettingsEx
    {
        /// <summary> Каталог с конфигурацией </summary>
        internal static string Directory
        {
            get
            {
                // If the lookup in `InitPath` fails, `directory` stays `null`, so the next read
                // tries again.
                if (directory == null)
                    InitPath();
                return directory;
            }
        }        
        static string directory = null;

        static void InitPath() 
        {
            try
            {
                // `GetEntryAssembly().Location` is the running executable, so settings live next
                // to the program rather than in the current working directory.
                directory = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + ex.StackTrace + ex.InnerException, Level.Critical);
            }
        }

        /// <summary> Сохранить в файл </summary>
        /// <param name="obj"> Сохраняемый объект </param>
        /// <param name="filename"> Имя файла </param>
        /// <returns> Результат </returns>
        static bool SaveSettings(object obj, string filename)
        {
            bool result = false;
            // `append: false` overwrites any existing file. The writer is opened before the `try`,
            // so an error opening the file is not logged here and propagates to `Save`.
            using (StreamWriter writer = new StreamWriter(filename, false, Encoding.UTF8))
            {
                try
                {
                    XmlSerializerNamespaces xmlns = new XmlSerializerNamespaces();
                    // Registering the empty prefix and namespace stops the serializer from writing
                    // the default `xsi`/`xsd` namespace declarations on the root element.
                    xmlns.Add("", "");
                    XmlSerializer serializer = new XmlSerializer(obj.GetType());
                    serializer.Serialize(writer, obj, xmlns);
                    result = true;
                }
                catch (Exception ex)
                {
                    Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, Level.Critical);
                }
                finally
                {                    
                    writer.Close();
                }
            }
            return result;
        }

        /// <summary> Загрузка из файла </summary>
        /// <param name="type"> Тип сохраняемой сущности </param>
        /// <param name="filename"> Имя файла </param>
        /// <returns> Результат </returns>
        static object LoadSettings(Type type, string filename)
        {
            object result = null;
            using (StreamReader reader = new StreamReader(filename, Encoding.UTF8))
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(type);
                    // With `DtdProcessing.Prohibit` a document containing a DTD makes the reader
                    // throw, which is logged below. A `null` resolver means no external resources
                    // are fetched.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                        result = serializer.Deserialize(xmlReader);
                }
                catch (Exception ex)
                {
                    Logger.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" + ex.InnerException, Level.Critical);
                }
                finally
                {
                    reader.Close();
                }
            }
            return result;
        }
        readonly static string FILE_NAME = "PolyscreenSettings.xml";
        #region Расширение PolyscreenSettings для загрузки и сохранения
        /// <summary> Сохранить настройки </summary>
        /// <returns> Результат </returns>
        internal static bool Save(this PolyscreenSettings polyscreen)
        {
            try
            {
                // If `Directory` is `null`, `Path.Combine` throws `ArgumentNullException`, which
                // is caught below and turned into `false`.
                bool result = SaveSettings(polyscreen, Path.Combine(Directory, FILE_NAME));
                return result;
            }
            catch (Exception ex)
            {
                Logger.WriteEntry(ex.Message + ex.StackTrace, Level.Critical);
                return false;
            }
        }

        /// <summary> Загрузить настройки </summary>
        /// <param name="filePath"> Путь к конфигурационному файлу </param>
        /// <returns> Результат </returns>
        internal static bool Load(this PolyscreenSettings polyscreen, string filePath)
        {
            try
            {
                // A `null` or empty `filePath` falls back to the default file next to the
                // executable.
                string file = !string.IsNullOrEmpty(filePath) ? filePath : Path.Combine(Directory, FILE_NAME);
                // `as` turns a failed load (`null`) or an object of another type into `null`, so
                // only a real `PolyscreenSettings` reaches `Init`.
                PolyscreenSettings conf = LoadSettings(typeof(PolyscreenSettings), file) as PolyscreenSettings;
                if (conf != null)
                {
                    // The receiver keeps its own identity and is filled through `Init` from the
                    // freshly deserialized instance. Callers holding a reference to it see the new
                    // values.
                    polyscreen.Init(conf);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            // Also reached when the file is missing, because the `StreamReader` constructor throws
            // outside the helper's `try` and the empty `catch` above absorbs it.
            return false;
        }
        /// <summary> Загрузить настройки </summary>
        /// <param name="filePath"> Путь к конфигурационному файлу </param>
        /// <returns> Результат </returns>
        internal static PolyscreenSettings Load(string filePath)
        {
            // The `bool` from `Load` is ignored, so when loading fails the caller still gets a
            // newly constructed instance with no data from the file.
            var result = new PolyscreenSettings();
            result.Load(filePath);
            return result;
        }
        #endregion 
    }
}
