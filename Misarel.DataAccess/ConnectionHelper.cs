/*
 * Keeps the path of the SQLite database file and opens connections to it. The static constructor
 * runs once, before either member is first used. It creates the Misarel folder under common
 * application data, then creates every table and the view.
 */
namespace Misarel.DataAccess
{
    using System;
    using System.IO;
    using SQLite;
    using Entities;
    using System.Linq;

    public static class ConnectionHelper
    {
        static ConnectionHelper()
        {
            string commonDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string misarelDir = Path.Combine(commonDir, "Misarel");
            // CreateDirectory does nothing when the folder already exists, so each run reuses the
            // same Misarel.db.
            DirectoryInfo dirInfo = Directory.CreateDirectory(misarelDir);
            DataBaseName = Path.Combine(dirInfo.FullName, "Misarel.db");
            CreateDataBase();
        }

        /// <summary>
        /// Setting this later redirects only connections opened afterwards; the tables were created
        /// in the file chosen by the static constructor.
        /// </summary>
        public static string DataBaseName { get; set; }

        internal static SQLiteConnection CreateConnection()
        {
            // Each call opens a new connection, which the caller must dispose.
            return new SQLiteConnection(DataBaseName);
        }

        private static void CreateDataBase()
        {
            using (var conn = CreateConnection())
            {
                conn.CreateTable<Volume>();
                conn.CreateTable<Folder>();
                conn.CreateTable<FileInformation>();
                conn.CreateTable<EventInformation>();
                conn.CreateTable<File2Event>();
                conn.CreateTable<TagName>();
                conn.CreateTable<File2Tag>();
                conn.CreateTable<PropertyDescription>();
                conn.CreateTable<File2Property>();

                // The view reads from FileInformation and File2Property, so it is created after
                // both tables; "if not exists" lets later runs repeat this without failing.
                CreateViewExt2Property(conn);

                conn.CreateTable<Catalogiz>();
                conn.CreateTable<Scan>();
            }
        }

        private static string GetCreateViewSql(string name, string sql)
        {
            return string.Format("create view if not exists {0} as\n {1}", name, sql);
        }

        private static int CreateViewExt2Property(SQLiteConnection conn)
        {
            var viewSql = GetCreateViewSql("Vw_Ext2Property",
                "select distinct fi.[FileExt], fp.[PropertyDescId] from FileInformation fi "
                + "join File2Property fp on fi.[Id]=fp.[FileId] ");
            return conn.Execute(viewSql);
        }
    }
}
