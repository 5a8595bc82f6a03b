namespace Velrevel.droid.Classes.Helpers
{
    /// <summary>
    /// Hint and Pharmacy rows are built by the base adapter, so they keep its view types 0 and 1.
    /// </summary>
    public enum CustomRowType
    {
        Hint = 0,
        Pharmacy = 1,
        Header = 2,
        NearbyTown = 3,
        NearbyTownHeader = 4,
    }
}
