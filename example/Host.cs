// The text host: it does Unity's part for Frozen Troll Story through the engine stand-in. It builds each scene
// the game loads (objects, scripts, inspector values, blank placeholder art) and plays them from typed commands.
// Start: dotnet run --project example [scene] [width height]
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public class Host {
	/// <summary>
	/// Last listing returned by Do: a listing prints only when it differs from this, and the gui
	/// command nulls it to force one.
	/// </summary>
	string lastGui;

	public static void Main(string[] args){
		if(Environment.GetEnvironmentVariable("WWW_REWRITE") == null){
			Environment.SetEnvironmentVariable("WWW_REWRITE", "https://www.game-studio.example/websites/frozentroll/=http://127.0.0.1:5080/;https://graph.facebook.com/=http://127.0.0.1:5080/graph/");
		}
		// Width and height are read only when both are given, so "Level2 800" keeps 960 by 640.
		Host host = new Host(args.Length > 0 ? args[0] : "Map", args.Length > 2 ? int.Parse(args[1]) : 960, args.Length > 2 ? int.Parse(args[2]) : 640);
		Console.Write(host.Do("gui"));
		string line;
		// Ends at the end of input or once Engine.quit is set, by the quit command or by
		// Application.Quit.
		while(!Engine.quit && (line = Console.ReadLine()) != null){Console.Write(host.Do(line));}
	}

	public Host(string scene, int width, int height){
		Screen.SetResolution(width, height, false);
		Engine.Reset();
		Engine.AddScene("Map", Scenes.Map);
		// The copy into level matters: the lambdas run later, and capturing i itself would build
		// Level(4) for all three.
		for(int i = 1; i <= 3; i++){int level = i; Engine.AddScene("Level" + i, () => Scenes.Level(level));}
		Engine.AddScene("Levelcave", () => Scenes.Level(0));
		Engine.AddScene("Complete", Scenes.Complete);
		Engine.AddScene("End", () => {});
		Engine.Build(Scenes.Facebook);
		Engine.Load(scene);
		// One frame runs Start and draws the first GUI.
		Engine.Frame();
	}

	//runs one command; gives the lines the engine logged and the GUI drawn, when it changed
	public string Do(string line){
		string[] a = line.Trim().Split(' ');
		// Each literal backslash-n becomes a newline, so press can match text on several lines; an
		// empty line falls to the help text.
		string rest = line.Trim().Substring(a[0].Length).Trim().Replace("\\n", "\n");
		StringBuilder o = new StringBuilder();
		try{
			switch(a[0]){
				case "click": Click(F(a[1]), F(a[2])); break;
				case "press":
					// Clicks the first match at its centre: a rect at 100,200 sized 80x40 is
					// clicked at 140,220.
					GuiControl c = Engine.gui.Find(g => g.text == rest || g.texture == rest);
					if(c == null){o.AppendLine("nothing shows " + rest);}else{Click(c.rect.x + c.rect.width / 2, c.rect.y + c.rect.height / 2);}
					break;
				case "tap":
					// Screen points count y from the bottom and Click counts from the top, hence
					// the flip.
					Vector3 p = Camera.main.WorldToScreenPoint(Find(a[1]).transform.position);
					Click(p.x, Screen.height - p.y);
					break;
				case "drag":
					// Eleven held frames move in tenths with the end included: drag 0 0 100 0
					// visits x 0, 10, ... 100.
					for(int i = 0; i <= 10; i++){Engine.Mouse(F(a[1]) + (F(a[3]) - F(a[1])) * i / 10, F(a[2]) + (F(a[4]) - F(a[2])) * i / 10, true); Engine.Frame();}
					Release(F(a[3]), F(a[4]));
					break;
				// Step runs 0.02 s frames, so hold X Y 0.1 holds for five frames.
				case "hold": Engine.Mouse(F(a[1]), F(a[2]), true); Engine.Step(F(a[3])); Release(F(a[1]), F(a[2])); break;
				case "key": Engine.Key(Enum.Parse<KeyCode>(a[1])); break;
				case "wait": Engine.Step(F(a[1])); break;
				case "touch": Engine.Touch(Find(a[1]), Find(a[2])); Engine.Frame(); break;
				case "send": Find(a[1]).SendMessage(a[2], a.Length > 3 ? int.Parse(a[3]) : null); Engine.Frame(); break;
				case "show": o.AppendLine(Show(Find(a[1]))); break;
				case "prefs": o.AppendLine(File.Exists(PlayerPrefs.File) ? File.ReadAllText(PlayerPrefs.File) : "{}"); break;
				case "gui": lastGui = null; break;
				case "quit": Engine.quit = true; break;
				default: o.AppendLine("commands: click X Y, press TEXT, tap NAME, drag X1 Y1 X2 Y2, hold X Y SECONDS, key NAME, wait SECONDS, touch A B, send NAME METHOD [NUMBER], show NAME, prefs, gui, quit"); break;
			}
		}catch(Exception e){
			o.AppendLine("error: " + e.Message);
		}
		// A LoadLevel scene is built at the end of its frame, but its scripts still await Start
		// and draw nothing; one more frame shows the new scene.
		if(Engine.log.Exists(l => l.StartsWith("LoadLevel "))){Engine.Frame();}
		foreach(string l in Engine.log){o.AppendLine(l);}
		Engine.log.Clear();
		// One line per control: kind, position and size, then the texture name in angle brackets
		// or the quoted text, flagged when disabled.
		string gui = "[" + Engine.scene + "]\n" + string.Concat(Engine.gui.Select(g => "  " + g.kind + " " + g.rect.x + "," + g.rect.y + " " + g.rect.width + "x" + g.rect.height
			+ (g.texture != null ? " <" + g.texture + ">" : " \"" + g.text.Replace("\n", "\\n") + "\"") + (g.enabled ? "" : " (disabled)") + "\n"));
		if(gui != lastGui){o.Append(gui);}
		lastGui = gui;
		return o.ToString();
	}

	/// <summary>
	/// Invariant culture, so "0.5" parses the same under any locale.
	/// </summary>
	static float F(string number){return float.Parse(number, System.Globalization.CultureInfo.InvariantCulture);}

	//a tap: pressed in one frame, released in the next
	static void Click(float x, float y){
		Engine.Mouse(x, y, true);
		Engine.Frame();
		Release(x, y);
	}

	//the release, then a frame that draws what it changed
	static void Release(float x, float y){
		Engine.Mouse(x, y, false);
		Engine.Frame();
		Engine.Frame();
	}

	static GameObject Find(string name){
		GameObject o = GameObject.Find(name);
		if(o == null){throw new ArgumentException("no object " + name);}
		return o;
	}

	static string Show(GameObject o){
		string s = o.name + " at " + o.transform.position;
		if(o.renderer != null){s += ", renderer " + (o.renderer.enabled ? "on" : "off") + (o.renderer.material.mainTexture == null ? "" : " texture " + o.renderer.material.mainTexture.name);}
		if(o.collider != null){s += ", collider " + (o.collider.enabled ? "on" : "off");}
		if(o.audio != null){s += ", sound " + (o.audio.isPlaying ? "playing" : "stopped") + " pitch " + o.audio.pitch;}
		if(o.animation != null){
			s += ", animation " + o.animation.wrapMode;
			foreach(AnimationState a in o.animation){s += " " + a.name + (a.enabled ? " playing" : " stopped") + " speed " + a.speed;}
		}
		if(o.GetComponent<TextMesh>() != null){s += ", text \"" + o.GetComponent<TextMesh>().text + "\"";}
		return s;
	}
}
