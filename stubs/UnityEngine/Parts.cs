// Stand-in of Unity: the parts an object carries. No rendering, sound or physics: each part keeps its state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z){this.x = x; this.y = y; this.z = z;}
		public static Vector3 operator +(Vector3 a, Vector3 b){return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);}
		public static Vector3 operator -(Vector3 a, Vector3 b){return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);}
		public override string ToString(){return "(" + x.ToString("0.00") + ", " + y.ToString("0.00") + ", " + z.ToString("0.00") + ")";}
	}

	public struct Quaternion {
		public static Quaternion identity;
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height){this.x = x; this.y = y; this.width = width; this.height = height;}
		public bool Contains(Vector3 point){return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;}
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction){this.origin = origin; this.direction = direction;}
	}

	public struct RaycastHit {
		public Collider collider;
	}

	public class Collision {
		public Collider collider;
		public Collision(Collider collider){this.collider = collider;}
	}

	public class Collider : Component {
		public bool enabled = true, isTrigger;
	}

	public class Rigidbody : Component {
		public bool isKinematic;
	}

	//an orthographic camera looking along +z: orthographicSize world units from the screen's centre to its top
	public class Camera : Behaviour {
		public float orthographicSize = 5;
		public static Camera main { get { GameObject o = GameObject.FindGameObjectWithTag("MainCamera"); return o == null ? null : o.GetComponent<Camera>(); } }
		float Unit { get { return orthographicSize * 2 / Screen.height; } }

		public Ray ScreenPointToRay(Vector3 point){
			Vector3 c = transform.position;
			return new Ray(new Vector3(c.x + (point.x - Screen.width / 2f) * Unit, c.y + (point.y - Screen.height / 2f) * Unit, c.z), new Vector3(0, 0, 1));
		}

		public Vector3 WorldToScreenPoint(Vector3 world){
			Vector3 c = transform.position;
			return new Vector3((world.x - c.x) / Unit + Screen.width / 2f, (world.y - c.y) / Unit + Screen.height / 2f, world.z - c.z);
		}
	}

	//a collider is the box position ± localScale/2
	public static class Physics {
		/// <summary>
		/// The direction is ignored: this always casts along +z from the origin's x and y and picks
		/// the box with the nearest front face.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hit){
			hit = new RaycastHit();
			float nearest = float.MaxValue;
			foreach(GameObject o in Engine.objects){
				Collider c = o.collider;
				Vector3 p = o.transform.position, s = o.transform.localScale;
				if(c != null && c.enabled && Math.Abs(ray.origin.x - p.x) <= s.x / 2 && Math.Abs(ray.origin.y - p.y) <= s.y / 2
					&& p.z + s.z / 2 >= ray.origin.z && p.z - s.z / 2 < nearest){
					nearest = p.z - s.z / 2;
					hit.collider = c;
				}
			}
			return hit.collider != null;
		}
	}

	public enum WrapMode { Default, Loop }

	public class AnimationState {
		public string name;
		public float speed = 1;
		public bool enabled;
	}

	public class Animation : Behaviour, IEnumerable {
		public WrapMode wrapMode;
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		/// <summary>
		/// An unknown name gets a new state here; Unity gives null for a clip the object lacks.
		/// </summary>
		public AnimationState this[string name] { get {
			if(!states.ContainsKey(name)){states[name] = new AnimationState{name = name};}
			return states[name];
		} }
		public bool isPlaying { get { foreach(AnimationState s in states.Values){if(s.enabled){return true;}} return false; } }
		public void Play(string name){Stop(); this[name].enabled = true;}
		public void Stop(){foreach(AnimationState s in states.Values){s.enabled = false;}}
		public IEnumerator GetEnumerator(){return states.Values.GetEnumerator();}
	}

	public class AudioSource : Behaviour {
		public float pitch = 1;
		public bool isPlaying;
		/// <summary>
		/// isPlaying stays true until Stop, unlike Unity, where it turns false when the clip ends;
		/// no clip is needed.
		/// </summary>
		public void Play(){isPlaying = true;}
		public void Stop(){isPlaying = false;}
	}

	public static class AudioListener {
		public static float volume = 1;
	}

	public class Material {
		public Texture mainTexture;
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material material = new Material();
	}

	public class TextMesh : Component {
		public string text = "";
	}

	public enum TextureFormat { RGB24 }

	public class Texture : Object {
		public int width, height;
	}

	//blank placeholder art: nothing is drawn into it
	public class Texture2D : Texture {
		public Texture2D(int width, int height){this.width = width; this.height = height;}
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height){}
		/// <summary>
		/// ReadPixels and Apply do nothing, so the texture never holds pixels.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY){}
		public void Apply(){}

		/// <summary>
		/// The PNG always has all-zero pixel bytes at the texture's size, unlike Unity, which
		/// encodes the texture's contents.
		/// </summary>
		public byte[] EncodeToPNG(){
			MemoryStream png = new MemoryStream();
			png.Write(new byte[]{137, 80, 78, 71, 13, 10, 26, 10});
			Chunk(png, "IHDR", Concat(BigEndian(width), BigEndian(height), new byte[]{8, 2, 0, 0, 0}));
			MemoryStream pixels = new MemoryStream();
			using(ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal)){z.Write(new byte[(width * 3 + 1) * height]);}
			Chunk(png, "IDAT", pixels.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream png, string type, byte[] data){
			byte[] body = Concat(System.Text.Encoding.ASCII.GetBytes(type), data);
			uint crc = 0xFFFFFFFF;
			foreach(byte b in body){
				crc ^= b;
				for(int k = 0; k < 8; k++){crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;}
			}
			png.Write(Concat(BigEndian(data.Length), body, BigEndian((int)~crc)));
		}

		static byte[] BigEndian(int v){return new byte[]{(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v};}
		static byte[] Concat(params byte[][] parts){
			List<byte> all = new List<byte>();
			foreach(byte[] p in parts){all.AddRange(p);}
			return all.ToArray();
		}
	}
}
