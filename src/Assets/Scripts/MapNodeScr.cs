/*
 * Runs one level node on the world map. In Start it hides and disables nodes above the saved
 * "level", colours the saved "active" node red and others green, and centres the camera on the
 * active node. When MapScr's tap raycast sends NodePick, the node asks MapScr to turn every node
 * green, marks itself red and active, and opens a dialog drawn in OnGUI. The dialog either loads a
 * scene or cancels, and each outcome calls MapScr.OnConfirm to move the map back.
 */
using UnityEngine;

public class MapNodeScr : MonoBehaviour {
	public GameObject nodeImgObj, mapObj;
	public Texture2D greenTex, redTex;
	public bool activeNode, showLevelEnter;
	
	private bool origActState;
	public int levelNum = 1;
	
	//custom gui skin
	public GUISkin guiSkin;
	public bool isCave;
	public int buttSize = 50, fontSize = 14, axeMax = 300;
	
	// Use this for initialization
	void Start () {
		// Nodes above the unlocked level lose their image and collider, so the map raycast cannot
		// pick them. For example, with "level" 3 saved, node 4 is hidden.
		if(levelNum > PlayerPrefs.GetInt("level")){
			nodeImgObj.renderer.enabled = false;
			collider.enabled = false;
		}
		
		if(PlayerPrefs.HasKey("active")){
			if(PlayerPrefs.GetInt("active") == levelNum){
				// A cave node that is saved as active keeps its current texture and does not pull
				// the camera.
				if(!isCave){
					CenterCam();
			        nodeImgObj.renderer.material.mainTexture = redTex;
				}
			}else{
				nodeImgObj.renderer.material.mainTexture = greenTex;
			}
		}else if(levelNum == 1){
			PlayerPrefs.SetInt("active", 1);
			CenterCam();
			nodeImgObj.renderer.material.mainTexture = redTex;
		}
	}
	
	void NodePick(){
		// The guard stops repeated taps from opening the dialog again or moving the map a second
		// time while it is shown.
		if(!showLevelEnter){
			CheckHD();
			mapObj.GetComponent<MapScr>().SoundPlay();
			// This turns every node green, this one included, so it must run before this node is
			// set to red.
			mapObj.GetComponent<MapScr>().DeactivateNodes();
	        nodeImgObj.renderer.material.mainTexture = redTex;
	        PlayerPrefs.SetInt("active", levelNum);
			CenterCam();
	        activeNode = true;
			showLevelEnter = true;
			mapObj.GetComponent<MapScr>().OnConfirm(true);
		}
	}
	
	public void Deactivate(){
		activeNode = false;
		nodeImgObj.renderer.material.mainTexture = greenTex;
	}
	
	void CenterCam(){
		// The camera jumps to the node and then steps back 10 units along its own z axis so the
		// node stays in view.
		Camera.main.transform.position = transform.position;
		Camera.main.transform.Translate(0, 0, -10);
	}
	
	void OnGUI()
    {
		if(showLevelEnter){				
		
		if (guiSkin != null)
        {
            GUI.skin = guiSkin;
        }
		
		// This changes the button style of whichever skin is active, so the new size stays for
		// later GUI drawing.
		GUI.skin.button.fontSize = fontSize;
		
		if(isCave){
			GUI.Box(new Rect(10, 10, Screen.width - 20, Screen.height - 20), "INFINITE RUN");
			
			//get enough pick axes
			if(PlayerPrefs.GetInt("axe") >= axeMax){
				//gui items
				if(GUI.Button(new Rect(Screen.width/2 - buttSize*2, Screen.height/2 - buttSize*1, buttSize*4, buttSize), "Infinite Run!")){Application.LoadLevel("Levelcave");}
				if(GUI.Button(new Rect(Screen.width/2 - buttSize, Screen.height/2 + buttSize*1, buttSize*2, buttSize), "CANCEL"))
				{showLevelEnter = false; mapObj.GetComponent<MapScr>().OnConfirm(false);}
			}else{
				// Below axeMax saved axes, the only choice closes the dialog, just as CANCEL does.
				if(GUI.Button(new Rect(Screen.width/2 - buttSize*2, Screen.height/2 - buttSize*1, buttSize*4, buttSize), "Get more Pick Axe!")){showLevelEnter = false; mapObj.GetComponent<MapScr>().OnConfirm(false);}
			}
			
		}else{
			GUI.Box(new Rect(10, 10, Screen.width - 20, Screen.height - 20), "LEVEL " + levelNum);
			
		//gui items
			if(GUI.Button(new Rect(Screen.width/2 - buttSize, Screen.height/2 - buttSize*1, buttSize*2, buttSize), "Let's Go!")){Application.LoadLevel("Level" + levelNum);}
			if(GUI.Button(new Rect(Screen.width/2 - buttSize, Screen.height/2 + buttSize*1, buttSize*2, buttSize), "CANCEL"))
			{showLevelEnter = false; mapObj.GetComponent<MapScr>().OnConfirm(false);}
		}
			
		}
	}
	
	void CheckHD(){
		// In portrait the width is tested, and in any other orientation the height. A short side
		// of at least 640 px doubles the button size to 100 and raises the font to 24.
		if(Screen.orientation == ScreenOrientation.Portrait){
			if(Screen.width >= 640){
				buttSize = 100;
				fontSize = 24;
			}
		}else{
			if(Screen.height >= 640){
				buttSize = 100;
				fontSize = 24;
			}
		}
	}
		
	void Update(){}
}
