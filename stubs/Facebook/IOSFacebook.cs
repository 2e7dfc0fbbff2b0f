// Stand-in of the native Facebook app behind the SDK (a sign-in service, not rebuilt). It logs in the user that
// the settings FB_USER_ID and FB_USER_NAME name, granting the asked permissions but those in FB_DECLINE, and keeps
// users, scores, app requests, posts, photos and app events in the file FB_STATE_FILE (default facebook.json),
// so that the users of several runs meet: every user it has seen is a friend of every other.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook {
	public class FBRequest {
		public string from, message, data;
		public List<string> to;
	}

	public class FBState {
		public Dictionary<string, string> names = new Dictionary<string, string>();
		public Dictionary<string, int> scores = new Dictionary<string, int>();
		public Dictionary<string, FBRequest> requests = new Dictionary<string, FBRequest>();
		public List<Dictionary<string, object>> posts = new List<Dictionary<string, object>>(), photos = new List<Dictionary<string, object>>(), events = new List<Dictionary<string, object>>();
		public int next = 1;
	}

	public class IOSFacebook : MonoBehaviour, IFacebook {
		string user = "", token = "";
		List<string> granted = new List<string>();

		public bool IsLoggedIn { get { return user != ""; } }
		public string UserId { get { return user; } }
		public string AccessToken { get { return token; } }

		static string Setting(string name){return Environment.GetEnvironmentVariable(name) ?? "";}
		static string StateFile { get { return Setting("FB_STATE_FILE") == "" ? "facebook.json" : Setting("FB_STATE_FILE"); } }

		static FBState Load(){
			return File.Exists(StateFile) ? JsonSerializer.Deserialize<FBState>(File.ReadAllText(StateFile), Json.options) : new FBState();
		}

		static void Save(FBState state){File.WriteAllText(StateFile, Json.Serialize(state));}

		bool Refused(FacebookDelegate callback){
			if(!IsLoggedIn){callback(new FBResult("", "An active access token must be used"));}
			return !IsLoggedIn;
		}

		//with no FB_USER_ID the user cancels the login
		public void Login(string scope, FacebookDelegate callback){
			if(Setting("FB_USER_ID") != ""){
				user = Setting("FB_USER_ID");
				// The token is a random GUID in hex made on the spot, where the real SDK's login
				// returns a token issued by Facebook.
				token = Guid.NewGuid().ToString("N");
				granted = scope.Split(',').Except(Setting("FB_DECLINE").Split(',')).ToList();
				FBState state = Load();
				state.names[user] = Setting("FB_USER_NAME") == "" ? user : Setting("FB_USER_NAME");
				Save(state);
			}
			callback(new FBResult(Json.Serialize(new Dictionary<string, object>{{"is_logged_in", IsLoggedIn}, {"user_id", user}, {"access_token", token}})));
		}

		public void Logout(){
			user = token = "";
			granted.Clear();
		}

		/// <summary>
		/// Only the four request forms below get an answer, and any other query fails with
		/// "Unsupported request", whereas the real SDK sends every query to Facebook's Graph API.
		/// </summary>
		public void API(string query, HttpMethod method, Dictionary<string, string> formData, WWWForm form, FacebookDelegate callback){
			if(Refused(callback)){return;}
			string path = query.Split('?')[0].Trim('/');
			FBState state = Load();
			string answer = null;
			if(method == HttpMethod.GET && path == "me/permissions"){
				answer = Json.Serialize(new{data = new[]{granted.ToDictionary(p => p, p => 1)}});
			}else if(method == HttpMethod.POST && path == "me/scores" && formData != null && formData.ContainsKey("score")){
				state.scores[user] = int.Parse(formData["score"]);
				answer = "true";
			}else if(method == HttpMethod.GET && path.EndsWith("/scores")){
				answer = Json.Serialize(new{data = state.scores.OrderByDescending(s => s.Value).Select(s => new{user = new{name = state.names[s.Key], id = s.Key}, score = s.Value})});
			}else if(method == HttpMethod.POST && path == "me/photos" && form != null && form.binaryData.ContainsKey("image")){
				string id = (state.next++).ToString();
				form.fields.TryGetValue("message", out string message);
				state.photos.Add(new Dictionary<string, object>{{"id", id}, {"from", user}, {"message", message}, {"image", Convert.ToBase64String(form.binaryData["image"])}});
				answer = Json.Serialize(new{id});
			}else if(method == HttpMethod.DELETE && path.Contains('_')){
				string[] reqUser = path.Split('_');
				if(state.requests.TryGetValue(reqUser[0], out FBRequest req) && req.to.Remove(reqUser[1])){answer = "true";}
			}
			if(answer == null){
				callback(new FBResult("", "Unsupported request: " + method + " " + query));
			}else{
				Save(state);
				callback(new FBResult(answer));
			}
		}

		//with no "to" (the friend selector) it goes to every friend but the excluded ones
		public void AppRequest(string message, string[] to, string[] excludeIds, int? maxRecipients, string data, FacebookDelegate callback){
			if(Refused(callback)){return;}
			FBState state = Load();
			List<string> ids = to != null ? to.ToList() : state.names.Keys.Where(id => id != user && (excludeIds == null || !excludeIds.Contains(id))).Take(maxRecipients ?? int.MaxValue).ToList();
			string request = "";
			if(ids.Count > 0){
				request = (state.next++).ToString();
				state.requests[request] = new FBRequest{from = user, message = message, data = data, to = ids};
				Save(state);
			}
			callback(new FBResult(Json.Serialize(new{request, to = ids})));
		}

		public void Feed(Dictionary<string, object> story, FacebookDelegate callback){
			if(Refused(callback)){return;}
			FBState state = Load();
			story["id"] = user + "_" + state.next++;
			story["from"] = user;
			state.posts.Add(story);
			Save(state);
			callback(new FBResult(Json.Serialize(new{id = story["id"]})));
		}

		//the link the app was opened with: "" when not opened from a request
		public void GetDeepLink(FacebookDelegate callback){callback(new FBResult(Setting("FB_DEEP_LINK")));}

		/// <summary>
		/// The event is only appended to the state file here, while the real SDK sends app events
		/// to Facebook.
		/// </summary>
		public void LogEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters){
			FBState state = Load();
			state.events.Add(new Dictionary<string, object>{{"name", logEvent}, {"value", valueToSum}, {"parameters", parameters}});
			Save(state);
		}
	}
}
