/*
 * Tests of the medicine screen: its buttons, the dosage list shown when a medicine's dosages
 * differ, the analogues list and the offline state. Open types a query, passes RunUntil the hint
 * text built from that query, and opens the first suggestion, returning that screen. Each test
 * owns one AppSession and moves between screens with "back".
 */
using Xunit;

namespace Velrevel.Tests
{
    public class MedicineTests
    {
        /// <summary>
        /// Returns the medicine screen so the caller can assert on it directly; the query also
        /// makes up the hint text handed to RunUntil.
        /// </summary>
        private static string Open(AppSession app, string query)
        {
            app.RunUntil("аптеки с " + query, "type searchEditText " + query);
            return app.Run("row typeAheadRecyclerView 0");
        }

        [Fact]
        public void MedicineScreenButtonsAndTheDosageListWhenDosagesDiffer()
        {
            using (var app = new AppSession())
            {
                // Анальгин's two dosages share one instruction but have different analogues.
                var screen = Open(app, "анал");
                // The medicine screen opens with its name and an enabled save button.
                Assert.Contains("MedicineName TextView \"Анальгин\"", screen);
                Assert.Contains("SaveTheMedicineButton Button \"Сохранить препарат\"", screen);

                // With one shared instruction the button goes straight to it, headed by the
                // medicine name rather than by a dosage title.
                screen = app.Run("click InstructionButton");
                Assert.Contains("activity: InstructionActivity", screen);
                Assert.Contains("medicineHeader TextView \"Анальгин\"", screen);

                // Analogues differ per dosage, so this button first lists the dosages, both of
                // them here.
                screen = app.Run("back", "click AnaloguesButton");
                Assert.Contains("activity: DosagesActivity", screen);
                Assert.Contains("\"табл. 500 мг №10\"", screen);
                Assert.Contains("\"р-р д/ин. 50% 2 мл №10\"", screen);

                // The pharmacies screen is titled with the medicine's name.
                Assert.Contains("activity: PharmaciesActivity \"Анальгин\"", app.Run("back", "click PharmaciesButton"));
            }
        }

        [Fact]
        public void AnaloguesListAndOpen()
        {
            using (var app = new AppSession())
            {
                Open(app, "нур");
                // Row 1 of the dosage list opens that dosage's analogues; each analogue row shows
                // its dosage name and its producer.
                var screen = app.Run("click AnaloguesButton", "row recyclerView 1");
                Assert.Contains("activity: AnaloguesActivity", screen);
                Assert.Contains("\"Ибупрофен 200 мг, таблетки\"", screen);
                Assert.Contains("RepositoryDosageName TextView \"Ибупрофен табл. 200 мг №50\"", screen);
                Assert.Contains("RepositoryDosageProducer TextView \"Дарница\"", screen);

                // Opening an analogue leads to that medicine's own screen.
                screen = app.Run("row analoguesRecyclerView 2");
                Assert.Contains("activity: MedicineActivity", screen);
                Assert.Contains("MedicineName TextView \"Ибупрофен\"", screen);

                // The suspension has no analogues.
                Assert.Contains("noAnaloguesText TextView \"Аналоги не найдены\"", app.Run("back", "back", "row recyclerView 2"));
            }
        }

        [Fact]
        public void OfflineAnUnsavedMedicineHasNoButtons()
        {
            using (var app = new AppSession())
            {
                app.RunUntil("аптеки с нур", "type searchEditText нур");
                // Going offline before opening a medicine that has no saved copy in this session
                // leaves nothing to show, so both buttons are disabled and the message appears.
                var screen = app.Run("offline", "row typeAheadRecyclerView 0");
                Assert.Contains("InstructionButton Button \"Инструкция\" (disabled)", screen);
                Assert.Contains("AnaloguesButton Button \"Аналоги\" (disabled)", screen);
                Assert.Contains("message: Нет подключения к интернету", screen);
            }
        }
    }
}
