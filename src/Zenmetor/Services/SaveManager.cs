/*
 * Saves and loads typed objects as XML files under GameInfo.SaveDataPath; file and parse failures
 * make a save do nothing and make a load return a default value.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Zenmetor.Services
{
    public class SaveManager
    {
        /// <summary>
        /// Null data or path throws. IO and XML failures are swallowed, so a failed save is silent
        /// and the backup is not marked; the data is written to a temporary file first, so the
        /// previous save stays whole.
        /// </summary>
        public static void Save<T>(T data, string path)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
		    string fullPath = GetFullPath(path);
		    // The temporary file sits beside the target with .tmp appended, for example
		    // TapjoyFeaturedApplication.xml.tmp.
		    string tempPath = fullPath + ".tmp";
		
		    try
		    {
                XmlSerializer xmlSer = new XmlSerializer(typeof(T));
			    using (FileStream writer = File.Create(tempPath))
			    {				
				    xmlSer.Serialize(writer, data);
			    }
			    // Runs only after serialization completes; passing overwrite true replaces the
			    // previous save in one move.
			    File.Move(tempPath, fullPath, true);
			
			    // mark the data as changed
			    AJavaTools.Backup.DataChanged();
		    }
		    catch (Exception ex)
		    {
			    // Other exceptions, such as an InvalidOperationException from XmlSerializer for a
			    // type it cannot handle, still propagate.
			    if (!(ex is IOException || ex is XmlException))
			    {
				    throw;
			    }
		    }
        }

        public static T Load<T>(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

		    string fullPath = GetFullPath(path);
		
		    if (!File.Exists(fullPath))
		    {
                // A missing file is not an error; the caller gets null for reference types or zero
                // values for structs.
                return default(T);
		    }
		
		    try
		    {
                using (FileStream reader = File.OpenRead(fullPath))
                {
                    XmlSerializer xmlSer = new XmlSerializer(typeof(T));
                    // A document containing a DTD raises XmlException, which the catch below turns
                    // into a default result.
                    XmlReaderSettings settings = new XmlReaderSettings { ProhibitDtd = true, XmlResolver = null };
                    using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                    {
                        return (T)xmlSer.Deserialize(xmlReader);
                    }
                }
		    }
		    catch (Exception ex)
		    {
			    // XmlSerializer wraps parse errors in InvalidOperationException, so the inner
			    // exception is checked; malformed content yields default(T).
			    if (!(ex is IOException || ex is XmlException ||
			          (ex is InvalidOperationException && (ex.InnerException is XmlException || ex.InnerException is FormatException))))
			    {
				    throw;
			    }
		    }
		
		    return default(T);
	    }

        public static string GetFullPath(string path)
        {
		    // Path.Combine returns an absolute path argument unchanged, which bypasses
		    // SaveDataPath.
		    return Path.Combine(GameInfo.SaveDataPath, path);
	    }
    }
}
