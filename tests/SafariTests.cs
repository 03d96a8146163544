namespace Tests
{
    using Xunit;

    public class SafariTests
    {
        [Fact]
        public void CheckISBN10Rules()
        {
            Assert.True(Safari.Safari.CheckISBN10("0-306-40615-2"));
            Assert.True(Safari.Safari.CheckISBN10("059622222x"));
            Assert.False(Safari.Safari.CheckISBN10("0306406153"));
            Assert.False(Safari.Safari.CheckISBN10("03064061522"));
        }

        [Fact]
        public void EmptyQueryGivesNoDocument()
        {
            Assert.Equal("Safari.oreilly.com", Safari.Safari.GetDesription());
            Assert.Null(new Safari.Safari(" - ").ReturnData());
        }
    }
}
