/*
 * Purges file records saved over a month ago whose state is still Undefined, returning how many
 * were deleted.
 */
using System;
using System.Linq.Expressions;
using Misarel.Entities;
using Misarel.DataAccess.Dal;

namespace Misarel.Model
{
    public class DbCleaner
    {
        public int Run()
        {
            return CleanFiles();
        }

        private int CleanFiles()
        {
            try
            {
                var sDate = DateTime.Now.AddMonths(-1);

                using (var dal = new FileInformationDataContext())
                {
                    return dal.DeleteByExpression(f => f.SaveDate < sDate && f.State == FileState.Undefined);
                }
            }
            catch { }

			// Any failure during the delete is swallowed and reported as zero deletions.
			return 0;
        }
    }
}
