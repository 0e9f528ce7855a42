using Misarel.DataAccess.Dal;
using Misarel.Entities;

namespace Misarel.Model
{
    public static class VolumeModel
    {
        public static Volume GetVolumeById(int id)
        {
            using (var dc = new VolumeDataContext())
                return dc.GetById(id);
        }

        /// <summary>
        /// The stored volume of that UniqName, added when new; its Name follows the disk when it
        /// came back under another root.
        /// </summary>
        public static Volume GetOrAddVolume(Volume volume)
        {
            using (var dc = new VolumeDataContext())
            {
                var stored = dc.GetByUniqName(volume);
                if (stored == null)
                {
                    dc.Save(volume);
                    return volume;
                }
                if (stored.Name != volume.Name)
                {
                    stored.Name = volume.Name;
                    dc.Save(stored);
                }
                return stored;
            }
        }
    }
}
