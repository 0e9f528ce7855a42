/*
 * Event arguments carrying a collection of file name strings, stored exactly as passed in.
 */
using Misarel.Entities;
using Misarel.Entities.Base;
using System;
using System.Collections.Generic;

namespace Misarel.Model
{
    public class FilesEventArgs : EventArgs
    {
        public ICollection<String> Files { get; private set; }

        public FilesEventArgs(ICollection<String> files)
        {
            Files = files;
        }
    }
}
