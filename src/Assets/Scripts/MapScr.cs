/*
 * Loads or seeds saved progress in Awake, which runs before the nodes' Start, where they read
 * "level". Each frame, Update turns a held mouse drag into map translation and adds up how far the
 * pointer moved. A release with little total movement counts as a tap and raycasts to send
 * NodePick to the node under it. The nodes call back SoundPlay, DeactivateNodes and OnConfirm.
 */
using UnityEngine;

public class MapScr : MonoBehaviour {
	public GameObject[] nodeObjs;
	public int score, level, axeNum;
	public bool onDrag;
	public float moveSpeed = 1, moveSpeedIos = 1;
	public GameObject soundSelect;
	public float deltaSafe = 5, wasDragX, wasDragY, xPosOrig, yPosOrig, xDelta, yDelta;

	//axe
	public int axeMax = 300;
	
	/// <summary>
	/// Any missing key is created with a default (score 0, level 1, axe 0). The default is read
	/// back so the fields match the stored values.
	/// </summary>
	private void IniPlayerPref(){
		if(PlayerPrefs.HasKey("score")){
			score = PlayerPrefs.GetInt("score");
		}else{
			PlayerPrefs.SetInt("score", 0);
			score = PlayerPrefs.GetInt("score");
		}
		
		if(PlayerPrefs.HasKey("level")){
			level = PlayerPrefs.GetInt("level");
		}else{
			PlayerPrefs.SetInt("level", 1);
			level = PlayerPrefs.GetInt("level");
		}
		
		if(PlayerPrefs.HasKey("axe")){
			axeNum = PlayerPrefs.GetInt("axe");
		}else{
			PlayerPrefs.SetInt("axe", 0);
			axeNum = PlayerPrefs.GetInt("axe");
		}
	}
	
	void Awake(){
		IniPlayerPref();
	}

	
	/// <summary>
	/// A confirm moves the map 15 units back in z and a cancel moves it 15 forward, so the map
	/// returns to its place only if each true call is followed by one false call.
	/// </summary>
	public void OnConfirm(bool confirm){
		if(confirm){
			transform.Translate(0, 0, -15);
		}else{
			transform.Translate(0, 0, 15);
		}
	}
	
	public void DeactivateNodes(){
		foreach(GameObject obj in nodeObjs){
			obj.GetComponent<MapNodeScr>().Deactivate();
		}
	}
	
	void CheckHit(float xCoord, float yCoord){
		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay(new Vector3(xCoord, yCoord, 0));
		// SendMessage reaches every component on the hit object that has a NodePick method.
		if(Physics.Raycast(ray, out hit) && hit.collider != null){
			hit.collider.SendMessage("NodePick");
		}
	}
	
	public void SoundPlay(){soundSelect.audio.Play();}
	
	void Start(){
		Time.timeScale = 1;
	}

	void Update(){
		//escape press
		if(Input.GetKey(KeyCode.Escape)){Application.Quit();}
		
		if(onDrag){
			// The map moves by this frame's mouse delta scaled by deltaTime and moveSpeed. The
			// origin is then reset, so each frame adds only the new movement.
			xDelta = Input.mousePosition.x - xPosOrig;
			yDelta = Input.mousePosition.y - yPosOrig;
			transform.Translate((xDelta * Time.deltaTime * moveSpeed), (yDelta * Time.deltaTime * moveSpeed), 0);
			xPosOrig = Input.mousePosition.x;
			yPosOrig = Input.mousePosition.y;
			
			//save drag delta
			if(xDelta != 0){
				// Absolute values are added, so back-and-forth motion counts in full. For example,
				// -3 then +4 gives 7, which is more than the default deltaSafe of 5.
				if(xDelta < 0){xDelta = xDelta * -1;}
				wasDragX += xDelta;
			}
			if(yDelta != 0){
				if(yDelta < 0){yDelta = yDelta * -1;}
				wasDragY += yDelta;
			}
		}
		
		//is dra on?
		if(Input.GetMouseButtonDown(0)){
			// Because this runs after the drag block, the press frame itself does not move the
			// map.
			onDrag = true;
			wasDragX = 0;
			wasDragY = 0;
			xPosOrig = Input.mousePosition.x;
			yPosOrig = Input.mousePosition.y;
		}
		
		if(Input.GetMouseButtonUp(0)){
			// The tap test is per axis: each axis must total deltaSafe or less.
			if(wasDragX <= deltaSafe && wasDragY <= deltaSafe){CheckHit(Input.mousePosition.x, Input.mousePosition.y);}
			
			onDrag = false;
		}
		
		
	}
}
