using UnityEngine;
using System.Collections;

public class CompleteScr : MonoBehaviour
{
	// Attributes, set in the inspector
	public bool				skipSw						= false; //use this switch for testing
	public int				compTime					= 4;
	public GUISkin 			guiSkin;
	
	// Data
	int 					buttSize 					= 50; //size of the "let's go" button
	int 					fontSize 					= 14;
	
	// Set the size ot the "let's go" button and label, based the size of the screen
	void CheckHD ()
	{
		if (Screen.orientation == ScreenOrientation.Portrait)
		{
			if (Screen.width >= 640)
			{
				buttSize = 100;
				fontSize = 24;
			}
		}
		else
		{
			if (Screen.height >= 640)
			{
				buttSize = 100;
				fontSize = 24;
			}
		}
	}
	
	// Go to the map, after a few seconds
	IEnumerator GoToMap ()
	{	
		yield return new WaitForSeconds (compTime);	
		Application.LoadLevel("Map");
	}
	
	// These are the Unity's built-in methods

	// Start is called after the Awake method
	void Start ()
	{
		CheckHD();
		StartCoroutine ("GoToMap");
		Time.timeScale = 1;	// Update the time scale
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKey  (KeyCode.Escape) == true)
		{
			Application.Quit();	// We close the game
		}
	}
	
	// OnGUI is called to render and handle GUI events.
	void OnGUI()
	{
		if (skipSw == true)
		{
			if (guiSkin != null)
			{
				GUI.skin = guiSkin;
			}

			GUI.skin.button.fontSize = fontSize;
			if (GUI.Button (new Rect (5, 5, buttSize * 2, buttSize), "Let's go!"))
			{
				Application.LoadLevel("Map");
			}
		}
	}
}
