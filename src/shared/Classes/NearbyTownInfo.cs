/*
 * Describes a nearby town: its pharmacies, keyed by SN-based equality and each mapped to its stock
 * list, plus a location and distance.
 */
using System.Collections.Generic;
using Android.Gms.Maps.Model;
using Newtonsoft.Json;
using Velrevel.shared.Converters;

namespace Velrevel.shared.Classes
{
    public class NearbyTownInfo
    {
        public string TownName { get; set; }
        public Dictionary<Pharmacy, List<Rest>> PharmaciesAndRests { get; set; }
        [JsonConverter(typeof(LatLngConverter))]
        public LatLng Location { get; set; }
        public double Distance { get; set; }
    }
}
