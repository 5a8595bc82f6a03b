/*
 * Represents the user's chosen area: a town and area with bounding corners, an optional precise
 * point and address, and helpers that derive a display address and a centre. The point (0,0) marks
 * the absence of a precise location. The region is stored as JSON under one key, and Load first
 * migrates two older storage layouts before reading it.
 */
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Velrevel.shared.Converters;

namespace Velrevel.shared.Classes
{
    public class Region
    {
        public string Id { get; set; }

        public string AreaName { get; set; }
        public string TownName { get; set; }

        [JsonConverter(typeof(LatLngConverter))]
        public LatLng Northeast { get; set; } = new LatLng(0, 0);
        [JsonConverter(typeof(LatLngConverter))]
        public LatLng Southwest { get; set; } = new LatLng(0, 0);
        [JsonConverter(typeof(LatLngConverter))]
        public LatLng PreciseLocation { get; set; } = new LatLng(0, 0);

        public string AreaId { get; set; }
        public string PreciseAddress { get; set; }

        public string FormattedAddress
        {
            get
            {
                // Precedence: the precise address, then "Town, Area" when both are non-blank, then
                // a fixed literal.
                if (!string.IsNullOrWhiteSpace(PreciseAddress)) return PreciseAddress;
                if (!string.IsNullOrWhiteSpace(AreaName) && !string.IsNullOrWhiteSpace(TownName)) return $"{TownName}, {AreaName}";
                return "Украина";
            }
        }

        public bool IsASuggestionFromVelrevelAPI
        {
            // Depends only on AreaName being non-blank; no other field is checked.
            get => !string.IsNullOrWhiteSpace(AreaName);
        }

        public bool IsPrecisePlace
        {
            // Compares against the (0,0) marker that MakeNotPrecisePlace sets.
            get => !PreciseLocation.Equals(new LatLng(0, 0));
        }

        public LatLng CityCenter
        {
            // Averages the corners: Northeast (50.6, 30.8) and Southwest (50.2, 30.2) give (50.4,
            // 30.5). With the default corners the result is (0,0).
            get => new LatLng((Northeast.Latitude + Southwest.Latitude) / 2, (Northeast.Longitude + Southwest.Longitude) / 2);
        }

        public void MakeNotPrecisePlace()
        {
            PreciseLocation = new LatLng(0, 0);
        }

        #region Copy

        /// <summary>
        /// Same as the method below plus PreciseAddress; neither method touches the target's
        /// PreciseLocation.
        /// </summary>
        public void CopyAllButPreciseLocationTo(Region region)
        {
            CopyAllButPreciseLocationAndAddressTo(region);
            region.PreciseAddress = PreciseAddress;
        }

        public void CopyAllButPreciseLocationAndAddressTo(Region region)
        {
            region.Id = Id;
            region.AreaName = AreaName;
            region.TownName = TownName;
            region.Northeast = Northeast;
            region.Southwest = Southwest;
            region.AreaId = AreaId;
        }

        #endregion

        #region Shared Preferences

        public void Save(ISharedPreferencesEditor edit)
        {
            // Only queues the value; the caller must apply or commit the editor.
            edit.PutString("regionV3", JsonConvert.SerializeObject(this));
        }

        public static Region Load(ISharedPreferences pref)
        {
            var edit = pref.Edit();

            // An old "region" entry counts as present when its Id differs from a fresh Region's
            // null Id, because Equals compares Id alone. That entry is dropped rather than
            // converted, and location auto-update is switched on instead.
            var oldDefaultRegion = JsonConvert.DeserializeObject<Region>(pref.GetString("region",
                JsonConvert.SerializeObject(new Region())));
            if (!oldDefaultRegion.Equals(new Region()))
            {
                edit.PutBoolean("autoupdateLocation", true);
                edit.Remove("region");
                edit.Apply();
            }

            var defaultRegion = JsonConvert.DeserializeObject<Region>(pref.GetString("regionV2",
                JsonConvert.SerializeObject(new Region())));
            // A V2 region kept its coordinates as separate strings, and any missing one defaults
            // to "0". The six values are rebuilt, the result is rewritten as JSON under
            // "regionV3", and all V2 keys are removed.
            if (!defaultRegion.Equals(new Region()))
            {
                defaultRegion.PreciseLocation = new LatLng(
                    double.Parse(pref.GetString("regionPL1V2", "0").ComaToDot(), CultureInfo.InvariantCulture),
                    double.Parse(pref.GetString("regionPL2V2", "0").ComaToDot(), CultureInfo.InvariantCulture));
                defaultRegion.Northeast = new LatLng(
                    double.Parse(pref.GetString("regionNE1V2", "0").ComaToDot(), CultureInfo.InvariantCulture),
                    double.Parse(pref.GetString("regionNE2V2", "0").ComaToDot(), CultureInfo.InvariantCulture));
                defaultRegion.Southwest = new LatLng(
                    double.Parse(pref.GetString("regionSW1V2", "0").ComaToDot(), CultureInfo.InvariantCulture),
                    double.Parse(pref.GetString("regionSW2V2", "0").ComaToDot(), CultureInfo.InvariantCulture));
                edit.PutString("regionV3", JsonConvert.SerializeObject(defaultRegion));
                edit.Remove("regionV2");
                edit.Remove("regionPL1V2");
                edit.Remove("regionPL2V2");
                edit.Remove("regionNE1V2");
                edit.Remove("regionNE2V2");
                edit.Remove("regionSW1V2");
                edit.Remove("regionSW2V2");
                edit.Apply();

                return defaultRegion;
            }

            // Without a migration, returns the stored V3 region, or a fresh Region with null
            // fields and (0,0) points.
            defaultRegion = JsonConvert.DeserializeObject<Region>(pref.GetString("regionV3", JsonConvert.SerializeObject(new Region())));
            return defaultRegion;
        }

        #endregion

        #region Equality

        /// <summary>
        /// Compares Id only, so two regions with null Id are equal.
        /// </summary>
        public bool Equals(Region x)
        {
            return Id == x.Id;
        }

        #endregion
    }
}
