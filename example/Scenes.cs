// The scenes of Frozen Troll Story as the host builds them in place of Unity's scene files: the objects, scripts
// and inspector values that the scripts use and look up, with blank placeholder art.
using System;
using UnityEngine;

public static class Scenes {
	/// <summary>
	/// Every texture is a blank 64x64 carrying only the name that listings and show print.
	/// </summary>
	static Texture2D Art(string name){return new Texture2D(64, 64){name = name};}

	/// <summary>
	/// The parent is set before the position, so x, y, z are world coordinates, stored as an offset
	/// from the parent.
	/// </summary>
	static GameObject Obj(string name, float x = 0, float y = 0, float z = 0, string tag = "Untagged", GameObject parent = null){
		GameObject o = new GameObject(name);
		o.tag = tag;
		if(parent != null){o.transform.parent = parent.transform;}
		o.transform.position = new Vector3(x, y, z);
		return o;
	}

	static Collider Box(GameObject o, bool trigger = false){
		Collider c = o.AddComponent<Collider>();
		c.isTrigger = trigger;
		return c;
	}

	static GameObject Sound(string name){
		GameObject o = Obj(name);
		o.AddComponent<AudioSource>();
		return o;
	}

	//kept across scenes, made once before the first scene
	public static void Facebook(){
		FBManagerScr fb = Obj("FBManager", tag: "fbtag").AddComponent<FBManagerScr>();
		// The app id comes from FB_APP_ID when set, otherwise from a fixed default.
		fb.FBAPPID = Environment.GetEnvironmentVariable("FB_APP_ID") ?? "1234567890";
		fb.withServer = fb.showFBInbox = fb.fbEnGuiSw = true;
		fb.fbHidFirst = false;
		fb.showFBDebugGui = Environment.GetEnvironmentVariable("FB_DEBUG_GUI") == "1";
		// limitLead is read right after AddComponent, before Awake, since Build holds Awake until
		// all fields are set.
		fb.topNames = new string[fb.limitLead];
		fb.topIds = new string[fb.limitLead];
		fb.topScores = new string[fb.limitLead];
		fb.topPics = new Texture2D[fb.limitLead];
		fb.fbIcon = Art("fbIcon");
		fb.fbTempPic = Art("fbTempPic");
		fb.msgIcon = Art("msgIcon");
	}

	public static void Map(){
		// The MainCamera tag is what Camera.main looks up.
		Obj("MainCamera", 0, 0, -10, "MainCamera").AddComponent<Camera>();
		GameObject map = Obj("Map");
		MapScr mapScr = map.AddComponent<MapScr>();
		mapScr.soundSelect = Sound("SelectSound");
		mapScr.nodeObjs = new GameObject[4];
		for(int i = 0; i < 4; i++){
			// Nodes 0 to 2 are Node1 to Node3 with levelNum 1 to 3, and node 3 is the Cave; x is
			// 2i and y alternates, giving (0,0), (2,1), (4,0), (6,1).
			GameObject node = Obj(i < 3 ? "Node" + (i + 1) : "Cave", i * 2, i % 2, 0, parent: map);
			Box(node);
			MapNodeScr nodeScr = node.AddComponent<MapNodeScr>();
			nodeScr.mapObj = map;
			nodeScr.isCave = i == 3;
			if(i < 3){nodeScr.levelNum = i + 1;}
			nodeScr.greenTex = Art("green");
			nodeScr.redTex = Art("red");
			// The image child sits at its node's position and starts green.
			nodeScr.nodeImgObj = Obj(node.name + "Image", i * 2, i % 2, 0, parent: node);
			nodeScr.nodeImgObj.AddComponent<Renderer>().material.mainTexture = nodeScr.greenTex;
			mapScr.nodeObjs[i] = node;
		}
	}

	//level 0 is the cave
	public static void Level(int num){
		GameObject level = Obj("LevelManager");
		LevelManagerScr lm = level.AddComponent<LevelManagerScr>();
		// Tagged Player with a trigger collider, so touch reports OnTriggerEnter to both sides.
		lm.trollObj = Obj("Troll", tag: "Player");
		Box(lm.trollObj, true);
		lm.trollObj.AddComponent<TrollScr>().levelObj = level;
		lm.trollChar = Obj("TrollModel", parent: lm.trollObj);
		lm.trollChar.AddComponent<Animation>();
		// Tagged Respawn, which TrollScr treats as deadly; parked at y -100.
		lm.snowBlockFab = Obj("IceBlock", 0, -100, 0, "Respawn");
		Box(lm.snowBlockFab);
		lm.snowBlockFab.AddComponent<Renderer>();
		lm.snowBlockFab.AddComponent<Rigidbody>().isKinematic = true;
		lm.snowBlockFab.AddComponent<SnowBlockScr>().soundDrop = Sound("DropSound");
		// The spike trap, fire and axe start at y 50, away from the troll at the origin.
		lm.snowSpikeFab = Obj("SpikeTrap", 0, 50, 0);
		Box(lm.snowSpikeFab, true);
		GameObject spike = Obj("Spike", 0, 50, 0, parent: lm.snowSpikeFab);
		Box(spike, true);
		lm.snowSpikeFab.AddComponent<SpikeTrapScr>().spikeObj = spike;
		lm.floor1 = Obj("Floor1", tag: "Floor");
		lm.floor2 = Obj("Floor2", 0, 0, 20, "Floor");
		Box(lm.floor1);
		Box(lm.floor2);
		lm.touchHelp = Obj("TouchHelp");
		lm.touchHelp.AddComponent<Renderer>().enabled = false;
		lm.ownAds = Obj("OwnAds");
		lm.ownAds.AddComponent<MyOwnAdsScr>();
		lm.soundFoot = Sound("FootSound");
		lm.soundCrack = Sound("CrackSound");
		lm.fireObj = Obj("Fire", 0, 50, 0);
		Box(lm.fireObj, true);
		lm.fireObj.AddComponent<Animation>();
		lm.fireObj.AddComponent<AutoAnimScr>();
		lm.destroyerObj = Obj("Destroyer", 0, 0, -5);
		Box(lm.destroyerObj, true);
		lm.destroyerObj.AddComponent<DestroyerScr>();
		lm.axeObj = Obj("Axe", 0, 50, 0);
		Box(lm.axeObj, true);
		lm.disText = Obj("DisText");
		lm.disText.AddComponent<TextMesh>();
		lm.disTextSha = Obj("DisTextShadow");
		lm.disTextSha.AddComponent<TextMesh>();
		lm.pauseTex = Art("pause");
		// curLevel is set only for levels 1 to 3; the cave keeps the script's own value.
		if(num > 0){lm.curLevel = num;}
		// Touch help shows on level 1, level 3 is the end and level 0 the cave.
		lm.showTouch = num == 1;
		lm.isEnd = num == 3;
		lm.isCave = num == 0;
	}

	public static void Complete(){
		Obj("Complete").AddComponent<CompleteScr>().skipSw = true;
	}
}
