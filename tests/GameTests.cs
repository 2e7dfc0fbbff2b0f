using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Facebook;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

//each test plays the host's own scenes from a clean state: no preferences, no Facebook data, a user of its own
public class GameTests {
	/// <summary>
	/// The screen point of the Facebook button in the 960 by 640 host that Play makes: the first
	/// press logs in, and once logged in each press opens or closes the options panel.
	/// </summary>
	const string fbButton = "click 905 55";
	static readonly string dir = Directory.CreateTempSubdirectory().FullName, fbFile = dir + "/facebook.json";
	static readonly StudioServer server = new StudioServer();
	/// <summary>
	/// Static fields start in the order they are written, so server exists before StartServer calls
	/// server.Start; swapping these two lines would leave it null there. Its entries and users pile
	/// up across tests.
	/// </summary>
	static readonly string rewrite = StartServer();
	static int users;
	/// <summary>
	/// xUnit makes a new instance for each test and each InlineData case, so the counter gives each
	/// one a fresh Facebook id (the third instance made is u3), and server entries or friend names
	/// left by earlier tests never match it.
	/// </summary>
	readonly string me = "u" + ++users;
	Host host;

	public GameTests(){
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", dir + "/prefs.json");
		Environment.SetEnvironmentVariable("FB_STATE_FILE", fbFile);
		Environment.SetEnvironmentVariable("WWW_REWRITE", rewrite);
		Environment.SetEnvironmentVariable("FB_USER_ID", me);
		foreach(string setting in new[]{"FB_APP_ID", "FB_DEBUG_GUI", "FB_DECLINE", "FB_DEEP_LINK"}){Environment.SetEnvironmentVariable(setting, null);}
		File.Delete(fbFile);
		// PlayerPrefs keeps its values in a static dictionary once loaded, so deleting the file
		// alone would leave the last test's values; DeleteAll clears the dictionary and writes the
		// empty file.
		PlayerPrefs.DeleteAll();
	}

	const string studio = "https://www.game-studio.example/websites/frozentroll/";

	/// <summary>
	/// Binding port 0 lets the system pick an unused port, which is read back and released so the
	/// caller can listen on it or, in ServerDown, leave it empty.
	/// </summary>
	static int FreePort(){
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	static string StartServer(){
		int port = FreePort();
		server.Start(port);
		return studio + "=http://127.0.0.1:" + port + "/;https://graph.facebook.com/=http://127.0.0.1:" + port + "/graph/";
	}

	//the studio's host points at a port that nothing listens on
	static void ServerDown(){
		// This replaces both rules, so while it holds the graph.facebook.com prefix is not
		// rewritten either.
		Environment.SetEnvironmentVariable("WWW_REWRITE", studio + "=http://127.0.0.1:" + FreePort() + "/");
	}

	/// <summary>
	/// Each call opens the scene in a new host while preferences, the Facebook file and the server
	/// keep what earlier calls left, which is how one test plays several sessions in a row.
	/// </summary>
	string Play(string scene, params string[] commands){
		host = new Host(scene, 960, 640);
		return Then(commands);
	}

	string Then(params string[] commands){return string.Concat(commands.Select(host.Do));}
	/// <summary>
	/// Matches on text or on texture name; a picture loaded by WWW is named after its URL, so
	/// Shows(Picture(id)) finds a drawn profile picture.
	/// </summary>
	static bool Shows(string text){return Engine.gui.Exists(g => g.text == text || g.texture == text);}
	static GameObject Obj(string name){return GameObject.Find(name);}
	static string Texture(string name){return Obj(name).renderer.material.mainTexture.name;}
	static string Picture(string id){return "https://graph.facebook.com/" + id + "/picture?width=100&height=100";}
	static JsonElement Facebook(string key){return JsonDocument.Parse(File.ReadAllText(fbFile)).RootElement.GetProperty(key);}

	[Fact]
	public void TheMapSetsUpTheSavedProgress(){
		Play("Map");
		// GetInt also gives 0 for a missing key, so HasKey is what shows that the Map wrote these
		// starting values.
		Assert.Equal((0, 1, 0), (PlayerPrefs.GetInt("score"), PlayerPrefs.GetInt("level"), PlayerPrefs.GetInt("axe")));
		Assert.True(PlayerPrefs.HasKey("score"));
		Assert.False(Obj("Node2Image").renderer.enabled);
		Assert.Equal(("red", "green"), (Texture("Node1Image"), Texture("Node3Image")));
		Assert.Equal(new Vector3(0, 0, -10), Camera.main.transform.position);
	}

	[Fact]
	public void NodesAboveTheSavedLevelCantBePicked(){
		Play("Map", "tap Node2");
		Assert.False(Shows("LEVEL 2"));
	}

	[Fact]
	public void DraggingPansTheMapAndOnlyATapPicks(){
		// A 20-pixel drag moves the map 0.4 units and opens no level, while a 4-pixel drag still
		// counts as a tap on node 1.
		Play("Map", "drag 480 320 500 320");
		Assert.Equal(0.4f, Obj("Map").transform.position.x, 2);
		Assert.False(Shows("LEVEL 1"));
		Play("Map", "drag 480 320 484 320");
		Assert.True(Shows("LEVEL 1"));
	}

	[Fact]
	public void TappingALevelNodeOffersThatLevel(){
		PlayerPrefs.SetInt("level", 2);
		Play("Map", "tap Node2");
		Assert.True(Obj("SelectSound").audio.isPlaying);
		Assert.Equal(("green", "red"), (Texture("Node1Image"), Texture("Node2Image")));
		Assert.Equal(new Vector3(2, 1, -10), Camera.main.transform.position);
		Assert.True(Shows("LEVEL 2") && Shows("Let's Go!"));
		Then("tap Node1");
		Assert.False(Shows("LEVEL 1"));
		Then("press CANCEL");
		Assert.False(Shows("LEVEL 2"));
		Assert.Equal(0, Obj("Map").transform.position.z);
		Assert.Contains("LoadLevel Level2", Then("tap Node2", "press Let's Go!"));
	}

	[Fact]
	public void TheCaveNeedsEnoughPickAxes(){
		Play("Map", "tap Cave");
		Assert.True(Shows("INFINITE RUN"));
		Then("press Get more Pick Axe!");
		Assert.False(Shows("INFINITE RUN"));
		PlayerPrefs.SetInt("axe", 300);
		Assert.Contains("LoadLevel Levelcave", Then("tap Cave", "press Infinite Run!"));
	}

	[Theory]
	[InlineData("Map")]
	[InlineData("Level1")]
	[InlineData("Complete")]
	public void EscapeQuits(string scene){
		Assert.Contains("Quit", Play(scene, "key Escape"));
	}

	[Fact]
	public void RunStartsTheRunAndMapGoesBack(){
		Assert.Contains("LoadLevel Map", Play("Level1", "press MAP"));
		Play("Level1", "press RUN", "wait 1");
		AnimationState run = Obj("TrollModel").animation["run"];
		Assert.True(run.enabled);
		Assert.Equal(2, run.speed);
		Assert.True(Obj("FootSound").audio.isPlaying);
		Assert.True(Obj("TouchHelp").renderer.enabled);
		Assert.Equal("1", Obj("DisText").GetComponent<TextMesh>().text);
		Then("wait 5");
		Assert.False(Obj("TouchHelp").renderer.enabled);
		Then("wait 10");
		// After 1 + 5 + 10 = 16 seconds of running the time scale stands at 1.1, checked to three
		// decimals.
		Assert.Equal(1.1f, Time.timeScale, 3);
	}

	[Fact]
	public void TheRunPutsIceTrapFireAndAxeAhead(){
		// A fixed seed makes the random placements repeat on every run, so positions after 31
		// seconds can be checked exactly.
		UnityEngine.Random.seed = 7;
		Play("Level2", "press RUN", "wait 31");
		Assert.Equal(5, Obj("IceBlock(Clone)").transform.position.y);
		foreach(string name in new[]{"Fire", "Axe", "SpikeTrap"}){
			Assert.Equal(0, Obj(name).transform.position.y);
			Assert.True(Obj(name).transform.position.z > 15);
		}
		Assert.Equal((40f, 60f), (Obj("Floor1").transform.position.z, Obj("Floor2").transform.position.z));
	}

	[Fact]
	public void HoldingMovesTheTrollSidewaysWithinItsBounds(){
		Play("Level1", "press RUN", "hold 800 400 1");
		// One second of holding on the right moves about 1 unit; six seconds in all stop at 2.5,
		// and a long hold on the left stops at -2.5.
		Assert.Equal(1, Obj("Troll").transform.position.x, 1);
		Then("hold 800 400 5");
		Assert.Equal(2.5f, Obj("Troll").transform.position.x);
		Then("hold 100 400 10", "hold 800 100 1");
		Assert.Equal(-2.5f, Obj("Troll").transform.position.x);
	}

	[Fact]
	public void PauseFreezesTheRunUntilATapBelowTheTop(){
		Play("Level1", "press RUN", "press pause");
		float z = Obj("Troll").transform.position.z;
		// A click 50 pixels from the top leaves the run paused; the one at 500 resumes it,
		// bringing time scale and volume from 0 back to 1.
		Then("wait 2", "click 480 50");
		Assert.Equal((0f, 0f), (Time.timeScale, AudioListener.volume));
		Assert.Equal(z, Obj("Troll").transform.position.z);
		Then("click 480 500");
		Assert.Equal((1f, 1f), (Time.timeScale, AudioListener.volume));
	}

	[Fact]
	public void ReachingTheGoalSavesAndPostsAndLoadsComplete(){
		// The login comes first so the score can be posted: the goal is reached within 100
		// seconds, level 1 becomes 2, and 100 is saved and posted.
		Assert.Contains("LoadLevel Complete", Play("Level1", fbButton, "wait 1", "press RUN", "wait 100"));
		Assert.Equal((2, 100), (PlayerPrefs.GetInt("level"), PlayerPrefs.GetInt("score")));
		Assert.Equal(100, Facebook("scores").GetProperty(me).GetInt32());
		// Level3 leads to End rather than Complete, and the cave has no goal: after 100 seconds no
		// level is loaded and its distance has passed 100.
		Assert.Contains("LoadLevel End", Play("Level3", "press RUN", "wait 100"));
		Assert.Equal(3, PlayerPrefs.GetInt("level"));
		Assert.DoesNotContain("LoadLevel", Play("Levelcave", "press RUN", "wait 100"));
		Assert.True(Obj("LevelManager").GetComponent<LevelManagerScr>().dis > 100);
	}

	[Fact]
	public void TouchingFireKillsAndOffersARestart(){
		Play("Level1", "press RUN", "wait 3", "touch Troll Fire");
		Assert.True(Obj("CrackSound").audio.isPlaying);
		Assert.False(Obj("FootSound").audio.isPlaying);
		// Three seconds of running give a score of 3; with no Facebook login it is not posted and
		// synclater is set to 1.
		Assert.Equal((3, 1), (PlayerPrefs.GetInt("score"), PlayerPrefs.GetInt("synclater")));
		Then("wait 3");
		Assert.True(Shows("YOU DIED!") && Shows("TO MAP") && Shows("AD (placeholder)"));
		Assert.Contains("LoadLevel Level1", Then("press RESTART"));
	}

	[Theory]
	[InlineData("IceBlock")]
	[InlineData("Spike")]
	public void IceAndTheSpikeKillToo(string obstacle){
		Play("Level1", "touch Troll " + obstacle, "wait 3");
		Assert.True(Shows("YOU DIED!"));
	}

	[Fact]
	public void ThePickAxeAddsOneAndLeavesThePath(){
		PlayerPrefs.SetInt("axe", 4);
		Play("Level1", "touch Troll Axe");
		Assert.Equal(5, PlayerPrefs.GetInt("axe"));
		Assert.Equal(100, Obj("Axe").transform.position.y);
		Assert.False(Obj("LevelManager").GetComponent<LevelManagerScr>().isDead);
	}

	[Fact]
	public void IceSoundsOnItsFirstLandingOnly(){
		Play("Level1", "touch IceBlock Floor1");
		AudioSource drop = Obj("DropSound").audio;
		Assert.True(drop.isPlaying);
		// Stopped by hand so that isPlaying afterwards tells only whether the second landing
		// played the sound.
		drop.Stop();
		Then("touch IceBlock Floor2");
		Assert.False(drop.isPlaying);
	}

	[Fact]
	public void RunningIntoTheTrapRaisesItsSpike(){
		Play("Level1", "touch SpikeTrap Troll");
		Assert.Equal(51.7f, Obj("Spike").transform.position.y, 3);
		Assert.False(Obj("LevelManager").GetComponent<LevelManagerScr>().isDead);
	}

	[Fact]
	public void TheDestroyerRemovesOnlyIceBlocks(){
		UnityEngine.Random.seed = 1;
		Play("Level1", "press RUN", "wait 10");
		GameObject ice = Obj("IceBlock(Clone)");
		Then("touch Destroyer IceBlock(Clone)", "touch Destroyer Axe");
		Assert.True(ice == null);
		Assert.NotNull(Obj("Axe"));
	}

	[Fact]
	public void TheFireAnimationLoops(){
		Play("Level1");
		Assert.Equal(WrapMode.Loop, Obj("Fire").animation.wrapMode);
	}

	[Fact]
	public void CompleteGoesBackToTheMap(){
		// Complete loads the Map by itself between 3.5 and 4.5 seconds, or at once through its
		// button.
		Assert.DoesNotContain("LoadLevel", Play("Complete", "wait 3.5"));
		Assert.Contains("LoadLevel Map", Then("wait 1"));
		Assert.Contains("LoadLevel Map", Play("Complete", "press Let's go!"));
	}

	[Fact]
	public void LoggingInRegistersTheUser(){
		Assert.Contains("\"fbid\":\"" + me + "\"", Play("Map", fbButton, "wait 1", "prefs"));
		Assert.True(FB.IsLoggedIn);
		Assert.True(Shows(Picture(me)));
		Assert.Contains(me, server.users);
	}

	[Fact]
	public void LoginFailuresSayWhy(){
		// The stub grants every asked permission but publish_actions; the game reports that and
		// FB.IsLoggedIn ends false.
		Environment.SetEnvironmentVariable("FB_DECLINE", "publish_actions");
		Play("Map", fbButton, "wait 1");
		Assert.True(Shows("Publish actions permission\nis needed for fb request"));
		Assert.False(FB.IsLoggedIn);
		Environment.SetEnvironmentVariable("FB_USER_ID", null);
		Play("Map", fbButton, "wait 1");
		Assert.True(Shows("FB Login Cancelled\nPlease log again"));
		// FB_USER_ID is still unset here, yet with the studio's host down the message shown is the
		// server one.
		ServerDown();
		Play("Map", fbButton, "wait 1");
		Assert.True(Shows("Cannot Connect to Server\nTry again (-9)"));
	}

	[Fact]
	public void ASavedFbidLogsInAtStartUnlessThereIsNoAppId(){
		// The first session saves the fbid, so the second logs in at start without the button; an
		// empty FB_APP_ID instead prints a message and draws no button.
		Play("Map", fbButton, "wait 1");
		Play("Map", "wait 1");
		Assert.True(FB.IsLoggedIn);
		Environment.SetEnvironmentVariable("FB_APP_ID", "");
		Assert.Contains("Please eneter a valid FBID on FBManagerScr", Play("Map", "wait 1"));
		Assert.False(FB.IsLoggedIn);
		Assert.DoesNotContain(Engine.gui, g => g.kind == "Button");
	}

	[Fact]
	public void TheFbButtonOpensTheOptionsAndLogsOut(){
		// Buttons whose text has a line break are named in commands with backslash and n written
		// out (\\n in C#), while Shows compares with a real newline.
		Play("Map", fbButton, "wait 1", fbButton);
		Assert.True(Shows("Log\nOut"));
		Then(fbButton);
		Assert.False(Shows("Log\nOut"));
		Assert.DoesNotContain("fbid", Then(fbButton, "press Log\\nOut", "prefs"));
		Assert.False(FB.IsLoggedIn);
		Assert.True(Shows("fbIcon"));
	}

	[Fact]
	public void ShareShowsTheHighScore(){
		PlayerPrefs.SetInt("score", 42);
		Play("Map", fbButton, "wait 1", fbButton, "press FB\\nShare");
		Assert.Equal("I got 42 Pts in Frozen Troll Story", Facebook("posts")[0].GetProperty("name").GetString());
	}

	[Fact]
	public void UploadScreenPostsAScreenshot(){
		Play("Map", fbButton, "wait 1", fbButton, "press Upload\\nScreen", "press Cancel\\nUpload");
		Assert.True(Shows("Upload\nScreen"));
		Then("press Upload\\nScreen", "press Upload\\nNow", "wait 1");
		byte[] png = Convert.FromBase64String(Facebook("photos")[0].GetProperty("image").GetString());
		Assert.Equal(new byte[]{137, 80, 78, 71}, png.Take(4));
	}

	[Fact]
	public void FriendScoresShowsTheLeaderboard(){
		// The login adds this test's user to names but not to scores; the stub orders scores from
		// high to low, so Bob's 70 ranks first, Ann's 50 second and the third slot stays empty.
		File.WriteAllText(fbFile, "{\"names\":{\"a\":\"Ann\",\"b\":\"Bob\"},\"scores\":{\"a\":50,\"b\":70}}");
		Play("Map", fbButton, "wait 1", fbButton, "press Friend\\nScores", "wait 1");
		Assert.True(Shows("Rank 1\nBob\nScore: 70") && Shows("Rank 2\nAnn\nScore: 50") && Shows("Rank 3\n-------\nScore: --"));
		Assert.True(Shows(Picture("b")));
		Then("press Close\\nScores");
		Assert.False(Shows("Rank 1\nBob\nScore: 70"));
	}

	[Fact]
	public void ScoresThatCantBePostedAreResentAfterTheNextRun(){
		Play("Level1", "press RUN", "wait 5", "touch Troll Fire");
		Assert.Equal(1, PlayerPrefs.GetInt("synclater"));
		// This run dies after two seconds, yet the posted score is 5: the unsent score of the
		// first run is posted once logged in, and synclater drops to 0.
		Play("Level1", fbButton, "wait 1", "press RUN", "wait 2", "touch Troll Fire");
		Assert.Equal(5, Facebook("scores").GetProperty(me).GetInt32());
		Assert.Equal((5, 0), (PlayerPrefs.GetInt("score"), PlayerPrefs.GetInt("synclater")));
	}

	[Fact]
	public void AskItemStoresTheRequestOnTheServer(){
		// Only this user is in the stub's names, so the request reaches no friend and the game
		// calls it cancelled; once a friend is written into the file, the request goes out and is
		// stored on the server with tab 0.
		Play("Map", fbButton, "wait 1", fbButton, "press Ask\\nItem", "wait 1");
		Assert.True(Shows("Request was cancelled"));
		File.WriteAllText(fbFile, "{\"names\":{\"" + me + "f\":\"Bob\"}}");
		Then("press Request was cancelled", "press Ask\\nItem", "wait 1");
		Assert.Contains(server.entries, e => e.from == me && e.to == me + "f" && e.tab == 0);
	}

	[Fact]
	public void TheInboxSendsAFriendTheItemAndTheGiftIsClaimed(){
		// Both players share this machine: preferences are emptied and FB_USER_ID switched so the
		// friend answers with a gift (tab 1) and then this user claims it, after which both lists
		// are empty.
		string friend = me + "f";
		File.WriteAllText(fbFile, "{\"names\":{\"" + friend + "\":\"Bob\"}}");
		Play("Map", fbButton, "wait 1", fbButton, "press Ask\\nItem", "wait 1");
		PlayerPrefs.DeleteAll();
		Environment.SetEnvironmentVariable("FB_USER_ID", friend);
		Play("Map", fbButton, "wait 1", "press msgIcon", "wait 1");
		Assert.True(Shows("is asking for an item\nsend gift now") && Shows(Picture(me)));
		Then("press is asking for an item\\nsend gift now", "wait 1");
		Assert.Contains(server.entries, e => e.from == friend && e.to == me && e.tab == 1);
		Assert.DoesNotContain(server.entries, e => e.to == friend);
		PlayerPrefs.DeleteAll();
		Environment.SetEnvironmentVariable("FB_USER_ID", me);
		Play("Map", fbButton, "wait 1", "press msgIcon", "wait 1", "press gave you an item\\nclaim your gift now", "wait 1", "press msgIcon", "wait 1");
		Assert.True(Shows("No gifts available") && Shows("No request available"));
		Assert.DoesNotContain("Exception", Then("press No gifts available", "press No request available"));
	}

	[Fact]
	public void TheInboxLoadsAgainAfterAConnectionError(){
		Play("Map", fbButton, "wait 1");
		ServerDown();
		// With the studio's host down the inbox fails with -6; after the rules are restored,
		// dismissing the message and opening the inbox again loads it.
		Then("press msgIcon", "wait 1");
		Assert.True(Shows("Cannot get request\nTry again (-6)"));
		Environment.SetEnvironmentVariable("WWW_REWRITE", rewrite);
		Then("press Cannot get request\\nTry again (-6)", "press msgIcon", "press msgIcon", "wait 1");
		Assert.True(Shows("No gifts available") && Shows("No request available"));
	}

	[Fact]
	public void TheInboxStepsThroughRequests(){
		// Added straight to the server with the default tab 0, so both are item requests to this
		// user, from a then b.
		server.entries.Add(new StudioServer.Entry{id = "1", from = "a", to = me, item = "0"});
		server.entries.Add(new StudioServer.Entry{id = "2", from = "b", to = me, item = "0"});
		Play("Map", fbButton, "wait 1", "press msgIcon", "wait 1");
		Assert.True(Shows(Picture("a")));
		Then("press >>");
		Assert.True(Shows(Picture("b")));
		Then("press <<");
		Assert.True(Shows(Picture("a")));
	}

	[Fact]
	public void TheDebugPanelDrivesFacebook(){
		// The deep link's request_ids value 42 shows in the response text with the whole link; the
		// request finds no friend in the stub, so it reads as cancelled.
		Environment.SetEnvironmentVariable("FB_DEBUG_GUI", "1");
		Environment.SetEnvironmentVariable("FB_DEEP_LINK", "fb://app?request_ids=42&ref=notif");
		Play("Map", "press fb init", "wait 1");
		Assert.True(FB.IsLoggedIn);
		Then("press fb feed", "press test", "press fb request", "wait 1");
		Assert.Equal(1, Facebook("posts").GetArrayLength());
		Assert.True(Shows("resp: succes:\n42\nfb://app?request_ids=42&ref=notif") && Shows("Request was cancelled"));
		Then(fbButton, "press Log\\nOut", "press fb login", "wait 1");
		Assert.True(FB.IsLoggedIn);
		Assert.Contains("Quit", Then("press Exit"));
	}

	[Fact]
	public void AnErrorMessageIsDismissedByTappingIt(){
		Environment.SetEnvironmentVariable("FB_USER_ID", null);
		Play("Map", fbButton, "wait 1", "press FB Login Cancelled\\nPlease log again");
		Assert.False(Shows("FB Login Cancelled\nPlease log again"));
	}

	[Fact]
	public void GameOverOpensTheOptionsAndPostsAScore(){
		PlayerPrefs.SetInt("score", 42);
		Play("Map", fbButton, "wait 1", "send FBManager OnGameOver 1", "wait 1");
		Assert.True(Shows("Log\nOut"));
		Assert.Equal(42, Facebook("scores").GetProperty(me).GetInt32());
	}

	[Fact]
	public void LevelAchievedEventsCountUp(){
		Play("Map", fbButton, "wait 1", "send FBManager CallAppEventLogEvent", "send FBManager CallAppEventLogEvent");
		// The second logged event carries the summed value 2.
		JsonElement second = Facebook("events")[1];
		Assert.Equal("fb_mobile_level_achieved", second.GetProperty("name").GetString());
		Assert.Equal(2, second.GetProperty("value").GetSingle());
	}
}
