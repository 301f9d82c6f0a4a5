using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using CommonShared;
using Easy.Logger;

namespace ContentManager.Util
{
    /// <summary>
    /// Class that maintains a low overhead, default XmlSerializer and default XmlSerializerNamespaces
    /// to use with serialization functions.
    /// </summary>
    /// <typeparam name="T">The type T to serialize / deserialize</typeparam>
    public class XmlSerializer<T>
    {
        /// <summary>
        /// Built once per XmlSerializer&lt;T&gt;, so each call avoids the cost of making a new
        /// System.Xml.Serialization serializer.
        /// </summary>
        private readonly System.Xml.Serialization.XmlSerializer _serializer;
        private readonly XmlSerializerNamespaces _namespaces;

        public XmlSerializer()
        {
            // The type name is passed to SerializerBuilder as a second argument. How that builder
            // uses it is decided there.
            _serializer = SerializerBuilder.GetSerializer(typeof(T), typeof(T).Name);
            _namespaces = XmlSerializerUtil.DefaultNamespaces();
        }

        public System.Xml.Serialization.XmlSerializer CoreSerializer
        {
            get { return _serializer; }
        }

        public XmlSerializerNamespaces Namespaces
        {
            get { return _namespaces; }
        }

        public T FromStream(Stream stream)
        {
            return XmlSerializerUtil.FromStream<T>(stream, _serializer);
        }
        public T FromTextReader(TextReader reader)
        {
            return XmlSerializerUtil.FromTextReader<T>(reader, _serializer);
        }
        public T FromString(String s)
        {
            return XmlSerializerUtil.FromString<T>(s, _serializer);
        }
        public T FromFile(String path, String backupPath=null)
        {
            return XmlSerializerUtil.FromFile<T>(path, _serializer, backupPath);
        }

        public void ToStream(T data, Stream stream)
        {
            XmlSerializerUtil.ToStream(data, stream, _serializer, _namespaces);
        }
        public void ToFile(T data, String path, String backupPath = null)
        {
            XmlSerializerUtil.ToFile(data, path, _serializer, _namespaces, backupPath);
        }
        public String ToString(T data)
        {
            return XmlSerializerUtil.ToString(data, _serializer, _namespaces);
        }
        public String ToStringNoHeader(T data)
        {
            return XmlSerializerUtil.ToStringNoHeader(data, _serializer, _namespaces);
        }
        public void ToWriter(T data, XmlWriter writer)
        {
            XmlSerializerUtil.ToWriter(data, writer, _serializer, _namespaces);
        }
        public void ToTextWriter(T data, TextWriter writer)
        {
            XmlSerializerUtil.ToTextWriter(data, writer, _serializer, _namespaces);
        }
    }

    /// <summary>
    /// Static class that that streamlines the serialization / deserialization process;
    /// Also wraps the definition of the namespace prefixes and our XML exceptions Logger
    /// recording.
    /// </summary>
    public static class XmlSerializerUtil
    {
        #region From

        /// <summary>
        /// Reads a filled C# type from supplied Stream using given XmlSerializer.
        /// </summary>
        /// <typeparam name="T">The C# type that the XmlSerializer can read.</typeparam>
        /// <param name="stream">The stream containing the serialized representation of T.</param>
        /// <param name="serializer">The serializer to use in the deserialization.</param>
        /// <returns>A filled object of type T.</returns>
        public static T FromStream<T>(Stream stream, System.Xml.Serialization.XmlSerializer serializer)
        {
            // Whitespace is kept so that string members which contain whitespace keep it after a
            // round trip.
            var rs = new XmlReaderSettings() { IgnoreWhitespace = false };
            // The XmlReader made here is never disposed. The stream belongs to the caller, who
            // closes it.
            return (T)serializer.Deserialize(XmlReader.Create(stream, rs));
        }

        /// <summary>
        /// Reads a type T from the given TextReader.
        /// </summary>
        /// <typeparam name="T">A type T serialized in XML.</typeparam>
        /// <param name="reader">A TextReader containing the XML definition of T</param>
        /// <param name="serializer">The XML serializer to use in the deserialization.</param>
        /// <returns>Object with type T from XML in the TextReader</returns>
        public static T FromTextReader<T>(TextReader reader, System.Xml.Serialization.XmlSerializer serializer)
        {
            return (T)(serializer.Deserialize(reader));
        }

        /// <summary>
        /// Reads from a string by wrapping it 
        /// in a TextReader and calling FromTextReader.
        /// </summary>
        /// <typeparam name="T">A type T serialized in XML.</typeparam>
        /// <param name="s">A string containing the XML definition of T</param>
        /// <param name="serializer">The XML serializer to use in the deserialization.</param>
        /// <returns>Object with type T from XML in the String</returns>
        public static T FromString<T>(String s, System.Xml.Serialization.XmlSerializer serializer)
        {
            using (StringReader reader = new StringReader(s))
            {
                return FromTextReader<T>(reader, serializer);
            }
        }

        /// <summary>
        /// Reads XML from a file using FromStream()
        /// </summary>
        /// <typeparam name="T">Type of object to read from file</typeparam>
        /// <param name="path">The path to the file to read</param>
        /// <param name="serializer">The system serializer to use for defining XML dot notation/</param>
        /// <param name="backupPath">The path to the backup file to use if path cannot be read</param>
        /// <returns>An object of given type from file</returns>
        public static T FromFile<T>(String path, System.Xml.Serialization.XmlSerializer serializer, String backupPath = null)
        {
            // Returns default(T) unless the main file or its backup deserializes. Errors are
            // logged and never thrown.
            T result = default(T);
            bool hasReadFile = false;

            try
            {
                if (File.Exists(path))
                {
                    using (var inputStream = File.OpenRead(path))
                    {
                        result = FromStream<T>(inputStream, serializer);
                    }

                    hasReadFile = true;
                }
                else
                {
                    Logging.Logger.Info(String.Format("File not found at \"{0}\".", path));
                    hasReadFile = false;
                }
            }
            catch (Exception e)
            {
                // If the path itself is invalid this FileInfo constructor can throw, and that
                // exception leaves the catch block.
                FileInfo info = new FileInfo(path);
                Logging.Logger.Error(String.Format(
                    "Unexpected error while reading file from \"{0}\". File last modified: {1}.",
                    path, info.LastWriteTime), e);
            }

            // The backup is tried only if the main read failed or the main file was missing.
            if (!hasReadFile && !String.IsNullOrEmpty(backupPath))
            {
                try
                {
                    bool hasBackupFile = File.Exists(backupPath);
                    Logging.Logger.Info(String.Format(
                        "Backup file" + (hasBackupFile ? String.Empty : " not") +
                        " found at \"{0}\". " + (hasBackupFile ? "Will attempt to read from backup." : "Using default data."), backupPath));
                    if (hasBackupFile)
                    {
                        using (var inputStream = File.OpenRead(backupPath))
                        {
                            result = FromStream<T>(inputStream, serializer);
                        }

                        hasReadFile = true;
                        Logging.Logger.Info("Was able to read backup file successfully.");

                        try
                        {
                            // try to replace original with backup if reading backup file succeeded
                            // do not throw exceptions, just log them
                            Logging.Logger.Info(String.Format("Restoring original data file at \"{0}\" from backup.", path));
                            // The main file is replaced only after the backup deserialized, so an
                            // unreadable backup never overwrites it. A failed copy still returns
                            // the data read from the backup.
                            File.Copy(backupPath, path, true);
                        }
                        catch (Exception e)
                        {
                            Logging.Logger.Error(
                                String.Format("Unexpected error while copying backup file from \"{0}\" to \"{1}\".",
                                backupPath, path), e);
                        }
                    }
                }
                catch (Exception e)
                {
                    FileInfo info = new FileInfo(backupPath);
                    Logging.Logger.Error(String.Format(
                        "Unexpected error while reading backup file from \"{0}\". File last modified: {1}.",
                        backupPath, info.LastWriteTime), e);
                    hasReadFile = false;
                }
            }

            if (!hasReadFile)
            {
                // A partial result from a throwing read is thrown away so callers only ever see
                // full data or default(T).
                result = default(T); // do not trust the result as valid
            }

            return result;
        }

        #endregion

        #region To

        public static void ToStream<T>(T data, Stream stream, System.Xml.Serialization.XmlSerializer serializer, XmlSerializerNamespaces namespaces)
        {
            serializer.Serialize(stream, data, namespaces);
        }
        public static void ToStream<T>(T data, Stream stream, System.Xml.Serialization.XmlSerializer serializer)
        {
            serializer.Serialize(stream, data);
        }
        /// <summary>
        /// The object is written to a temp file first and then moved into place, so an interrupted
        /// write does not truncate the existing file. If that fails the object is written straight
        /// to the path. The backup is refreshed only after a successful write.
        /// </summary>
        public static void ToFile<T>( T data, String path, System.Xml.Serialization.XmlSerializer serializer,
               XmlSerializerNamespaces namespaces = null, String backupPath=null )
        {
            String tempPath = String.Empty;
            bool writeSuccess = false;
            try
            {
                // Ensure directory exists.
                UtilityFunctions.EnsureDirectoryExists(Path.GetDirectoryName(path));

                // Get file.
                tempPath = Path.GetTempFileName();

                // Open stream to write with full write-through.
                using (var outputStream = new FileStream(tempPath,
                            FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
                {
                    if(namespaces != null)
                    {
                        ToStream(data, outputStream, serializer, namespaces);
                    }
                    else
                    {
                       ToStream(data, outputStream, serializer);
                    }
                }

                // move temp file to its proper location
                UtilityFunctions.MoveFile(tempPath, path, true, true, 2);

                writeSuccess = true;
            }
            catch (Exception e)
            {
                Logging.Logger.Error(String.Format(
                    "Unexpected error while saving file to temporary location \"{0}\". Attempting to save directly to original location \"{1}\".",
                    tempPath, path), e);

                if (File.Exists(tempPath))
                {
                    try
                    {
                        File.Delete(tempPath);
                    }
                    catch (Exception e2)
                    {
                        Logging.Logger.Warn(String.Format("Unexpected error while deleting temporary location \"{0}\".",
                        tempPath), e2);
                    }
                }

                writeSuccess = false;
            }

            // This direct write is not wrapped in a try, so errors from it reach the caller and no
            // backup is made.
            if (!writeSuccess)
            {
                using (var buffer = new MemoryStream())
                {
                    // Unlike the temp-file path, this call passes namespaces even when they are
                    // null.
                    ToStream(data, buffer, serializer, namespaces);
                    using (var outputStream = new FileStream(path,
                        FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
                    {
                        buffer.WriteTo(outputStream);
                        writeSuccess = true;
                    }
                }
            }

            if (writeSuccess && !String.IsNullOrEmpty(backupPath))
            {
                try
                {
                    if(Logging.IsDebugEnabled)
                    {
                        Logging.Logger.Debug(String.Format("Creating backup of file at \"{0}\".", backupPath));
                    }

                    // ensure path to backup directory exists
                    UtilityFunctions.EnsureDirectoryExists(Path.GetDirectoryName(backupPath));

                    // The backup is copied from the file just written, so it matches what is on
                    // disk and not the object in memory.
                    File.Copy(path, backupPath, true);
                }
                catch (Exception e)
                {
                    Logging.Logger.Error(String.Format("Unexpected error while saving backup file to \"{0}\". Original file should be valid, however.",
                        backupPath), e);
                }
            }

        }

        public static String ToString<T>(T data, System.Xml.Serialization.XmlSerializer serializer, XmlSerializerNamespaces namespaces)
        {
            using (StringWriter writer = new StringWriter())
            {
                ToTextWriter(data, writer, serializer, namespaces);
                return writer.ToString();
            }
        }
        public static String ToStringNoHeader<T>(T data, System.Xml.Serialization.XmlSerializer serializer, XmlSerializerNamespaces namespaces)
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                var settings = new XmlWriterSettings { OmitXmlDeclaration = true };
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings))
                {
                    ToWriter(data, xmlWriter, serializer, namespaces);
                    // The XmlWriter buffers output, so it is flushed before the StringWriter is
                    // read.
                    xmlWriter.Flush();
                    return stringWriter.ToString();
                }
            }
        }
        public static void ToWriter<T>(T data, XmlWriter writer, System.Xml.Serialization.XmlSerializer serializer, XmlSerializerNamespaces namespaces)
        {
            serializer.Serialize(writer, data, namespaces);
        }
        public static void ToTextWriter<T>(T data, TextWriter writer, System.Xml.Serialization.XmlSerializer serializer, XmlSerializerNamespaces namespaces)
        {
            serializer.Serialize(writer, data, namespaces);
        }

        #endregion
     
        #region Defaults

        /// <summary>
        /// This method sets the namespaces that appear in our serialized XML for ContentManager.
        /// </summary>
        /// <returns>The namespaces to use in serialization.</returns>
        public static XmlSerializerNamespaces DefaultNamespaces()
        {
            // The default namespace is mapped to the empty prefix, so elements are written with no
            // prefix.
            var namespaces = new XmlSerializerNamespaces();
            /* Represents the list of namespaces used in this serialization only. */
            namespaces.Add("", "http://vendor.example/ContentManagerClient");

            return namespaces;
        }

        #endregion

    }
}
