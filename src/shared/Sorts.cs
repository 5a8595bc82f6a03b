/*
 * Sorts pharmacy results by straight-line distance from a location or by lowest price. Each method
 * replaces the caller's collection through its ref parameter with a newly built one.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps.Model;
using Velrevel.shared.Classes;

namespace Velrevel.shared {
    public static class Sorts {
		public static void ByDistanceTo(
			ref Dictionary<Pharmacy, List<Rest>> pharmaciesAndRests, 
			LatLng location) {
			pharmaciesAndRests = pharmaciesAndRests
				.OrderBy(pharmacyWithRests => location.DistanceTo(pharmacyWithRests.Key.Location))
				.ToDictionary(
					kvp => kvp.Key,
					x => x.Value
				);
		}

		public static void ByDistanceTo(ref List<Pharmacy> pharmacies, LatLng location) {
			pharmacies = pharmacies
				.OrderBy(pharmacy => location.DistanceTo(pharmacy.Location))
				.ToList();
		}
		
		public static void ByPrice(ref Dictionary<Pharmacy, List<Rest>> pharmaciesAndRests) {
			// Leaves the input as it is when it is empty or when its first pharmacy has no rests.
			// Otherwise each pharmacy is keyed on Price.Min of its first rest's Price and
			// ReservePrice, and pharmacies with no rests are keyed on a Price built from
			// Price.UnknownValue.
			if (pharmaciesAndRests.Count <= 0 || pharmaciesAndRests.First().Value.Count <= 0) return;
			pharmaciesAndRests = pharmaciesAndRests
				.OrderBy(x => x.Value.Count > 0 ? Price.Min(x.Value[0].Price, x.Value[0].ReservePrice) : new Price(Price.UnknownValue))
				.ToDictionary(
					kvp => kvp.Key,
					x => x.Value
				);
		}

		public static void ByPrice(ref List<Rest> rests) {
			if (rests.Count <= 0) return;
			rests = rests
				.OrderBy(r => Price.Min(r.Price, r.ReserveQuantity >= 1 ? r.ReservePrice : null))
				.ToList();
		}
    }
}
