// Stand-in of Unity's WWW, WWWForm and PlayerPrefs. WWW makes a real HTTP request; the setting WWW_REWRITE
// ("from=to;from=to", URL prefixes) points the hosts the game names at the stand-in server on this machine.
// PlayerPrefs are kept in the file PLAYERPREFS_FILE (default playerprefs.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace UnityEngine {
	public class WWWForm {
		public Dictionary<string, string> fields = new Dictionary<string, string>();
		public Dictionary<string, byte[]> binaryData = new Dictionary<string, byte[]>();
		public void AddField(string fieldName, string value){fields[fieldName] = value;}
		public void AddField(string fieldName, int i){AddField(fieldName, i.ToString());}
		public void AddBinaryData(string fieldName, byte[] contents, string fileName){binaryData[fieldName] = contents;}
	}

	//the request is done when the constructor returns, so a yielded WWW resumes the next frame
	public class WWW {
		static HttpClient client = new HttpClient(new HttpClientHandler{UseProxy = false}){Timeout = TimeSpan.FromSeconds(10)};
		public string url, text = "", error;
		public byte[] bytes = new byte[0];

		public WWW(string url) : this(url, null){}

		public WWW(string url, WWWForm form){
			this.url = url;
			try{
				HttpResponseMessage r = form == null ? client.GetAsync(Rewrite(url)).Result : client.PostAsync(Rewrite(url), new FormUrlEncodedContent(form.fields)).Result;
				bytes = r.Content.ReadAsByteArrayAsync().Result;
				text = Encoding.UTF8.GetString(bytes);
				if(!r.IsSuccessStatusCode){error = (int)r.StatusCode + " " + r.ReasonPhrase;}
			}catch(Exception e){
				error = e.GetBaseException().Message;
			}
		}

		//blank placeholder art named after the URL, with the size a PNG's header gives
		public Texture2D texture { get {
			bool png = bytes.Length > 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
			return new Texture2D(png ? bytes[18] << 8 | bytes[19] : 8, png ? bytes[22] << 8 | bytes[23] : 8){name = url};
		} }

		static string Rewrite(string url){
			foreach(string rule in (Environment.GetEnvironmentVariable("WWW_REWRITE") ?? "").Split(';')){
				string[] fromTo = rule.Split('=', 2);
				if(fromTo.Length == 2 && url.StartsWith(fromTo[0])){return fromTo[1] + url.Substring(fromTo[0].Length);}
			}
			return url;
		}
	}

	public static class PlayerPrefs {
		static Dictionary<string, object> prefs;

		public static string File { get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.json"; } }

		static Dictionary<string, object> Prefs { get {
			if(prefs == null){
				prefs = new Dictionary<string, object>();
				if(System.IO.File.Exists(File)){
					foreach(JsonProperty p in JsonDocument.Parse(System.IO.File.ReadAllText(File)).RootElement.EnumerateObject()){
						prefs[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32() : p.Value.GetString();
					}
				}
			}
			return prefs;
		} }

		static void Save(){System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Prefs));}

		public static bool HasKey(string key){return Prefs.ContainsKey(key);}
		public static int GetInt(string key){return Prefs.TryGetValue(key, out object v) && v is int i ? i : 0;}
		public static void SetInt(string key, int value){Prefs[key] = value; Save();}
		public static void SetString(string key, string value){Prefs[key] = value; Save();}
		public static void DeleteKey(string key){Prefs.Remove(key); Save();}
		public static void DeleteAll(){Prefs.Clear(); Save();}
	}
}
