// Stand-in of the studio's own ads (an ad service is not rebuilt): while adShow is on it draws a plain
// placeholder ad box.
using UnityEngine;

public class MyOwnAdsScr : MonoBehaviour {
	public bool adShow;

	void OnGUI(){
		if(adShow){
			GUI.Box(new Rect(Screen.width/2 - 150, Screen.height - 110, 300, 100), "AD (placeholder)");
		}
	}
}
