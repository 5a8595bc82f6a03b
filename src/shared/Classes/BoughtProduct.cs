/*
 * One reserved goods line: the goods, its prices, the chosen quantity and a quantity limit.
 */
using System;

namespace Velrevel.shared.Classes
{
    public class BoughtProduct
    {
        public PharmacyGoods PharmacyGood { get; set; }
        public double Economy { get; set; }
        public double ReservePrice { get; set; }
        public int Quantity { get; set; }
        public int MaxQuantity { get; set; }

        /// <summary>
        /// Matches by goods Code through PharmacyGoods equality; a null argument gives false.
        /// </summary>
        public bool Equals(BoughtProduct x)
        {
            return this != null && x != null && PharmacyGood.Equals(x.PharmacyGood);
        }
    }
}
