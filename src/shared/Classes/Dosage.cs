/*
 * Plain data holders for dosage forms, medicine-dosage pairs, priced goods and titled groups of
 * goods. None of them has logic beyond FullName.
 */
namespace Velrevel.shared.Classes
{
    public class Dosage
    {
        public int DosageId { get; set; }
        public string DosageTitle { get; set; }
        public string ProducerId { get; set; }
        public string ProducerTitle { get; set; }
        public int InstructionGroup { get; set; }
        public string AnalogueGroup { get; set; }
    }

    public class DosageItem
    {
        public string MedicineId { get; set; }
        public string MedicineName { get; set; }
        public int DosageId { get; set; }
        public string DosageName { get; set; }
        public string DosageName2 { get; set; }
        public string ProducerId { get; set; }
        public string ProducerName { get; set; }
    }
    
    /// <summary>
    /// Links a dosage to a medicine and carries its Price; Group gathers these under one Title.
    /// </summary>
    public class Goods
    {
        public int DosageId { get; set; }
        public string MedicineId { get; set; }
        public string MedicineName { get; set; }
        public string DosageName { get; set; }
        public string DosageProducer { get; set; }
        public Price DosagePrice { get; set; }
        /// <summary>
        /// Read-only alias, so assigning DosageName also changes FullName.
        /// </summary>
        public string FullName => DosageName;
    }

    public class Group
    {
        public string Title { get; set; }
        public System.Collections.Generic.List<Goods> Goods { get; set; }
    }
}
