/*
 * Runs the Ozon plug-in against the local Sites proxy that the shared collection fixture starts,
 * so every search is answered from its catalogue. Each book is read back as an Item under Books.
 */
namespace Tests
{
    using System.Xml;
    using Xunit;

    [Collection("Sites")]
    public class OzonTests
    {
        [Fact]
        public void CheckISBN10Rules()
        {
            // The weighted sum 5×10+1×9+7×8+0×7+1×6+2×5+3×4+4×3+5×2+0×1 is 165 = 15×11, so the
            // check passes with or without hyphens. Ending in 1 instead gives 166, which fails.
            Assert.True(Ozon.Ozon.CheckISBN10("5-170-12345-0"));
            Assert.False(Ozon.Ozon.CheckISBN10("5170123451"));
            Assert.False(Ozon.Ozon.CheckISBN10("517012345"));
            // The weighted sum of these digits is 132 = 12×11, and the Safari test accepts them,
            // yet Ozon must reject them, so a right checksum alone does not pass here.
            Assert.False(Ozon.Ozon.CheckISBN10("0306406152"));
            // The first nine digits weigh 133, and X counted as 10 makes 143 = 13×11; a lowercase
            // x counts the same.
            Assert.True(Ozon.Ozon.CheckISBN10("5-352-00001-X"));
            Assert.True(Ozon.Ozon.CheckISBN10("535200001x"));
        }

        [Fact]
        public void SearchByHyphenatedTitleFindsTheBook()
        {
            XmlNodeList items = new Ozon.Ozon("Му-му").ReturnData().SelectNodes("Books/Item");
            Assert.Equal(1, items.Count);
            Assert.Equal("Му-му", items[0]["Title"].InnerText);
        }

        [Fact]
        public void EmptyQueryGivesNoDocument()
        {
            Assert.Equal("Ozon.ru", Ozon.Ozon.GetDesription());
            Assert.Null(new Ozon.Ozon(string.Empty).ReturnData());
        }

        [Fact]
        public void SearchByIsbn10GivesTheBook()
        {
            // The digits are given without hyphens, yet the Item's ISBN keeps the hyphens of
            // 5-170-12345-0.
            XmlNodeList items = new Ozon.Ozon("5170123450").ReturnData().SelectNodes("Books/Item");
            Assert.Equal(1, items.Count);
            string[] expected =
            {
                "Description", "Роман-эпопея, первый том", "Author", "Лев Толстой",
                "DetailPageURL", "http://www.ozon.ru/context/detail/id/1001", "Title", "Война и мир. Том 1",
                "Publisher", "АСТ", "Binding", "Твердый переплет", "PublicationDate", "2008-01-01",
                "NumberOfPages", "640", "ISBN", "5-170-12345-0", "ISBN13", "978-5-17-012345-2",
                "Length", "807", "Width", "531", "Height", "123",
                "SmallImage", "http://www.ozon.ru/multimedia/small/1001.jpg",
                "LargeImage", "http://www.ozon.ru/multimedia/large/1001.jpg",
                "FormattedPrice", "320 RUB", "Serie", "Классика",
            };
            for (int i = 0; i < expected.Length; i += 2)
            {
                Assert.Equal(expected[i + 1], items[0][expected[i]].InnerText);
            }
        }

        [Fact]
        public void SearchByTitleGivesEveryListedBook()
        {
            // An upper-case МИР still finds both volumes, in catalogue order.
            XmlNodeList items = new Ozon.Ozon("МИР").ReturnData().SelectNodes("Books/Item");
            Assert.Equal(2, items.Count);
            Assert.Equal("Война и мир. Том 1", items[0]["Title"].InnerText);
            Assert.Equal("Война и мир. Том 2", items[1]["Title"].InnerText);
            // 70x108/32 without a size in mm: 130x165 mm from the format table.
            Assert.Equal("512", items[1]["Width"].InnerText);
            // 130 mm and 165 mm match 512 and 650 as hundredths of an inch, for example 130 / 25.4
            // ≈ 5.12.
            Assert.Equal("650", items[1]["Length"].InnerText);
        }
    }
}
