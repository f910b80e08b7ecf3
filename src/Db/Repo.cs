/*
 * Wraps one SQLite connection to store and read the quiz catalogue: professions, main topics,
 * topics, questions, answers, images and the profession-to-question links. CreateAndUpdateTables
 * must run first, since it drops the tables on a version change and creates the missing ones. Rows
 * arrive through InsertOrReplace and are read back by Id or through the link table, which the
 * per-profession lookups walk row by row.
 */
using ProfQuizMobileXF.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProfQuizMobileXF.Db
{
    public class Repo
    {
        SQLiteConnection con;
        /// <summary>
        /// Set only by CreateAndUpdateTables on a version change; nothing in this class resets it.
        /// </summary>
        public bool HadUpdate { get; private set; }

        public Repo(SQLiteConnection connection)
        {
            con = connection;
        }

        /// <summary>
        /// CreateTable runs on every call, so after the drops above each table is rebuilt from the
        /// current model class. The version is stored last, so a call that throws earlier rebuilds
        /// the tables again next time.
        /// </summary>
        public void CreateAndUpdateTables()
        {
            if (AppSettings.LastAppVersion != AppSettings.AppVersion)//we updated the database
            {
                HadUpdate = true;//that will force all data to be resent
                con.DropTable<Profession>();
                con.DropTable<Topic>();
                con.DropTable<MainTopic>();
                con.DropTable<Question>();
                con.DropTable<Answer>();
                con.DropTable<QImage>();
                con.DropTable<ProfessionQuestion>();
                con.Commit();//Important so that you dont get DatatType-Missmatch
            }
            con.CreateTable<Profession>();
            con.CreateTable<Topic>();
            con.CreateTable<MainTopic>();
            con.CreateTable<Question>();
            con.CreateTable<Answer>();
            con.CreateTable<QImage>();
            con.CreateTable<ProfessionQuestion>();
            AppSettings.LastAppVersion = AppSettings.AppVersion;
        }

        /// <summary>
        /// InsertOrReplace picks the table from the object's runtime type and overwrites any row
        /// with the same primary key, so sending a row again updates it.
        /// </summary>
        public void AddGeneric(IModel obj)
        {
            con.InsertOrReplace(obj);
        }

        public void AddGenericAll(IEnumerable<IModel> objs)
        {
            con.BeginTransaction();
            foreach (IModel obj in objs)
            {
                con.InsertOrReplace(obj);
            }
            con.Commit();
        }

        public IEnumerable<Profession> GetProfessions()
        {
            return con.Table<Profession>().OrderBy(p => p.Title1).OrderBy(p => p.Title2);
        }

        /// <summary>
        /// Maps each profession Id to LastModified in ticks, e.g. a row changed at ticks 5000 gives
        /// the entry 5000. Id is the primary key, so Add never meets a duplicate; the same holds
        /// for the dictionaries below.
        /// </summary>
        public Dictionary<int, long> GetProfessionsDictionary()
        {
            Dictionary<int, long> d = new Dictionary<int, long>();
            IEnumerable<Profession> profes = GetProfessions();
            foreach (Profession p in profes)
            {
                d.Add(p.Id, p.LastModified.Ticks);
            }
            return d;
        }

        public Profession GetProfession(int Id)
        {
            return con.Table<Profession>().Where(x => x.Id == Id).FirstOrDefault();
        }

        public void RemoveProfession(int Id)
        {
            con.Table<Profession>().Delete(x => x.Id == Id);
            con.Commit();
        }

        public void AddProfession(Profession prof)
        {
            con.InsertOrReplace(prof);
            con.Commit();
        }

        /// <summary>
        /// Loads each linked question and then its topic, two queries per link. List.Contains uses
        /// Topic's IEquatable Equals, so each topic is kept once by Id, in order of first
        /// appearance. Every linked question must exist, as its Topic_ID is read directly.
        /// </summary>
        public IEnumerable<Topic> getTopicsForProfession(int profId)
        {
            List<Topic> topics = new List<Topic>();
            foreach (ProfessionQuestion profQues in GetProfessionQuestionsForProfession(profId))
            {
                Topic t = getTopic(GetQuestion(profQues.Question_id).Topic_ID);
                if (!topics.Contains(t))
                    topics.Add(t);
            }
            return topics;
        }

        public Dictionary<int, long> getTopicsDictionary()
        {
            Dictionary<int, long> d = new Dictionary<int, long>();
            IEnumerable<Topic> tops = con.Table<Topic>();
            foreach (Topic t in tops)
            {
                d.Add(t.Id, t.LastModified.Ticks);
            }
            return d;
        }

        public Dictionary<int, long> getMainTopicsDictionary()
        {
            Dictionary<int, long> d = new Dictionary<int, long>();
            foreach (MainTopic t in con.Table<MainTopic>())
            {
                d.Add(t.Id, t.LastModified.Ticks);
            }
            return d;
        }

        internal Topic getTopic(int Id)
        {
            return con.Table<Topic>().Where(x => x.Id == Id).FirstOrDefault();
        }

        internal MainTopic getMainTopic(int Id)
        {
            return con.Table<MainTopic>().Where(x => x.Id == Id).FirstOrDefault();
        }

        /// <summary>
        /// Same walk with one more hop, question to topic to main topic, so three queries per link,
        /// deduplicated through MainTopic.Equals.
        /// </summary>
        public IEnumerable<MainTopic> getMainTopicsForProfession(int profId)
        {
            List<MainTopic> mainTopics = new List<MainTopic>();
            foreach (ProfessionQuestion profQues in GetProfessionQuestionsForProfession(profId))
            {
                MainTopic t = getMainTopic(getTopic(GetQuestion(profQues.Question_id).Topic_ID).MainTopic_ID);
                if (!mainTopics.Contains(t))
                    mainTopics.Add(t);
            }
            return mainTopics;
        }

        public Dictionary<int, long> getQuestionsDictionary()
        {
            Dictionary<int, long> d = new Dictionary<int, long>();
            IEnumerable<Question> quess = con.Table<Question>();
            foreach (Question q in quess)
            {
                d.Add(q.Id, q.LastModified.Ticks);
            }
            return d;
        }

        internal Question GetQuestion(int Id)
        {
            return con.Table<Question>().Where(x => x.Id == Id).FirstOrDefault();
        }

        /// <summary>
        /// Filters the profession's questions by Topic_ID, then orders them by Sort ascending when
        /// the result is enumerated.
        /// </summary>
        internal IEnumerable<Question> GetQuestionsForTopic(int topId, int profId)
        {
            List<Question> results = new List<Question>();
            foreach (ProfessionQuestion profQues in GetProfessionQuestionsForProfession(profId))
            {
                Question q = GetQuestion(profQues.Question_id);
                if (q.Topic_ID == topId)
                    results.Add(q);
            }
            return results.OrderBy(x => x.Sort);
        }


        /// <summary>
        /// Draws random link positions until q reaches the smaller of Config.RandomCount and the
        /// link count, e.g. 10 of 25 links gives 10 questions, and 4 of 4 gives all four in random
        /// order. The loop only ends at that limit, so each link must name a different question;
        /// ElementAt reruns the link query on every draw.
        /// </summary>
        internal IEnumerable<Question> GetQuestionsRandom(int profId)
        {
            // expensive
            List<Question> results = new List<Question>();

            TableQuery<ProfessionQuestion> profQues = GetProfessionQuestionsForProfession(profId);
            int questionCount = profQues.Count();
            Random rnd = new Random();
            int q = 0;
            while (q < Config.RandomCount && q < questionCount)
            {
                int index = rnd.Next(0, questionCount);
                Question ques = GetQuestion(profQues.ElementAt(index).Question_id);
                // Only an accepted, new question increments q; each draw reads a new object, so
                // questions are compared by Id.
                if (!results.Any(r => r.Id == ques.Id))
                {
                    results.Add(ques);
                    q++;
                }
            }
            return results;
        }

        /// <summary>
        /// ToList reads the rows first, so Shuffle works on an in-memory list and not on the query.
        /// </summary>
        internal IEnumerable<Answer> getAnswersForQuestion(int QuestionId)
        {
            List<Answer> a = con.Table<Answer>().Where(x => x.Question_ID == QuestionId).ToList();
            a.Shuffle();
            return a;
        }

        internal bool HasImage(int Id)
        {
            // Id is the primary key, so the count is 0 or 1, and true means the image exists.
            return con.Table<QImage>().Where(x => x.Id == Id).Count() == 1;
        }

        internal QImage GetImage(int Id)
        {
            return con.Table<QImage>().Where(x => x.Id == Id).FirstOrDefault();
        }

        /// <summary>
        /// Deletes the images of the given questions, not the questions themselves; ids of missing
        /// questions are skipped and not counted. Each batch's Contains becomes one IN list capped
        /// at RemoveVarsLimitAtOnce ids. With 2000 found questions, deletes run at the 927th and
        /// 1854th, and the final delete below takes the last 146, or nothing when the count is an
        /// exact multiple.
        /// </summary>
        internal void RemoveImagesForQuestions(int[] quesIds)
        {
            var ImgIds = new List<int>();
            int max = 0;
            foreach (int q in quesIds)
            {
                Question ques = GetQuestion(q);
                if (ques != null)
                {
                    ImgIds.Add(ques.Image_ID);
                    max++;
                    if (max % RemoveVarsLimitAtOnce == 0)
                    {
                        //remove bunch of images
                        con.Table<QImage>().Delete(x => ImgIds.Contains(x.Id));
                        ImgIds.Clear();
                    }
                }
            }
            con.Table<QImage>().Delete(x => ImgIds.Contains(x.Id));
        }

        private const int RemoveVarsLimitAtOnce = 927;//criteria for sqlite bug !!!

        /// <summary>
        /// Both link queries are returned unexecuted, so each enumeration, Count or ElementAt on
        /// them queries the table again.
        /// </summary>
        public TableQuery<ProfessionQuestion> GetProfessionQuestionsForQuestion(int quesId)
        {
            return con.Table<ProfessionQuestion>().Where(x => x.Question_id == quesId);
        }

        public TableQuery<ProfessionQuestion> GetProfessionQuestionsForProfession(int profId)
        {
            return con.Table<ProfessionQuestion>().Where(x => x.Profession_Id == profId);
        }

        /// <summary>
        /// Deletes every row but keeps the tables, and leaves HadUpdate and the stored app version
        /// as they are.
        /// </summary>
        public void EmptyDb()
        {
            con.DeleteAll<Profession>();
            con.DeleteAll<Topic>();
            con.DeleteAll<MainTopic>();
            con.DeleteAll<Question>();
            con.DeleteAll<Answer>();
            con.DeleteAll<ProfessionQuestion>();
            con.DeleteAll<QImage>();
        }
    }
}
