/*
 * Stored image row whose Id matches a question's Image_ID.
 */
using SQLite;
using Newtonsoft.Json.Linq;
using System;

namespace ProfQuizMobileXF.Models
{
    public class QImage : IModel
    {
        public QImage() { }

        [PrimaryKey, Indexed]
        public int Id { get; set; }
        
        public byte[] Data { get; set; }

        /// <summary>
        /// B64 is base64 text decoded to bytes, and invalid base64 throws FormatException.
        /// </summary>
        public static IModel FromJson(JObject jo)
        {
            return new QImage
            {
                Id = (int)jo["ID"],
                Data = Convert.FromBase64String((string)jo["B64"]),
            };
        }
    }
}
