/*
 * Loads an XML file into an XDocument for callers that use it inside a using block and read XmlDoc
 * afterwards. LoadFile returns the path only when the file exists, parses and has a root element.
 * Every other outcome yields null, clears XmlDoc and logs an error.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using log4net;
using Microsoft.Win32.SafeHandles;

namespace SelreRa
{
    internal class XmlFile : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CryptoLogger));

        /// <summary> Представление XML-документа </summary>
        public XDocument XmlDoc { get; set; }

        private readonly SafeHandle _handle = new SafeFileHandle(IntPtr.Zero, true);

        /// <summary>
        /// Освобождение ресурса
        /// </summary>
        public void Dispose()
        {
            // Drops the document reference so the parsed tree can be collected even if this object
            // lives on.
            XmlDoc = null;
            _handle.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///  Инициализация XML-документа
        /// </summary>
        /// <param name="filename">путь к файлу, содержащему XML-код</param>
        /// <returns>строка пути, если XML-документ загружен, иначе - Null</returns>
        public string LoadFile(string filename)
        {
            if (!string.IsNullOrWhiteSpace(filename) && File.Exists(filename))
            {
                try
                {
                    // XDocument.Load reads the whole stream, so the file is closed before the
                    // document is used.
                    using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    {
                        XmlDoc = XDocument.Load(fs);
                    }
                }
                catch (Exception e)
                {
                    // Parse and I/O errors are logged with the exception instead of being thrown,
                    // so callers see only the null return.
                    CryptoLogger.Log.Error($"Не удалось загрузить информацию из XML-файла '{filename}'", e);
                    XmlDoc = null;
                    return null;
                }

                if (XmlDoc.Root != null)
                {
                    return filename;
                }
                else
                {
                    XmlDoc = null;
                    Log.ErrorFormat("Не удалось обработать структуру XML-файла '{0}'", filename);
                }
            }
            else
            {
                XmlDoc = null;
                Log.ErrorFormat("XML-файл '{0}' не найден", filename);
            }
            return null;
        }
    }
}
