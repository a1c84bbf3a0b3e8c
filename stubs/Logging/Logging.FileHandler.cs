// Stand-in for the maker's logging library: appends formatted records to a file.
using System.IO;

public static partial class Logging
{
	public class FileHandler : HandlerBase
	{
		readonly string _path;

		public FileHandler(string path, FileMode mode)
		{
			_path = path;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			using (new FileStream(path, mode, FileAccess.Write))
			{
			}
		}

		public override void Emit(ref LogRecord record)
		{
			File.AppendAllText(_path, Format(ref record));
		}
	}
}
