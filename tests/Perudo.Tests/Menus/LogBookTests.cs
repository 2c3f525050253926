using System.Linq;
using Xunit;

namespace Perudo.Tests.Menus
{
    public class LogBookTests : World
    {
        [Fact]
        public void TheLogBookShowsTheEntriesUpToTheMapIndexAndCountsTheUnreadOnes()
        {
            LoadProfile();
            LogBook book = Service<LogBookService>().LogBook;
            int changes = 0;
            book.OnReadCountChange += () => changes++;

            Profile.MapIndex = 2;
            Assert.Equal(new[] { "The Old Tavern", "Setting Sail", "The Wreck" }, book.UnlockedEntries.Select(entry => entry.title));
            Assert.Equal(2, book.UnreadCount);
            Assert.Equal(1, changes);

            // Reading the book moves the profile's last read entry.
            book.LastReadIndex = 2;
            Assert.Equal(2, Profile.LastLogRead);
            Assert.Equal(0, book.UnreadCount);
            Assert.Equal(2, changes);

            // Past the last entry, all of them are there.
            Profile.MapIndex = 40;
            Assert.Equal(4, book.UnlockedEntries.Count);
            Assert.Equal(1, book.UnreadCount);
        }

        [Fact]
        public void TheLogBookFollowsTheProfileOfEachLogin()
        {
            LoadProfile();
            LogBook book = Service<LogBookService>().LogBook;
            int changes = 0;
            book.OnReadCountChange += () => changes++;

            // A sign-in loads the profile anew; the unread badge hears of it and of its changes.
            LoadProfile();
            Assert.Equal(1, changes);
            Profile.MapIndex = 1;
            Assert.Equal(2, changes);
            Assert.Equal(1, book.UnreadCount);
        }
    }
}
