/*
 * Holds a fixed set of event category names as static read-only string properties, each returning
 * a literal identical to its own property name. The struct has no instance state, so callers only
 * read its static members. Blank lines group related names: search, saved items, pharmacies,
 * region and map, history, reservations, dialogs, sign-in and settings.
 */
namespace Velrevel.shared
{
    /// <summary>
    /// Each member is an expression-bodied getter, not a const, so its value cannot appear in
    /// switch case labels or attribute arguments. The getter returns the same interned literal on
    /// every call.
    /// </summary>
    public struct GAEventCategory
    {
        /// <summary>
        /// Every value here matches its property name character for character. Renaming a property
        /// leaves its string unchanged, but editing a literal changes what every caller receives.
        /// </summary>
        public static string Search => "Search";
        public static string InstructionSearch => "InstructionSearch";
        public static string PharmaciesSearch => "PharmaciesSearch";
        public static string AnaloguesSearch => "AnaloguesSearch";

        /// <summary>
        /// AttemptToSaveInstruction and SaveInstruction are separate strings, so an attempt and a
        /// completed save stay distinguishable.
        /// </summary>
        public static string AttemptToSaveInstruction => "AttemptToSaveInstruction";
        public static string SaveInstruction => "SaveInstruction";
        public static string OpenSavedInstruction => "OpenSavedInstruction";
        public static string DeleteSavedInstruction => "DeleteSavedInstruction";

        public static string DosageButtonClick => "DosageButtonClick";
        public static string ExactDosageClick => "ExactDosageClick";
        public static string ShowAllDosageClick => "ShowAllDosageClick";
        /// <summary>
        /// The literal keeps the property's exact spelling, so any code matching on this string
        /// must use the same spelling.
        /// </summary>
        public static string PharmacysPhoneNumberClick => "PharmacysPhoneNumberClick";
        public static string PharmacyClick => "PharmacyClick";
        public static string ChangePharmaciesView => "ChangePharmaciesView";
        public static string ChangeSort => "ChangeSort";
        public static string ChangePharmacyInfoState => "ChangePharmacyInfoState";
        public static string AnalogueClick => "AnalogueClick";

        public static string GetRegion => "GetRegion";
        public static string OverQueryLimit => "OverQueryLimit";
        public static string UkraineBoundsZoom => "UkraineBoundsZoom";

		public static string OpenRecentInstruction => "OpenRecentInstruction";
		public static string DeleteRecentInstruction => "DeleteRecentInstruction";
		public static string SaveLast => "SaveLast";
		public static string DeleteSearchHistoryItem => "DeleteSearchHistoryItem";

		public static string Buy => "Buy";
		public static string RemoveBought => "RemoveBought";
		public static string RemoveBoughtPharmacy => "RemoveBoughtPharmacy";
		/// <summary>
		/// Reservation outcomes are four separate names: one success and three failures, split by
		/// quantity, price, or both, rather than one name with a detail value.
		/// </summary>
		public static string ReserveSuccess => "ReserveSuccess";
		public static string ReserveFailQuantity => "ReserveFailQuantity";
		public static string ReserveFailPrice => "ReserveFailPrice";
		public static string ReserveFailQuantityAndPrice => "ReserveFailQuantityAndPrice";

		public static string ShowRateDialog => "ShowRateDialog";
		public static string YesRateDialog => "YesRateDialog";
		public static string NoRateDialog => "NoRateDialog";
		public static string LeaveCommentDialog => "LeaveCommentDialog";
		public static string Share => "Share";

		public static string ChooseSearchResult => "ChooseSearchResult";
        public static string InstructionButtonClick => "InstructionButtonClick";
        public static string PharmaciesButtonClick => "PharmaciesButtonClick";
        public static string AnaloguesButtonClick => "AnaloguesButtonClick";
        public static string ChooseDosage => "ChooseDosage";
        public static string SharePharmacyInfo => "SharePharmacyInfo";
        public static string ShareReserveCode => "ShareReserveCode";
        public static string MapType => "MapType";
        public static string ChangeLanguage => "ChangeLanguage";

        public static string RemindPassword => "RemindPassword";
        public static string EnterEmailDialog => "EnterEmailDialog";
        public static string FacebookLogIn => "FacebookLogIn";
        public static string GoogleLogIn => "GoogleLogIn";
        public static string EmailLogIn => "EmailLogIn";
        public static string SignUp => "SignUp";
        public static string Feedback => "Feedback";
        public static string ChangeFilter => "ChangeFilter";
        public static string GoogleDirections => "GoogleDirections";

        /// <summary>
        /// AttemptToDeletePharmacy sits beside DeletePharmacy, giving distinct strings for the
        /// attempt and the completed deletion.
        /// </summary>
        public static string AttemptToDeletePharmacy => "AttemptToDeletePharmacy";
        public static string SavePharmacy => "SavePharmacy";
        public static string DeletePharmacy => "DeletePharmacy";
        public static string SaveTheMedicine => "SaveTheMedicine";
        public static string SavedMedicineItemClick => "SavedMedicineItemClick";
        public static string DeleteSavedMedicineItem => "DeleteSavedMedicineItem";
        public static string UserData => "UserData";
        public static string ChangePassword => "ChangePassword";
        public static string PharmaciesViewType => "PharmaciesViewType";
    }
}
