/*
 * End-to-end tests of medicine instructions, driven through an AppSession with text commands such
 * as "type", "row", "click", "back" and "offline"; each Run returns the screen as text, and the
 * asserts search that text. Within one test the steps build on each other. An instruction opened
 * or a medicine saved early on is what the later offline steps find on the main screen, so the
 * order of the Run calls matters. Each test opens its own session in a using block, so nothing
 * carries over from one test to the next.
 */
using Xunit;

namespace Velrevel.Tests
{
    public class InstructionTests
    {
        [Fact]
        public void InstructionByMedicineAndByDosageThenAmongTheRecentInstructions()
        {
            using (var app = new AppSession())
            {
                // Цитрамон has one dosage, so its instruction opens at once under the medicine's name.
                app.RunUntil("аптеки с цитр", "type searchEditText цитр");
                var screen = app.Run("row typeAheadRecyclerView 0", "click InstructionButton");
                Assert.Contains("activity: InstructionActivity", screen);
                Assert.Contains("medicineHeader TextView \"Цитрамон\"", screen);
                // The section heading from the instruction body shows that the text itself loaded,
                // not just the header.
                Assert.Contains("Показания.", screen);

                // Two backs leave the instruction and medicine screens, so the search field can
                // take the next query.
                app.RunUntil("аптеки с нур", "back", "back", "type searchEditText нур");
                // Нурофен has several dosages, so the instruction button leads through a list
                // where row 2 is picked; the header then names that dosage instead of the
                // medicine.
                screen = app.Run("row typeAheadRecyclerView 0", "click InstructionButton", "row recyclerView 2");
                Assert.Contains("medicineHeader TextView \"сусп. д/детей 100 мг/5 мл 100 мл\"", screen);
                Assert.Contains("Жар и боль у детей", screen);

                // Back on the main screen, both instructions are listed as recent: the
                // single-dosage one by its medicine name in the text field, the dosage one by its
                // title in text2.
                screen = app.Run("back", "back", "back");
                Assert.Contains("Недавно просмотренные", screen);
                Assert.Contains("text TextView \"Цитрамон\"", screen);
                Assert.Contains("text2 TextView \"сусп. д/детей 100 мг/5 мл 100 мл\"", screen);

                // A recent instruction opens without the network; its remove button drops it (the no-internet row comes first).
                screen = app.Run("offline", "row mainRecyclerView 2");
                // Offline, the recent entry opens SimpleInstructionActivity rather than the online
                // InstructionActivity, and it still shows the stored text.
                Assert.Contains("activity: SimpleInstructionActivity", screen);
                Assert.Contains("Жар и боль у детей", screen);
                screen = app.Run("back", "row mainRecyclerView 3 remove_button");
                // Only the dosage entry goes while the Цитрамон entry stays, so the remove button
                // acts on its own row alone.
                Assert.DoesNotContain("сусп.", screen);
                Assert.Contains("text TextView \"Цитрамон\"", screen);
            }
        }

        [Fact]
        public void SavedMedicineReadOfflineThenRemovedFromTheMainScreen()
        {
            using (var app = new AppSession())
            {
                app.RunUntil("аптеки с нур", "type searchEditText нур");
                // The backend out of reach: the user is told and can save again.
                app.Run("row typeAheadRecyclerView 0");
                // The backend is cut only after the medicine screen has loaded, so the failure
                // comes from the save itself.
                app.BackendReachable(false);
                var screen = app.Run("click SaveTheMedicineButton");
                Assert.Contains("message: Нет подключения к интернету", screen);
                // Carriage returns are stripped so the newline after the label matches on either
                // line ending; a label with no "(disabled)" suffix means the button stays usable,
                // and no progressBar is left behind.
                Assert.Contains("SaveTheMedicineButton Button \"Сохранить препарат\"\n", screen.Replace("\r", ""));
                Assert.DoesNotContain("progressBar", screen);
                app.BackendReachable(true);
                // The positive button dismisses the no-internet message before the second save;
                // after it succeeds the button is disabled, so the medicine can't be saved twice.
                screen = app.Run("dialog positive", "click SaveTheMedicineButton");
                Assert.Contains("toast: Препарат сохранён", screen);
                Assert.Contains("SaveTheMedicineButton Button \"Сохранить препарат\" (disabled)", screen);
                screen = app.Run("back");
                // The saved medicine then shows up in its own section on the main screen.
                Assert.Contains("Сохранённые препараты", screen);

                // Offline, row 1 opens the saved medicine, and its instruction comes from the
                // saved copy in SimpleInstructionActivity.
                screen = app.Run("offline", "row mainRecyclerView 1", "click InstructionButton", "row recyclerView 2");
                Assert.Contains("activity: SimpleInstructionActivity", screen);
                Assert.Contains("Жар и боль у детей", screen);

                // Offline the no-internet row leads the list; the medicine goes with its instructions.
                screen = app.Run("back", "back", "back", "row mainRecyclerView 2 remove_button");
                // Removing the only saved medicine drops the section heading and leaves the empty
                // view.
                Assert.DoesNotContain("Сохранённые препараты", screen);
                Assert.Contains("mainEmptyView", screen);
                // With the saved copy gone, the offline medicine screen disables the instruction
                // button again.
                Assert.Contains("InstructionButton Button \"Инструкция\" (disabled)", app.Run("row typeAheadRecyclerView 0"));
            }
        }
    }
}
