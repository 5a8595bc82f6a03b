/*
 * Row model for a mixed list: a type tag plus at most one payload. The text constructor accepts
 * any type together with text, while the other two fix the type to a saved medicine or a recent
 * instruction. Any payload not set by the chosen constructor stays null.
 */
using System;
using Velrevel.shared.Classes;

namespace Velrevel.shared.ListObjects
{
    public class MainObject
    {
        public enum MainObjectType { NoInternetView, SectionHeaderDetail, SectionHeaderDetail2, SectionFooter, SavedMedicineItem, RecentInstruction }
        public MainObjectType Type { get; private set; }
        public string Text { get; private set; }
        public MedicineItem SavedMedicineItem { get; private set; }
        public Instruction RecentInstruction { get; private set; }

        public MainObject(MainObjectType type, string text)
        {
            Type = type;
            Text = text;
        }

        public MainObject(MedicineItem medicineItem)
        {
            Type = MainObjectType.SavedMedicineItem;
            SavedMedicineItem = medicineItem;
        }

        public MainObject(Instruction instruction)
        {
            Type = MainObjectType.RecentInstruction;
            RecentInstruction = instruction;
        }
    }
}
