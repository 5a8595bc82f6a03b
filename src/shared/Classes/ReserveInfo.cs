/*
 * Describes a placed reservation for display: the pharmacy, customer contacts, status data,
 * cancellation details and a list of line details.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Velrevel.shared.Classes
{
    public class ReserveInfo
    {
        public string Id { get; set; }
        public int Code { get; set; }
        public string CodeForUser { get; set; }
        public Pharmacy Pharmacy { get; set; }
        public string CustomerName { get; set; }
        public string CustomerPhone { get; set; }
        public string CustomerEmail { get; set; }
        public string Comment { get; set; }
        public Dictionary<int, string> StatusMap { get; set; }
        public int UserStatus { get; set; }
        public bool Cancel { get; set; }
        public string CancelReason { get; set; }
        public DateTime ReserveDate { get; set; }
        /// <summary>
        /// Starts as an empty list, so details can be added without a null check.
        /// </summary>
        public List<Detail> Details { get; set; } = new List<Detail>();

        public class Detail
        {
            private Price _price;

            public int InnerCode { get; set; }
            public string Name { get; set; }
            public string Producer { get; set; }
            public double PriceValue { get; set; }
            /// <summary>
            /// Built from PriceValue on first read and cached, so later changes to PriceValue do
            /// not show up in Price.
            /// </summary>
            public Price Price
            {
                get
                {
                    if (_price == null)
                    {
                        _price = new Price(PriceValue);
                    }
                    return _price;
                }
            }
            public int Quantity { get; set; }
            public bool NeedOrder { get; set; }
        }
    }
}
