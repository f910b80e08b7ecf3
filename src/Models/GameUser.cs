/*
 * Plain model of a player's Id, name and last logon time, filled from JSON and not stored by Repo.
 */
using Newtonsoft.Json.Linq;
using System;

namespace ProfQuizMobileXF.Models
{
    public class GameUser
    {
        public int ID { get; set; }
        public String Name { get; set; }
        public DateTime LastLogon { get; set; }

        public GameUser() { }

        public GameUser(int ID, string Name, DateTime LastLogon)
        {
            this.ID = ID;
            this.Name = Name;
            this.LastLogon = LastLogon;
        }

        /// <summary>
        /// LLogon holds DateTime ticks, and a missing key makes the long cast throw.
        /// </summary>
        public static GameUser FromJson(JObject jo)
        {
            return new GameUser
            {
                ID = (int)jo["ID"],
                Name = (string)jo["Name"],
                LastLogon = new DateTime((long)jo["LLogon"]),
            };
        }
    }
}
