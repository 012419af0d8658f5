using System.IO;
using UnityEngine;

namespace Codes
{
    public class FileUtil
    {
        public static string GetWritePath(string path)
        {
            return Path.Combine(Application.persistentDataPath, path);
        }

        /// <summary>
        /// A file:// URL of the file in the write path when it is there, else of the one in streaming assets.
        /// </summary>
        public static string GetWWWReadPath(string url)
        {
            string path = GetWritePath(url);
            if (!File.Exists(path))
            {
                path = Path.Combine(Application.streamingAssetsPath, url);
            }
            return "file://" + path;
        }
    }
}
