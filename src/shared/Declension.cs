/*
 * Groups the shared enums for pharmacy filter and sort, search kind, screen kind and declension
 * form. None sets values, so each member's number is its position, starting at zero.
 */
namespace Velrevel.shared
{
    public static class Enums
    {
        public enum PharmaciesFilter
        {
            AllPharmacies,
            MyPharmacies,
            OpenNow,
            WithTheAbilityToReserve,
        }
        public enum PharmaciesSorting
        {
            ByDistance,
            ByPrice,
            ByRelevance,
        }
		public enum SearchType
		{
			Query,
			MedicineId,
			DosageId,
		}
		public enum ScreenType
		{
			Instruction,
			Analogues,
			SimpleInstruction,
		}
		public enum Declension
		{
            Nominativ,
            Genetiv,
            Plural,
        }
    }
}
