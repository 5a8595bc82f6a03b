/*
 * Models a pharmacy that round-trips through a flat string. The string constructor splits on a
 * five-pipe separator into up to 17 fields, and ToString writes them back in the same order.
 * Equality and hashing use only SN, and the parsed Schedule object is built lazily on first read.
 */
using Android.Gms.Maps.Model;
using Java.Lang;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Velrevel.shared.Converters;

namespace Velrevel.shared.Classes
{
    [TypeConverter(typeof(PharmacyConverter))]
    public class Pharmacy : IEqualityComparer<Pharmacy>
    {
        private const string Separator = "|||||";
        private Schedule _scheduleValue;

        public int SN { get; set; }
        /// <summary>
        /// The setters are private; the string constructor fills these pre-built instances field by
        /// field.
        /// </summary>
        public MultilingualProperty Name { get; private set; } = new MultilingualProperty();
        public MultilingualProperty Address { get; private set; } = new MultilingualProperty();
        public MultilingualProperty TownName { get; private set; } = new MultilingualProperty();
        public string TownId { get; set; }
        public string PhoneNumber { get; set; }
        public string Schedule { get; set; }
        public LatLng Location { get; set; }
        public int Zoom { get; set; }
        public string AreaId { get; set; }

        public string FullTownAddress
        {
            // Uses each part's implicit string conversion, giving "Town, Address" in the current
            // language.
            get => TownName + ", " + Address;
        }

        public Schedule ScheduleValue
        {
            get
            {
                // Caches the parsed schedule after the first non-blank read. A blank Schedule
                // returns null without caching, and once a value is cached, later changes to
                // Schedule are not picked up.
                if (_scheduleValue == null)
                {
                    if (string.IsNullOrWhiteSpace(Schedule))
                    {
                        return null;
                    }
                    _scheduleValue = new Schedule(Schedule);
                }
                return _scheduleValue;
            }
        }

        public Pharmacy()
        {
        }

        public Pharmacy(string pharmacyString)
        {
            // Fields 0 to 9 are required, and a malformed number there throws. Field 10 falls back
            // to empty, and localized fields 11 to 16 are left unset when absent.
            var fields = pharmacyString.Split(new[] { Separator }, StringSplitOptions.None);
            SN = System.Int32.Parse(fields[0]);
            Name.Value = fields[1];
            Address.Value = fields[2];
            TownId = fields[3];
            PhoneNumber = fields[4];
            Schedule = fields[5];
            // Coordinates pass through ComaToDot and are then parsed with the invariant culture.
            Location = new LatLng(System.Double.Parse(fields[6].ComaToDot(), CultureInfo.InvariantCulture), System.Double.Parse(fields[7].ComaToDot(), CultureInfo.InvariantCulture));
            Zoom = System.Int32.Parse(fields[8]);
            AreaId = fields[9];
            try { TownName.Value = fields[10]; } catch { TownName.Value = string.Empty; }
            try { Name.ValueRU = fields[11]; } catch { }
            try { Name.ValueUK = fields[12]; } catch { }
            try { Address.ValueRU = fields[13]; } catch { }
            try { Address.ValueUK = fields[14]; } catch { }
            try { TownName.ValueRU = fields[15]; } catch { }
            try { TownName.ValueUK = fields[16]; } catch { }
        }

        public override string ToString()
        {
            // Null parts concatenate as empty text, so they come back as empty strings after
            // parsing. Coordinates are written in the current culture's number format.
            return SN.ToString() + Separator + Name.Value + Separator + Address.Value + Separator + TownId + Separator + PhoneNumber + Separator + Schedule + Separator + Location.Latitude.ToString() + Separator + Location.Longitude.ToString() + Separator + Zoom.ToString() + Separator + AreaId + Separator + TownName.Value + Separator + Name.ValueRU + Separator + Name.ValueUK + Separator + Address.ValueRU + Separator + Address.ValueUK + Separator + TownName.ValueRU + Separator + TownName.ValueUK;
        }

        public bool Equals(Pharmacy x)
        {
            return SN == x.SN;
        }

        public bool Equals(Pharmacy x, Pharmacy y)
        {
            return x.SN == y.SN;
        }

        public int GetHashCode(Pharmacy obj)
        {
            return obj.SN.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is Pharmacy)) return false;
            return SN == ((Pharmacy) obj).SN;
        }

        public override int GetHashCode()
        {
            return SN.GetHashCode();
        }
    }
}
