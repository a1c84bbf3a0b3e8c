// Stand-in for the LaceworkMD cloud-storage plugin's file result.
namespace LaceworkMD
{
	public class FileData
	{
		public string Path;
		public byte[] Data;
		public bool Exists;

		public FileData(string path, byte[] data, bool exists)
		{
			Path = path;
			Data = data;
			Exists = exists;
		}
	}
}
