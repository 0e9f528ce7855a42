/*
 * Grants the built-in Users group modify rights on the database file named by the connection
 * settings, so non-elevated accounts can write it.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Misarel.DataAccess;

namespace Misarel.Model.Security
{
    public class DbFileAccessControl
    {
        public static string DbName = ConnectionHelper.DataBaseName;

        public void SetAccessToDbFile()
        {
            // A relative name resolves against the current directory; a missing file is left alone
            // without error.
            var fileInfo = new FileInfo(DbName);
            if (fileInfo.Exists)
            {
                //Grants modify access on the DataBaseFile to the local users group.
                var fSecurity = fileInfo.GetAccessControl(AccessControlSections.Access);
                var sid = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                var accessRule = new FileSystemAccessRule(sid, FileSystemRights.Modify, AccessControlType.Allow);
                fSecurity.AddAccessRule(accessRule);
                fileInfo.SetAccessControl(fSecurity);
            }
        }
    }
}
