/*
 * Runs one level of a forward-running game: the RUN button starts coroutines that count distance
 * once per scaled second, raise Time.timeScale in steps and, after spawnDelay, start the hazard
 * spawners, while Update moves the player, destroyer and floor each frame. Reaching disGoal on a
 * non-cave level stops spawning, saves level and score, and chains ShowComplete into DimAndLoad,
 * which loads the next scene. DieNow ends the run, saves the score and after a delay shows the
 * death menu drawn in OnGUI. The flags runSw, isDead, pauseSw, controlSw and completeSw gate
 * Update, OnGUI and the coroutines.
 */
using UnityEngine;
using System.Collections;

public class LevelManagerScr : MonoBehaviour
{
	public GameObject trollObj, trollChar, snowBlockFab, snowSpikeFab, floor1, floor2, touchHelp, ownAds, soundFoot, soundCrack, fireObj, destroyerObj, axeObj, fbObj;
	public bool enIce = true, enFire = true, enSpike = true, enAxe = true; //manual spawner
	public float moveSpeed = 1f, sideSpeed = 1f; //player speed
	public int spawnSpeedMin, spawnSpeedMax = 5; //spawner speed
	public int spawnDelay; //whole spawner delay at run init
	public int spawnDisMin = 5, spawnDisMax = 20; //ice distance to spawn
	public int spawnLeft = -3, spawnRight = 2; //ice around
	public int scaleMin, scaleMax = 3; //ice scale
	public float leftMax = -2.5f, rightMax = 2.5f; //moving boundary
	public int fireSpawnTimeMin = 20, fireSpawnTimeMax = 30; //fire spawn time
	public int axeSpawnTimeMin = 20, axeSpawnTimeMax = 30;
	public int spikeSpawnTimeMin = 20, spikeSpawnTimeMax = 30;
	/// <summary>
	/// runSw means the player is moving forward; controlSw turns on input handling once RUN is
	/// pressed; pauseSw holds the state flipped by PauseToggle.
	/// </summary>
	public bool runSw, isDead, pauseSw, controlSw;
	public bool showTouch; //help the player to use sidemove control when first level play
	public int curLevel = 1; //define current level
	public int disGoal = 100; //distance goal
	public GameObject disText, disTextSha;
	public TextMesh disTextMesh, disTextShaMesh;
	public int dis; //distance runned
	public Texture2D pauseTex;
	public bool isCave, isEnd, completeSw; //see if it is a special level		
	/// <summary>
	/// Every addSpeedDelay scaled seconds AddSpeedNow adds addSpeedInc to addSpeed and raises
	/// timeScale, stopping once addSpeedCtr reaches addSpeedMax.
	/// </summary>
	private int addSpeedDelay = 15, addSpeedMax = 10; //add run speed over time
    private float addSpeed, addSpeedInc; //add speed variables
    private int addSpeedCtr;
	/// <summary>
	/// Time scale saved when pausing, so resuming restores the sped-up rate instead of 1.
	/// </summary>
	private float backTimeScale = 1f;
	/// <summary>
	/// Pixel size of GUI buttons and their font, doubled by CheckHD on larger screens.
	/// </summary>
	private int buttSize = 50, fontSize = 14; 

	//for touch controls
	private float deltaX;

    //end gui stuff
    private bool showEndGui;	
    public GUISkin guiSkin;  //custom gui skin

    /// <summary>
    /// Checks the screen's short side, width in portrait and height otherwise; at 640 pixels or
    /// more, buttons become 100 pixels and the font 24.
    /// </summary>
    void CheckHD(){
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
	
	/// <summary>
	/// Waits a random whole number of seconds (the int Range excludes its max, so 20 to 29 by
	/// default), then moves the one existing spike object rather than creating a new one, and
	/// reschedules itself while enSpike stays true.
	/// </summary>
	IEnumerator SpikeSpawner(){
		yield return new WaitForSeconds(Random.Range(spikeSpawnTimeMin, spikeSpawnTimeMax));
		// The float Range gives x from spawnLeft+1 to spawnRight-1, -2 to 1 by default, 15 units
		// ahead of the player.
		snowSpikeFab.transform.position = new Vector3(Random.Range(spawnLeft + 1f, spawnRight - 1f), 0, trollObj.transform.position.z + 15);
		
		if(enSpike){
			StartCoroutine("SpikeSpawner");
		}
	}
	
	/// <summary>
	/// Same pattern as SpikeSpawner, repositioning the axe object.
	/// </summary>
	IEnumerator AxeSpawner(){
		yield return new WaitForSeconds(Random.Range(axeSpawnTimeMin, axeSpawnTimeMax));
		axeObj.transform.position = new Vector3(Random.Range(spawnLeft + 1f, spawnRight - 1f), 0, trollObj.transform.position.z + 15);
		
		if(enAxe){
			StartCoroutine("AxeSpawner");
		}
	}
	
	/// <summary>
	/// Same pattern, repositioning the fire object; DieNow stops it by name.
	/// </summary>
	IEnumerator FireSpawner(){
		yield return new WaitForSeconds(Random.Range(fireSpawnTimeMin, fireSpawnTimeMax));
		fireObj.transform.position = new Vector3(Random.Range(spawnLeft + 1f, spawnRight - 1f), 0, trollObj.transform.position.z + 15);
		
		if(enFire){
		StartCoroutine("FireSpawner");
		}
	}
	
	/// <summary>
	/// Drops one ice block every spawnSpeedMin to spawnSpeedMax-1 seconds; a tick while paused
	/// skips the block but the loop keeps going until isDead.
	/// </summary>
	IEnumerator Spawner()
    {
        yield return new WaitForSeconds(Random.Range(spawnSpeedMin, spawnSpeedMax));
        if(!pauseSw && enIce){SpawnBlock();}
        if (!isDead) { StartCoroutine(Spawner()); }
    }

    void SpawnBlock()
    {
       GameObject snowObj = Instantiate(snowBlockFab, trollObj.transform.position, Quaternion.identity) as GameObject;
       // Turning off kinematic lets physics drop the block from 5 units above the player.
       snowObj.rigidbody.isKinematic = false;
       // Offsets are relative to the player: x from spawnLeft to spawnRight-1, z from spawnDisMin
       // to spawnDisMax-1 ahead.
       snowObj.transform.Translate(Random.Range(spawnLeft, spawnRight), 5, Random.Range(spawnDisMin, spawnDisMax));
       float randScale = Random.Range(scaleMin, scaleMax);
       snowObj.transform.localScale = new Vector3(randScale, randScale, randScale);
       snowObj.transform.Rotate(Random.Range(0, 360), Random.Range(0, 360), Random.Range(0, 360));
    }
	
	void RunStop(){
		runSw = false;
		trollChar.animation.Play("idle");
		trollChar.animation["run"].speed = 1f;
	}
	
	IEnumerator ShowTouch(){
		touchHelp.renderer.enabled = true;
		
		yield return new WaitForSeconds(5f);
		touchHelp.renderer.enabled = false;
	}
	
	/// <summary>
	/// Resets timeScale, slowed to 0.7 on completion, before loading the next scene.
	/// </summary>
	IEnumerator DimAndLoad(){
		yield return new WaitForSeconds(2f);
		Time.timeScale = 1f;
		if(!isEnd){Application.LoadLevel("Complete");}else{Application.LoadLevel("End");}
	}

	IEnumerator ShowComplete()
    {		
        yield return new WaitForSeconds(2f);
		RunStop();
		StartCoroutine("DimAndLoad");
    }

    /// <summary>
    /// With the defaults the loop runs ten times and the first nine each add 0.1, so timeScale
    /// climbs from 1.0 to 1.9 over about 150 scaled seconds; completion ends the climb early.
    /// </summary>
    IEnumerator AddSpeedNow()
    {
        yield return new WaitForSeconds(addSpeedDelay);
        addSpeed += addSpeedInc;
        addSpeedCtr += 1;
		if(!completeSw && addSpeedCtr < addSpeedMax){Time.timeScale += 0.1f; StartCoroutine(AddSpeedNow());}
    }
	
	/// <summary>
	/// Adds one unit per scaled second, so distance also rises faster in real time as timeScale
	/// grows; the text and its shadow copy show the same value.
	/// </summary>
	IEnumerator RunDis(){
		yield return new WaitForSeconds(1);
		dis += 1;
		disTextMesh.text = dis + "";
		disTextShaMesh.text = dis + "";
		
		// Cave levels skip this completion branch entirely.
		if(dis >= disGoal && !isCave){ 
			
			soundFoot.audio.pitch = 1;
			completeSw = true;
			addSpeed = 0;
			Time.timeScale = 1f;
			
			// On the end level curLevel stays as it is, so saved progress does not move past it.
			if(!isEnd){curLevel += 1;}
			//save level
			if(curLevel > PlayerPrefs.GetInt("level")){PlayerPrefs.SetInt("level", curLevel);}
			// Hazards are lifted 50 units out of the path and every spawner flag is cleared, so no
			// spawner reschedules.
			snowSpikeFab.transform.Translate(0, 50, 0);
			fireObj.transform.Translate(0, 50, 0);
			enIce = false; enSpike = false; enFire = false; enAxe = false;
			trollChar.animation["run"].speed = 1f;
			// Slow motion for the finish; DimAndLoad restores normal speed.
			Time.timeScale = 0.7f;
			
			//send score fb
			if(dis < PlayerPrefs.GetInt("score") && PlayerPrefs.GetInt("synclater") == 1){
				// Resends the stored best when this run fell short of it and synclater is 1.
				fbObj.GetComponent<FBManagerScr>().CallFBAPIScore(PlayerPrefs.GetInt("score"));
			}
			
			//save high score
			if(dis > PlayerPrefs.GetInt("score")){
				// A new best is stored locally and then sent.
				PlayerPrefs.SetInt("score", dis);
				fbObj.GetComponent<FBManagerScr>().CallFBAPIScore(dis);
			}
			
			StartCoroutine("ShowComplete");
		}
		
		// Counting stops after death or completion.
		if(!isDead && !completeSw){StartCoroutine(RunDis());}
	}

	/// <summary>
	/// Distance counting and speed-up start at once, while hazards start only after spawnDelay
	/// seconds.
	/// </summary>
	IEnumerator RunNow()
    {
        runSw = true;
		controlSw = true;
        //run anim
        trollChar.animation.Play("run");
        trollChar.animation["run"].speed = 2f;
		soundFoot.audio.Play();
		
		//touch control help
		if(showTouch){StartCoroutine(ShowTouch());}
		//start dis
		StartCoroutine(RunDis());
		//addspeed
		StartCoroutine(AddSpeedNow());
		
        //wait it's being run
        yield return new WaitForSeconds(spawnDelay);
		
		//call spawners
		if (enIce) { StartCoroutine("Spawner"); }
		if(enSpike){StartCoroutine("SpikeSpawner");}
		if(enFire){StartCoroutine("FireSpawner");}
		if(enAxe){StartCoroutine("AxeSpawner");}
    }
	
	void Awake()
    {
        // Looked up in Awake, before Start, for the score calls in RunDis and DieNow.
        fbObj = GameObject.FindGameObjectWithTag("fbtag");
    }
	
	void Start()
    {
		CheckHD();
		
        // Resets speed in case an earlier scene left timeScale changed.
        Time.timeScale = 1f;
		disTextMesh = disText.GetComponent<TextMesh>();
		disTextShaMesh = disTextSha.GetComponent<TextMesh>();
    }
	
	/// <summary>
	/// After three seconds of slowed running, freezes the character and shows the death menu and
	/// ads.
	/// </summary>
	IEnumerator FreezeAnim(){
		yield return new WaitForSeconds(3);
		trollChar.animation.Stop();
		showEndGui = true;
		ownAds.GetComponent<MyOwnAdsScr>().adShow = true;
	}

    public void DieNow()
    {
		// A death after completion is ignored, so a finished level cannot be lost.
		if(!completeSw){
			isDead = true;
			runSw = false;
			addSpeed = 0;
			Time.timeScale = 1f;
			soundFoot.audio.Stop();
			soundCrack.audio.Play();
			//send score fb
			if(dis < PlayerPrefs.GetInt("score") && PlayerPrefs.GetInt("synclater") == 1){
				fbObj.GetComponent<FBManagerScr>().CallFBAPIScore(PlayerPrefs.GetInt("score"));
			}
			
			//save high score
			if(dis > PlayerPrefs.GetInt("score")){
				PlayerPrefs.SetInt("score", dis);
				fbObj.GetComponent<FBManagerScr>().CallFBAPIScore(dis);
			}
			
			//inactive spikechecker
			StopCoroutine("SpikeSpawner");
			
            //stop fire
			StopCoroutine("FireSpawner");			
			
			// Slows the run animation until FreezeAnim stops it.
			trollChar.animation["run"].speed = 0.3f;
			StartCoroutine(FreezeAnim());			
		}
		
    }
	
	/// <summary>
	/// Pausing zeroes timeScale and mutes audio; resuming restores the saved scale and volume.
	/// </summary>
	void PauseToggle(){
		if(pauseSw){
			pauseSw = false;
			Time.timeScale = backTimeScale;
			AudioListener.volume = 1;
		}else{
			pauseSw = true;
            backTimeScale = Time.timeScale;
			Time.timeScale = 0;
			AudioListener.volume = 0;
		}
		
	}
	
	/// <summary>
	/// Writes a score of 0 only when the key is absent, leaving an existing best untouched.
	/// </summary>
	void IniScore(){
		if(PlayerPrefs.HasKey("score")){
			return;
		}else{
			PlayerPrefs.SetInt("score", 0);
		}
	}
	
	void Update()
    {
		//escape press
		if(Input.GetKey(KeyCode.Escape)){Application.Quit();}
		
		if(runSw && !isDead){
			
			float deltaVal = Time.deltaTime + addSpeed;
			trollObj.transform.Translate(0, 0, 1f * deltaVal * moveSpeed);
			// addSpeed is added per frame without deltaTime scaling; the destroyer moves by the
			// same amount, so it keeps a fixed gap to the player.
			destroyerObj.transform.Translate(0, 0, 1f * deltaVal * moveSpeed);
			
			//floor move
			if(trollObj.transform.position.z - floor1.transform.position.z >= 11){floor1.transform.Translate(0, 0, 40);}
			// The two floor tiles leapfrog: once the player is 11 units past a tile, it jumps 40
			// ahead, e.g. a tile at z=0 moves to z=40 when the player reaches z=11.
			if(trollObj.transform.position.z - floor2.transform.position.z >= 11){floor2.transform.Translate(0, 0, 40);}
		}
        
		if(controlSw && !isDead){
			//fake analog control
			if(Input.GetMouseButton(0) && runSw){
				// Input y counts from the bottom, so taps in the top 2*buttSize-10 pixels (90 with
				// buttSize 50), where the pause button sits, are ignored.
				if(Input.mousePosition.y <= Screen.height - buttSize*2 + 10){
					// Holding on the right half moves right, the left half moves left; the
					// position is then clamped to leftMax..rightMax.
					if(Input.mousePosition.x >= Screen.width/2){
						trollObj.transform.Translate((1 * Time.deltaTime * sideSpeed) + addSpeed, 0, 0);						
					}else{
						trollObj.transform.Translate((-1 * Time.deltaTime * sideSpeed)-addSpeed, 0, 0);
					}
					
					//keep move boundary
					if(trollObj.transform.position.x <= leftMax){trollObj.transform.position = new Vector3(leftMax, trollObj.transform.position.y, trollObj.transform.position.z);}
					if(trollObj.transform.position.x >= rightMax){trollObj.transform.position =  new Vector3(rightMax, trollObj.transform.position.y, trollObj.transform.position.z);}
				}
			}
			
			//pause toggle
			if(pauseSw){
				// While paused, a tap below the button band resumes.
				if(Input.mousePosition.y <= Screen.height - buttSize*2 + 10){if(Input.GetMouseButtonDown(0)) {PauseToggle();}}
			}
		}

    }

    void OnGUI()
    {
        if (guiSkin != null)
        {
            GUI.skin = guiSkin;
        }
		
		GUI.skin.button.fontSize = fontSize;
		
		// RUN shows only before the run starts and stays hidden after death or completion.
		if(!runSw && !isDead && !completeSw){
			if(GUI.Button(new Rect(Screen.width/2 - buttSize, Screen.height/2 - buttSize/2, buttSize*2, buttSize), "RUN")){
			StartCoroutine(RunNow());
		}
		}
		
		if(showEndGui){
			GUI.Box(new Rect(Screen.width/2 - buttSize*2 - 15, 5 + buttSize, (buttSize*4) + 30, (buttSize + 50)), "YOU DIED!");
			// Reloads the scene named Level plus curLevel, e.g. Level3.
			if(GUI.Button(new Rect(Screen.width/2 - buttSize*2, 40 + buttSize, buttSize * 2, buttSize), "RESTART")){Application.LoadLevel("Level" + curLevel);}
			if(GUI.Button(new Rect(Screen.width/2, 40 + buttSize, buttSize * 2, buttSize), "TO MAP")){Application.LoadLevel("Map");}			
		}
		
		//pause
		if(runSw && !pauseSw && !isDead && GUI.Button(new Rect(5, 5, buttSize, buttSize), pauseTex)){PauseToggle();}

        //stopped
        if (!runSw && !isDead && !completeSw && GUI.Button(new Rect(5, 5, buttSize, buttSize), "MAP")) { Application.LoadLevel("Map"); }


    }
}
