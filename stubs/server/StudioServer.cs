// Stand-in of the studio's web server for Frozen Troll Story (check.php, user.php, handler.php, send.php,
// getreq.php, getsend.php, delete.php) and of Facebook's profile pictures (graph/<id>/picture, a blank PNG).
// A game's server is not rebuilt: this plain HttpListener on 127.0.0.1 keeps its data in memory.
// Start: dotnet run --project stubs/server [port], default 5080.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

public class StudioServer {
	//tab 0: an item request, tab 1: a gift
	public class Entry {
		public string id, from, to, item;
		public int tab;
	}

	static readonly byte[] blankPicture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAADIAAAAyCAAAAAA7VNdtAAAAGUlEQVR42u3BAQ0AAADCoPdPbQ8HFAAA/wYJ9gABXNX+6AAAAABJRU5ErkJggg==");
	public readonly List<Entry> entries = new List<Entry>();
	public readonly HashSet<string> users = new HashSet<string>();

	public static void Main(string[] args){
		int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
		new StudioServer().Start(port);
		Console.WriteLine("Server stand-in listening on http://127.0.0.1:" + port + "/");
		Thread.Sleep(Timeout.Infinite);
	}

	public void Start(int port){
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		new Thread(() => {while(true){Answer(listener.GetContext());}}){IsBackground = true}.Start();
	}

	void Answer(HttpListenerContext context){
		string path = context.Request.Url.AbsolutePath.Trim('/');
		NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
		string text;
		lock(entries){text = Text(path, form);}
		byte[] body = text != null ? Encoding.UTF8.GetBytes(text) : path.StartsWith("graph/") && path.EndsWith("/picture") ? blankPicture : null;
		if(body == null){
			context.Response.StatusCode = 404;
			body = Encoding.UTF8.GetBytes("Not Found");
		}
		context.Response.OutputStream.Write(body);
		context.Response.Close();
	}

	string Text(string path, NameValueCollection form){
		string fbid = form["fbid"];
		switch(path){
			case "check.php": return "oK";
			case "user.php": users.Add(fbid); return "oK";
			case "handler.php": return Store(form, 0);
			case "send.php": return Store(form, 1);
			case "getreq.php": return List(fbid, 0);
			case "getsend.php": return List(fbid, 1);
			case "delete.php": return entries.RemoveAll(e => e.to == fbid && e.id == form["reqid"] && e.tab.ToString() == form["tabnum"]) > 0 ? "oK" : "error";
			default: return null;
		}
	}

	//poststr holds "reqid_to:" pairs
	string Store(NameValueCollection form, int tab){
		string[][] pairs = (form["poststr"] ?? "").Split(':').Select(p => p.Split('_')).Where(p => p.Length == 2).ToArray();
		foreach(string[] p in pairs){entries.Add(new Entry{id = p[0], from = form["fbid"], to = p[1], item = form["itemnum"], tab = tab});}
		return pairs.Length > 0 ? "oK" : "error";
	}

	//"reqid_from_item:" one after another, or none
	string List(string fbid, int tab){
		string list = string.Concat(entries.Where(e => e.to == fbid && e.tab == tab).Select(e => e.id + "_" + e.from + "_" + e.item + ":"));
		return list == "" ? "none" : list;
	}
}
