/*
 * Lists the Misarel files found below a start directory or drive root. Traversal comes from
 * TreePopulator, and this class supplies its hooks. The hooks cap the depth, filter which
 * directories are entered, and decide which files count.
 */
using System.IO;
using Misarel.DataAccess.Dal;
using Misarel.Entities;
using Misarel.Utils;
using System.Collections.Generic;

namespace Misarel.Model.Scanner
{
    internal class DirectoryScaner : TreePopulator<string>
    {
        /// <summary>
        /// Directories at level 30 or deeper are not entered.
        /// </summary>
        private const int MaxLevel = 30;
        public IEnumerable<string> Scan(string startPath)
        {
            return GetSheets(startPath, false);
        }
        public IEnumerable<string> Scan(DriveInfo info)
        {
            return Scan(info.RootDirectory.FullName);
        }
        protected override bool BranchPattern(string branch, int level)
        {
            // Both the depth limit and ScanHelper's path check must pass before a directory is
            // entered.
            return level < MaxLevel && ScanHelper.CanUsePathFull(branch);
        }

        protected override bool SheetPattern(string sheet)
        {
            return FileModel.IsMisarelFile(sheet);
        }

        protected override IEnumerable<string> GetBrancesTopOnly(string parentBranch)
        {
            // Default enumeration returns only immediate subdirectories.
            return Directory.EnumerateDirectories(parentBranch);
        }

        protected override IEnumerable<string> GetSheetsTopOnly(string parentBranch)
        {
            // Only files directly in this directory are returned; SheetPattern then keeps the
            // Misarel files.
            return Directory.EnumerateFiles(parentBranch);
        }
    }
}
