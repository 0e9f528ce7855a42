/*
 * Copies a saved file's Windows shell properties into the database, storing only properties that
 * are new or whose value has changed. UpdateSystemProperties resolves the file's path from its
 * stored folder and picks a DocumentExecuter for it. It then reads the default shell property
 * collection through the Windows API Code Pack and keeps the properties the executer's predicate
 * accepts. The differing ones are inserted through File2PropertyDataContext.
 */
using System;
using System.IO;
using System.Linq;
using Misarel.Utils;
using Misarel.Entities;
using Misarel.Entities.Filters;
using Misarel.DataAccess.Dal;
using Microsoft.WindowsAPICodePack.Shell;
using Misarel.Entities.Documents;

namespace Misarel.Model
{
    public class FilesSystemPropertiesManipulator
    {
        private FileInformation File { get; set; }
        /// <summary>
        /// Only saved records are accepted, because the stored properties are linked to the file
        /// record.
        /// </summary>
        public FilesSystemPropertiesManipulator(FileInformation file)
        {
            if (file == null)
                throw new ArgumentNullException("file");
            if (file.IsNew)
                throw new ArgumentException("Not saved", "file");
            File = file;
        }

        public Int32 UpdateSystemProperties()
        {
            var fi = File.GetFileInfo();
            // A file that no longer exists on disk stores nothing and returns 0.
            if (!fi.Exists)
                return 0;
            var exe = DocumentExecuter.CreateExecuter(fi);
            // This check runs before the try block, so a missing executer surfaces as its own
            // exception without the reading-error wrapper.
            if(exe == null)
                throw new Exception(String.Format("Не найден экзекутер для {0}", fi));
            try
            {
                using (var shellFile = ShellFile.FromFilePath(fi.FullName))
                {
                    var allProps = shellFile.Properties;
                    // Missing shell property data returns 0 rather than throwing.
                    if (allProps == null) return 0;
                    var props = allProps.DefaultPropertyCollection;
                    if (props == null) return 0;
                    using (var dc = new File2PropertyDataContext())
                    {
                        // Stored properties are loaded once and then searched by canonical name
                        // for each candidate.
                        var oldProps = dc.GetProperties(File).ToArray();
                        ShellProperty[] toInsert = props.Where(p => exe.GetSavedPropertyPredicate()(p.CanonicalName))
                           .Select(p=>
                           {
                               // Reading a value or description can fail for some properties. Such
                               // a property becomes null and is dropped by the next filter instead
                               // of aborting the whole file.
                               try
                               {
                                   return new ShellProperty
                                   {
                                       PropertyDescription = new PropertyDescription
                                       {
                                           FormatId = p.PropertyKey.FormatId,
                                           PropertyId = p.PropertyKey.PropertyId,
                                           CanonicalName = p.CanonicalName,
                                           ValueType = p.Description.ValueType,
                                           Name = p.Description.DisplayName,
                                           TypeFlags = p.Description.TypeFlags,
                                       },
                                       Value = p.ValueAsObject,
                                       FileInformation = File
                                   };
                               }
                               catch
                               {
                                   return null;
                               }
                           })
                           .Where(p=>p!=null)
                           .Where(p => p.Value != null)
                           .Where(p=>p.PropertyDescription.CanonicalName != null)
                           .Select(pr =>
                           {
                               // Matches by canonical name; a property is inserted when it has no
                               // stored value or its value differs in its stored text (arrays and
                               // dates compare by content), so unchanged values add no row.
                               var old = oldProps.FirstOrDefault(p => p.PropertyDescription.CanonicalName == pr.PropertyDescription.CanonicalName);
                               if (old == null || old.StringValue != pr.StringValue)
                                   return pr;
                               return null;
                           }).Where(pr=>pr!=null).ToArray();
                        // Returns the insert count; when nothing differs, no insert runs and the
                        // method returns 0.
                        if (toInsert.Any())
                            return dc.InsertNewSystemProperty(toInsert);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure from the shell read, the comparison or the insert is rethrown
                // wrapped with the file's path.
                throw new Exception(String.Format("Ошибка при чтение свойств файла {0}", fi), ex);
            }
            return 0;
        }

        public Int32 CopyUserPropertiesFromFile(FileInformation file)
        {
            return 0;
        }
    }
}
