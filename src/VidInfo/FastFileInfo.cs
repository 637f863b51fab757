/*
 * Wraps one file path and reads its attributes, times and size through FastIO and DiskTools,
 * fetching each value on first use and keeping it for later reads. Name, extension and directory
 * parts are cut from the path string itself, with '\' as the only separator and no disk access.
 * Cached values are never refreshed, so a changed file needs a new instance or
 * LastWriteTime_NoCache.
 */
using System;
using System.Linq;
using System.IO;

namespace VidInfo
{
    public class FastFileInfo
    {
        /// <summary>
        /// Only stores the path; nothing is read from disk until a property asks for it.
        /// </summary>
        public FastFileInfo(string path_and_file)
        {
            this._FullFileName = path_and_file;
        }

        public System.IO.FileAttributes Attributes
        {
            get
            {
                // -1 in _Attributes marks a value not read yet.
                if (_Attributes != -1) return (System.IO.FileAttributes)this._Attributes;

                var _attributes = FastIO.GetFileAttributes(this._FullFileName);
                this._Attributes = (int)_attributes;
                return (System.IO.FileAttributes)this._Attributes;
            }
        }

        public System.DateTime LastWriteTime
        {
            get
            {
                // DateTime.MinValue marks a value not read yet, so a result equal to MinValue is
                // not kept and the next read queries again.
                if (_LastWriteTime != DateTime.MinValue) return _LastWriteTime;

                var lastWriteTime = FastIO.LastWriteTimeOfFile(this._FullFileName);
                this._LastWriteTime = lastWriteTime;
                return lastWriteTime;
            }
        }

        public System.DateTime LastWriteTime_NoCache
        {
            get
            {
                // Always queries the disk and leaves the cached _LastWriteTime unchanged.
                return FastIO.LastWriteTimeOfFile(this._FullFileName);
            }
        }

        public System.DateTime CreationTime
        {
            get
            {
                // Same MinValue rule as LastWriteTime.
                if (_CreationTime != DateTime.MinValue) return _CreationTime;

                var creationTime = FastIO.CreationTimeOfFile(this._FullFileName);
                this._CreationTime = creationTime;
                return creationTime;
            }
        }

        public string FullFileName
        {
            get
            {
                return this._FullFileName;
            }
        }

        public string FullName
        {
            get
            {
                return this._FullFileName;
            }
        }

        public long Length
        {
            get
            {
                // -1 marks a size not read yet, and any other value from GetFileSize, 0 included,
                // is kept.
                if (_Length != -1) return _Length;

                var length = DiskTools.GetFileSize(this._FullFileName);
                this._Length = length;
                return this._Length;
            }
        }

        /// <summary>
        /// Static and uncached, for callers that only have a path.
        /// </summary>
        public static long Length_Quick(string FullFileName)
        {
            return DiskTools.GetFileSize(FullFileName);
        }

        public string Name
        {
            get
            {
                if (this._FileName == string.Empty)
                {
                    try
                    {
                        // With no '\' LastIndexOf gives -1, so the whole path becomes the name;
                        // C:\Videos\a.mkv gives "a.mkv".
                        this._FileName = this._FullFileName.Substring(this._FullFileName.LastIndexOf('\\') + 1);
                    }
                    catch { }
                }

                return this._FileName;
            }
        }

        public string NameWithoutExtension
        {
            get
            {
                if (Name.Contains("."))
                {
                    // Cuts at the last dot only, so "show.part1.mkv" gives "show.part1".
                    return Name.Substring(0, Name.LastIndexOf('.'));
                }

                return Name;
            }
        }

        public string DirectoryName
        {
            get
            {
                if (this._PathName == string.Empty)
                {
                    try
                    {
                        // With no '\' the Substring length is -1 and throws, leaving the value
                        // empty, so each later read tries again.
                        this._PathName = this._FullFileName.Substring(0, this._FullFileName.LastIndexOf('\\'));
                        // A file in a drive root such as C:\a.mkv yields "C:", which gets its
                        // backslash back as "C:\".
                        if (this._PathName.EndsWith(":"))
                        {
                            this._PathName = this._PathName + "\\";
                        }
                    }
                    catch { }
                }

                return this._PathName;
            }
        }

        public string Extension
        {
            get
            {
                // Searches the file name only, so "C:\a.b\c" gives no extension.
                if ((this._Extension == string.Empty) && (this.Name.Contains(".")))
                {
                    try
                    {
                        // The extension includes its dot, such as ".mkv".
                        this._Extension = Name.Substring(Name.LastIndexOf('.'));
                    }
                    catch { }
                }

                return this._Extension;
            }
        }

        public FastDirectoryInfo Directory
        {
            get
            {
                if (this._Directory == null)
                {
                    try
                    {
                        this._Directory = new FastDirectoryInfo(this.DirectoryName);
                    }
                    catch { }
                }

                return _Directory;
            }
        }

        public FastDirectoryInfo Parent
        {
            get
            {
                if (this._Parent == null)
                {
                    try
                    {
                        // Cuts DirectoryName at its last '\', so C:\Videos\Show\ep.mkv gives
                        // C:\Videos, and a file in C:\ gives "C:".
                        this._Parent = new FastDirectoryInfo(this.DirectoryName.Substring(0, this.DirectoryName.LastIndexOf('\\')));
                    }
                    catch { }
                }

                return _Parent;
            }
        }

        /// <summary>
        /// Null, empty strings, -1 and DateTime.MinValue in these fields mean the value has not
        /// been computed yet.
        /// </summary>
        private FastDirectoryInfo _Parent = null;
        private FastDirectoryInfo _Directory = null;
        private string _FullFileName = string.Empty;
        private string _FileName = string.Empty;
        private string _PathName = string.Empty;
        private string _Extension = string.Empty;
        private DateTime _LastWriteTime = DateTime.MinValue;
        private DateTime _CreationTime = DateTime.MinValue;
        private long _Length = -1;
        private int _Attributes = -1;
    }
}
