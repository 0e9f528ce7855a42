using Misarel.Entities;
using Misarel.Entities.Base;

namespace Misarel.DataAccess.Dal
{
    /// <summary>
    /// Provides methods for access to volume table.
    /// </summary>
    public class VolumeDataContext : EntityDataContext<Volume>
    {
        #region -- Required realize --
        /// <summary>
        /// Get volume by UniqName.
        /// </summary>
        /// <param name="volume">Volume model with Uniq name.</param>
        /// <returns>Founded volume.</returns>
        public Volume GetByUniqName(Volume volume)
        {
            // Volumes are matched by UniqName, not by Id.
            return Connection.Find<Volume>(v => v.UniqName == volume.UniqName);
        }

        #endregion
    }
}
