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

	public static void WriteXmlToLocation(string tempLocation, string location, object data)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			new XmlSerializer(data.GetType()).Serialize(stream, data);
			WriteToLocation(location, stream.ToArray());
		}
	}

	private static void WriteToLocation(string location, byte[] data)
	{
		string folder = Path.GetDirectoryName(location);
		if (!string.IsNullOrEmpty(folder))
		{
			Directory.CreateDirectory(folder);
		}
		// Written beside it first, so a failed write leaves the previous file whole.
		File.WriteAllBytes(location + ".tmp", data);
		File.Move(location + ".tmp", location, true);
	}
}
