using System.Collections.Generic;
using Android.Gms.Maps.Model;

namespace Velrevel.droid.Classes
{
    /// <summary>
    /// Markers are the same when their ids are, whichever wrapper object carries them.
    /// </summary>
    public class MarkerEqualityComparer : IEqualityComparer<Marker>
    {
        public bool Equals(Marker x, Marker y)
        {
            return x?.Id == y?.Id;
        }

        public int GetHashCode(Marker obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
