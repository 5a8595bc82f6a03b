/*
 * A goods stock line at a pharmacy; ReservePrice starts as an unknown-value Price until it is set.
 */
namespace Velrevel.shared.Classes
{
    public class Rest
    {
        public PharmacyGoods PharmacyGood { get; set; }
        public Price Price { get; set; }
        public Price ReservePrice { get; set; } = new Price(Price.UnknownValueString);
        public int ReserveQuantity { get; set; }
    }
}
