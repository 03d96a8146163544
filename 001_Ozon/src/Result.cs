/*
 * Holds one book's fields as plain strings that are set one at a time, with no checks or
 * conversions. Authors is the only collection: it is created empty with the object and has no
 * setter, so authors are appended to that same list rather than the list being replaced.
 */
namespace Ozon
{
    using System.Collections.Generic;

    /// <summary>
    /// Книга, найденная в Озоне: из неё строится Item итогового XML
    /// </summary>
    internal class Result
    {
        public List<string> Authors { get; } = new List<string>();

        public string Descriptions { get; set; }

        public string CategoryId { get; set; }

        public string ProductId { get; set; }

        public string Title { get; set; }

        public string FormatedPrice { get; set; }

        public string Publisher { get; set; }

        public string PublicationDate { get; set; }

        public string PaperBack { get; set; }

        public string NumberOfPages { get; set; }

        public string ISBN { get; set; }

        public string ISBN13 { get; set; }

        public string Height { get; set; }

        public string Length { get; set; }

        public string Width { get; set; }

        public string SmallImage { get; set; }

        public string LargeImage { get; set; }

        public string DetailUrl { get; set; }

        public string Serie { get; set; }
    }
}
