/*
 * Row model for type-ahead entries: a type tag with either text or a MedicineItem. In both
 * constructors the caller picks the type, so nothing ties a type to the payload it carries.
 */
using System;
using Velrevel.shared.Classes;

namespace Velrevel.shared.ListObjects
{
    public class TypeAheadObject
    {
        public enum TypeAheadObjectType { RecentMedicineItem, SuggestedMedicineItem, Hint, FoundRecentMedicineItem, PharmaciesQuery }
        public TypeAheadObjectType Type { get; private set; }
        public string Text { get; private set; }
        public MedicineItem MedicineItem { get; private set; }

        public TypeAheadObject(TypeAheadObjectType type, string text)
        {
            Type = type;
            Text = text;
        }

        public TypeAheadObject(TypeAheadObjectType type, MedicineItem medicineItem)
        {
            Type = type;
            MedicineItem = medicineItem;
        }
    }
}
