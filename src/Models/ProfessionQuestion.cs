/*
 * Link row pairing one profession with one question; Repo finds a profession's questions through
 * the indexed Profession_Id.
 */
using Newtonsoft.Json.Linq;
using SQLite;

namespace ProfQuizMobileXF.Models
{
    public class ProfessionQuestion : IModel
    {
        public ProfessionQuestion() { }

        [PrimaryKey, Indexed]
        public int Id { get; set; }
        [Indexed]
        public int Profession_Id { get; set; }
        public int Question_id { get; set; }

        /// <summary>
        /// Reads the keys ID, Pid and Qid; a missing key makes its int cast throw.
        /// </summary>
        public static IModel FromJson(JObject jo)
        {
            return new ProfessionQuestion
            {
                Id = (int)jo["ID"],
                Profession_Id = (int)jo["Pid"],
                Question_id = (int)jo["Qid"],
            };
        }

    }
}
