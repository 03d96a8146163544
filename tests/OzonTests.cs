namespace Tests
{
    using Xunit;

    public class OzonTests
    {
        [Fact]
        public void CheckISBN10Rules()
        {
            Assert.True(Ozon.Ozon.CheckISBN10("5-170-12345-0"));
            Assert.False(Ozon.Ozon.CheckISBN10("5170123451"));
            Assert.False(Ozon.Ozon.CheckISBN10("517012345"));
            Assert.False(Ozon.Ozon.CheckISBN10("0306406152"));
        }

        [Fact]
        public void EmptyQueryGivesNoDocument()
        {
            Assert.Equal("Ozon.ru", Ozon.Ozon.GetDesription());
            Assert.Null(new Ozon.Ozon(string.Empty).ReturnData());
        }
    }
}
