// Stand-in of Unity: the frame loop, coroutines, scenes, time, input and the application. Engine is the
// stand-in's own door for the host and the tests: scenes, frames, the mouse, keys, contacts and what was logged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		public const float frameTime = 0.02f;
		public static string scene;
		public static bool quit;
		public static List<string> log = new List<string>();
		public static List<GuiControl> gui = new List<GuiControl>();
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<GuiControl> drawn = new List<GuiControl>();
		static List<Coroutine> routines = new List<Coroutine>();
		static List<MonoBehaviour> toAwake = new List<MonoBehaviour>(), toStart = new List<MonoBehaviour>();
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static bool building;
		static int frame;
		internal static string nextScene;

		public static void AddScene(string name, Action build){scenes[name] = build;}

		//objects made here get Awake after all their fields are set, then Start before the next Update
		public static void Build(Action build){
			building = true;
			build();
			building = false;
			foreach(MonoBehaviour b in toAwake.ToArray()){Call(b, "Awake");}
			toAwake.Clear();
		}

		public static void Load(string name){
			nextScene = name;
			LoadPending();
		}

		static void LoadPending(){
			if(nextScene == null){return;}
			string name = nextScene;
			nextScene = null;
			if(!scenes.ContainsKey(name)){Debug.Log("Level '" + name + "' couldn't be loaded");return;}
			foreach(GameObject o in objects.ToArray()){if(!o.kept){Object.Destroy(o);}}
			scene = name;
			Build(scenes[name]);
		}

		internal static void Added(MonoBehaviour b){
			toStart.Add(b);
			if(building){toAwake.Add(b);}else{Call(b, "Awake");}
		}

		public static void Reset(){
			foreach(GameObject o in objects.ToArray()){Object.Destroy(o);}
			routines.Clear(); toStart.Clear(); log.Clear(); gui.Clear();
			nextScene = null; quit = false;
			Time.timeScale = 1; Time.time = 0; AudioListener.volume = 1;
			Input.held = Input.down = Input.up = false;
		}

		public static void Frame(){
			frame++;
			Time.deltaTime = frameTime * Time.timeScale;
			Time.time += Time.deltaTime;
			foreach(MonoBehaviour b in toStart.ToArray()){
				toStart.Remove(b);
				if(!b.destroyed){Call(b, "Start");}
			}
			foreach(MonoBehaviour b in Behaviours()){Call(b, "Update");}
			Resume(false);
			drawn = new List<GuiControl>();
			GUI.taken = false;
			foreach(MonoBehaviour b in Behaviours()){GUI.enabled = true; Call(b, "OnGUI");}
			gui = drawn;
			Resume(true);
			Input.down = Input.up = false;
			Input.key = KeyCode.None;
			LoadPending();
		}

		public static void Step(float seconds){
			for(float t = 0; t < seconds - 0.001f && !quit; t += frameTime){Frame();}
		}

		//the mouse at a point in the GUI's coordinates (from the top left), pressed or not
		public static void Mouse(float x, float y, bool press){
			Input.mousePosition = new Vector3(x, Screen.height - y, 0);
			Input.down = press && !Input.held;
			Input.up = !press && Input.held;
			Input.held = press;
		}

		public static void Key(KeyCode key){
			Input.key = key;
			Frame();
		}

		//two objects meet: no physics runs, so the host reports it
		public static void Touch(GameObject a, GameObject b){
			if(a.collider.isTrigger || b.collider.isTrigger){
				a.Send("OnTriggerEnter", b.collider);
				b.Send("OnTriggerEnter", a.collider);
			}else{
				a.Send("OnCollisionEnter", new Collision(b.collider));
				b.Send("OnCollisionEnter", new Collision(a.collider));
			}
		}

		static List<MonoBehaviour> Behaviours(){
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach(GameObject o in objects.ToArray()){
				foreach(Component c in o.components){
					if(c is MonoBehaviour b && b.enabled && !toStart.Contains(b)){list.Add(b);}
				}
			}
			return list;
		}

		internal static MethodInfo Method(MonoBehaviour b, string name){
			return b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		}

		//a script's exception is logged and the frame goes on, as in Unity
		internal static object Call(MonoBehaviour b, string name, object value = null){
			MethodInfo m = Method(b, name);
			if(m == null || b.destroyed){return null;}
			try{
				return m.Invoke(b, m.GetParameters().Length == 0 ? null : new object[]{value});
			}catch(TargetInvocationException e){
				Debug.Log(e.InnerException.GetType().Name + ": " + e.InnerException.Message);
				return null;
			}
		}

		internal static Coroutine Run(MonoBehaviour owner, IEnumerator routine, string name){
			Coroutine co = new Coroutine{owner = owner, routine = routine, name = name};
			if(routine != null && Advance(co)){routines.Add(co);}
			return co;
		}

		internal static void Stop(MonoBehaviour owner, string name){
			routines.RemoveAll(co => co.owner == owner && co.name == name);
		}

		static bool Advance(Coroutine co){
			try{
				if(!co.routine.MoveNext()){return false;}
			}catch(Exception e){
				Debug.Log(e.GetType().Name + ": " + e.Message);
				return false;
			}
			object wait = co.routine.Current;
			co.frame = frame;
			co.until = Time.time + (wait is WaitForSeconds w ? w.seconds : 0);
			co.endOfFrame = wait is WaitForEndOfFrame;
			return true;
		}

		static void Resume(bool endOfFrame){
			foreach(Coroutine co in routines.ToArray()){
				if(co.owner.destroyed){routines.Remove(co);}
				else if(routines.Contains(co) && co.endOfFrame == endOfFrame && co.frame < frame && Time.time >= co.until - 0.0001){
					if(!Advance(co)){routines.Remove(co);}
				}
			}
		}
	}

	public class YieldInstruction {}

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string name;
		internal int frame;
		internal double until;
		internal bool endOfFrame;
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds){this.seconds = seconds;}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction {}

	public static class Time {
		/// <summary>
		/// deltaTime is always 0.02 times timeScale, set by each Frame, unlike Unity, which
		/// measures the real time between frames.
		/// </summary>
		public static float deltaTime, timeScale = 1;
		internal static double time;
	}

	public enum KeyCode { None, Escape }

	public static class Input {
		public static Vector3 mousePosition;
		internal static bool held, down, up;
		internal static KeyCode key;
		/// <summary>
		/// True only in the one frame Engine.Key runs, unlike Unity, where GetKey stays true while
		/// the key is held.
		/// </summary>
		public static bool GetKey(KeyCode k){return key == k;}
		/// <summary>
		/// The button number is ignored: every button reads the one mouse state.
		/// </summary>
		public static bool GetMouseButton(int button){return held;}
		public static bool GetMouseButtonDown(int button){return down;}
		public static bool GetMouseButtonUp(int button){return up;}
	}

	public enum ScreenOrientation { Portrait, LandscapeLeft }

	public static class SleepTimeout {
		public const int NeverSleep = -1, SystemSetting = -2;
	}

	public static class Screen {
		public static int width { get; private set; } = 960;
		public static int height { get; private set; } = 640;
		public static int sleepTimeout;
		public static ScreenOrientation orientation { get { return height > width ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft; } }
		/// <summary>
		/// The fullscreen flag is ignored.
		/// </summary>
		public static void SetResolution(int w, int h, bool fullscreen){width = w; height = h;}
	}

	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

	public static class Application {
		/// <summary>
		/// Always reachable here, whatever the network; Unity reports the device's real state.
		/// </summary>
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		/// <summary>
		/// Unlike Unity, LoadLevel and Quit also add a line to the log, which the host prints.
		/// </summary>
		public static void LoadLevel(string name){Engine.log.Add("LoadLevel " + name); Engine.nextScene = name;}
		public static void Quit(){Engine.log.Add("Quit"); Engine.quit = true;}
	}

	public static class Debug {
		/// <summary>
		/// A null message throws here, where Unity logs it as Null.
		/// </summary>
		public static void Log(object message){Engine.log.Add(message.ToString());}
	}

	public static class Random {
		static System.Random random = new System.Random();
		public static int seed { set { random = new System.Random(value); } }
		public static int Range(int min, int max){return min < max ? random.Next(min, max) : min;}
		public static float Range(float min, float max){return min + (float)random.NextDouble() * (max - min);}
	}
}
