/*
 * Exposes the save data folder, read from AJavaTools.GameInfo.GetFilesPath on every access.
 */
namespace Zenmetor.Services
{
    public class GameInfo
    {
        public static string SaveDataPath
        {
            get
            {
                return AJavaTools.GameInfo.GetFilesPath();
            }
        }
    }
}
