/*
 * Two small contracts: whether Google Play services are installed, and access to a
 * PharmaciesFragment.
 */
using Android.Support.V4.Widget;
using Velrevel.droid.Fragments;

namespace Velrevel.droid.Classes
{
    public interface IGooglePlayServicesChecker
    {
        bool GooglePlayServicesAreInstalled { get; }
    }
	public interface IPharmaciesFragmentContainer {
		PharmaciesFragment PharmaciesFragment { get; }
    }
}
