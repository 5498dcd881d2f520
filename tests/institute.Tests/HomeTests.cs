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
    }
}
