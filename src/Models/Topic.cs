/*
 * Two stored catalogue levels, where each Topic points to a MainTopic through MainTopic_ID. Both
 * are built from JSON and compare equal by Id.
 */
using System;
using SQLite;
using Newtonsoft.Json.Linq;

namespace ProfQuizMobileXF.Models
{
    public class MainTopic : IModel, IEquatable<MainTopic>
    {
        [PrimaryKey, Indexed]
        public int Id { get; set; }
        public String Title { get; set; }
        public DateTime LastModified { get; set; }

        public static IModel FromJson(JObject jo)
        {
            return new MainTopic
            {
                Id = (int)jo["ID"],
                Title = (string)jo["Title"],
                LastModified = new DateTime((long)jo["LastModified"])
            };
        }

        /// <summary>
        /// Equality by Id alone lets List.Contains in Repo keep one copy per main topic, even
        /// though each lookup returns a new object.
        /// </summary>
        public bool Equals(MainTopic other)
        {
            return Id == other.Id;
        }
    }

    public class Topic : IModel, IEquatable<Topic>
    {
        [PrimaryKey, Indexed]
        public int Id { get; set; }
        public int MainTopic_ID { get; set; }
        public string Title { get; set; }
        public DateTime LastModified { get; set; }

        public static IModel FromJson(JObject jo)
        {
            return new Topic
            {
                Id = (int)jo["ID"],
                MainTopic_ID = (int)jo["MainTopic_ID"],
                Title = (string)jo["Title"],
                LastModified = new DateTime((long)jo["LastModified"])
            };
        }

        /// <summary>
        /// Two topics with the same Id count as equal whatever their title, main topic or time,
        /// which getTopicsForProfession uses to deduplicate.
        /// </summary>
        public bool Equals(Topic other)
        {
            return Id == other.Id;
        }
    }
}
