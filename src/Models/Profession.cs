/*
 * Stored profession row with two titles and a last-change time in ticks, plus a derived label for
 * buttons.
 */
using SQLite;
using Newtonsoft.Json.Linq;
using System;

namespace ProfQuizMobileXF.Models
{
    public class Profession : IModel
    {
        public Profession() { }

        [PrimaryKey]
        public int Id { get; set; }
        public string Title1 { get; set; }
        /// <summary>
        /// Puts a line break after each hyphen and upper-cases the result, so "Sales-Clerk" becomes
        /// "SALES-\r\nCLERK". It throws when Title1 is null, and since it has no setter it is not
        /// stored as a column.
        /// </summary>
        public string Title1_ForButton
        {
            get { return Title1.Replace("-", "-\r\n").ToUpper(); }
        }
        public string Title2 { get; set; }

        public DateTime LastModified { get; set; }

        public static IModel FromJson(JObject jo)
        {
            return new Profession
            {
                Id = (int)jo["ID"],
                Title1 = (string)jo["Title1"],
                Title2 = (string)jo["Title2"],
                LastModified = new DateTime((long)jo["LastModified"])
            };
        }

    }
}
