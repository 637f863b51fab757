/*
 * Thin System.IO wrappers telling whether a path names an existing file and how many bytes that
 * file holds.
 */
using System;
using System.IO;

namespace VidInfo
{
    public static class DiskTools
    {
        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// The file's size in bytes.
        /// </summary>
        public static long GetFileSize(string path)
        {
            return new FileInfo(path).Length;
        }
    }
}
