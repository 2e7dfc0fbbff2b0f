// Stand-in of Unity's immediate-mode GUI: each frame records what was drawn (Engine.gui) for the host to print.
// A button returns true in the frame the mouse is released inside it, when enabled; the first one takes the click.
namespace UnityEngine {
	public class GUIStyle {
		public int fontSize;
	}

	public class GUISkin {
		public GUIStyle button = new GUIStyle(), label = new GUIStyle(), box = new GUIStyle();
	}

	public class GuiControl {
		public string kind, text, texture;
		public Rect rect;
		public bool enabled;
	}

	public static class GUI {
		public static bool enabled = true;
		public static GUISkin skin = new GUISkin();
		internal static bool taken;

		public static void Box(Rect position, string text){Draw("Box", position, text, null);}
		public static void Box(Rect position, Texture image){Draw("Box", position, null, image);}
		public static void Label(Rect position, string text){Draw("Label", position, text, null);}
		public static bool Button(Rect position, string text){return Draw("Button", position, text, null);}
		public static bool Button(Rect position, Texture image){return Draw("Button", position, null, image);}

		static bool Draw(string kind, Rect position, string text, Texture image){
			Engine.drawn.Add(new GuiControl{kind = kind, rect = position, text = text, texture = image == null ? null : image.name, enabled = enabled});
			Vector3 mouse = new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0);
			bool click = kind == "Button" && enabled && Input.up && !taken && position.Contains(mouse);
			taken |= click;
			return click;
		}
	}
}
