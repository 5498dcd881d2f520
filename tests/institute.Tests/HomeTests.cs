/*
 * Drives the app through its text console to check the Home screen: it opens on the empty Messages
 * list, and Back from another tab returns to Messages before a second Back closes the app.
 */
using Xunit;

namespace institute.Tests
{
    public class HomeTests : AppTest
    {
        [Fact]
        public void StartShowsMessagesWithTheEmptyListLabel()
        {
            string screen = Start();

            Assert.StartsWith("== Home ==", screen);
            Assert.Contains("TextView lbl_message_no_item \"No messages\"", screen);
            Assert.Contains("Button btnStudentZone", screen);
        }

        [Fact]
        public void BackFromAnotherScreenReturnsToMessagesThenCloses()
        {
            Start();

            string screen = Console.Execute("tap btnTheSchool");
            // The School screen carries no toolbar or menu; both come back with the Messages list.
            Assert.DoesNotContain("Toolbar toolbar", screen);
            Assert.DoesNotContain("menu:", screen);

            screen = Execute("back", "lbl_message_no_item");
            Assert.Contains("Toolbar toolbar", screen);
            Assert.Contains("[message_refresh] Refresh", screen);
            Assert.StartsWith("== (no activity) ==", Console.Execute("back"));
        }
    }
}
