using System;
using System.Collections.Concurrent;

using Misarel.Utils;
using Misarel.Utils.WinApi;

namespace Misarel.Entities.Documents
{
    /// <summary>
    /// This class represents the information about files types. It's necessary for icon represenation etc.
    /// </summary>
    public class FileTypeIcon
    {
        readonly ConcurrentDictionary<string, ShellFileInfo> _infos = new ConcurrentDictionary<string, ShellFileInfo>();

        private FileTypeIcon()
        {
        }

        public static FileTypeIcon Instance = new FileTypeIcon();

        /// <summary>
        /// Creates from some file "test" with file extention.
        /// Position info for shell information.
        /// </summary>
        public ShellFileInfo GetInfo(string ext)
        {
            // Upper-casing lets "jpg" and "JPG" share one cache entry. A null ext throws.
            ext = ext.ToUpper();
            // Shell info comes from a dummy name such as "test.PNG". Under concurrent calls the
            // factory may run more than once, but only one value is kept.
            return _infos.GetOrAdd(
                ext, (e) => new ShellFileInfo("test." + e)
            );
        }
        
        /// <summary>
        /// Returns info for files type of given document
        /// </summary>
        public ShellFileInfo GetInfo(FileInformation fi)
        {
            return GetInfo(fi.FileExt);
        }
    }
}
