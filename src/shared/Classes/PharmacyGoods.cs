/*
 * Describes goods by a numeric Code, a name, a producer and a dosage id; equality and hashing use
 * the full Code.
 */
using System.Collections.Generic;

namespace Velrevel.shared.Classes
{
    public class PharmacyGoods : IEqualityComparer<PharmacyGoods>
    {
        public int Code { get; set; }

        /// <summary>
        /// Keeps the remainder after dividing by one million: Code 12345678 gives 345678. Two goods
        /// with equal RealCode but different Code still compare unequal.
        /// </summary>
        public int RealCode => (Code % 1000000);

        public string Name { get; set; }

        public string Producer { get; set; }

        public int DosageId { get; set; }

        public bool Equals(PharmacyGoods x)
        {
            return Code == x.Code;
        }

        public bool Equals(PharmacyGoods x, PharmacyGoods y)
        {
            return x.Code == y.Code;
        }

        public int GetHashCode(PharmacyGoods obj)
        {
            return obj.Code.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is PharmacyGoods)) return false;
            return Code == ((PharmacyGoods) obj).Code;
        }

        public override int GetHashCode()
        {
            return Code.GetHashCode();
        }
    }
}
