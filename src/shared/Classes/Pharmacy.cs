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
        /// <summary>
        /// Field delimiter for ToString and the string constructor; a value containing it would
        /// split into extra fields and shift every later index.
        /// </summary>
        private const string Separator = "|||||";
        private Schedule _scheduleValue;

        public int SN { get; set; }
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
            get => TownName + ", " + Address;
        }

        public Schedule ScheduleValue
        {
            get
            {
                // A blank Schedule returns null without caching, so it is retried on the next
                // read; once parsed, later changes to Schedule are not picked up.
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

        /// <summary>
        /// Fields 0 to 9 are required and parse failures throw. Fields 10 to 16 may be absent: a
        /// missing 10 leaves TownName.Value empty, and missing later ones leave their language
        /// value null.
        /// </summary>
        public Pharmacy(string pharmacyString)
        {
            var l = pharmacyString.Split(new[] { Separator }, StringSplitOptions.None);
            SN = System.Int32.Parse(l[0]);
            Name.Value = l[1];
            Address.Value = l[2];
            TownId = l[3];
            PhoneNumber = l[4];
            Schedule = l[5];
            Location = new LatLng(System.Double.Parse(l[6].ComaToDot(), CultureInfo.InvariantCulture), System.Double.Parse(l[7].ComaToDot(), CultureInfo.InvariantCulture));
            Zoom = System.Int32.Parse(l[8]);
            AreaId = l[9];
            try { TownName.Value = l[10]; } catch { TownName.Value = string.Empty; }
            try { Name.ValueRU = l[11]; } catch { }
            try { Name.ValueUK = l[12]; } catch { }
            try { Address.ValueRU = l[13]; } catch { }
            try { Address.ValueUK = l[14]; } catch { }
            try { TownName.ValueRU = l[15]; } catch { }
            try { TownName.ValueUK = l[16]; } catch { }
        }

        /// <summary>
        /// Field order must match the indexes read by the string constructor.
        /// </summary>
        public override string ToString()
        {
            return SN.ToString() + Separator + Name.Value + Separator + Address.Value + Separator + TownId + Separator + PhoneNumber + Separator + Schedule + Separator + Location.Latitude.ToString() + Separator + Location.Longitude.ToString() + Separator + Zoom.ToString() + Separator + AreaId + Separator + TownName.Value + Separator + Name.ValueRU + Separator + Name.ValueUK + Separator + Address.ValueRU + Separator + Address.ValueUK + Separator + TownName.ValueRU + Separator + TownName.ValueUK;
        }

        /// <summary>
        /// Pharmacies are equal by SN alone; x must not be null.
        /// </summary>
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
