/*
 * Keeps a shopping cart as a list of per-pharmacy reservations. Json.NET serializes the list
 * through the private field, while the count and pharmacy properties are computed on each read and
 * left out of the JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Velrevel.shared.Classes
{
    public class Cart
    {
        [JsonProperty] private List<Reserve> _reserves = new List<Reserve>();

        [JsonIgnore]
        public int ReservesCount
        {
            get => _reserves.Count;
        }

        [JsonIgnore]
        public int ProductsCount
        {
            get
            {
                var count = 0;
                // Sums Quantity over every product of every reserve, so one reserve holding
                // quantities 2 and 1 and another holding 3 give 6.
                foreach (var reserve in _reserves)
                {
                    for (int i = 0; i < reserve.BoughtProducts.Count; i++)
                    {
                        count += reserve.BoughtProducts[i].Quantity;
                    }
                }
                return count;
            }
        }

        [JsonIgnore]
        public HashSet<Pharmacy> Pharmacies
        {
            // Rebuilt on each access; pharmacies with the same SN collapse into one entry.
            get => _reserves.Select(x => x.Pharmacy).ToHashSet();
        }

        public Reserve GetReserve(Pharmacy pharmacy)
        {
            // Returns the first reserve whose pharmacy has the same SN, or null when none does.
            return _reserves.Find(r => r.Pharmacy.Equals(pharmacy));
        }

        public Reserve GetReserve(int index)
        {
            return _reserves[index];
        }

        public void Add(Reserve reserve)
        {
            _reserves.Add(reserve);
        }

        public void Remove(Reserve reserve)
        {
            _reserves.Remove(reserve);
        }

        public void RemoveAt(int index)
        {
            _reserves.RemoveAt(index);
        }

        public int IndexOf(Reserve reserve)
        {
            return _reserves.IndexOf(reserve);
        }
    }
}
