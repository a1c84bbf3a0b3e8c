// Stand-in for the LaceworkMD cloud-storage plugin (iCloud); no cloud here: unavailable, nothing is found or stored.
using System;

namespace LaceworkMD
{
	public static class FileManager
	{
		public static bool CloudStorageAvailable { get; private set; }

		public static void CheckCloudStorageAvailability()
		{
			CloudStorageAvailable = false;
		}

		public static string ConvertLocalPathToCloudPath(string localPath)
		{
			return "cloud/" + System.IO.Path.GetFileName(localPath);
		}

		public static void FindFilePathInCloud(string fileName, Action<FileData> callback)
		{
			callback(new FileData(fileName, null, false));
		}

		public static void LoadFile(string path, Action<FileData> callback)
		{
			callback(new FileData(path, null, false));
		}

		// Not stored: the result carries no data, which the caller reads as a failed save.
		public static void SaveFile(string path, byte[] data, Action<FileData> callback)
		{
			callback(new FileData(path, null, false));
		}
	}
}
