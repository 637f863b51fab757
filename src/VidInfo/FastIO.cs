/*
 * Thin System.IO wrappers returning a file's attributes, its last-write time and its creation
 * time, the two times in local time.
 */
using System;
using System.IO;

namespace VidInfo
{
    public static class FastIO
    {
        public static FileAttributes GetFileAttributes(string path)
        {
            return File.GetAttributes(path);
        }

        public static DateTime LastWriteTimeOfFile(string path)
        {
            return File.GetLastWriteTime(path);
        }

        public static DateTime CreationTimeOfFile(string path)
        {
            return File.GetCreationTime(path);
        }
    }
}
