/*
 * Talks to the quiz server by JSON-RPC 2.0 over HTTP POST and keeps the local Repo up to date.
 * DoSync fetches id and change-stamp lists and compares them with the stamps stored locally. It
 * then fetches only new or changed records, type by type, and hands them to the repo. The game
 * methods and SendFeedback are thin wrappers around the same CallMethod. CallMethod turns
 * transport or parse failures into an Exception naming the method, and turns a JSON-RPC error into
 * an ApiException.
 */
using System;
using System.Collections.Generic;
using ProfQuizMobileXF.Models;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ProfQuizMobileXF.Db
{
    public static class Sync
	{
		public static async Task DoSync(Repo repo)
		{
			// The casts below expect the result to be an array of five arrays in this fixed order:
			// professions, main topics, questions, profession-question links, topics.
			string joStr = await CallMethod("GetDataIDs", "[]");
			JObject ret = JObject.Parse(joStr);
			var resArr = (JArray)(ret["result"]);
			var ProfIds = (JArray)resArr[0];
			var MainTopIds = (JArray)resArr[1];
			var QueIds = (JArray)resArr[2];
			var PQIds = (JArray)resArr[3];
			var TopIds = (JArray)resArr[4];

			var ProfIds_load = GetIdsToLoad(ProfIds, repo.GetProfessionsDictionary());
			var MainTopIds_load = GetIdsToLoad(MainTopIds, repo.getMainTopicsDictionary());
			// Topics and main topics are each checked against their own stored stamps.
			var TopIds_load = GetIdsToLoad(TopIds, repo.getTopicsDictionary());
			var QueIds_load = GetIdsToLoad(QueIds, repo.getQuestionsDictionary());
			// Each load is awaited before the next starts, so an exception in one stops all later
			// loads and the image cleanup.
			await LoadDataAndStore<Profession>(ProfIds_load, repo);
			await LoadDataAndStore<MainTopic>(MainTopIds_load, repo); 
			await LoadDataAndStore<Topic>(TopIds_load, repo);
			await LoadDataAndStore<Question>(QueIds_load, repo);
			// Answers are requested with the question ids, so the answers of every new or changed
			// question are fetched again.
			await LoadDataAndStore<Answer>(QueIds_load, repo);
			// Link records skip the stamp check: every id the server listed is requested.
			await LoadDataAndStore<ProfessionQuestion>(PQIds.ToObject<int[]>(), repo);

			// Images of reloaded questions are dropped locally; SyncSomeImages fetches QImage
			// records for given question ids when needed.
			repo.RemoveImagesForQuestions(QueIds_load);
		}

		public static async Task SyncSomeImages(Repo repo, int[] QuesIds)
		{
			await LoadDataAndStore<QImage>(QuesIds, repo);
		}

		public static async Task<bool> SendFeedback(string App, string Name, string Email, string Message)
		{
			JArray ja = new JArray();
			ja.Add(App);
			ja.Add(Name);
			ja.Add(Email);
			ja.Add(Message);
			await CallMethod("SendFeedback", ja.ToString());
			// A failed call throws inside CallMethod, so true is the only value ever returned.
			return true;
		}


		// Returns: list of all Ids that should be loaded from Server
		// Arguments: IdItems: [Id, LastChange] from Server ; ItemsInDb: Key = LastSynced from Local-DB
		private static int[] GetIdsToLoad(JArray IdItems, Dictionary<int, long> ItemsInDb)
		{
			List<int> retIdsToLoad = new List<int>();
			// Each entry must be a two-element array [Id, LastChange]. For example, [5, 200]
			// against a stored stamp of 150 is loaded, against 200 it is skipped because equal
			// stamps do not count as changed, and an id missing locally is always loaded.
			foreach (JArray IdItem in IdItems)
			{
				int Id = (int)IdItem[0];
				long LastChange = (long)IdItem[1];
				if (!ItemsInDb.ContainsKey(Id))
				{
					retIdsToLoad.Add(Id);
				}
				else
					if (LastChange > ItemsInDb[Id])
					{
						retIdsToLoad.Add(Id);
					}
			}
			return retIdsToLoad.ToArray();
		}


		/// <summary>
		/// Awaited by its callers, so DoSync returns after these loads and stores finish and their
		/// exceptions reach the caller.
		/// </summary>
		private static async Task LoadDataAndStore<DbType>(int[] Ids, Repo repo)  where DbType : IModel
		{
			// Maps the model type to its server method; a type not listed throws before any
			// request is made.
			string MethodName = "";
			if (typeof(DbType) == typeof(Profession))
				MethodName = "GetProfs";
			else
			if (typeof(DbType) == typeof(Topic))
				MethodName = "GetTops";
			else
			if (typeof(DbType) == typeof(MainTopic))
				MethodName = "GetMainTops";
			else
			if (typeof(DbType) == typeof(Question))
				MethodName = "GetQues";
			else
			if (typeof(DbType) == typeof(Answer))
				MethodName = "GetAnsw";
			else
			if (typeof(DbType) == typeof(QImage))
				MethodName = "GetImg";
			else
			if (typeof(DbType) == typeof(ProfessionQuestion))
				MethodName = "GetPQs";
			else
				throw new NotImplementedException();

			// The id string is wrapped in an outer array, so the whole id list goes as the single
			// positional parameter.
			string joStr = await CallMethod(MethodName, "["+Ids.ToJsonArrayString()+"]");
			JObject ret = JObject.Parse(joStr);
			var Items = (JArray)ret["result"];
			List<IModel> models_save = new List<IModel>();
			// Every item must be a JSON object, or the cast throws. All models are saved in one
			// AddGenericAll call after the loop, even when the result is empty.
			foreach (JToken item in Items) {
				IModel m;
				if (typeof(DbType) == typeof(Profession))
					m = Profession.FromJson((JObject)item);
				else
				if (typeof(DbType) == typeof(Topic))
					m = Topic.FromJson((JObject)item);
				else
				if (typeof(DbType) == typeof(MainTopic))
					m = MainTopic.FromJson((JObject)item);
				else
				if (typeof(DbType) == typeof(Question))
					m = Question.FromJson((JObject)item);
				else
				if (typeof(DbType) == typeof(Answer))
					m = Answer.FromJson((JObject)item);
				else
				if (typeof(DbType) == typeof(QImage))
					m = QImage.FromJson((JObject)item);
				else
				if (typeof(DbType) == typeof(ProfessionQuestion))
					m = ProfessionQuestion.FromJson((JObject)item);
				else
					throw new NotSupportedException();
				models_save.Add(m);
			}
			repo.AddGenericAll(models_save);	
		}

		/// <summary>
		/// The request body is built by concatenation, so Params must already be valid JSON text;
		/// the request id is always 1. A new HttpClient is created per call and disposed when the
		/// try block ends.
		/// </summary>
		private static async Task<string> CallMethod(string MethodName, string Params)
		{
			string callResult = "";
			JObject jo;
			try
			{
				using HttpClient httpClient = new HttpClient();
				httpClient.BaseAddress = new Uri(Config.ApiUrl);
				httpClient.DefaultRequestHeaders.Accept.Add(
					new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
				httpClient.Timeout = TimeSpan.FromSeconds(30); // give 30s
				HttpContent mycontent = new StringContent("{ \"jsonrpc\": \"2.0\", \"method\": \"" + MethodName + "\", \"params\": " + Params + ", \"id\": 1}");
				// Awaited, so the calling thread is not blocked while the response arrives, within the
				// 30 s timeout.
				callResult = await (await httpClient.PostAsync("", mycontent)).Content.ReadAsStringAsync();
				// Parsing happens inside the try, so a non-JSON response is wrapped with the
				// method name like a network error; the original stays as InnerException.
				jo = JObject.Parse(callResult);
			}
			catch (Exception exc)
			{
				throw new Exception("Exception in CallMethod(" + MethodName + "): " + exc.Message, exc);
			}
			// An error object must carry a code, or .Value throws. On success, the raw text is
			// returned and callers parse it again.
			if (jo["error"] != null)
			{
				JObject j2 = (JObject)jo["error"];
				throw new ApiException(((int?)j2["code"]).Value, j2.ToString());
			} else
				return callResult;
		}



		#region "Game"

		/// <summary>
		/// Parameters are positional and go in the order they are added; the result must be an
		/// object with an ID field.
		/// </summary>
		public static async Task<int> Game_SetUserName(string Uid, string Name)
		{
			JArray ja = new JArray();
			ja.Add(Uid);
			ja.Add(Name);
			string joStr = await CallMethod("SetUsername", ja.ToString());
			var ret_obj = (JObject)JObject.Parse(joStr)["result"];
			return (int)ret_obj["ID"];
		}

		public static async Task<List<Game>> Game_GetGames(int Profession_ID, int UserId, bool Finished)
		{
			List<Game> ret = new List<Game>();
			JArray ja = new JArray();
			ja.Add(Profession_ID);
			ja.Add(UserId);
			ja.Add(Finished);

			string joStr = await CallMethod("GetGames", ja.ToString());
			var joobj = JObject.Parse(joStr);
			var jorarr = (JArray)joobj["result"];
			foreach (JObject jo in jorarr)
			{
				Game gu = Game.FromJson(jo);
				ret.Add(gu);
			}
			return ret;
		}

		public static async Task<List<GameUser>> Game_FindUser(int userID, string Name)
		{
			List<GameUser> ret = new List<GameUser>();
			JArray ja = new JArray();
			ja.Add(userID);
			ja.Add(Name);

			string joStr = await CallMethod("FindUser", ja.ToString());
			var joobj = JObject.Parse(joStr);
			var jorarr = (JArray)joobj["result"];
			foreach (JObject jo in jorarr)
			{
				GameUser gu = GameUser.FromJson(jo);
				ret.Add(gu);
			}
			return ret;
		}

		public static async Task<string> Game_SaveGame1(int UserId1, int UserId2, int ProfId, short Result1)
		{
			JArray ja = new JArray();
			ja.Add(UserId1);
			ja.Add(UserId2);
			ja.Add(ProfId);
			ja.Add(Result1);

			string joStr = await CallMethod("SaveGame1", ja.ToString());
			var joobj = JObject.Parse(joStr);
			// Returns the result token as text, whatever JSON type it has.
			return joobj["result"].ToString();
		}

		public static async Task<string> Game_SaveResult2(int GameId, short Result2)
		{
			JArray ja = new JArray();
			ja.Add(GameId);
			ja.Add(Result2);

			string joStr = await CallMethod("SaveResult2", ja.ToString());
			var joobj = JObject.Parse(joStr);
			return joobj["result"].ToString();
		}
		#endregion
	}
}
