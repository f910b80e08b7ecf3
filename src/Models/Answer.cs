/*
 * Answer choice row for one question, linked by the indexed Question_ID and built from a JSON
 * object by FromJson.
 */
using Newtonsoft.Json.Linq;
using SQLite;

namespace ProfQuizMobileXF.Models
{
    public class Answer : IModel
    {
        public Answer()
        {

        }

        [PrimaryKey, Indexed]
        public int Id { get; set; }

        [MaxLength(256)]
        public string Text { get; set; }

        public bool Correct { get; set; }

        [Indexed]
        public int Question_ID { get; set; }

        /// <summary>
        /// Reads the keys ID, Text, Correct and Qid. A missing key makes the int or bool cast
        /// throw, while Text just becomes null.
        /// </summary>
        public static IModel FromJson(JObject jo)
        {
            return new Answer
            {
                Id = (int)jo["ID"],
                Text = (string)jo["Text"],
                Correct = (bool)jo["Correct"],
                Question_ID = (int)jo["Qid"],
            };
        }
    }
}
