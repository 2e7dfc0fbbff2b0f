// Stand-in of the Facebook SDK for Unity (a sign-in service, not rebuilt): the surface the game calls.
// FB.Init adds the game's IOSFacebookLoader, whose Start hands FB the IOSFacebook that does the work.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Facebook {
	public delegate void FacebookDelegate(FBResult result);
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);

	public enum HttpMethod { GET, POST, DELETE }
	public enum IfNotExist { AddNew, ReturnNull }

	public class FBResult {
		public string Text, Error;
		public FBResult(string text, string error = null){Text = text; Error = error;}
	}

	public interface IFacebook {
		bool IsLoggedIn { get; }
		string UserId { get; }
		string AccessToken { get; }
		void Login(string scope, FacebookDelegate callback);
		void Logout();
		void API(string query, HttpMethod method, Dictionary<string, string> formData, WWWForm form, FacebookDelegate callback);
		void AppRequest(string message, string[] to, string[] excludeIds, int? maxRecipients, string data, FacebookDelegate callback);
		void Feed(Dictionary<string, object> story, FacebookDelegate callback);
		void GetDeepLink(FacebookDelegate callback);
		void LogEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters);
	}

	public abstract class CompiledFacebookLoader : MonoBehaviour {
		protected abstract IFacebook fb { get; }
		protected void Start(){FB.Loaded(fb);}
	}

	public class FBComponentFactory {
		static GameObject plugin;

		public static T GetComponent<T>(IfNotExist ifNotExist = IfNotExist.AddNew) where T : MonoBehaviour {
			if(plugin == null){
				plugin = new GameObject("UnityFacebookSDKPlugin");
				Object.DontDestroyOnLoad(plugin);
			}
			T c = plugin.GetComponent<T>();
			return c == null && ifNotExist == IfNotExist.AddNew ? plugin.AddComponent<T>() : c;
		}
	}

	public sealed class FB {
		static IFacebook facebook;
		static InitDelegate onInit;

		//null before the init, and once the object behind it is destroyed
		static IFacebook Native { get { return facebook as MonoBehaviour != null ? facebook : null; } }

		public static bool IsLoggedIn { get { return Native != null && Native.IsLoggedIn; } }
		public static string UserId { get { return Native != null ? Native.UserId : ""; } }
		public static string AccessToken { get { return Native != null ? Native.AccessToken : ""; } }

		/// <summary>
		/// Always adds the iOS loader and ignores onHideUnity; the real SDK picks a loader by
		/// platform.
		/// </summary>
		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null){
			onInit = onInitComplete;
			FBComponentFactory.GetComponent<IOSFacebookLoader>();
		}

		internal static void Loaded(IFacebook fb){
			facebook = fb;
			onInit();
		}

		public static void Login(string scope, FacebookDelegate callback){Native.Login(scope, callback);}
		public static void Logout(){Native.Logout();}

		public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData = null){
			Native.API(query, method, formData, null, callback);
		}

		public static void API(string query, HttpMethod method, FacebookDelegate callback, WWWForm formData){
			Native.API(query, method, null, formData, callback);
		}

		/// <summary>
		/// filters and title are dropped here; the real call passes them on.
		/// </summary>
		public static void AppRequest(string message, string[] to, string filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback){
			Native.AppRequest(message, to, excludeIds, maxRecipients, data, callback);
		}

		public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture,
			string mediaSource, string actionName, string actionLink, string reference, Dictionary<string, string[]> properties, FacebookDelegate callback){
			// Only link, name, caption, description and picture reach the native call; toId, the
			// media and action fields, reference and properties are ignored.
			Native.Feed(new Dictionary<string, object>{{"link", link}, {"name", linkName}, {"caption", linkCaption}, {"description", linkDescription}, {"picture", picture}}, callback);
		}

		public static void GetDeepLink(FacebookDelegate callback){Native.GetDeepLink(callback);}
		/// <summary>
		/// Answers at once with an empty result and sends nothing, unlike the real SDK, which
		/// reports the install to Facebook.
		/// </summary>
		public static void PublishInstall(FacebookDelegate callback){callback(new FBResult(""));}

		public sealed class Canvas {
			//billing: it always answers unpaid
			public static void Pay(string product, string action, int quantity, int? quantityMin, int? quantityMax,
				string requestId, string pricepointId, string testCurrency, FacebookDelegate callback){
				if(callback != null){callback(new FBResult("", "The payment was not made"));}
			}
		}

		public sealed class AppEvents {
			public static void LogEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters){
				Native.LogEvent(logEvent, valueToSum, parameters);
			}
		}
	}
}

namespace Facebook.MiniJSON {
	public static class Json {
		internal static readonly JsonSerializerOptions options = new JsonSerializerOptions{IncludeFields = true};
		public static string Serialize(object obj){return JsonSerializer.Serialize(obj, options);}
	}
}
