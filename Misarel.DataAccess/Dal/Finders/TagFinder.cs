/*
 * Returns the tags in use, most-used first, dropping those with zero UseFiles. An empty filter
 * reads every tag name; otherwise files matching the filter's extensions, tags and volumes are
 * found and their tag names looked up.
 */
using System.Collections.Generic;
using Misarel.Entities.Filters;
using Misarel.Entities;
using System.Linq;
using System.Collections;

namespace Misarel.DataAccess.Dal.Finders
{
    public class TagFinder : Finder<TagName, TagFilter>
    {
        public TagFinder(TagFilter filter) : base(filter)
        {
            
        }
        #region Implementation of Finder<TagName,TagFilter>

        public override IEnumerable<TagName> Find()
        {
            if (Filter.IsEmpty)
            {
                using (TagNameDataContext dc = new TagNameDataContext())
                    return dc.GetAll().Where(n => n.UseFiles > 0).OrderByDescending(n => n.UseFiles).ToArray();
            }
            else
            {
                FileFilter fileFilter = new FileFilter { Extensions = Filter.Extensions, Tags = Filter.Tags, Volums = Filter.Volums, MaxCount = 0 };
                // ToArray runs inside the using blocks because Find is lazy and would stop once
                // the finder is disposed.
                using (FilesFinder ff = new FilesFinder(fileFilter))
                using (File2TagDataContext fcontext = new File2TagDataContext())
                    return fcontext.GetTagNames(ff.Find()).Where(n => n.UseFiles > 0).OrderByDescending(n => n.UseFiles).ToArray();
            }
        }

        #endregion

        
    }
}
