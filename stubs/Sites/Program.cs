// Stand-in for www.ozon.ru and safari.oreilly.com/xmlapi, which can't be reached here: an HTTP
// proxy on 127.0.0.1 that answers the plug-ins' requests from its catalogue (catalogue.xml).
// Start: mono Sites.exe PORT; the plug-ins reach it with http_proxy=http://127.0.0.1:PORT.
namespace Sites
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Xml;

    public static class Program
    {
        private static readonly Encoding Windows1251 = Encoding.GetEncoding(1251);

        private static readonly XmlDocument Catalogue = LoadCatalogue();

        public static void Main(string[] args)
        {
            TcpListener listener = Listen(int.Parse(args[0]));
            Console.WriteLine("Sites: HTTP proxy on " + listener.LocalEndpoint);
            Serve(listener);
        }

        /// <summary>Listens on the loopback address only; port 0 takes a free one.</summary>
        public static TcpListener Listen(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            return listener;
        }

        /// <summary>Answers one request a connection, each naming the absolute URL in its request line.</summary>
        public static void Serve(TcpListener listener)
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string[] requestLine = (reader.ReadLine() ?? string.Empty).Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }

                    Encoding encoding = Encoding.UTF8;
                    string type = "text/xml";
                    string page = null;
                    Uri url;
                    if (requestLine.Length > 1 && Uri.TryCreate(requestLine[1], UriKind.Absolute, out url))
                    {
                        int start = requestLine[1].IndexOf('?');
                        string query = start < 0 ? string.Empty : requestLine[1].Substring(start + 1);
                        if (url.Host == "www.ozon.ru")
                        {
                            encoding = Windows1251;
                            type = "text/html";
                            page = OzonPage(url.AbsolutePath, HttpUtility.ParseQueryString(query, Windows1251));
                        }
                        else if (url.Host == "safari.oreilly.com" && url.AbsolutePath == "/xmlapi/")
                        {
                            page = SafariAnswer(HttpUtility.ParseQueryString(query));
                        }
                    }

                    byte[] body = encoding.GetBytes(page ?? string.Empty);
                    byte[] head = Encoding.ASCII.GetBytes((page == null ? "HTTP/1.0 404 Not Found" : "HTTP/1.0 200 OK")
                        + "\r\nContent-Type: " + type + "; charset=" + encoding.WebName
                        + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
        }

        private static XmlDocument LoadCatalogue()
        {
            XmlDocument catalogue = new XmlDocument();
            using (Stream stream = typeof(Program).Assembly.GetManifestResourceStream("catalogue.xml"))
            {
                catalogue.Load(stream);
            }

            return catalogue;
        }

        /// <summary>
        /// The search answers the detail page of the book whose ISBN is the text as written, else a
        /// list of the books whose title holds the text; null for an unknown page.
        /// </summary>
        private static string OzonPage(string path, NameValueCollection query)
        {
            if (path == "/" && query["context"] == "search")
            {
                List<string> lines = new List<string>();
                string text = query["text"] ?? string.Empty;
                foreach (XmlElement book in Catalogue.SelectNodes("catalogue/ozon/book"))
                {
                    if (book.GetAttribute("isbn") == text)
                    {
                        return OzonDetail(book);
                    }

                    if (book.GetAttribute("title").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        string title = HttpUtility.HtmlEncode(book.GetAttribute("title"));
                        lines.Add("<a href=\"/context/detail/id/" + book.GetAttribute("id") + "/\" title=\"" + title + "\">" + title + "</a><br>");
                    }
                }

                lines.Insert(0, "<html><body><script>s.eVar12 = \"" + lines.Count + "\";</script>");
                lines.Add("</body></html>");
                return OzonLines(lines);
            }

            Match detail = Regex.Match(path, "^/context/detail/id/(\\d+)/?$");
            XmlElement found = detail.Success ? (XmlElement)Catalogue.SelectSingleNode("catalogue/ozon/book[@id = '" + detail.Groups[1].Value + "']") : null;
            return found == null ? null : OzonDetail(found);
        }

        private static string OzonDetail(XmlElement book)
        {
            string id = book.GetAttribute("id");
            string format = book.GetAttribute("format");
            string size = book.GetAttribute("size");
            string series = HttpUtility.HtmlEncode(book.GetAttribute("series"));
            List<string> lines = new List<string>
            {
                "<html><head>",
                "<meta name=\"description\" content=\"" + HttpUtility.HtmlEncode(book.GetAttribute("description")) + "\">",
                "</head><body>",
                "<select name=\"section\"><option title=\"В данном разделе\" value=\"" + book.GetAttribute("category") + "\">В данном разделе</option></select>",
                "<script>s.products = \";" + id + ";\";</script>",
                "<h1>" + HttpUtility.HtmlEncode(book.GetAttribute("title")) + "</h1>",
                "<div><big class=\"saleblock_price\">" + book.GetAttribute("price") + "</big> руб</div>",
            };
            foreach (XmlElement author in book.SelectNodes("author"))
            {
                lines.Add("<big><a href=\"/context/person/\" class=\"bigger\">" + HttpUtility.HtmlEncode(author.InnerText) + "</a></big>");
            }

            lines.Add("Серия: <a href=\"/context/detail/id/" + book.GetAttribute("seriesId") + "/\" title=\"" + series + "\">" + series + "</a>");
            lines.Add("<div class=\"small\"><a href=\"/context/publisher/\" title=\"Издательство\">" + HttpUtility.HtmlEncode(book.GetAttribute("publisher"))
                + "</a>, " + book.GetAttribute("year") + " г.<br>" + HttpUtility.HtmlEncode(book.GetAttribute("binding")) + ", " + book.GetAttribute("pages")
                + " стр.<br>ISBN " + book.GetAttribute("isbn") + ", " + book.GetAttribute("isbn13") + "<br><a href=\"/context/format/\">Формат</a>: "
                + (size.Length == 0 ? format : "<span title=\"" + size + "\">" + format + " (" + size + " мм)</span>") + "</div>");
            lines.Add("<img src=\"/multimedia/small/" + id + ".jpg\" onclick=\"ShowPicture(document.picture,'/multimedia/small/" + id
                + ".jpg','/multimedia/large/" + id + ".jpg');\">");
            lines.Add("</body></html>");
            return OzonLines(lines);
        }

        /// <summary>
        /// Each line starts with a space, as the site's indented markup does: the plug-in reads a
        /// page line by line after dropping the first character.
        /// </summary>
        private static string OzonLines(List<string> lines)
        {
            return " " + string.Join("\n ", lines) + "\n";
        }

        /// <summary>
        /// search=ISBN=N and search=TEXT list the ids of the books found; id=ID gives that book's record.
        /// </summary>
        private static string SafariAnswer(NameValueCollection query)
        {
            string id = query["id"];
            string search = query["search"] ?? string.Empty;
            StringBuilder answer = new StringBuilder("<safari>");
            foreach (XmlElement book in Catalogue.SelectNodes("catalogue/safari/book"))
            {
                if (id != null)
                {
                    if (book.GetAttribute("id") == id)
                    {
                        answer.Append(book.OuterXml);
                    }
                }
                else if (search.StartsWith("ISBN=")
                    ? IsbnCore(book["isbn"].InnerText.Replace("-", string.Empty)) == IsbnCore(search.Substring(5))
                    : book["title"].InnerText.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    answer.Append("<book id=\"" + book.GetAttribute("id") + "\"/>");
                }
            }

            return answer.Append("</safari>").ToString();
        }

        /// <summary>The nine digits that an ISBN-10 and its ISBN-13 (prefix 978) share.</summary>
        private static string IsbnCore(string isbn)
        {
            if (isbn.Length == 13 && isbn.StartsWith("978"))
            {
                return isbn.Substring(3, 9);
            }

            return isbn.Length == 10 ? isbn.Substring(0, 9) : isbn;
        }
    }
}
