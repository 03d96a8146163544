// Stand-in for the web reference Ozon.ru.ozon.www (the Ozon.ru web service), which can't be
// reached here. Only what Ozon.cs calls; the class says its web-service methods are not called now,
// so ItemLst answers a table with the columns that Ozon reads and no rows.
namespace Ozon.ru.ozon.www
{
    using System.Data;

    public class OzonWebSvc
    {
        public DataSet ItemLst(int categoryId, int pageNumber, int pageSize, string sortField)
        {
            DataTable items = new DataTable("Item");
            foreach (string column in new[] { "ID", "Name", "Author", "Annotation", "ISBNCode", "Year", "Pages", "Manufacturer", "Price", "HtmlDetailPath", "ImagePath" })
            {
                items.Columns.Add(column);
            }

            DataSet result = new DataSet();
            result.Tables.Add(items);
            return result;
        }
    }
}
