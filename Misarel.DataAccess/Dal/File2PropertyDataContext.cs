/*
 * Stores links between files and property descriptions, each link carrying the value as a string.
 * It owns a ProperyDescriptionDataContext, created in the constructor and disposed with this
 * context. Writing goes through InsertNewSystemProperty, which first resolves descriptions flagged
 * new to stored ones and then builds one link row per property. Reading goes through
 * GetProperties, which loads the file's rows, fetches their descriptions by Id and parses each
 * value back through its description.
 */
using System;
using Misarel.Entities;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Misarel.Utils;
using Misarel.Orm;

namespace Misarel.DataAccess.Dal
{
    public class File2PropertyDataContext : AnctorDataContext<File2Property>
    {
        /// <summary>
        /// Owned by this context; Dispose releases it and clears the field.
        /// </summary>
        private ProperyDescriptionDataContext _properyDescriptionDataContext;

        public File2PropertyDataContext()
            : base()
        {
            _properyDescriptionDataContext = new ProperyDescriptionDataContext();
        }

        protected override void Dispose(bool disposing)
        {
            if (_properyDescriptionDataContext != null)
                _properyDescriptionDataContext.Dispose();
            // Clearing the field makes a second Dispose call skip the inner dispose.
            _properyDescriptionDataContext = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// A link is identified by the FileId and PropertyDescId pair; returns the stored row with
        /// the same pair, or null.
        /// </summary>
        protected override File2Property GetAnctor(File2Property anctor)
        {
            return GetTable().Where(a => a.FileId == anctor.FileId).Where(a => a.PropertyDescId == anctor.PropertyDescId).FirstOrDefault();
        }

        /// <summary>
        /// Null input gives null; repeated file Ids are collapsed before building the IN filter.
        /// </summary>
        protected TableQuery<File2Property> GetItems(IEnumerable<FileInformation> files)
        {
            if (files == null)
                return null;

            var fileIds = files.Select(e => e.Id).Distinct().ToArray();
            return GetTable().Where(i => fileIds.Contains(i.FileId));
        }

        public IEnumerable<ShellProperty> GetProperties(FileInformation file)
        {
            // ToArray runs the query once so the rows can be used twice below.
            var fileProperties = GetItems(file.ToEnumerable()).ToArray();
            var properties = _properyDescriptionDataContext.GetByIds(fileProperties.Select(r => r.PropertyDescId).ToArray()).ToDictionary(n => n.Id);
            
            // The projection is lazy, so each enumeration of the result builds new ShellProperty
            // objects.
            return fileProperties.Select(r =>
                        new ShellProperty()
                        {
                            PropertyDescription = properties[r.PropertyDescId],
                            FileInformation = file,
                            Value = properties[r.PropertyDescId].StringToValue(r.Value)
                        });

        }

        /// <summary>
        /// An insert that conflicts with an existing row is skipped rather than raising an error.
        /// </summary>
        protected override ConflictClause OnInsert
        {
            get { return ConflictClause.Ignore; }
        }

        public int InsertNewSystemProperty(ICollection<ShellProperty> properties)
        {
            if (properties == null || !properties.Any())
                return 0;

            var rows = new List<File2Property>(properties.Count());
            foreach (var item in properties)
            {
                var propertyDesc = item.PropertyDescription;
                // Only descriptions flagged IsNew are looked up or added; the item is then pointed
                // at the stored description so the link row uses its Id.
                if (propertyDesc.IsNew)
                {
                    propertyDesc = _properyDescriptionDataContext.GetOrAddProperty(propertyDesc);
                    item.PropertyDescription = propertyDesc;
                }
                var row = File2Property.CreateFile2Property(item);
                rows.Add(row);
            }
            return this.SaveAll(rows);
        }
    }
}
