using System;
using Misarel.Utils.WinApi;
using Misarel.Entities.Base;
using System.Linq.Expressions;

namespace Misarel.Entities.Filters
{
    public class FileFilter : IFilter<FileInformation>, IFilter
    {
        
        #region Properties
        
        public string[] Extensions { get; set; }
        
        public DocumentType[] DocumentTypes { get; set; }
        
        public Volume[] Volums { get; set; }
        
        public TagName[] Tags { get; set; }
        
        public int MaxCount { get; set; }
        
        public string FileLike { get; set; }
        
        public EventInformation[] Events { get; set; }
        #endregion

        #region IFilter implementation
        /// <summary>
        /// Always returns null, so no combination of properties is rejected.
        /// </summary>
        public string GetValidationError()
        {
            return null;
        }
        #endregion
        
        public Expression<Func<FileInformation, object>> OrderBy { get; set; }
        
        public bool OrderByDirection { get; set; }
        
        /// <summary>
        /// With no OrderBy the column is "Name". Otherwise OrderBy must select a member, directly
        /// or inside the Convert node a value-type member gets; any other body throws
        /// InvalidCastException.
        /// </summary>
        public string GetOrderByColumn()
        {
            if (OrderBy == null)
                return "Name";
            var member = (OrderBy.Body as MemberExpression) ?? (MemberExpression)((UnaryExpression)OrderBy.Body).Operand;
            return member.Member.Name;
        }
    }
}
