using System;

namespace VidInfo
{
    /// <summary>
    /// The directory's counterpart of FastFileInfo: built from a directory path.
    /// </summary>
    public class FastDirectoryInfo
    {
        public FastDirectoryInfo(string path)
        {
            this._FullName = path;
        }

        public string FullName
        {
            get
            {
                return this._FullName;
            }
        }

        private string _FullName = string.Empty;
    }
}
