using System.Collections.Generic;
using System.ComponentModel;
using Velrevel.shared.Converters;

namespace Velrevel.shared.Classes
{
    /// <summary>
    /// Identifies a medicine by MedicineId alone. Both Equals overloads, the comparer methods and
    /// GetHashCode use only that id, so the localized name never affects set or dictionary lookups.
    /// Any instance can also serve as the comparer for collections.
    /// </summary>
    [TypeConverter(typeof(MedicineItemConverter))]
    public class MedicineItem : IEqualityComparer<MedicineItem>
    {
        public string MedicineId { get; set; }
        public MultilingualProperty MedicineName { get; set; } = new MultilingualProperty();

        public bool Equals(MedicineItem x)
        {
            return MedicineId == x.MedicineId;
        }

        public bool Equals(MedicineItem x, MedicineItem y)
        {
            return x.MedicineId == y.MedicineId;
        }

        public int GetHashCode(MedicineItem obj)
        {
            return obj.MedicineId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is MedicineItem)) return false;
            return MedicineId == ((MedicineItem) obj).MedicineId;
        }

        public override int GetHashCode()
        {
            return MedicineId.GetHashCode();
        }
    }
}
