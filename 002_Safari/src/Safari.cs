/*
 * Looks up books on a web XML service and rebuilds the results as a Books document of Item
 * elements. The constructor normalizes the query, sends a valid ISBN as an ISBN search and
 * anything else as an escaped title search, downloads the reply into SafariPage, creates xml with
 * its Books root and then calls ParsePage. ParsePage reads the id of each search result, downloads
 * that id's record and passes every book in it to CreateXml. CreateXml uses CreateNode and the
 * ISBN helpers to fill one Item and appends it to the shared xml. Errors are swallowed per book
 * and for the whole parse, and ReturnData gives the built document, or null when the query was
 * empty.
 */
using System;
using System.Net;
using System.Xml;
using System.IO;
using System.Text;

namespace Safari
{
	/// <summary>
	/// 这是Safari 插挂的一个类库
	/// </summary>
	public class Safari
	{
		private static readonly string strDescription = "Safari.oreilly.com";
		#region 定义常量
		/// <summary>
		/// Base URL for one record; ParsePage appends an id taken from the search result.
		/// </summary>
		private const string site = "http://safari.oreilly.com/xmlapi/?token=YOUR_TOKEN&id=";
		private const string siteIsbn = "http://safari.oreilly.com/xmlapi/?token=YOUR_TOKEN&search=ISBN=";
		private const string siteTitle = "http://safari.oreilly.com/xmlapi/?token=YOUR_TOKEN&search=";
		/// <summary>
		/// Output document, created by the constructor before ParsePage runs; it stays null when
		/// the query is empty after trimming and hyphen removal.
		/// </summary>
		private XmlDocument xml;
		/// <summary>
		/// CreateXml maps an edition word to its index plus one, so "second" becomes 2; words
		/// beyond "tenth" get no number.
		/// </summary>
		private readonly string[] edition = new string[] { "first", "second", "third", "fourth", "fifth", "sixth", "seventh", "eighth", "ninth", "tenth" };
		#endregion
		#region 构造函数及变量

		#region 变量
		/// <summary>
		/// Raw text of the search reply, filled by DownloadformWeb and read by ParsePage.
		/// </summary>
		private string SafariPage = string.Empty;
		#endregion

		/// <summary>
		/// 构造函数
		/// </summary>
		public Safari(string strQueryItem)
		{
			string surl = string.Empty;
			string strTitle = strQueryItem.Trim();
			strQueryItem = strQueryItem.Replace("-", string.Empty).Trim();
			if (!string.IsNullOrEmpty(strQueryItem))
			{
				// A valid ISBN-10 is rewritten as ISBN-13 before the URL is chosen, so
				// "0-306-40615-2" becomes "0306406152" and then "9780306406157".
				if (!CheckISBN13(strQueryItem))
				{
					if (CheckISBN10(strQueryItem))
					{
						strQueryItem = ConvertISBN10toISBN13(strQueryItem);
					}
				}
				if (strQueryItem.Length == 10 && CheckISBN10(strQueryItem))
				{
					surl = siteIsbn + strQueryItem;
				}
				else if (strQueryItem.Length == 13 && CheckISBN13(strQueryItem))
				{
					surl = siteIsbn + strQueryItem;
				}
				else
				{
					// The title is sent as typed, hyphens included, and escaped so that &, # or =
					// in it stay part of the search text.
					surl = siteTitle + Uri.EscapeDataString(strTitle);
				}
				// A failed download leaves SafariPage empty, and ParsePage then adds no Item.
				DownloadformWeb(surl);
				//xml生成
				xml = new XmlDocument();
				// The Books root must exist before ParsePage, because CreateXml appends each Item
				// to xml.DocumentElement.
				XmlDeclaration dec = xml.CreateXmlDeclaration("1.0", "UTF-8", null);
				xml.AppendChild(dec);
				XmlElement root = xml.CreateElement("Books");
				xml.AppendChild(root);
				ParsePage();
			}

		}
		#endregion

		public static string GetDesription()
		{
			return strDescription;
		}

		#region 用WebClient 下载指定地址
		/// <summary>
		/// 下载页面 XML 格式
		/// </summary>
		private void DownloadformWeb(string strSafariUrl)
		{
			// Reset first so a failed request leaves an empty string rather than an earlier reply.
			SafariPage = string.Empty;
			using (WebClient aClient = new WebClient())
			{
				Stream stream = null;
				StreamReader reader = null;
				try
				{
					stream = aClient.OpenRead(strSafariUrl);
					// The search reply is always decoded as windows-1251, whatever encoding it
					// declares.
					reader = new StreamReader(stream, Encoding.GetEncoding("windows-1251"));

					SafariPage = reader.ReadToEnd();
				}
				catch
				{
				}
				finally
				{
					if (reader != null)
						reader.Close();
					if (stream != null)
						stream.Close();
				}
			}
		}
		#endregion
		/// <summary>
		/// 分析网页数据并创建XML文档
		/// </summary>
		public void ParsePage()
		{
			try
			{
				XmlDocument xDoc = new XmlDocument();
				// With no resolver, LoadXml does not fetch external DTDs or entities named in the
				// reply.
				xDoc.XmlResolver = null;

				xDoc.LoadXml(SafariPage);
				xDoc.Normalize();
				// If the reply has no safari root, xroot is null and the outer catch ends the
				// parse with no Item added.
				XmlNode xroot = xDoc.SelectSingleNode("safari");
				int countId = 0;
				foreach (XmlNode xnode in xroot.ChildNodes)
				{
					// A child without an id attribute throws here and ends the whole parse; an
					// empty id is skipped.
					string id = xnode.Attributes["id"].InnerText;
					if (id != string.Empty)
					{
						// The record is read with StreamReader's default encoding, not the
						// windows-1251 used for the search reply.
						using (WebClient webClient = new WebClient())
						using (Stream stream = webClient.OpenRead(site + id))
						using (StreamReader reader = new StreamReader(stream))
						{
							string line = reader.ReadToEnd();
							XmlDocument xDoc2 = new XmlDocument();
							xDoc2.XmlResolver = null;
							xDoc2.LoadXml(line);
							xDoc2.Normalize();
							XmlNode xroot2 = xDoc2.SelectSingleNode("safari");
							foreach (XmlNode xBook in xroot2.ChildNodes)
							{
								// Selects the book by its element name and id attribute; if two
								// books share both, SelectSingleNode returns the first, so that
								// book's data is used for both.
								string xpathroot = "safari/" + xBook.Name + "[@id='" + xBook.Attributes["id"].InnerText + "']";

								// A book that lacks an element or has an unreadable date is left out;
								// the books after it are still read.
								try
								{
									CreateXml(xDoc2, xpathroot, countId);
									// Only incremented after a book succeeds, so Item IDs run 0,
									// 1, 2 with no gaps across all records.
									countId++;
								}
								catch
								{
								}
							}
						}

					}
				}
				// Any other exception, such as an unreadable search result or record, ends the
				// whole parse silently; items already appended to xml are kept.
				xDoc.RemoveAll();

			}
			catch
			{
			}

		}
		/// <summary>
		/// 創建XML Data
		/// </summary>
		/// <param name="xDox">xDoc</param>
		/// <param name="xpathroot">根目錄</param>
		/// <param name="countId">標識0</param>
		private void CreateXml(XmlDocument xDox, string xpathroot, int countId)
		{
			XmlElement ElementItem = xml.CreateElement("Item");
			// The ID is the running count from ParsePage, not the service's own id.
			ElementItem.SetAttribute("ID", Convert.ToString(countId));
			//============================Title======================================================================
			CreateNode(ElementItem, xDox, "Title", xpathroot + "/title");
			//============================Edition========================================================
			XmlElement ElementEdition = xml.CreateElement("Edition");
			// A missing edition element throws and leaves the book out; an edition word not in the
			// list leaves Edition empty.
			string strEdition = xDox.SelectSingleNode(xpathroot + "/edition").InnerText.ToLower();
			if (strEdition != string.Empty)
			{
				int n = Array.IndexOf(edition, strEdition);
				if (n != -1)
				{
					ElementEdition.InnerText = (n + 1).ToString();
				}
			}
			ElementEdition.Normalize();
			ElementItem.AppendChild(ElementEdition);
			//============================PublisherDate==================================================
			XmlElement ElementPublishDate = xml.CreateElement("PublicationDate");
			// A pubdate that DateTime.Parse cannot read throws and leaves this book out.
			ElementPublishDate.InnerText = DateTime.Parse(xDox.SelectSingleNode(xpathroot + "/pubdate").InnerText).ToString("yyyy-MM-dd");

			ElementPublishDate.Normalize();
			ElementItem.AppendChild(ElementPublishDate);
			//============================ISBN && ISBN-13================================================
			string strIsbn = xDox.SelectSingleNode(xpathroot + "/isbn").InnerText.Replace("-", string.Empty);
			// Hyphens are removed first; ISBNs of any length other than 10 or 13 produce neither
			// ISBN nor ISBN13.
			if (strIsbn.Length == 10)
			{
				XmlElement ElementIsbn10 = xml.CreateElement("ISBN");
				ElementIsbn10.InnerText = strIsbn;
				ElementIsbn10.Normalize();
				ElementItem.AppendChild(ElementIsbn10);
				XmlElement ElementISBN13 = xml.CreateElement("ISBN13");
				ElementISBN13.InnerText = ConvertISBN10toISBN13(strIsbn);
				ElementISBN13.Normalize();
				ElementItem.AppendChild(ElementISBN13);
			}
			else if (strIsbn.Length == 13)
			{
				XmlElement ElementIsbn10 = xml.CreateElement("ISBN");
				ElementIsbn10.InnerText = ConvertISBN13toISBN10(strIsbn);
				ElementIsbn10.Normalize();
				ElementItem.AppendChild(ElementIsbn10);
				XmlElement ElementISBN13 = xml.CreateElement("ISBN13");
				ElementISBN13.InnerText = strIsbn;
				ElementISBN13.Normalize();
				ElementItem.AppendChild(ElementISBN13);
			}
			//=======================NumberOfPages========================================================
			CreateNode(ElementItem, xDox, "NumberOfPages", xpathroot + "/pagenums");
			//=======================Publisher============================================================
			CreateNode(ElementItem, xDox, "Publisher", xpathroot + "/publisher/publishername");
			//=======================Description==========================================================
			CreateNode(ElementItem, xDox, "Description", xpathroot + "/description");
			//=======================FormattedPrice=======================================================
			XmlElement ElementFormattedPrice = xml.CreateElement("FormattedPrice");
			// The msrp text gets a dollar sign in front, so "39.99" becomes "$39.99".
			ElementFormattedPrice.InnerText = "$" + xDox.SelectSingleNode(xpathroot + "/msrp").InnerText;
			ElementFormattedPrice.Normalize();
			ElementItem.AppendChild(ElementFormattedPrice);
			//=======================DetailPageURL=========================================================
			CreateNode(ElementItem, xDox, "DetailPageURL", xpathroot + "/url");
			//=======================Author===============================================================
			XmlNode xAuthorGroup = xDox.SelectSingleNode(xpathroot + "/authorgroup");
			// Each child of authorgroup must have firstname and lastname, or the book is left out.
			XmlNodeList xAuthorList = xAuthorGroup.ChildNodes;
			foreach (XmlNode xAuthor in xAuthorList)
			{
				XmlElement ElementAuthor = xml.CreateElement("Author");
				ElementAuthor.InnerText = xAuthor.SelectSingleNode("firstname").InnerText
				+ " " + xAuthor.SelectSingleNode("lastname").InnerText;
				ElementAuthor.Normalize();
				ElementItem.AppendChild(ElementAuthor);
			}
			//========================TOC========================
			XmlNode xTableOfContents = xDox.SelectSingleNode(xpathroot + "/tableofcontents");
			if (xTableOfContents != null)
			{
				if (xTableOfContents.HasChildNodes)
				{
					XmlNodeList listTableOfContentNodes = xTableOfContents.ChildNodes;
					// Starts as null; the first += turns it into the first line's text.
					string strTOC = null;
					foreach (XmlNode xChapter in listTableOfContentNodes)
					{
						string strChapter = xChapter.SelectSingleNode("heading").InnerText + " " + xChapter.SelectSingleNode("title").InnerText + "\r\n";
						// Each line is "heading title" ending in CRLF, with leading spaces trimmed
						// when the heading is empty.
						strTOC += strChapter.TrimStart();
						if (xChapter.HasChildNodes)
						{
							foreach (XmlNode xSection in xChapter.ChildNodes)
							{
								// Only direct children named section are added; sections nested
								// deeper are not read.
								if (xSection.Name == "section")
								{
									string strSection = xSection.SelectSingleNode("heading").InnerText + " " + xSection.SelectSingleNode("title").InnerText + "\r\n";
									strTOC += strSection.TrimStart();
								}
							}
						}
					}
					XmlElement ElementTOC = xml.CreateElement("TOC");
					ElementTOC.InnerText = strTOC;
					ElementTOC.Normalize();
					ElementItem.AppendChild(ElementTOC);
				}

			}
			//=======================SmallImage============================================================
			CreateNode(ElementItem, xDox, "SmallImage", xpathroot + "/imagelarge"); //大圖
			//=======================LargeImage============
			XmlElement ElementLargeImage = xml.CreateElement("LargeImage");
			XmlNode xBook = xDox.SelectSingleNode(xpathroot);
			// The large image URL is built from the book's id attribute, not read from the record.
			ElementLargeImage.InnerText = "http://www.oreilly.com/catalog/covers/" + xBook.Attributes["id"].InnerText + "_lrg.jpg";
			ElementLargeImage.Normalize();
			ElementItem.AppendChild(ElementLargeImage);
			// Appended only once complete, so a book that throws above leaves no partial Item.
			xml.DocumentElement.AppendChild(ElementItem);
		}
		/// <summary>
		/// Creates the element from the text at xpath and appends it under parent.
		/// </summary>
		private void CreateNode(XmlElement parent, XmlDocument xDox, string ElementName, string xpath)
		{
			XmlElement ElementNode = xml.CreateElement(ElementName);
			// Throws when the path is absent, which leaves the current book out.
			ElementNode.InnerText = xDox.SelectSingleNode(xpath).InnerText;
			ElementNode.Normalize();
			parent.AppendChild(ElementNode);
		}
		/// <summary>
		/// 返回生成的XML
		/// </summary>
		/// <returns></returns>
		public XmlDocument ReturnData()
		{
			// Gives null when the constructor got an empty query, otherwise a Books root that may
			// hold no Item.
			return xml;
		}

		#region 查驗國際條碼是否已輸入數字是否正確(ISBN-10)
		/// <summary>
		/// 查驗國際條碼是否已輸入數字是否正確(ISBN-10)
		/// </summary>
		/// <param name="isbn"></param>
		/// <returns></returns>
		public static bool CheckISBN10(string isbn)
		{
			// Hyphens are removed here as well, so "0-306-40615-2" is checked as "0306406152".
			isbn = isbn.Replace("-", string.Empty);
			if (string.IsNullOrEmpty(isbn) || isbn.Length != 10)
			{
				return false;
			}
			int total = 0, weight = 10;
			char[] Arr_strISBN = isbn.ToCharArray();
			int i;
			// Weights 10 down to 2 are applied to the first nine characters; for 0306406152 the
			// total is 130.
			for (i = 0; i < Arr_strISBN.Length - 1; i++)
			{
				int num;

				if (Char.IsDigit(Arr_strISBN[i]))
				{
					num = Convert.ToInt32(Arr_strISBN[i].ToString());
				}
				else
				{
					return false;
				}
				total += num * weight;
				weight--;
			}
			int lastDigit;
			// For total 130, 130 % 11 is 9 and the check digit is 2, which matches the last digit.
			int checkDigit = 11 - (total % 11);
			// Only the last position may be X; any other non-digit there returns false.
			if (String.Compare(isbn.Substring(9, 1).ToUpper(), "X") == 0)
			{
				lastDigit = 10;
			}
			else if (!int.TryParse(isbn.Substring(9, 1), out lastDigit))
			{
				return false;
			}
			// A total divisible by 11 gives 11, which stands for a check digit of 0.
			if (checkDigit == 11 && lastDigit == 0)
			{
				return true;
			}
			if (lastDigit == checkDigit)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		#endregion

		#region 查驗國際條碼是否已輸入數字是否正確(ISBN-13)
		/// <summary>
		/// 查驗國際條碼是否已輸入數字是否正確(ISBN-13)
		/// </summary>
		/// <param name="isbn13"></param>
		/// <returns></returns>
		private static bool CheckISBN13(string isbn13)
		{
			if (isbn13.Length != 13)
			{
				return false;
			}
			char[] Arr_strISBN13 = isbn13.ToCharArray();
			int total = 0;
			// Positions 1 to 12 are weighted 1, 3, 1, 3 and so on; for 9780306406157 the total is
			// 93.
			for (int i = 1; i < Arr_strISBN13.Length; i++)
			{
				if (!Char.IsDigit(Arr_strISBN13[i - 1]))
				{
					return false;
				}
				int num = Convert.ToInt32(Arr_strISBN13[i - 1].ToString());
				if (i % 2 == 0)
				{
					total += num * 3;
				}
				else
				{
					total += num;
				}
			}
			// A non-digit in position 13 returns false.
			int lastDigit;
			if (!int.TryParse(isbn13.Substring(12, 1), out lastDigit))
			{
				return false;
			}
			// For total 93 the check digit is 10 - 3 = 7; a total ending in 0 gives 10, which
			// matches a last digit of 0.
			int checkDigit = 10 - (total % 10);
			if (checkDigit == 10 && lastDigit == 0)
			{
				return true;
			}
			if (lastDigit == checkDigit)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		#endregion

		#region 轉換 ISBN-10 到 ISBN-13
		/// <summary>
		/// 轉換 ISBN-10 到 ISBN-13
		/// </summary>
		/// <param name="isbn10">ISBN-10</param>
		/// <returns>回傳 ISBN-13 資訊</returns>
		private static string ConvertISBN10toISBN13(string isbn10)
		{
			// The result is only correct for ten characters whose first nine are digits; a
			// non-digit there makes Convert.ToInt32 throw.
			if (isbn10.Length != 10)
			{
				return "Not Correct ISBN";
			}
			// The old check digit is dropped and 978 is prefixed, so 0306406152 gives
			// 978030640615.
			string temp = "978" + isbn10.Substring(0, 9);
			char[] Arr_strISBN13 = temp.ToCharArray();
			int total = 0;
			for (int i = 1; i < Arr_strISBN13.Length + 1; i++)
			{
				int num = Convert.ToInt32(Arr_strISBN13[i - 1].ToString());
				if (i % 2 == 0)
				{
					total += num * 3;
				}
				else
				{
					total += num;
				}
			}
			int n = 10 - (total % 10);
			// A total ending in 0 would give 10, so the digit is set to 0; for total 93 it is 7,
			// giving 9780306406157.
			if ((total % 10) == 0)
			{
				n = 0;
			}
			return (temp + n);
		}
		#endregion

		#region 轉換 ISBN-13 到 ISBN-10
		/// <summary>
		/// 轉換 ISBN-13 到 ISBN-10
		/// </summary>
		/// <param name="isbn13">ISBN-13</param>
		/// <returns>回傳 ISBN-10 資訊</returns>
		private static string ConvertISBN13toISBN10(string isbn13)
		{
			if (isbn13.Length != 13)
			{
				return "Not Correct ISBN";
			}
			// Only 978-prefixed ISBN-13s have an ISBN-10 form; other prefixes leave the ISBN
			// element empty.
			if (isbn13.Substring(0, 3) != "978")
			{
				return string.Empty;
			}
			else
			{
				// Drops the 978 prefix and the ISBN-13 check digit, so 9780306406157 gives
				// 030640615.
				string strISBN10 = isbn13.Substring(3, 9);
				char[] Arr_strISBN10 = strISBN10.ToCharArray();
				int total = 0, weight = 10;
				for (int i = 0; i < Arr_strISBN10.Length; i++)
				{
					int num = Convert.ToInt32(Arr_strISBN10[i].ToString());
					total += num * weight;
					weight--;
				}
				int checkDigit = 11 - (total % 11);
				// Remainder 1 gives 10, written as X; remainder 0 gives 11, written as 0; for
				// total 130 the digit is 2, giving 0306406152.
				switch (checkDigit)
				{
					case 10: strISBN10 += "X"; break;
					case 11: strISBN10 += 0; break;
					default: strISBN10 += checkDigit; break;
				}
				return strISBN10;
			}
		}
		#endregion
	}
}
