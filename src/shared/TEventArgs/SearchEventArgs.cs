/*
 * Carries a search event holding either a picked MedicineItem, with Type 0 and no Query, or a type
 * code with query text.
 */
using System;
using Velrevel.shared.Classes;

namespace Velrevel.shared.TEventArgs
{
    public class SearchEventArgs : EventArgs
    {
        public int Type { get; private set; }
        public string Query { get; private set; }
        public MedicineItem MedicineItem { get; private set; }

        public SearchEventArgs(MedicineItem medicineItem)
        {
            MedicineItem = medicineItem;
        }

        public SearchEventArgs(int type, string query)
        {
            Type = type;
            Query = query;
        }
    }
}
