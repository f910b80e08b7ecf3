/*
 * Stored question row pointing to its topic and its image, with a Sort value that orders the
 * questions within a topic.
 */
using SQLite;
using Newtonsoft.Json.Linq;
using System;

namespace ProfQuizMobileXF.Models
{
    public class Question : IModel
    {
        public Question() { }

        [PrimaryKey, Indexed]
        public int Id { get; set; }

        [MaxLength(256)]
        public string Text { get; set; }
        public int Image_ID { get; set; }
        [Indexed]
        public int Topic_ID { get; set; }
        public DateTime LastModified { get; set; }
        public double Sort { get; set; }

        /// <summary>
        /// LastModified is read as DateTime ticks and Sort as a double, so a whole number such as 3
        /// in the JSON also works.
        /// </summary>
        public static IModel FromJson(JObject jo)
        {
            return new Question
            {
                Id = (int)jo["ID"],
                Text = (string)jo["Text"],
                Image_ID = (int)jo["ImgId"],
                Topic_ID = (int)jo["TopId"],
                LastModified = new DateTime((long)jo["LastModified"]),
                Sort = (double)jo["Sort"],
            };
        }
    }
}
