// The start: does the host's part and no more. Creates the plug-in named by the first argument
// with the query, prints its source name and then the XML document of books that it returns.
namespace Example
{
    using System;
    using System.Xml;

    public static class Program
    {
        public static int Main(string[] args)
        {
            string query = args.Length > 1 ? args[1] : string.Empty;
            XmlDocument books;
            if (args.Length > 0 && args[0] == "Ozon")
            {
                Console.WriteLine(Ozon.Ozon.GetDesription());
                books = new Ozon.Ozon(query).ReturnData();
            }
            else if (args.Length > 0 && args[0] == "Safari")
            {
                Console.WriteLine(Safari.Safari.GetDesription());
                books = new Safari.Safari(query).ReturnData();
            }
            else
            {
                Console.Error.WriteLine("usage: Example.exe Ozon|Safari QUERY");
                return 2;
            }

            if (books == null)
            {
                Console.WriteLine("No books: the query is empty.");
            }
            else
            {
                books.Save(Console.Out);
                Console.WriteLine();
            }

            return 0;
        }
    }
}
