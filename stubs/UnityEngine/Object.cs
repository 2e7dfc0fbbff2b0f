// Stand-in of Unity: objects, components and scripts. It renders nothing; it keeps state that can be read.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		public string name;
		internal bool destroyed;

		//as in Unity, a destroyed object equals null
		public static bool operator ==(Object a, Object b){
			bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
			return aNull || bNull ? aNull && bNull : (object)a == (object)b;
		}
		public static bool operator !=(Object a, Object b){return !(a == b);}

		/// <summary>
		/// Only a GameObject can be copied here; rotation is ignored and children are not copied,
		/// unlike Unity, which clones the whole hierarchy.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation){
			GameObject copy = ((GameObject)original).Copy();
			copy.transform.position = position;
			return copy;
		}

		/// <summary>
		/// Destroyed at once and without its children, unlike Unity, which waits until after the
		/// current Update loop and takes children along.
		/// </summary>
		public static void Destroy(Object obj){
			obj.destroyed = true;
			if(obj is GameObject o){
				Engine.objects.Remove(o);
				foreach(Component part in o.components){part.destroyed = true;}
			}
			if(obj is Component c){c.gameObject.components.Remove(c);}
		}

		/// <summary>
		/// Only a GameObject is accepted here; Unity also takes a component and keeps its object.
		/// </summary>
		public static void DontDestroyOnLoad(Object target){((GameObject)target).kept = true;}
	}

	public sealed class GameObject : Object {
		public string tag = "Untagged";
		public Transform transform;
		internal List<Component> components = new List<Component>();
		internal bool kept;

		public GameObject(string name){
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public T GetComponent<T>() where T : Component {
			foreach(Component c in components){if(c is T t){return t;}}
			return null;
		}

		public T AddComponent<T>() where T : Component {
			T c = Activator.CreateInstance<T>();
			Attach(c);
			return c;
		}

		void Attach(Component c){
			c.gameObject = this;
			components.Add(c);
			if(c is MonoBehaviour b){Engine.Added(b);}
		}

		internal GameObject Copy(){
			GameObject copy = new GameObject(name + "(Clone)");
			copy.tag = tag;
			copy.components.Clear();
			foreach(Component c in components){
				Component k = c.Clone();
				if(k is Transform t){copy.transform = t;}
				copy.Attach(k);
			}
			return copy;
		}

		//calls every method of that name on the object's scripts, as Unity's SendMessage
		public void SendMessage(string methodName, object value = null){
			if(!Send(methodName, value)){Debug.Log("SendMessage " + methodName + " has no receiver!");}
		}

		internal bool Send(string methodName, object value){
			bool found = false;
			foreach(Component c in components.ToArray()){
				if(c is MonoBehaviour b && Engine.Method(b, methodName) != null){
					Engine.Call(b, methodName, value);
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// Matches the exact name only; Unity also accepts a path with slashes.
		/// </summary>
		public static GameObject Find(string name){return Engine.objects.Find(o => o.name == name);}
		public static GameObject FindGameObjectWithTag(string tag){return Engine.objects.Find(o => o.tag == tag);}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } }
		public Animation animation { get { return gameObject.animation; } }
		public AudioSource audio { get { return gameObject.audio; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Collider collider { get { return gameObject.collider; } }
		public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
		public T GetComponent<T>() where T : Component {return gameObject.GetComponent<T>();}
		public void SendMessage(string methodName){gameObject.SendMessage(methodName);}
		internal Component Clone(){return (Component)MemberwiseClone();}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		public Coroutine StartCoroutine(IEnumerator routine){return Engine.Run(this, routine, null);}
		public Coroutine StartCoroutine(string methodName, object value = null){
			return Engine.Run(this, (IEnumerator)Engine.Call(this, methodName, value), methodName);
		}
		public void StopCoroutine(string methodName){Engine.Stop(this, methodName);}
	}

	//positions are world axes: Translate ignores the rotation, which Rotate only keeps
	public class Transform : Component {
		public Transform parent;
		public Vector3 localPosition, eulerAngles, localScale = new Vector3(1, 1, 1);
		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}
		public void Translate(float x, float y, float z){localPosition = localPosition + new Vector3(x, y, z);}
		public void Rotate(float x, float y, float z){eulerAngles = eulerAngles + new Vector3(x, y, z);}
	}
}
