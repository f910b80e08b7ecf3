/*
 * Plain model of a two-player game holding each player's name, time and result, filled from JSON.
 * It is not an IModel and has no SQLite attributes, so Repo does not store it.
 */
using Newtonsoft.Json.Linq;
using System;

namespace ProfQuizMobileXF.Models
{
    public class Game
    {
        public int ID { get; set; }
        public String UserName1 { get; set; }
        public String UserName2 { get; set; }
        public DateTime DateUser1 { get; set; }
        public DateTime DateUser2 { get; set; }
        public Int16 ResultUser1 { get; set; }
        public Int16 ResultUser2 { get; set; }

        public Game()
        {
        }

        public Game(int ID, string UserName1, string UserName2, DateTime DateUser1, DateTime DateUser2, short ResultUser1, short ResultUser2)
        {
            this.ID = ID;
            this.UserName1 = UserName1;
            this.UserName2 = UserName2;
            this.DateUser1 = DateUser1;
            this.DateUser2 = DateUser2;
            this.ResultUser1 = ResultUser1;
            this.ResultUser2 = ResultUser2;
        }

        /// <summary>
        /// T1 and T2 hold DateTime ticks, so 0 gives DateTime.MinValue. R1 and R2 are read as
        /// strings and then converted, so "7" gives 7, a missing value gives 0, and anything
        /// outside −32768 to 32767 throws.
        /// </summary>
        public static Game FromJson(JObject jo)
        {
            return new Game
            {
                ID = (int)jo["ID"],
                UserName1 = (string)jo["U1"],
                UserName2 = (string)jo["U2"],
                DateUser1 = new DateTime((long)jo["T1"]),
                DateUser2 = new DateTime((long)jo["T2"]),
                ResultUser1 = Convert.ToInt16((string)jo["R1"]),
                ResultUser2 = Convert.ToInt16((string)jo["R2"]),

            };
        }
    }
}
