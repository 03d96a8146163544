namespace Ozon
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Xml;
    using global::Ozon.Properties;
    using global::Ozon.ru.ozon.www;

    /// <summary>
    /// Данный класс реализует поиск в Озоне по страницам Ozon.ru(WebPage).
    /// Методы для поиска через API Озона сейчас не вызываются.
    /// </summary>
    public class Ozon
    {
        /// <summary>
        /// Regular Expression for finding Authers
        /// </summary>

        private const string regAuthors = @"<a href.*?class=""bigger"">(.*?)<\/a><\/big>";

        /// <summary>
        /// Regular expression for finding ozon's CategoryID
        /// </summary>
        private const string regCategoryId = @"title=""В данном разделе"" value=""(\d+)""";

        /// <summary>
        /// Regular expression for finding website complex-parameter
        /// </summary>
        private const string regComplexParam =
            @".*class=""small"".*?<a.*?>(.*?)<\/A>,* *(\d+).*?<br.*?(\d+).*?ISBN.*?;([\d-]+[\w]).*?a>: ([\dx\/]+)";

        /// <summary>
        /// Regular expression for finding website complex_parametr2
        /// </summary>
        private const string regComplex = @"title=""Издательство"">(.*)</div>";

        /// <summary>
        /// Regular expression for finding Publisher
        /// </summary>
        private const string regPublisher = @"title=""Издательство"">(.*?)</a";

        /// <summary>
        /// Regular expression for finding Year
        /// </summary>
        private const string regYear = @"(\d{4}) г.";

        /// <summary>
        /// Regular expression for finding Paperback and NumberOfPages
        /// </summary>
        private const string regPaprebackPages = @"<br>(.*), (\d*).*<br>ISBN";

        /// <summary>
        /// Regular expression for finding ISBN13.
        /// for finding ISBN10 doesn't work because Regex not cheking IsbnCode
        /// </summary>
        private const string regISBN13 = @"(\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?([0-9xX][- ]?)\d[- ]?\d[- ]?\d[- ]?)";

        /// <summary>
        /// Regular expession for finding ISBN10(not work to fullything)
        /// </summary>
        private const string regISBN10 = @"(\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?\d[- ]?[0-9xX])";

        /// <summary>
        /// Regular expression for finding covers
        /// </summary>
        private const string regCovers = @"\(document.picture,'(.*?)','(.*?)'.*\);";

        /// <summary>
        /// Description of the source
        /// assign in a static string because it should be accessed in another classes
        /// </summary>
        private static string strDescription = "Ozon.ru";

        /// <summary>
        /// Regular expression for finding Description
        /// </summary>
        private const string regDescription = @"meta name=""description"" content=""(.*?)"">";

        /// <summary>
        /// Regular expression for finding dimension
        /// </summary>
        private const string regDimension = @"Формат</a>:\D+(\d+)\D*(\d+)\D*(\d+)<";
        
        /// <summary><para>Regular expression for finding dimension variant 2(if previous didn't work)
        /// it shows the dimension in in mm, We need convert them to 1/100 Inch.</para></summary>
        private const string regDim = @"Формат</a>.*title=""(\d{3})x(\d{3})"">";

        /// <summary>
        /// Regular exhpression for finding itemLists in Ozon
        /// </summary>
        private const string regList = @"<a href=""/context/detail/id/(\d+)/"" title";

        /// <summary>
        /// Regular expression for finding price
        /// </summary>
        private const string regPrice = @"<big class=""saleblock_price"">(\d*)</big> руб</div>";

        /// <summary>
        /// regular expression for finding ProductID from web page
        /// </summary>
        private const string regProductId = @".products = "";(\d+).*"";";

        /// <summary>
        /// regular expression for finding the count of products in a web list
        /// </summary>
        private const string regItemsCount = @"s.eVar12 = ""(\d+)"";";

        /// <summary>
        /// Regular expression for finding serie
        /// </summary>
        private const string regSerie = @"Серия: <a href=""/context/detail/id/.*/"" title=""(.*?)"">";

        /// <summary>
        /// регулярное выражение для поиска Title во web-странице
        /// </summary>
        private const string regTitle = @"h1>(.*?)<\/h1>";

        /// <summary>
        /// адрес страницы с деталями продукта в озоне
        /// </summary>
        private const string strDetailPageUrlOzon = @"http://www.ozon.ru/context/detail/id/";

        /// <summary>
        /// строка подключения к озону для поиска через web-страницы
        /// </summary>
        private const string strUrl = @"http://www.ozon.ru/?partner=PARTNER_ID&context=search&text=";

        /// <summary>
        /// адрес озона
        /// </summary>
        private const string urlOzon = @"http://www.ozon.ru";

        /// <summary>
        /// итоговый документ
        /// </summary>
        private XmlDocument xml;
        
        public static string GetDesription()
        {
            // Static, so the source name can be read without creating a search.
            return Ozon.strDescription;
        }

        /// <summary>
        /// Заполнение XML-файла
        /// </summary>
        /// <returns></returns>
        public XmlDocument ReturnData()
        {
            // The XML is built from the results collected at the time of the call.
            this.FillXmlfromResult();
            return this.xml;
        }

        /// <summary>
        /// Файл с Размерами формата
        /// </summary>
        private XmlDocument xmlFormat = new XmlDocument();

        /// <summary>
        /// Итоговый датасет для Озона
        /// </summary>
        private DataSet dsglobal = new DataSet();

        /// <summary>
        /// лист найденных itemId продуктов в озоне 
        /// Получаем список по regprodutcs,если пустой - то получаем из web-поиска
        /// </summary>
        private List<string> ListIdProducts = new List<string>();

        /// <summary>
        /// AList of found products
        /// </summary>
        private List<Result> listResults = new List<Result>();

        /// <summary>
        /// объект Озона
        /// </summary>
        private OzonWebSvc ozon = new OzonWebSvc();

        /// <summary>
        /// web-страница озона
        /// </summary>
        private string OzonPage = string.Empty;
        
        /// <summary>
        /// конструктор озона
        /// </summary>
        /// <param name="strQueryItem"></param>
        public Ozon(string strQueryItem)
        {
            try
            {
                // If the format resource is missing or is not valid XML, the error is ignored and
                // xmlFormat stays empty. The format lookup in FillProperties then finds nothing.
                this.xmlFormat.LoadXml(Resources.format);
            }
            catch
            {
            }

            // если строка запроса не пустая
            if (!string.IsNullOrEmpty(strQueryItem))
            {
                // варианты запроса
                List<string> strList = new List<string>();
                // The query as typed is always tried first. The hyphenated variants follow only
                // for a valid ISBN-10.
                strList.Add(strQueryItem);

                // если это isbn, то существуют и три других варианта
                if (strQueryItem.Length > 9 && CheckISBN10(strQueryItem))
                {
                    strQueryItem = strQueryItem.Replace("-", string.Empty);
                    // Every ISBN-10 hyphenation is tried because the search matches the text as
                    // written. For example, "5170123450" gives "5-170-12345-0", "5-1701-2345-0"
                    // and "5-17012-345-0". The Substring bounds rely on CheckISBN10 having
                    // confirmed exactly ten characters once hyphens are removed.
                    strList.Add(strQueryItem.Substring(0, 1) + "-" + strQueryItem.Substring(1, 3) + "-"
                        + strQueryItem.Substring(4, 5) + "-" + strQueryItem.Substring(9, 1));
                    strList.Add(strQueryItem.Substring(0, 1) + "-" + strQueryItem.Substring(1, 4) + "-"
                        + strQueryItem.Substring(5, 4) + "-" + strQueryItem.Substring(9, 1));
                    strList.Add(strQueryItem.Substring(0, 1) + "-" + strQueryItem.Substring(1, 5) + "-"
                        + strQueryItem.Substring(6, 3) + "-" + strQueryItem.Substring(9, 1));
                }

                // здесь поиск. если один из isbn находится -- досрочный конец
                foreach (string item in strList)
                {
                    // если нашелся isbn
                    if (this.FindCorrectUrl(item))
                    {
                        // Stops at the first variant that yielded a product. A variant that finds
                        // nothing adds nothing to listResults.
                        break;
                    }
                }

                // The document is created only for a non-empty query. Otherwise xml stays null and
                // ReturnData returns null.
                this.xml = new XmlDocument();
                {
                    // Create the XML Declaration, and append it to XML document
                    XmlDeclaration dec = this.xml.CreateXmlDeclaration("1.0", "UTF-8", null);
                    this.xml.AppendChild(dec);

                    // Append Root Document
                    XmlElement root = this.xml.CreateElement("Books");
                    this.xml.AppendChild(root);

                    this.ParsePage();
                }
            }
        }

        /// <summary>
        /// Ищем корректный HTML-коднировку для запроса
        /// </summary>
        /// <param name="query">первоначальный запрос</param>
        /// <returns>найден ли продукт по запросу</returns>
        private bool FindCorrectUrl(string query)
        {
            string fullUrlOzon = string.Empty;

            if (CheckISBN10(query))
            {
                // An ISBN-10 goes into the URL unchanged, hyphens included.
                fullUrlOzon = strUrl + query;
            }
            else
            {
                // заменяем все - на *
                query = query.Replace("-", "*");

                // исходный текст
                byte[] bytes = Encoding.GetEncoding(1251).GetBytes(query);

                // Преобразование в HTML
                string str = BitConverter.ToString(bytes);
                // BitConverter writes the bytes as hex pairs joined by '-', so "AB" gives "41-42"
                // and then "%41%42". Hex digits never contain '-', so the split yields exactly one
                // code per byte.
                string[] codes = str.Split('-');
                StringBuilder sb = new StringBuilder();

                // добавляем перед каждым кодом символ %
                foreach (string code in codes)
                {
                    sb.Append('%' + code);
                }

                query = sb.ToString().Replace("%2A", "-");
                // All text, ASCII included, is sent percent-encoded as windows-1251 bytes. Hyphens
                // were turned into "*" for the encoding and are sent as "-" again.
                fullUrlOzon = strUrl + query;
            }

            return this.GetPagefromWeb(fullUrlOzon);
        }

        /// <summary>
        /// получаем ответ это web-страница озона
        /// </summary>
        /// <param name="strOzonQuery">строка подключения к озону для поиска через web-страницы</param>
        /// <returns>web-страница озона</returns>
        private bool GetPagefromWeb(string strOzonQuery)
        {
            bool result = false;
            // Cleared first so that a failed download leaves an empty page instead of the previous
            // one, and nothing stale is parsed.
            this.OzonPage = string.Empty;

            using (WebClient proxy = new WebClient())
            {
                Stream answerStream = null;
                StreamReader read = null;
                // Network and decoding errors are swallowed. The page then stays empty, no id is
                // found, the list search finds nothing, and the method returns false.
                try
                {
                    answerStream = proxy.OpenRead(strOzonQuery);
                    // The page is read as windows-1251. The patterns contain Cyrillic text and
                    // match only if the page is decoded this way.
                    read = new StreamReader(answerStream, Encoding.GetEncoding(1251));
                    this.OzonPage = read.ReadToEnd();
                }
                catch
                {
                }
                finally
                {
                    if (read != null)
                    {
                        read.Close();
                    }

                    if (answerStream != null)
                    {
                        answerStream.Close();
                    }
                }

                string productId = string.Empty;

                //  ищем productId
                StringReader sr = new StringReader(this.OzonPage);
                while (sr.Read() != -1)
                {
                    string strLine = sr.ReadLine();

                    if (strLine != null)
                    {
                        strLine = strLine.Normalize();

                        // вначале ищем строку продут Ид
                        Regex regexprodid = new Regex(regProductId);

                        if (!string.IsNullOrEmpty(strLine) && regexprodid.IsMatch(strLine))
                        {
                            Match mcProdid = regexprodid.Match(strLine);
                            productId = mcProdid.Groups[1].Value;
                            this.ListIdProducts.Add(productId);
                            
                            // вторым проходом когда ссылка уже на detail-странице, заполняем продукт
                            this.FillProperties(productId);
                            result = true;
                            break;
                        }
                    }
                }

                sr.Close();

                // если не нашли ни одного ид-продукта -- вторым этапом ищем в списке 
                if (string.IsNullOrEmpty(productId))
                {
                    if (this.FillfromOzonWebList())
                    {
                        // True as soon as any new id from the list was followed, even if its
                        // detail page produced no result.
                        return true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Поиск во web-странице озона
        /// </summary>
        /// <returns>результат заполнения объекта через сканирование веб-страниц</returns>
        private bool FillfromOzonWebList()
        {
            bool result = false;

            Regex rex = new Regex(regList);

            // Сначала проверяем, есть ли интересующие нас регулярные выражения на странице Озона
            if (rex.IsMatch(this.OzonPage))
            {
                /* ищем строку Artigles состоит n-цифр s.eVar12 = "2469825" для того, чтобы проверить количество.  */

                Regex regex = new Regex(regItemsCount);

                // проверяем существует ли вообще ItemsCount 
                if (regex.IsMatch(this.OzonPage))
                {
                    Match matc = regex.Match(this.OzonPage);
                    string itemsCount = matc.Groups[1].Value;

                    // если страница что-то нашла
                    if (itemsCount != "0")
                    {
                        // если списком найдено несколько продуктов
                        MatchCollection matches = rex.Matches(this.OzonPage);
                        string productid;
                        foreach (Match mt in matches)
                        {
                            productid = mt.Groups[1].Value;
                            // Ids already in ListIdProducts are skipped. This keeps a product from
                            // being fetched twice and stops a detail page that links to a known id
                            // from recursing back into it.
                            if (!this.ListIdProducts.Contains(productid))
                            {
                                this.ListIdProducts.Add(productid);
                                result = true;
                                // The recursive call replaces OzonPage with the detail page and,
                                // through FillProperties, adds a result for it. The matches were
                                // collected from the list page beforehand, so the loop still walks
                                // every link on the list.
                                this.GetPagefromWeb(strDetailPageUrlOzon + productid);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// заполняем итоговый продукт со страницы озона
        /// </summary>
        /// <param name="productId">id найденого продукта</param>
        private void FillProperties(string productId)
        {
            // заполняем продукт
            Result item = new Result();

            // Ищем описание
            string descriptionItem = this.FindItemsWebPage(regDescription);

            // Encoded so that the InnerXml assignment in FillXmlfromResult reads the description
            // as text, not markup.
            item.Descriptions = HttpUtility.HtmlEncode(descriptionItem);

            // Ищем CategoryId
            item.CategoryId = this.FindItemsWebPage(regCategoryId);

            // ищем ProuductID
            item.ProductId = this.FindItemsWebPage(regProductId);

            // ищем title
            item.Title = this.FindItemsWebPage(regTitle);

            // ищем цену FormatedPrice
            item.FormatedPrice = this.FindItemsWebPage(regPrice);

            // ищем что-то типа title=""Издательство""
            Regex rex = new Regex(regComplex, RegexOptions.IgnoreCase);
            // Without Singleline the greedy (.*) stops at the last </div> on the same line as the
            // publisher link. All the lookups below see only that line.
            if (rex.IsMatch(this.OzonPage))
            {
                // ищем строку с lic-издатель, Серия, isbn
                Match match = rex.Match(this.OzonPage);
                // Groups[0] is the whole match, including the title="Издательство"> prefix that
                // regPublisher needs.
                string line = match.Groups[0].Value;
                if (!string.IsNullOrEmpty(line))
                {
                    Regex regex = new Regex(regPublisher, RegexOptions.IgnoreCase);
                    if (regex.IsMatch(line))
                    {
                        MatchCollection matches = regex.Matches(line);
                        foreach (Match m in matches)
                        {
                            string itemname = m.Groups[1].Value;
                            if (string.IsNullOrEmpty(item.Publisher))
                            {
                                item.Publisher = itemname;
                            }
                            else
                            {
                                // Several publishers are joined with ", " in page order.
                                item.Publisher = item.Publisher + ", " + itemname;
                            }
                        }
                    }

                    // регулярное выражение для Year
                    Regex regyears = new Regex(regYear, RegexOptions.IgnoreCase);
                    if (regyears.IsMatch(line))
                    {
                        Match m = regyears.Match(line);
                        // Only the year is known, so the date is set to the first of January. For
                        // example, "2008 г." gives "2008-01-01".
                        item.PublicationDate = m.Groups[1].Value + "-01-01";
                    }

                    /*
                     * регулярное выражение для Papreback NumberOfPages
                     * группа 1 содержит ссылку на последний пейпербек
                     * группа 2 содержит NumberOfpages
                     * 410 стр.
                     * 
                     */
                    Regex regpb = new Regex(regPaprebackPages, RegexOptions.IgnoreCase);
                    if (regpb.IsMatch(line))
                    {
                        Match m = regpb.Match(line);
                        if (m.Groups.Count > 2)
                        {
                            // For example, "<br>binding, 410 стр.<br>ISBN" gives PaperBack
                            // "binding" and NumberOfPages "410". Group 1 is greedy, so it runs to
                            // the last comma that is followed by the page count.
                            item.PaperBack = m.Groups[1].Value;
                            item.NumberOfPages = m.Groups[2].Value;
                        }
                    }

                    Regex regexIsbn10 = new Regex(regISBN10, RegexOptions.IgnoreCase);
                    if (regexIsbn10.IsMatch(line))
                    {
                        MatchCollection mc = regexIsbn10.Matches(line);
                        foreach (Match matche in mc)
                        {
                            string res = matche.Groups[1].Value;
                            if (CheckISBN10(res))
                            {
                                // Every candidate that passes the checksum overwrites the previous
                                // one, so the last valid ISBN-10 on the line is kept.
                                item.ISBN = res;
                            }
                        }
                    }

                    // регулярное выражение для ISBN13
                    Regex regexIsbn13 = new Regex(regISBN13, RegexOptions.IgnoreCase);
                    if (regexIsbn13.IsMatch(line))
                    {
                        Match m = regexIsbn13.Match(line);
                        // Only the first thirteen-digit match is taken, and no checksum is
                        // applied.
                        item.ISBN13 = m.Groups[1].Value;
                    }

                    // высоту считаем как NumberOfPages / 5.2 с округлением
                    if (!string.IsNullOrEmpty(item.NumberOfPages))
                    {
                        try
                        {
                            // Height is estimated from the page count: 410 / 5.2 = 78.8, stored as
                            // "79". Math.Round rounds halves to even, so 13 pages give 2.5 and
                            // then "2". A count that does not parse leaves Height unset.
                            double dw = Convert.ToDouble(item.NumberOfPages) / 5.2;
                            item.Height = Math.Round(dw, 0).ToString();
                        }
                        catch
                        {
                        }
                    }

                    // вариант dimension если такого не существует смотрим по страницам,если ничег о - по спискам вообще
                    // <p>Формат</a>: 70x108/32 (110x168 мм)
                    Regex regDimensionP2 = new Regex(regDim, RegexOptions.IgnoreCase);
                    if (regDimensionP2.IsMatch(line))
                    {
                        // Group 1 is the width and group 2 the length, both in millimetres.
                        // Because of the greedy .*, the last title="NNNxNNN" on the line is used.
                        Match m = regDimensionP2.Match(line);
                        if (m.Groups.Count > 2)
                        {
                            string strSize = m.Groups[2].Value;
                            double h = 0;
                            try
                            {
                                // Millimetres are converted to hundredths of an inch: 168 / 25.4 *
                                // 100 = 661.4, stored as "661", and 110 gives "433". A value that
                                // fails to parse stays 0 and is written as "0".
                                h = Convert.ToDouble(strSize) / 25.4 * 100;
                            }
                            catch
                            {
                            }

                            item.Length = Math.Round(h, 0).ToString();
                            strSize = m.Groups[1].Value;
                            double d = 0;
                            try
                            {
                                d = Convert.ToDouble(strSize) / 25.4 * 100;
                            }
                            catch
                            {
                            }

                            // округляем до целых
                            item.Width = Math.Round(d, 0).ToString();
                        }
                    }
                    else
                    {
                        // вариант dimension если small page 
                        Regex regDimensionPages = new Regex(regDimension);
                        // This fallback searches the whole page, not the publisher line. It runs
                        // only when the millimetre form is absent.
                        if (regDimensionPages.IsMatch(this.OzonPage))
                        {
                            Match matc = regDimensionPages.Match(this.OzonPage);
                            if (matc.Groups.Count > 0 && !string.IsNullOrEmpty(matc.Groups[0].Value))
                            {
                                // формируем идентификатор формата
                                string searchItem = matc.Groups[1].Value + "-"
                                    + matc.Groups[2].Value + "-" + matc.Groups[3].Value;
                                if (!string.IsNullOrEmpty(searchItem))
                                {
                                    // XPath and node errors are swallowed and leave the size
                                    // unset.
                                    try
                                    {
                                        XmlNode nd = this.xmlFormat.SelectSingleNode("OZONFormat/Format[@format = '" + searchItem + "']");
                                        if (nd != null)
                                        {
                                            // In a matching Format node the last child holds the
                                            // length and the first child the width, both in
                                            // millimetres and converted as above.
                                            string strlength = nd.LastChild.InnerText;
                                            double h = 0;
                                            try
                                            {
                                                h = Convert.ToDouble(strlength) / 25.4 * 100;
                                            }
                                            catch
                                            {
                                            }

                                            item.Length = Math.Round(h, 0).ToString();
                                            string strWidth = nd.FirstChild.InnerText;
                                            double d = 0;
                                            try
                                            {
                                                d = Convert.ToDouble(strWidth) / 25.4 * 100;
                                            }
                                            catch
                                            {
                                            }

                                            item.Width = Math.Round(d, 0).ToString();
                                        }
                                    }
                                    catch
                                    {
                                        // ищем формат
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // регулярное выражения для обложек
            Regex regexCovers = new Regex(regCovers);
            if (regexCovers.IsMatch(this.OzonPage))
            {
                Match matchCovers = regexCovers.Match(this.OzonPage);
                // The page gives relative paths, so the site address is prefixed. Only the first
                // match is used: group 1 is the small image and group 2 the large one.
                item.SmallImage = urlOzon + matchCovers.Groups[1].Value;
                item.LargeImage = urlOzon + matchCovers.Groups[2].Value;
            }

            Regex regexAuthors = new Regex(regAuthors);
            if (regexAuthors.IsMatch(this.OzonPage))
            {
                MatchCollection mch = regexAuthors.Matches(this.OzonPage);
                foreach (Match mt in mch)
                {
                    // Every author link on the page is added in page order. Duplicates are kept.
                    item.Authors.Add(mt.Groups[1].Value);
                }
            }

            // добавляем метку на сайт
            item.DetailUrl = strDetailPageUrlOzon + productId;

            // ищем серию
            item.Serie = this.FindItemsWebPage(regSerie);

            // добавляем в наш лист результатов
            this.listResults.Add(item);
        }

        /// <summary>
        /// Находим элемент web-страницы озона
        /// </summary>
        /// <param name="regex">Регулярное выражение по которому мы ищем элемент на WebPage</param>
        /// <returns>Найденный элемент WebPage</returns>
        private string FindItemsWebPage(string regex)
        {
            string result = string.Empty;

            StringReader sr = new StringReader(this.OzonPage);
            while (sr.Read() != -1)
            {
                string strLine = sr.ReadLine();

                if (strLine != null)
                {
                    // Normalize() with no argument converts each line to Unicode form C before
                    // matching.
                    strLine = strLine.Normalize();
                    Regex rex = new Regex(regex);
                    if (!string.IsNullOrEmpty(strLine) && rex.IsMatch(strLine))
                    {
                        Match match = rex.Match(strLine);
                        // Returns group 1 of the first matching line, or an empty string when no
                        // line matches. A pattern without group 1 yields an empty string.
                        result = match.Groups[1].Value;
                        break;
                    }
                }
            }

            sr.Close();

            return result;
        }

        /// <summary>
        /// Создаем ноду элемента
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <param name="ElementName"></param>
        /// <param name="InnerText"></param>
        private void CreateNode(XmlElement xmlElem, string ElementName, string InnerText)
        {
            XmlElement xmlFormElement = this.xml.CreateElement(ElementName);
            // InnerText escapes markup, so every value is stored as plain text.
            xmlFormElement.InnerText = InnerText;
            xmlFormElement.Normalize();
            xmlElem.AppendChild(xmlFormElement);
        }

        /// <summary>
        /// Заполняем xml из Результата
        /// </summary>
        private void FillXmlfromResult()
        {
            // Each call appends every result again, so a second call to ReturnData doubles the
            // items. Item IDs are 1-based, in the order the products were found.
            for (int i = 0; i < this.listResults.Count; i++)
            {
                XmlElement xmlItem = this.xml.CreateElement("Item");

                // Set attribute with value to the item element
                xmlItem.SetAttribute("ID", (i + 1).ToString());

                XmlElement xmlDescription = this.xml.CreateElement("Description");
                // Set through InnerXml, so this depends on the HtmlEncode in FillProperties for
                // the description to be read as text.
                xmlDescription.InnerXml = this.listResults[i].Descriptions;
                xmlDescription.Normalize();
                xmlItem.AppendChild(xmlDescription);

                foreach (string item in this.listResults[i].Authors)
                {
                    XmlElement xmlauthor = this.xml.CreateElement("Author");
                    xmlauthor.InnerText = item;
                    xmlauthor.Normalize();
                    xmlItem.AppendChild(xmlauthor);
                }

                // Add Ozon elements.
                this.CreateNode(xmlItem, "DetailPageURL", this.listResults[i].DetailUrl);
                this.CreateNode(xmlItem, "Title", this.listResults[i].Title);
                this.CreateNode(xmlItem, "Publisher", this.listResults[i].Publisher);
                this.CreateNode(xmlItem, "Binding", this.listResults[i].PaperBack);
                this.CreateNode(xmlItem, "PublicationDate", this.listResults[i].PublicationDate);
                this.CreateNode(xmlItem, "NumberOfPages", this.listResults[i].NumberOfPages);
                this.CreateNode(xmlItem, "ISBN", this.listResults[i].ISBN);
                this.CreateNode(xmlItem, "ISBN13", this.listResults[i].ISBN13);
                this.CreateNode(xmlItem, "Length", this.listResults[i].Length);
                this.CreateNode(xmlItem, "Height", this.listResults[i].Height);
                this.CreateNode(xmlItem, "Width", this.listResults[i].Width);
                this.CreateNode(xmlItem, "SmallImage", this.listResults[i].SmallImage);
                this.CreateNode(xmlItem, "LargeImage", this.listResults[i].LargeImage);

                // добавляем цену FormattedPrice
                this.CreateNode(xmlItem, "FormattedPrice", this.listResults[i].FormatedPrice + " RUB");
                this.CreateNode(xmlItem, "Serie", this.listResults[i].Serie);
                // Needs the root element created in the constructor.
                this.xml.DocumentElement.AppendChild(xmlItem);
            }
        }

        /// <summary>
        /// Проверяем корректный ли ISBN?
        /// </summary>
        /// <param name="isbn"></param>
        /// <returns>результат проверки</returns>
        public static bool CheckISBN10(string isbn)
        {
            // чистим строку
            isbn = isbn.Replace("-", string.Empty);

            // если длина пустая или неравна 10 символам
            if (string.IsNullOrEmpty(isbn) || isbn.Length != 10)
            {
                // Only hyphens are removed, so spaces or other separators make the length check
                // fail. A null argument throws at the Replace call.
                return false;
            }

            // первый символ должен быть 5
            if (!isbn.StartsWith("5"))
            {
                // Only ISBN-10s beginning with 5 are accepted.
                return false;
            }

            char lastIsbnNum;

            // получаем последний символ в строке на предмет, что это цифра или Х || х
            try
            {
                lastIsbnNum = Convert.ToChar(isbn.Substring(9, 1));
            }
            catch
            {
                return false;
            }

            // если последний символ не цифра и не X
            if (!char.IsDigit(lastIsbnNum) && char.ToUpper(lastIsbnNum) != 'X')
            {
                // The check character must be a digit, or X for 10, to get past this point.
                return false;
            }

            // сумма произведений цифр на множители
            int nWeightedSum = 0;

            // в зависимости от положения в массиве запросов
            int nWeight = 10;

            // конвертируем строку запроса
            char[] q = isbn.ToCharArray();

            int j;
            // The first nine digits are weighted from 10 down to 2. For "5170123450" the sum is
            // 50+9+56+0+6+10+12+12+10 = 165.
            for (int i = 0; i < q.Length - 1; i++)
            {
                //  если все цифры не равны Х
                if (char.IsDigit(q[i]))
                {
                    // первую 9 цифр конвертируем в число
                    j = Convert.ToInt32(q[i].ToString());
                }
                else
                {
                    return false;
                }

                // прибавляем число j, умноженное на множитель
                nWeightedSum += j * nWeight;

                // уменьшаем множитель от 10 до 2
                nWeight--;
            }

            // остаток от деления на 11
            int nCheckDigit = 11 - (nWeightedSum % 11);

            // если проверяемый элемент Х-- возвращаем 10, если нет - конвертируем в Int
            long checkItem;
            try
            {
                if (string.Compare(isbn.Substring(9, 1).ToUpper(), "Х") == 0)
                {
                    checkItem = 10;
                }
                else
                {
                    checkItem = Convert.ToInt32(isbn.Substring(9, 1));
                }
            }
            catch (Exception)
            {
                checkItem = 10;
            }

            // если check item ровняется 0-- должен равняться 11
            if (nCheckDigit == 11 && checkItem == 0)
            {
                // nCheckDigit ranges from 1 to 11. 165 % 11 = 0 gives nCheckDigit = 11, which
                // matches a check digit of 0, so "5170123450" is valid.
                return true;
            }

            // если check item ровняется результату nCheckDigit-- isbn10 корректный
            if (checkItem == nCheckDigit)
            {
                return true;
            }

            return false;
        }

        public void ParsePage()
        {
        }

        /// <summary>
        /// заполнение датасета с поиском по каждому категорию
        /// </summary>
        /// <param name="numpages">количество страниц</param>
        /// <param name="CategoryId">строковый CategoryId</param>
        /// <param name="ProductId">Productid, полученные из Web-Страницы</param>
        private void FillDataSet(int numpages, string CategoryId, string ProductId)
        {
            if (string.IsNullOrEmpty(CategoryId))
            {
                return;
            }

            // Convert.ToInt32 throws on a non-numeric CategoryId. Only a non-empty result table is
            // merged into dsglobal.
            DataSet dsSearch = this.ozon.ItemLst(Convert.ToInt32(CategoryId), 1, 200, "Year");
            if (dsSearch.Tables[0].Rows.Count == 0)
            {
                return;
            }

            this.dsglobal.Merge(dsSearch);
        }

        /// <summary>
        /// заполнение продуктов на основе API ozon поиска
        /// </summary>
        /// <param name="ProductId">строковый Идентификатор продукта</param>
        private void FillXmlfromOzonWebService(string ProductId)
        {
            // если не был найден ни один продукт
            if (this.dsglobal.Tables[0].Rows.Count == 0)
            {
                // dsglobal starts with no tables, so Tables[0] exists only after FillDataSet has
                // merged one.
                return;
            }

            // Ищем продукт согласно ProductId
            DataSet ds = this.dsglobal;
            // ProductId goes into the filter expression unquoted, so it must be numeric.
            DataRow[] dr = ds.Tables[0].Select("ID = " + ProductId);

            // если продукт нашелся
            if (dr != null && dr.Length > 0)
            {
                // заполняем объект
                Result item = new Result();

                // ищем ISBN
                string code = dr[0]["ISBNCode"].ToString();
                string[] r = code.Split(',');
                foreach (string s in r)
                {
                    if (string.Compare(s.Substring(0, 1), "5") == 0)
                    {
                        // Among the comma-separated codes, the last one starting with "5" becomes
                        // the ISBN.
                        item.ISBN = s;
                    }
                }

                // ищем PublicationDate
                item.PublicationDate = string.Format("{0}-01-01", dr[0]["Year"]);

                // ищем Author
                string author = dr[0]["Author"].ToString();
                {
                    // Разбиваем авторов и заполняем массив
                    string[] authors = author.Split(',');
                    foreach (string s in authors)
                    {
                        item.Authors.Add(s.TrimStart().TrimEnd());
                    }

                    // ищем Description
                    string descriptionItem = dr[0]["Annotation"].ToString();

                    item.Descriptions = HttpUtility.HtmlEncode(descriptionItem);

                    // ищем NumberOfPages
                    item.NumberOfPages = dr[0]["Pages"].ToString();

                    // ищем post-press
                    item.Publisher = dr[0]["Manufacturer"].ToString();

                    // ищем цену
                    item.FormatedPrice = dr[0]["Price"].ToString();

                    // ищем детали озона для ссылки
                    item.DetailUrl = dr[0]["HtmlDetailPath"].ToString();

                    // ищем картинку
                    item.SmallImage = dr[0]["ImagePath"].ToString();

                    // ищем Title
                    item.Title = dr[0]["Name"].ToString();

                    // ищем ProductID
                    item.ProductId = dr[0]["ID"].ToString();
                    this.listResults.Add(item);
                }
            }
        }
    }
}
