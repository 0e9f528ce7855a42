/*
 * Holds the extensions, tags and volumes that narrow a tag search. Any of the arrays may be null
 * or empty, and IsEmpty reports when all of them are.
 */
using System.Linq;

namespace Misarel.Entities.Filters
{
    public class TagFilter : IFilter<TagName>
    {
        #region Properties

        public string[] Extensions { get; set; }

        public TagName[] Tags { get; set; }

        public Volume[] Volums { get; set; }

        /// <summary>
        /// True when no extension, tag or volume narrows the search.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return (Extensions == null || !Extensions.Any())
                    && (Tags == null || !Tags.Any())
                    && (Volums == null || !Volums.Any());
            }
        }
        #endregion

        #region IFilter implementation
        public string GetValidationError()
        {
            // Every combination of settings is accepted.
            return null;
        }
        #endregion
    }
}
