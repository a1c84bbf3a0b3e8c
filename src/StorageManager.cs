using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Reads and writes the game's files (XML through XmlSerializer, or raw bytes) in the persistent
/// data and temporary cache folders.
/// </summary>
public static class StorageManager
{
	public static string PersistentDataPath
	{
		get { return Application.persistentDataPath; }
	}

	public static string TemporaryCachePath
	{
		get { return Application.temporaryCachePath; }
	}

	// Throws when the file is not there, as File.ReadAllBytes does.
	public static byte[] ReadFromLocation(string location)
	{
		return File.ReadAllBytes(location);
	}

	public static void Write(string fileName, byte[] data)
	{
		WriteToLocation(Path.Combine(PersistentDataPath, fileName), data);
	}

	public static object ReadXmlFromLocation(string location, Type type)
	{
		XmlReaderSettings settings = new XmlReaderSettings();
		settings.DtdProcessing = DtdProcessing.Prohibit;
		settings.XmlResolver = null;
		using (FileStream stream = File.OpenRead(location))
		using (XmlReader reader = XmlReader.Create(stream, settings))
		{
			return new XmlSerializer(type).Deserialize(reader);
		}
	}

	// Writes the file at tempLocation; when location is another path, the finished file is then copied there
	// (so a failed write leaves the old file at location whole).
	public static void WriteXmlToLocation(string tempLocation, string location, object data)
	{
		byte[] bytes;
		using (MemoryStream stream = new MemoryStream())
		{
			new XmlSerializer(data.GetType()).Serialize(stream, data);
			bytes = stream.ToArray();
		}
		WriteToLocation(tempLocation, bytes);
		if (Path.GetFullPath(tempLocation) != Path.GetFullPath(location))
		{
			File.Copy(tempLocation, location, true);
			File.Delete(tempLocation);
		}
	}

	private static void WriteToLocation(string location, byte[] data)
	{
		string folder = Path.GetDirectoryName(location);
		if (!string.IsNullOrEmpty(folder))
		{
			Directory.CreateDirectory(folder);
		}
		File.WriteAllBytes(location, data);
	}
}
