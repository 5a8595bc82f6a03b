/*
 * A reservation groups bought products under one pharmacy with a Guid id. The nested document and
 * row classes mirror the reservation payload; their Status and RowStatus strings are compared with
 * the constants here. Preserve keeps all their members from being stripped by the linker.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Velrevel.shared.Classes
{
    public class Reserve
    {
        /// <summary>
        /// Statuses are strings, so a match must be exact: "0.00" is not "0".
        /// </summary>
        public const string ReserveStatus_Success = "0.00";
        public const string ReserveStatus_Fail = "-1";

        /// <summary>
        /// Row codes mark a rejected row for quantity, price, or both.
        /// </summary>
        public const string RowStatus_Fail_Quantity = "-1";
        public const string RowStatus_Fail_Price = "-2";
        public const string RowStatus_Fail_QuantityAndPrice = "-3";

        public Guid Id { get; set; }
        public Pharmacy Pharmacy { get; set; }
        /// <summary>
        /// Starts as an empty list, so products can be added without a null check.
        /// </summary>
        public List<BoughtProduct> BoughtProducts { get; set; } = new List<BoughtProduct>();

        #region Http Classes

        [Preserve(AllMembers = true)]
        public class AppReserveDocument
        {
            public Guid ID { get; set; }
            public int Code { get; set; }
            public string BranchSerialNumber { get; set; }
            public string Comment { get; set; }
            public DateTime DateTimeCreated { get; set; }
            public DateTime DateTimeLastModified { get; set; }
            public string Status { get; set; }
            public string Customer { get; set; }
            public string CustomerPhone { get; set; }
            public string CustomerEmail { get; set; }
            public List<AppReserveDocumentRow> Rows { get; set; } = new List<AppReserveDocumentRow>();
            public int Cancel { get; set; }
            public string CancelReason { get; set; }
            public Guid ID_User { get; set; }
            public string WebSource { get; set; }
        }

        [Preserve(AllMembers = true)]
        public class AppReserveDocumentRow
        {
            public Guid ID_ReserveDocDH { get; set; }
            public int GoodsCode { get; set; }
            public string Goods_Name { get; set; }
            public string Goods_Producer { get; set; }
            /// <summary>
            /// The requested quantity is an int, while the shipped QtyShip and PriceShip are
            /// doubles.
            /// </summary>
            public int Qty { get; set; }
            public double Price { get; set; }
            public string RowStatus { get; set; }
            public double QtyShip { get; set; }
            public double PriceShip { get; set; }
            public int NeedOrder { get; set; }
        }

        #endregion
    }
}
