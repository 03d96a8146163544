/*
 * Runs the Safari plug-in through the same local Sites proxy as the Ozon tests. The proxy's xmlapi
 * lists book ids for a search and gives one record per id. The tests check the ISBN rules, the
 * empty query, and searches by ISBN-10, ISBN-13 and title.
 */
namespace Tests
{
    using System.Xml;
    using Xunit;

    [Collection("Sites")]
    public class SafariTests
    {
        [Fact]
        public void CheckISBN10Rules()
        {
            Assert.True(Safari.Safari.CheckISBN10("0-306-40615-2"));
            // The weighted sum is 209 = 19×11, with the lowercase x counted as 10.
            Assert.True(Safari.Safari.CheckISBN10("059622222x"));
            // The weighted sum is 133, which is not a multiple of 11.
            Assert.False(Safari.Safari.CheckISBN10("0306406153"));
            Assert.False(Safari.Safari.CheckISBN10("03064061522"));
        }

        [Fact]
        public void EmptyQueryGivesNoDocument()
        {
            Assert.Equal("Safari.oreilly.com", Safari.Safari.GetDesription());
            // Spaces and a hyphen alone count as an empty query and give null, as the empty string
            // does for Ozon.
            Assert.Null(new Safari.Safari(" - ").ReturnData());
        }

        [Fact]
        public void SearchByIsbn10GivesTheBook()
        {
            XmlNodeList items = new Safari.Safari("0-596-11111-8").ReturnData().SelectNodes("Books/Item");
            Assert.Equal(1, items.Count);
            string[] expected =
            {
                "Title", "Programming Web Services", "Edition", "2", "PublicationDate", "2006-05-15",
                "ISBN", "0596111118", "ISBN13", "9780596111113", "NumberOfPages", "416",
                "Publisher", "O'Reilly", "Description", "Building services that answer in XML.",
                "FormattedPrice", "$39.99", "DetailPageURL", "http://safari.oreilly.com/0596111118",
                "Author", "Anna Smith", "TOC", "Chapter 1. Requests\r\n1.1 URLs\r\nIndex\r\n",
                "SmallImage", "http://safari.oreilly.com/images/0596111118.jpg",
                "LargeImage", "http://www.oreilly.com/catalog/covers/0596111118_lrg.jpg",
            };
            for (int i = 0; i < expected.Length; i += 2)
            {
                Assert.Equal(expected[i + 1], items[0][expected[i]].InnerText);
            }

            Assert.Equal("Boris Orlov", items[0].SelectNodes("Author")[1].InnerText);
        }

        [Fact]
        public void SearchByIsbn13GivesTheBook()
        {
            // The proxy matches both forms on the nine digits 059622222 that they share. Weighted,
            // those nine give 199, which leaves 1 mod 11, so the check digit is 10, written X.
            XmlNodeList items = new Safari.Safari("978-0-596-22222-2").ReturnData().SelectNodes("Books/Item");
            Assert.Equal(1, items.Count);
            Assert.Equal("059622222X", items[0]["ISBN"].InnerText);
        }

        [Fact]
        public void SearchByTitleGivesEveryBookFound()
        {
            // The first book found lacks its date: it is left out and the others are still read.
            XmlNodeList items = new Safari.Safari("programming").ReturnData().SelectNodes("Books/Item");
            Assert.Equal(2, items.Count);
            Assert.Equal("Programming Web Services", items[0]["Title"].InnerText);
            Assert.Equal("Programming XML", items[1]["Title"].InnerText);
            // IDs count only the Items kept, so they stay 0 and 1 after the skipped book.
            Assert.Equal("0", items[0].Attributes["ID"].Value);
            Assert.Equal("1", items[1].Attributes["ID"].Value);

            // One match shows the whole text C# reached the search. Cut at # as a URL fragment,
            // the bare C would also match the c in Services above.
            items = new Safari.Safari("C#").ReturnData().SelectNodes("Books/Item");
            Assert.Equal(1, items.Count);
            Assert.Equal("Searching Text in C#", items[0]["Title"].InnerText);
        }
    }
}
