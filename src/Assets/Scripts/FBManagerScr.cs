/*
 * Runs the game's Facebook features from one object that survives scene loads: login, score
 * posting, feed sharing, screenshot upload, a friends leaderboard, and an item request and gift
 * inbox backed by server scripts under baseUrl. Login starts in Start or from the profile button
 * and goes through CheckServerThenSetFB, SetFB, FB.Init or FB.Login, then PermCallback. When the
 * publish permission is granted, PermCallback loads the profile picture and, with withServer set,
 * registers the user through CheckUserData. Inbox data arrives as colon-separated records that are
 * parsed into parallel lists, which askTab and getTab index. The *CorRunning flags gate several
 * OnGUI buttons, fbMsg and showFBMsg carry messages for the player, and lastResponse carries debug
 * text.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook;
using Facebook.MiniJSON;
using SimpleJSON;

public sealed class FBManagerScr : MonoBehaviour
{
	/// <summary>
	/// Start turns the whole Facebook UI off when this is empty, and GetLeaderBoard uses it as the
	/// Graph path for the app's scores.
	/// </summary>
	public string FBAPPID = String.Empty;
	/// <summary>
	/// Endpoint names such as "check.php" are appended directly to this root, so it has to end with
	/// a slash. FBCallFeed also builds the feed picture from it.
	/// </summary>
	private string baseUrl = "https://www.game-studio.example/websites/frozentroll/";

	/// <summary>
	/// When true, OnGUI draws the debug panel with init, login, feed, request and deep-link buttons
	/// plus the status and response text.
	/// </summary>
	public bool showFBDebugGui = true;
	/// <summary>
	/// While true, the profile button row stays hidden. OnGameOver clears it, but only for a
	/// logged-in user.
	/// </summary>
	public bool fbHidFirst = true;
	/// <summary>
	/// Master switch for the main button row; Start clears it when FBAPPID is empty.
	/// </summary>
	public bool fbEnableSw = true;
	/// <summary>
	/// Shows the profile button row. It is cleared while a connection attempt runs and set again by
	/// the success and failure paths.
	/// </summary>
	public bool fbEnGuiSw;
	/// <summary>
	/// Start forces this off when withServer is false, because the inbox lists come only from the
	/// server.
	/// </summary>
	public bool showFBInbox;
	/// <summary>
	/// Text of the dismissable message button; it is drawn while showFBMsg is set, and clicking it
	/// clears both fields.
	/// </summary>
	private string fbMsg = String.Empty;
	private bool showFBMsg;
	/// <summary>
	/// Clicks on the profile button are acted on only while this is true. SetFB and
	/// CheckServerThenSetFB clear it during login.
	/// </summary>
	private bool fbButtonSw = true;
	public Texture2D fbIcon;
	private Texture2D fbPic;
	public GUISkin fbGuiSkin;
	public Texture2D fbTempPic;
	/// <summary>
	/// Base layout unit in pixels, and also the width and height requested for every Graph profile
	/// picture. CheckHD may raise it to 100.
	/// </summary>
	private int fbButtSize = 50;
	private int fbFontSize = 11;
	/// <summary>
	/// Debug text shown in the debug panel; many callbacks overwrite it with their last outcome.
	/// </summary>
	private string lastResponse = String.Empty;
	private string status = "ready";
	/// <summary>
	/// Whether the extra row (log out, share, upload, scores, ask) is expanded. arrOut shows "&gt;"
	/// when it is expanded and "&lt;" when it is collapsed.
	/// </summary>
	private bool fbExtraOpt;
	private string arrOut = "<";
	private string arrOutInbox = "<";
	public Texture2D msgIcon;
	private bool showFeed;
	/// <summary>
	/// Number of leaderboard slots. SetTopIni, LeaderCallback and OnGUI index topNames, topIds,
	/// topScores and topPics up to this value, so those inspector arrays need at least this many
	/// elements.
	/// </summary>
	public int limitLead = 7;
	private string leadGuiStr = "Friend\nScores";
	private Texture2D askFriendPic;
	private Texture2D getFriendPic;

	/// <summary>
	/// These five lists are filled together by SetReqDataToGui, so index i in each one describes
	/// the same request from a friend. reqDataSuccess[i] says whether that friend's picture loaded.
	/// </summary>
	private List<Texture2D> reqFriendPicList = new List<Texture2D>();
	private List<string> reqFromList = new List<string>();
	private List<string> reqIdList = new List<string>();
	private List<int> reqItemList = new List<int>();
	private List<bool> reqDataSuccess = new List<bool>();

	/// <summary>
	/// These lists mirror the request lists for gifts received; SetSendDataToGui fills them in step
	/// with each other.
	/// </summary>
	private List<Texture2D> sendFriendPicList = new List<Texture2D>();
	private List<string> sendFromList = new List<string>();
	private List<string> sendIdList = new List<string>();
	private List<int> sendItemList = new List<int>();
	private List<bool> sendDataSuccess = new List<bool>();

	/// <summary>
	/// Label under the current request or gift. It reads "Loading..." until a record with a loaded
	/// picture is selected.
	/// </summary>
	private string askStrShow = "Loading...";
	private string getStrShow = "Loading...";

	/// <summary>
	/// Start sets this to a fixed value, and it is sent in every form posted to the server scripts.
	/// </summary>
	private string devid;
	/// <summary>
	/// True only for the login attempt that Start triggers automatically. While it is set,
	/// CheckServerThenSetFB suppresses its error popups; a manual click clears it.
	/// </summary>
	private bool setFBfromAuto;
	/// <summary>
	/// Switches the upload button between "Upload Screen" and the "Upload Now" and "Cancel Upload"
	/// pair.
	/// </summary>
	private bool uploadScrNow;
	/// <summary>
	/// reqCtr and sendCtr count the records parsed so far. askTab and getTab are the record
	/// currently shown in each inbox row, and the arrow buttons keep them inside 0..count-1.
	/// </summary>
	private int reqCtr;
	private int askTab;
	private int sendCtr;
	private int getTab;

	/// <summary>
	/// Each flag is set while its coroutine or request chain is in progress. OnGUI reads some of
	/// them to disable or skip buttons.
	/// </summary>
	private bool reqDataCorRunning;
	private bool sendDataCorRunning;
	private bool askItemCorRunning;
	private bool sendItemCorRunning;
	private bool getItemCorRunning;
	private bool checkUserCorRunning;
	private bool tScreenshotCorRunning;
	private bool leaderBoardLoading;

	/// <summary>
	/// AskForItem sets reqItemNum and SubmitReqData posts it. SendItem copies sendItemNum from the
	/// request being answered, and SubmitSendData posts it.
	/// </summary>
	private int reqItemNum;
	private int sendItemNum;

	/// <summary>
	/// Enables the server steps: the reachability check before login, user registration, the inbox
	/// and the Ask Item button.
	/// </summary>
	public bool withServer;

	public string PayProduct = String.Empty;
	/// <summary>
	/// Graph query path for CallFBAPI. Callback omits the response text from lastResponse when the
	/// path contains "/picture".
	/// </summary>
	public string ApiQuery = String.Empty;
	/// <summary>
	/// Value logged by CallAppEventLogEvent, which then increments it.
	/// </summary>
	public float PlayerLevel = 1;

	public string FriendSelectorTitle = String.Empty;
	public string FriendSelectorMessage = "Derp";
	/// <summary>
	/// FriendSelectorExcludeIds is a comma-separated id list and FriendSelectorMax an integer
	/// string. An empty value in either one means no exclusion or no limit.
	/// </summary>
	public string FriendSelectorFilters = "[\"all\"]";
	public string FriendSelectorData = "{}";
	public string FriendSelectorExcludeIds = String.Empty;
	public string FriendSelectorMax = String.Empty;

	public string DirectRequestTitle = String.Empty;
	public string DirectRequestMessage = "Herp";
	private string DirectRequestTo = String.Empty;

	public string FeedToId = String.Empty;
	public string FeedLink = String.Empty;
	public string FeedLinkName = String.Empty;
	public string FeedLinkCaption = String.Empty;
	public string FeedLinkDescription = String.Empty;
	public string FeedPicture = String.Empty;
	public string FeedMediaSource = String.Empty;
	public string FeedActionName = String.Empty;
	public string FeedActionLink = String.Empty;
	public string FeedReference = String.Empty;
	/// <summary>
	/// When false, CallFBFeed passes null instead of FeedProperties.
	/// </summary>
	public bool IncludeFeedProperties;
	
	private Dictionary<string, string[]> FeedProperties = new Dictionary<string, string[]>();

	/// <summary>
	/// Set by OnInitComplete. SetFB uses it to choose between init and login, and the debug panel
	/// uses it to enable buttons.
	/// </summary>
	private bool isInit;

	/// <summary>
	/// Parallel leaderboard slots filled by LeaderCallback and UpdateTopPic; countLead holds how
	/// many of them carry real entries.
	/// </summary>
	public string[] topNames;
	public string[] topIds;
	public string[] topScores;
	public Texture2D[] topPics;
	public int countLead;
	public bool showLeaderBoard;

	/// <summary>
	/// Index of the leaderboard picture that UpdateTopPic is loading now.
	/// </summary>
	private int topPicCtr;

	/// <summary>
	/// Fills every leaderboard slot with dashes and the placeholder picture so the board can be
	/// drawn before any data arrives.
	/// </summary>
	void SetTopIni ()
	{
		for (int i = 0; i<limitLead; i++) {
			topNames[i] = "-------";
			topIds[i] = String.Empty;
			topScores[i] = "--";
			topPics[i] = fbTempPic;
		}
	}
	
	void OnEnable ()
	{		
	}

 
	void OnDisable ()
	{
	}

	/// <summary>
	/// Acts only for a logged-in player: it unhides the button row and expands it. When eventId is
	/// 1 it also posts the score saved under "score" and, with withServer, starts user registration
	/// unless that check is already running.
	/// </summary>
	void OnGameOver (int eventId)
	{
		if (FB.IsLoggedIn) {
			fbExtraOpt = true;
			this.arrOut = ">";
			fbHidFirst = false;

			if (eventId == 1) {

				this.CallFBAPIScore (PlayerPrefs.GetInt ("score"));
				if (withServer && !checkUserCorRunning) {
					StartCoroutine (this.CheckUserData ());
				}
			}
		}
	}

	/// <summary>
	/// Only item number 0 has a prompt text; any other number falls back to "Loading...".
	/// </summary>
	private string SetAskStrShow (int itemNum)
	{
		if (itemNum == 0) {
			return "is asking for an item\nsend gift now";
		} else {
			return "Loading...";
		}
	}

	/// <summary>
	/// Gift-side twin of SetAskStrShow; only item 0 gets a claim prompt.
	/// </summary>
	private string SetGetStrShow (int itemNum)
	{
		if (itemNum == 0) {
			return "gave you an item\nclaim your gift now";
		} else {
			return "Loading...";
		}
	}

	/// <summary>
	/// Posts the "requestId_friendId:" list built by RequestCallback together with reqItemNum. A
	/// transport error and a body of exactly "error" are handled the same way.
	/// </summary>
	IEnumerator SubmitReqData (string dataStr)
	{
		string url = baseUrl + "handler.php";
		WWWForm form = new WWWForm ();
		form.AddField ("devid", devid);
		form.AddField ("fbid", FB.UserId);		
		form.AddField ("poststr", dataStr);
		form.AddField ("itemnum", this.reqItemNum);

		WWW www = new WWW (url, form);
		yield return www;
		if (www.error != null) {
			lastResponse = url + "\nerror submitting request\n" + www.error;
			fbMsg = "Cannot connect to server\nTry again (-1)";
			showFBMsg = true;
		} else if (www.text == "error") {
			lastResponse = url + "\nerror submitting request\n" + www.error;
			fbMsg = "Cannot connect to server\nTry again (-1)";
			showFBMsg = true;
		} else {
			lastResponse = url + "\nSuccess submitting request\n" + www.text;

		}

		// Runs on every outcome and ends the ask flow that AskForItem opened, which re-enables the
		// share button.
		this.askItemCorRunning = false;

	}

	/// <summary>
	/// Removes the gift at getTab from server table tableNum. Only after the server replies exactly
	/// "oK" does it delete the matching Facebook request object, whose id has the form
	/// "&lt;requestId&gt;_&lt;userId&gt;".
	/// </summary>
	IEnumerator DeleteServerSend (int tableNum)
	{
		string url = baseUrl + "delete.php";
		WWWForm form = new WWWForm ();
		form.AddField ("devid", devid);
		form.AddField ("fbid", FB.UserId);		
		form.AddField ("reqid", sendIdList[getTab]);
		form.AddField ("tabnum", tableNum);

		WWW www = new WWW (url, form);
		yield return www;
		if (www.error != null) {
			lastResponse = url + "\nerror deleting gift on server\n" + www.error;
			fbMsg = "Cannot connect to server\nTry again (-2)";
			showFBMsg = true;
		} else if (www.text != "oK") {
			lastResponse = url + "\nerror deleting gift on server\n" + www.error;
			fbMsg = "Cannot connect to server\nTry again (-2)";
			showFBMsg = true;
		} else {
			lastResponse = url + "\nSuccess deleting gift on server\n" + www.text;
			FB.API ("/" + sendIdList[getTab] + "_" + FB.UserId, HttpMethod.DELETE, this.DeleteSendCallback);
		}

		// Cleared as soon as the server replies, without waiting for the Graph delete;
		// DeleteSendCallback only records that delete's outcome.
		this.getItemCorRunning = false;

	}

	/// <summary>
	/// Last step of the send chain: it removes the answered request at askTab from table tableNum,
	/// then deletes the Facebook request object.
	/// </summary>
	IEnumerator DeleteServerReq (int tableNum)
	{
		string url = baseUrl + "delete.php";
		WWWForm form = new WWWForm ();
		form.AddField ("devid", devid);
		form.AddField ("fbid", FB.UserId);		
		form.AddField ("reqid", reqIdList[askTab]);
		form.AddField ("tabnum", tableNum);

		WWW www = new WWW (url, form);
		yield return www;
		if (www.error != null) {
			lastResponse = url + "\nerror deleting req on server\n" + www.error;
			fbMsg = "Cannot connect to server\nTry again (-3)";
			showFBMsg = true;
		} else if (www.text != "oK") {
			lastResponse = url + "\nerror deleting req on server\n" + www.error;
			fbMsg = "Cannot connect to server\nTry again (-3)";
			showFBMsg = true;
		} else {
			lastResponse = url + "\nSuccess deleting req on server\n" + www.text;
			FB.API ("/" + reqIdList[askTab] + "_" + FB.UserId, HttpMethod.DELETE, this.DeleteReqCallback);
		}

		// Clears the flag that SendItem set, ending the send chain whatever the outcome.
		this.sendItemCorRunning = false;
	}

	private void DeleteSendCallback (FBResult result)
	{
		if (result.Error != null) {
			lastResponse = "Error Deleting gift req:\n" + result.Error;
		} else {
			lastResponse = "Success Deleting gift req:\n" + result.Text;
		}
	}

	private void DeleteReqCallback (FBResult result)
	{
		if (result.Error != null) {
			lastResponse = "Error Deleting ask req:\n" + result.Error;
		} else {
			lastResponse = "Success Deleting ask req:\n" + result.Text;
		}
	}

	/// <summary>
	/// Posts the recipients of a sent gift together with sendItemNum. On success the chain goes on
	/// to DeleteServerReq(0), which clears sendItemCorRunning; each failure branch clears that flag
	/// here instead.
	/// </summary>
	IEnumerator SubmitSendData (string dataStr)
	{
		string url = baseUrl + "send.php";
		
		WWWForm form = new WWWForm ();
		form.AddField ("devid", devid);
		form.AddField ("fbid", FB.UserId);		
		form.AddField ("poststr", dataStr);
		form.AddField ("itemnum", this.sendItemNum);

		WWW www = new WWW (url, form);
		yield return www;
		if (www.error != null) {
			lastResponse = url + "\nerror submitting life\n" + www.error;
			fbMsg = "Cannot submit life\nTry again (-4)";
			showFBMsg = true;
			this.sendItemCorRunning = false;
		} else if (www.text == "error") {
			lastResponse = url + "\nerror submitting life\n" + www.error;
			fbMsg = "Cannot submit life\nTry again (-4)";
			showFBMsg = true;
			this.sendItemCorRunning = false;
		} else {
			lastResponse = url + "\nSuccess submitting life\n" + www.text;
			StartCoroutine (DeleteServerReq (0));
		}

	}

	
	/// <summary>
	/// Fetches the gifts waiting for the player. A body of "none" empties the gift lists and stops
	/// here. Any other body goes to SetSendDataToGui, which clears sendDataCorRunning when it
	/// finishes.
	/// </summary>
	IEnumerator GetSendData ()
	{
		this.sendDataCorRunning = true;
		this.getStrShow = "Loading...";
		string url = baseUrl + "getsend.php";
		WWWForm form = new WWWForm ();
		form.AddField ("devid", devid);
		form.AddField ("fbid", FB.UserId);		


		WWW www = new WWW (url, form);
		yield return www;
		if (www.error != null) {
			lastResponse = url + "\nerror getting send data\n" + www.error;
			fbMsg = "Cannot get request\nTry again (-5)";
			showFBMsg = true;
			this.sendDataCorRunning = false;
		} else if (www.text == "error") {
			lastResponse = url + "\nerror getting send data\n" + www.error;
			fbMsg = "Cannot get request\nTry again (-5)";
			showFBMsg = true;
			this.sendDataCorRunning = false;
		} else if (www.text == "none") {
			this.getStrShow = "No gifts available";
			sendIdList.Clear ();
			sendFromList.Clear ();
			sendItemList.Clear ();
			sendFriendPicList.Clear ();
			sendDataSuccess.Clear ();
			getFriendPic = fbTempPic;
			this.sendCtr = 0;
			this.sendDataCorRunning = false;
		} else {
			StartCoroutine ("SetSendDataToGui", www.text);
			lastResponse = url + "\nSuccess getting send data\n" + www.text;
		}


	}

	/// <summary>
	/// Parses records separated by ':', each in the form "requestId_senderId_itemNum". For example,
	/// "11_22_0:33_44_0:" gives two records, the empty piece after the last colon is skipped, and
	/// sendCtr ends at 2. Each record needs three underscore parts with a numeric third part, or
	/// the indexing or Convert.ToInt32 throws.
	/// </summary>
	IEnumerator SetSendDataToGui (string feedStr)
	{
		string[] feedTempArr = feedStr.Split (":" [0]);
		sendIdList.Clear ();
		sendFromList.Clear ();
		sendItemList.Clear ();
		sendFriendPicList.Clear ();
		sendItemList.Clear ();
		sendDataSuccess.Clear ();
		getFriendPic = fbTempPic;
		this.getStrShow = "Loading...";
		this.sendCtr = 0;

		foreach (string tempValue in feedTempArr) {
			if (tempValue != String.Empty && tempValue != null) {
				string[] sendComboTempArr = tempValue.Split ("_" [0]);
				sendIdList.Add (sendComboTempArr [0]);
				sendFromList.Add (sendComboTempArr [1]);
				sendItemList.Add (Convert.ToInt32 (sendComboTempArr [2]));
				string url = "https://graph.facebook.com/" + sendComboTempArr [1] + "/picture?width=" + fbButtSize + "&height=" + fbButtSize;
				WWW www = new WWW (url);
				// Pictures load one after another, so the lists grow in record order and stay
				// aligned.
				yield return www;
				if (www.error != null) {
					sendFriendPicList.Add (fbTempPic);
					sendDataSuccess.Add (false);
					// Only the first record sets the visible picture and label; GetDir updates
					// them when the player moves to another record.
					if (sendCtr == 0) {
						getFriendPic = fbTempPic;
						getStrShow = "Loading...";
					}
				} else {
					sendFriendPicList.Add (www.texture);
					sendDataSuccess.Add (true);
					if (sendCtr == 0) {
						getFriendPic = www.texture;
						getStrShow = this.SetGetStrShow (Convert.ToInt32 (sendComboTempArr [2]));
					}
				}
				this.sendCtr++;
			}	

		}
		this.sendDataCorRunning = false;
	}


	/// <summary>
	/// Request-side twin of GetSendData: it fetches the friends' requests and hands them to
	/// SetReqDataToGui.
	/// </summary>
	IEnumerator GetReqData ()
	{
		this.reqDataCorRunning = true;
		this.askStrShow = "Loading...";
		string url = baseUrl + "getreq.php";
		WWWForm form = new WWWForm ();
		form.AddField ("devid", devid);
		form.AddField ("fbid", FB.UserId);		


		WWW www = new WWW (url, form);
		yield return www;
		if (www.error != null) {
			lastResponse = url + "\nerror server data\n" + www.error;
			fbMsg = "Cannot get request\nTry again (-6)";
			showFBMsg = true;
			this.reqDataCorRunning = false;
		} else if (www.text == "error") {
			lastResponse = url + "\nerror server data\n" + www.error;
			fbMsg = "Cannot get request\nTry again (-6)";
			showFBMsg = true;
			this.reqDataCorRunning = false;
		} else if (www.text == "none") {
			this.askStrShow = "No request available";
			reqIdList.Clear ();
			reqFromList.Clear ();
			reqItemList.Clear ();
			reqFriendPicList.Clear ();
			reqDataSuccess.Clear ();
			askFriendPic = fbTempPic;
			this.reqCtr = 0;
			this.reqDataCorRunning = false;
		} else {
			StartCoroutine ("SetReqDataToGui", www.text);
			lastResponse = url + "\nSuccess getting data\n" + www.text;
		}
	}


	/// <summary>
	/// Same record format and parsing as SetSendDataToGui, filling the request lists and reqCtr.
	/// </summary>
	IEnumerator SetReqDataToGui (string feedStr)
	{
		string[] feedTempArr = feedStr.Split (":" [0]);
		reqIdList.Clear ();
		reqFromList.Clear ();
		reqItemList.Clear ();
		reqFriendPicList.Clear ();
		reqItemList.Clear ();
		reqDataSuccess.Clear ();
		askFriendPic = fbTempPic;
		this.askStrShow = "Loading...";
		this.reqCtr = 0;

		foreach (string tempValue in feedTempArr) {
			if (tempValue != String.Empty && tempValue != null) {
				string[] reqComboTempArr = tempValue.Split ("_" [0]);
				reqIdList.Add (reqComboTempArr [0]);
				reqFromList.Add (reqComboTempArr [1]);
				reqItemList.Add (Convert.ToInt32 (reqComboTempArr [2]));
				string url = "https://graph.facebook.com/" + reqComboTempArr [1] + "/picture?width=" + fbButtSize + "&height=" + fbButtSize;
				WWW www = new WWW (url);
				yield return www;
				if (www.error != null) {
					reqFriendPicList.Add (fbTempPic);
					reqDataSuccess.Add (false);
					if (reqCtr == 0) {
						askFriendPic = fbTempPic;
						askStrShow = "Loading...";
					}
				} else {
					reqFriendPicList.Add (www.texture);
					reqDataSuccess.Add (true);
					if (reqCtr == 0) {
						askFriendPic = www.texture;
						askStrShow = this.SetAskStrShow (Convert.ToInt32 (reqComboTempArr [2]));
					}
				}
				this.reqCtr++;
			}	

		}
		this.reqDataCorRunning = false;
	}

	/// <summary>
	/// Loads the player's profile picture and falls back to the placeholder on error. It then
	/// re-enables the button row and restores the sleep timeout that CheckServerThenSetFB set to
	/// NeverSleep.
	/// </summary>
	IEnumerator UpdatePic (string fbId)
	{

		string url = "https://graph.facebook.com/" + fbId + "/picture?width=" + fbButtSize + "&height=" + fbButtSize;
		this.status = url;

		WWW www = new WWW (url);
		yield return www;
		if (www.error != null) {
			fbPic = fbTempPic;
		} else {
			fbPic = www.texture;
		}

		if (!fbEnGuiSw) {
			fbEnGuiSw = true;
		}

		if (!fbButtonSw) {
			fbButtonSw = true;
		}
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

	/// <summary>
	/// Uses width in portrait and height in other orientations. A 720-pixel portrait width gives
	/// 100-pixel buttons and 24-point text; below 640, the values stay at 50 and 11.
	/// </summary>
	void CheckHD ()
	{
		if (Screen.orientation == ScreenOrientation.Portrait) {
			if (Screen.width >= 640) {
				fbButtSize = 100;
				fbFontSize = 24;
			}
		} else {
			if (Screen.height >= 640) {
				fbButtSize = 100;
				fbFontSize = 24;
			}
		}
	}

	private void CallFBInit ()
	{
		FB.Init (this.OnInitComplete, this.OnHideUnity);
	}

	/// <summary>
	/// Records init in PlayerPrefs. A logged-in user with a non-empty id goes straight to the
	/// permission check; without a login, the login dialog opens.
	/// </summary>
	private void OnInitComplete ()
	{
		this.lastResponse = "FB.Init completed: Is user logged in? " + FB.IsLoggedIn;
		this.isInit = true;
		PlayerPrefs.SetInt ("fbinit", 1);

		if (FB.IsLoggedIn) {
			if (FB.UserId != String.Empty) {
				FB.API ("/me/permissions", HttpMethod.GET, this.PermCallback);	
			} else {
				this.fbMsg = "Initializing FB failed\nTry Again!";
				this.showFBMsg = true;
				this.fbButtonSw = true;
			}
		} else {
			CallFBLogin ();
		}
	}

	/// <summary>
	/// Deleting "fbid" stops Start from logging in automatically on the next launch. The profile
	/// button goes back to the icon and the extra row collapses.
	/// </summary>
	private void CallFBLogout ()
	{
		FB.Logout ();
		PlayerPrefs.DeleteKey ("fbid");
		this.fbPic = fbIcon;
		this.fbEnGuiSw = true;
		this.fbButtonSw = true;
		this.fbExtraOpt = false;
	}

	/// <summary>
	/// Expects a response whose "data"[0]["publish_actions"] equals "1". If so, it saves the user
	/// id for auto-login, loads the picture and, with withServer, registers the user. Any other
	/// value logs the player out again and shows why.
	/// </summary>
	private void PermCallback (FBResult result)
	{
		if (result.Error != null) {
			this.fbMsg = "FB permission missing\nPlease try again";			
			this.showFBMsg = true;	
			this.fbButtonSw = true;
			this.fbEnGuiSw = true;
			lastResponse = this.fbMsg;
		} else {
			var json = SimpleJSON.JSON.Parse (result.Text);
			if (json ["data"] [0] ["publish_actions"].Value == "1") {
				this.fbPic = fbTempPic;
				this.fbEnGuiSw = true;
				this.fbButtonSw = true;
				PlayerPrefs.SetString ("fbid", FB.UserId);
				StartCoroutine (this.UpdatePic (FB.UserId));
				if (withServer) {
					if (!checkUserCorRunning) {
						StartCoroutine (this.CheckUserData ());
					}
				}
			} else {
				this.fbEnGuiSw = true;
				this.CallFBLogout ();
				this.fbMsg = "Publish actions permission\nis needed for fb request";			
				this.showFBMsg = true;	
				this.fbButtonSw = true;

				lastResponse = this.fbMsg;

			}
		}
	}

	/// <summary>
	/// Three outcomes: an error, a successful login that continues to the permission check, or a
	/// cancelled dialog, where no error comes back but there is still no login.
	/// </summary>
	private void LoginCallback (FBResult result)
	{
		if (result.Error != null) {
			this.fbMsg = "FB Login Failed\nPlease try again";			
			this.showFBMsg = true;	
			this.fbButtonSw = true;
			this.fbEnGuiSw = true;
			lastResponse = this.fbMsg;
		} else if (FB.IsLoggedIn) {
			FB.API ("/me/permissions", HttpMethod.GET, this.PermCallback);	
		} else {
			this.fbMsg = "FB Login Cancelled\nPlease log again";			
			this.showFBMsg = true;	
			this.fbButtonSw = true;
			this.fbEnGuiSw = true;
			lastResponse = this.fbMsg;
		}
	}

	private void OnHideUnity (bool isGameShown)
	{
	}

	/// <summary>
	/// Generic callback for CallFBAPI and CallFBFeed; it only records the outcome in lastResponse.
	/// </summary>
	private void Callback (FBResult result)
	{
		if (result.Error != null) {
			lastResponse = "Error Response:\n" + result.Error;
		} else if (!ApiQuery.Contains ("/picture")) {
			lastResponse = "Success Response:\n" + result.Text;
		} else {
			lastResponse = "Success Response:\n";
		}
	}

	private void CallFBLogin ()
	{
		// Asks for the email and publish_actions scopes; PermCallback later requires
		// publish_actions.
		FB.Login ("email,publish_actions", this.LoginCallback);
	}

	private void CallFBPay ()
	{
		// Pays for PayProduct with a quantity of 1 and no optional arguments.
		FB.Canvas.Pay (PayProduct, "purchaseitem", 1, null, null, null, null, null, null);
	}

	private void CallFBAPI ()
	{	
		FB.API (ApiQuery, HttpMethod.GET, this.Callback);
	}

	/// <summary>
	/// Sets "synclater" to 1 on an error or on any reply other than "true". CallFBAPIScore already
	/// set it to 0 before the reply arrived.
	/// </summary>
	private void ScoreCallback (FBResult result)
	{
		if (result.Error != null) {
			lastResponse = "Error Response:\n" + result.Error;
			PlayerPrefs.SetInt ("synclater", 1);
		} else {
			lastResponse = "Success Response:\n";
			if (result.Text != "true") {
				PlayerPrefs.SetInt ("synclater", 1);
			}
		}
	}

	/// <summary>
	/// Posts the score only for a logged-in player; otherwise it sets "synclater" at once.
	/// </summary>
	public void CallFBAPIScore (int scorePass)
	{
		if (FB.IsLoggedIn) {
			Dictionary<string,string> query = new Dictionary<string, string> {
				{ "score", scorePass.ToString () }
		};
			FB.API ("/me/scores", HttpMethod.POST, this.ScoreCallback, query);
			PlayerPrefs.SetInt ("synclater", 0);
		} else {
			PlayerPrefs.SetInt ("synclater", 1);
		}
	}

	/// <summary>
	/// Extracts the value between the first '=' and the next '&amp;'; for example, "a=123&amp;b=4"
	/// gives "123". A non-empty text without '=' makes tempArr[1] throw.
	/// </summary>
	private void DeepLinkCallback (FBResult result)
	{
		if (result.Error != null) {
			lastResponse = "Error Response:\n" + result.Error;
		} else if (result.Text != String.Empty) {
			string[] tempArr = result.Text.Split ("=" [0]);
			lastResponse = "succes:\n" + tempArr [1].Split ("&" [0]) [0] + "\n" + result.Text;
		} else {
			lastResponse = "opened not from request";
		}
	}
	
	private void CallFBGetDeepLink ()
	{
		FB.GetDeepLink (this.DeepLinkCallback);
	}

	/// <summary>
	/// Logs the current PlayerLevel as the event value, then increments it, so each call reports
	/// one more than the last.
	/// </summary>
	public void CallAppEventLogEvent ()
	{
		Dictionary<string, object> parameters = new Dictionary<string, object> ();
		parameters ["fb_level"] = "Player Level";
		FB.AppEvents.LogEvent ("fb_mobile_level_achieved", 
            this.PlayerLevel, 
            parameters);
		PlayerLevel++;
	}

	private void CallFBPublishInstall ()
	{
		FB.PublishInstall (this.PublishComplete);		
	}
	
	private void PublishComplete (FBResult result)
	{
		
	}

	/// <summary>
	/// Overwrites the title and message, then opens the multi-friend request dialog. If
	/// FriendSelectorMax does not parse, the limit stays null and the exception message goes into
	/// status.
	/// </summary>
	private void CallAppRequestAsFriendSelector ()
	{
		this.FriendSelectorTitle = "Item Request";
		this.FriendSelectorMessage = "Help! I need an Item, please send me one.";
		
		int? maxRecipients = null;
		if (this.FriendSelectorMax != String.Empty) {
			try {
				maxRecipients = Int32.Parse (this.FriendSelectorMax);
			} catch (Exception e) {
				this.status = e.Message;
			}
		}
		
		string[] exIds = (this.FriendSelectorExcludeIds == String.Empty) 
            ? null 
            : this.FriendSelectorExcludeIds.Split (new char[] { ',' });
		FB.AppRequest (
            this.FriendSelectorMessage,
            null,
            this.FriendSelectorFilters,
            exIds,
            maxRecipients,
            this.FriendSelectorData,
            this.FriendSelectorTitle,
            this.RequestCallback);
	}

	/// <summary>
	/// Expects JSON with a "request" id and a "to" array, and builds one "requestId_friendId:"
	/// entry per recipient. For example, request 55 sent to friends 7 and 8 gives "55_7:55_8:". An
	/// empty "to" array counts as a cancelled dialog and ends the ask flow.
	/// </summary>
	private void RequestCallback (FBResult result)
	{
		if (result.Error != null) {
			this.fbMsg = "Request Failed\n" + result.Error;			
			this.showFBMsg = true;	
			this.fbButtonSw = true;
			askItemCorRunning = false;
		} else {
			var aResult = SimpleJSON.JSON.Parse (result.Text);
			string req = aResult ["request"].Value;
			if (aResult ["to"].Count >= 1) {
				int cToIds = aResult ["to"].Count;
				string postStr = String.Empty;
				for (int i=0; i<cToIds; i++) {
					postStr += req + "_" + aResult ["to"] [i] + ":";
				}
				StartCoroutine (SubmitReqData (postStr));
			} else {
				this.fbMsg = "Request was cancelled";			
				this.showFBMsg = true;	
				askItemCorRunning = false;
			}
		}
	}

	/// <summary>
	/// Same parsing as RequestCallback, but the resulting list is passed to SubmitSendData to
	/// record the gift.
	/// </summary>
	private void DirectReqCallback (FBResult result)
	{
		if (result.Error != null) {
			this.fbMsg = "Send Life Failed\n" + result.Error;			
			this.showFBMsg = true;	
			this.fbButtonSw = true;
			sendItemCorRunning = false;
		} else {
			var aResult = SimpleJSON.JSON.Parse (result.Text);
			string req = aResult ["request"].Value;
			if (aResult ["to"].Count >= 1) {
				int cToIds = aResult ["to"].Count;
				string dataStr = String.Empty;
				for (int i=0; i<cToIds; i++) {
					dataStr += req + "_" + aResult ["to"] [i] + ":";
				}

				lastResponse = "SentReq Success\npostStr->" + dataStr;
				
				StartCoroutine (SubmitSendData (dataStr));
			} else {
				this.fbMsg = "Send life was cancelled";			
				this.showFBMsg = true;	
				sendItemCorRunning = false;
			}
		}
	}
	
	/// <summary>
	/// tofbid may be a comma-separated list of ids. An empty value throws ArgumentException before
	/// any dialog opens.
	/// </summary>
	private void CallAppRequestAsDirectRequest (string tofbid)
	{
		this.DirectRequestTitle = "Item Gift";
		this.DirectRequestMessage = "Take this item, you will need it!";
		
		this.DirectRequestTo = tofbid;
		if (this.DirectRequestTo == String.Empty) {
			throw new ArgumentException ("\"To Comma Ids\" must be specificed", "to");
		}
		
		FB.AppRequest (
            this.DirectRequestMessage,
            this.DirectRequestTo.Split (new char[] { ',' }),
            String.Empty,
            null,
            null,
            String.Empty,
            this.DirectRequestTitle,
            this.DirectReqCallback);
	}

	/// <summary>
	/// Passes the Feed* fields to the feed dialog; custom properties are attached only when
	/// IncludeFeedProperties is set.
	/// </summary>
	private void CallFBFeed ()
	{
		Dictionary<string,string[]> properties = null;
		if (this.IncludeFeedProperties) {
			properties = this.FeedProperties;
		}
		
		FB.Feed (
            this.FeedToId,
            this.FeedLink,
            this.FeedLinkName,
            this.FeedLinkCaption,
            this.FeedLinkDescription,
            this.FeedPicture,
            this.FeedMediaSource,
            this.FeedActionName,
            this.FeedActionLink,
            this.FeedReference,
            properties,
            this.Callback);
	}

	/// <summary>
	/// Clears both upload flags on either outcome, so the extra row reappears with the "Upload
	/// Screen" button.
	/// </summary>
	private void ScreenShotCallback (FBResult result)
	{
		if (result.Error != null) {
			lastResponse = "Error Response:\n" + result.Error;
			this.fbMsg = "Posting failed/nTry again later";			
			this.showFBMsg = true;	
		} else {
			lastResponse = "Success Response:\n";
		}

		tScreenshotCorRunning = false;
		uploadScrNow = false;
	}
	
	/// <summary>
	/// Captures the screen and posts it as a PNG to the player's photos. While
	/// tScreenshotCorRunning is set, OnGUI skips the whole extra row.
	/// </summary>
	private IEnumerator TakeScreenshot ()
	{
		tScreenshotCorRunning = true;
		// ReadPixels needs the frame to be fully rendered, so the capture waits for the end of the
		// frame.
		yield return new WaitForEndOfFrame ();
		var width = Screen.width;
		var height = Screen.height;
		var tex = new Texture2D (width, height, TextureFormat.RGB24, false);
		
		// Read screen contents into the texture
		tex.ReadPixels (new Rect (0, 0, width, height), 0, 0);
		tex.Apply ();
		byte[] screenshot = tex.EncodeToPNG ();
		
		var wwwForm = new WWWForm ();
		wwwForm.AddBinaryData ("image", screenshot, "InteractiveConsole.png");
		wwwForm.AddField ("message", "My Frozen troll Story Shot"); 
		
		FB.API ("me/photos", HttpMethod.POST, this.ScreenShotCallback, wwwForm); 
	}
	

	/// <summary>
	/// Fills the feed fields with the saved score, or 0 when none is stored, then opens the feed
	/// dialog. Exceptions from the dialog call are caught and shown as a message.
	/// </summary>
	public void FBCallFeed ()
	{
		int tempScore = 0;
		if (PlayerPrefs.HasKey ("score")) {
			tempScore = PlayerPrefs.GetInt ("score");
		}
		this.FeedLinkName = "I got " + tempScore + " Pts in Frozen Troll Story";
		this.FeedLinkCaption = "Can you beat my score?";
		this.FeedLinkDescription = "Save the Princess Now!";
		this.FeedLink = "https://www.game-studio.example/frozentroll";
        this.FeedPicture = baseUrl+"postimages/fbimage.png";
		try {
			this.CallFBFeed ();
			this.status = "Feed dialog called";
		} catch (Exception e) {
			this.status = e.Message;
			this.fbMsg = "Posting failed/nTry again later";			
			this.showFBMsg = true;
		}
	}

	/// <summary>
	/// Posts the device id, user id, a fixed level of 1 and the current access token to the
	/// server's user script. It only records the outcome.
	/// </summary>
	IEnumerator CheckUserData ()
	{
		string url = baseUrl + "user.php";
		this.checkUserCorRunning = true;

		WWWForm form = new WWWForm ();
		form.AddField ("devid", devid);
		form.AddField ("fbid", FB.UserId);		
		form.AddField ("olevel", 1);
		form.AddField ("acctoken", FB.AccessToken);

		WWW www = new WWW (url, form);
		yield return www;
		if (www.error != null) {
			lastResponse = url + "\nerror user check\n" + www.error;
			fbMsg = "error user check\nTry again (-8)";
			showFBMsg = true;
			this.checkUserCorRunning = false;
		} else if (www.text == "error") {
			this.checkUserCorRunning = false;
			lastResponse = url + "\nerror user check\n" + www.error;
			fbMsg = "error user check\nTry again (-8)";
			showFBMsg = true;
		} else {
			this.checkUserCorRunning = false;
			lastResponse = url + "\nSuccess user check\n" + www.text;
		}


		// Runs on every outcome, so any ask flow in progress is ended here as well.
		this.askItemCorRunning = false;

	}

	/// <summary>
	/// Chooses the next login step from the current state: init when not initialized, the login
	/// dialog when initialized but logged out, and the permission check when already logged in. It
	/// does nothing but show a message when offline.
	/// </summary>
	private void SetFB ()
	{
		if (Application.internetReachability != NetworkReachability.NotReachable) {
			this.fbButtonSw = false;
			if (!isInit) {					
				this.CallFBInit ();
			} else if (!FB.IsLoggedIn) {
				this.CallFBLogin ();
			} else {
				FB.API ("/me/permissions", HttpMethod.GET, this.PermCallback);	
			}
		} else {
			this.fbMsg = "No Internet Connection\nTry Again!";
			this.showFBMsg = true;
			this.fbButtonSw = true;
			this.fbEnGuiSw = true;
		}
	}

	/// <summary>
	/// With withServer, the check script must reply exactly "oK" before SetFB runs; any other reply
	/// is treated as maintenance. The screen is kept awake until UpdatePic or a failure branch
	/// restores the sleep setting.
	/// </summary>
	IEnumerator CheckServerThenSetFB ()
	{
		if (Application.internetReachability != NetworkReachability.NotReachable) {
			this.fbButtonSw = false;
			this.fbEnGuiSw = false;
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			
			if (withServer) {
				string url = this.baseUrl + "check.php";
				WWW wwws = new WWW (url);
				yield return wwws;
				if (wwws.error != null) {
					lastResponse = url + "\nCannot Connect to Server\n" + wwws.error;
					// Attempts started automatically from Start fail quietly; only a manual click
					// shows the popup.
					if (!setFBfromAuto) {
						fbMsg = "Cannot Connect to Server\nTry again (-9)";			
						showFBMsg = true;
					}
					this.fbButtonSw = true;
					this.fbEnGuiSw = true;
					Screen.sleepTimeout = SleepTimeout.SystemSetting;
				} else {
					if (wwws.text == "oK") {
						this.SetFB ();
					} else {
						lastResponse = url + "\nServer maintenace\n" + wwws.error;
						if (!setFBfromAuto) {
							fbMsg = "Server maintenace\nTry again (-91)";			
							showFBMsg = true;
						}
						this.fbButtonSw = true;
						this.fbEnGuiSw = true;
						Screen.sleepTimeout = SleepTimeout.SystemSetting;
					}
				}
			} else {
				this.SetFB ();
			}
		} else {
			if (!setFBfromAuto) {
				this.fbMsg = "No Internet Connection\nTry Again!";
				this.showFBMsg = true;
			}
		}
	}
		
	private void Awake ()
	{
		// Keeps this object, and its login state, across scene loads.
		DontDestroyOnLoad (gameObject);
	}

	/// <summary>
	/// Sets the layout size and leaderboard placeholders first because OnGUI depends on both. It
	/// then starts an automatic login when PermCallback saved a user id on an earlier run and the
	/// network is reachable.
	/// </summary>
	private void Start ()
	{
		if (FBAPPID == String.Empty) {
			this.fbEnableSw = false;
			Debug.Log ("Please eneter a valid FBID on FBManagerScr");
		} 
		CheckHD ();
		SetTopIni ();
		PlayerPrefs.DeleteKey ("fbinit");
		if (fbEnableSw) {
			if (!withServer) {
				this.showFBInbox = false;
			}

			if (PlayerPrefs.GetInt ("fbinit") == 1) {
				this.isInit = true;
			}

			// Sent as "devid" in every form this class posts to the server.
			devid = "android";

			this.fbPic = fbIcon;	
			this.askFriendPic = fbTempPic;
			this.getFriendPic = fbTempPic;
			if (PlayerPrefs.HasKey ("fbid")) {
				if (Application.internetReachability != NetworkReachability.NotReachable) {
					// Hides the button row during the automatic attempt and marks the attempt as
					// automatic so its errors stay quiet.
					fbEnGuiSw = false;
					fbButtonSw = false;
					setFBfromAuto = true;
					StartCoroutine (this.CheckServerThenSetFB ());

				}
			}
		}
	}
	
	private void Update ()
	{
		 


	}

	/// <summary>
	/// Moves askTab one step, then shows that record's picture and label only if its picture
	/// loaded; otherwise the placeholder stays. OnGUI disables the arrows at either end, so the
	/// index stays within 0..reqCtr-1.
	/// </summary>
	private void AskDir (bool forward)
	{
		askFriendPic = fbTempPic;
		this.askStrShow = "Loading...";
		if (forward) {			
			this.askTab++;
		} else {
			this.askTab--;
		}

		if (reqDataSuccess [askTab]) {
			askFriendPic = reqFriendPicList [askTab];
			askStrShow = this.SetAskStrShow (reqItemList [askTab]);
		}
	}

	/// <summary>
	/// Gift-side twin of AskDir, moving getTab within 0..sendCtr-1.
	/// </summary>
	private void GetDir (bool forward)
	{
		getFriendPic = fbTempPic;
		this.getStrShow = "Loading...";
		if (forward) {			
			this.getTab++;
		} else {
			this.getTab--;
		}
		
		if (sendDataSuccess [getTab]) {
			getFriendPic = sendFriendPicList [getTab];
			getStrShow = this.SetGetStrShow (sendItemList [getTab]);
		}
	}

	/// <summary>
	/// Confirms that the server replies "oK", then claims the gift at getTab by deleting it from
	/// server table 1 through DeleteServerSend.
	/// </summary>
	IEnumerator GetItem (string tofbid)
	{
		this.getItemCorRunning = true;
		string url = baseUrl + "check.php";
		WWW wwws = new WWW (url);
		yield return wwws;
		if (wwws.error != null) {
			lastResponse = url + "\nCannot Connect to Server\n" + wwws.error;
			fbMsg = "Cannot Connect to Server\nPlease try again";			
			showFBMsg = true;
			this.getItemCorRunning = false;
		} else {
			if (wwws.text == "oK") {
				StartCoroutine (this.DeleteServerSend (1));
			} else {
				lastResponse = url + "\nCannot Connect to Server\n" + wwws.error;
				fbMsg = "Cannot Connect to Server\nPlease try again";			
				showFBMsg = true;
				this.getItemCorRunning = false;
			}
		}
	}

	/// <summary>
	/// Confirms that the server replies "oK", copies the requested item number from the request at
	/// askTab so the gift matches it, and opens the direct request dialog to the asking friend.
	/// </summary>
	IEnumerator SendItem (string tofbid)
	{
		this.sendItemCorRunning = true;
		string url = baseUrl + "check.php";
		WWW wwws = new WWW (url);
		yield return wwws;
		if (wwws.error != null) {
			lastResponse = url + "\nCannot Connect to Server\n" + wwws.error;
			fbMsg = "Cannot Connect to Server\nPlease try again";			
			showFBMsg = true;
			this.sendItemCorRunning = false;
		} else {
			if (wwws.text == "oK") {
				sendItemNum = this.reqItemList [askTab];
				this.CallAppRequestAsDirectRequest (tofbid);
			} else {
				lastResponse = url + "\nCannot Connect to Server\n" + wwws.error;
				fbMsg = "Cannot Connect to Server\nPlease try again";			
				showFBMsg = true;
				this.sendItemCorRunning = false;
			}
		}
	}

	/// <summary>
	/// Confirms that the server replies "oK", stores the item number for SubmitReqData, and opens
	/// the friend selector.
	/// </summary>
	IEnumerator AskForItem (int itemNum)
	{
		this.askItemCorRunning = true;
		string url = baseUrl + "check.php";
		WWW wwwc = new WWW (url);
		yield return wwwc;
		if (wwwc.error != null) {
			lastResponse = url + "\nCannot Connect to Server\n" + wwwc.error;
			fbMsg = "Cannot Connect to Server\nPlease try again";			
			showFBMsg = true;

			this.askItemCorRunning = false;
		} else {
			if (wwwc.text == "oK") {
				this.reqItemNum = itemNum;
				this.CallAppRequestAsFriendSelector ();
			} else {
				lastResponse = url + "\nCannot Connect to Server\n" + wwwc.error;
				fbMsg = "Cannot Connect to Server\nPlease try again";			
				showFBMsg = true;
				this.askItemCorRunning = false;
			}
		}
	}

	/// <summary>
	/// Loads leaderboard pictures one at a time: each run handles topPicCtr, then starts a new run
	/// for the next index. With countLead 3, three runs load indices 0, 1 and 2.
	/// </summary>
	IEnumerator UpdateTopPic ()
	{
		string url = "https://graph.facebook.com/" + topIds [topPicCtr] + "/picture?width=" + fbButtSize + "&height=" + fbButtSize;
		
		WWW www = new WWW (url);
		yield return www;
		if (www.error != null) {
			topPics [topPicCtr] = fbTempPic;
		} else {
			topPics [topPicCtr] = www.texture;
		}
		topPicCtr++;
		if (topPicCtr < countLead) {
			StartCoroutine (this.UpdateTopPic ());
		}
	}

	/// <summary>
	/// Copies up to limitLead entries from "data". It stops at the first entry with an empty name
	/// and marks that slot with dashes. For example, with three friends and limitLead 7, countLead
	/// ends at 3 and slot 3 shows dashes.
	/// </summary>
	private void LeaderCallback (FBResult result)
	{
		if (result.Error != null) {
			lastResponse = "Error Deleting ask req:\n" + result.Error;
		} else {
			countLead = 0;
			var aResult = SimpleJSON.JSON.Parse (result.Text);
			lastResponse = "user->" + aResult ["data"] [0] ["user"] ["name"].Value + " id->" + aResult ["data"] [0] ["user"] ["id"].Value + " score->" + aResult ["data"] [0] ["score"].Value;
			for (int i=0; i<limitLead; i++) {
				topNames [i] = aResult ["data"] [i] ["user"] ["name"].Value;
				if (topNames [i] == null || topNames [i] == String.Empty) {
					topNames [i] = "-------";
					break;
				}
				topIds [i] = aResult ["data"] [i] ["user"] ["id"].Value;
				topScores [i] = aResult ["data"] [i] ["score"].Value;
				countLead++;
			}
			topPicCtr = 0;
			StartCoroutine (this.UpdateTopPic ());
		}
		// Cleared on both outcomes, which makes the scores button visible again.
		leaderBoardLoading = false;
	}

	private void GetLeaderBoard ()
	{
		this.leaderBoardLoading = true;
		FB.API ("/" + FBAPPID + "/scores", HttpMethod.GET, this.LeaderCallback);	
	}
	
	/// <summary>
	/// Immediate-mode GUI that can run several times per frame. GUI.enabled stays in effect for
	/// every later control until it is reset, which is why it is set back to true between groups.
	/// </summary>
	private void OnGUI ()
	{
		
		if (fbGuiSkin != null) {
			GUI.skin = fbGuiSkin;
		}
		
		

		GUI.skin.button.fontSize = fbFontSize;
		GUI.skin.label.fontSize = fbFontSize;
		GUI.skin.box.fontSize = fbFontSize;		

		
		if (showFBDebugGui) {

			// In the debug panel, the init button is enabled only before init, login only when
			// initialized but logged out, and feed and request only when logged in.
			GUI.enabled = !isInit;
			GUI.Label (new Rect (10, 10, 200, 20), "stat: " + this.status);
			if (GUI.Button (new Rect (10, 50, 200, 40), "fb init")) {
				this.CallFBInit ();
			}

			if (isInit && !FB.IsLoggedIn) {
				GUI.enabled = true;
			} else {
				GUI.enabled = false;
			}

			if (GUI.Button (new Rect (10, 90, 200, 40), "fb login")) {
				this.CallFBLogin ();
			}
			if (isInit && FB.IsLoggedIn) {
				GUI.enabled = true;
			} else {
				GUI.enabled = false;
			}

			if (GUI.Button (new Rect (10, 140, 200, 40), "fb feed")) {
				FBCallFeed();
			}
			if (GUI.Button (new Rect (10, 190, 200, 40), "fb request")) {
				StartCoroutine (this.AskForItem (0));
			}

			GUI.enabled = true;

			if (GUI.Button (new Rect (10, 240, 200, 40), "test")) {
				this.CallFBGetDeepLink ();
			}

			GUI.Label (new Rect (10, 290, 700, 700), "resp: " + this.lastResponse);
			if (GUI.Button (new Rect (Screen.width - 100, Screen.height - 40, 100, 40), "Exit")) {
				Application.Quit ();
			}
		}
		

		// A button covering the top-left corner shows fbMsg; one click dismisses it.
		if (showFBMsg) {
			if (GUI.Button (new Rect (5, 5, fbButtSize * 4, fbButtSize), this.fbMsg)) {
				showFBMsg = false;
				fbMsg = String.Empty;
			}
		}

		// The main row needs the row switch, the master switch, and the first-hide flag cleared.
		if (fbEnGuiSw && fbEnableSw && !fbHidFirst) {
			// The arrow is drawn disabled and only indicates whether the extra row is open.
			GUI.enabled = false;
			if (GUI.Button (new Rect (Screen.width - fbButtSize - 25, 5, 20, fbButtSize), arrOut)) {
			
			}
			GUI.enabled = true;

			// When logged in, a click toggles the extra row; otherwise it starts a manual login,
			// with error popups enabled.
			if (GUI.Button (new Rect (Screen.width - fbButtSize - 5, 5, fbButtSize, fbButtSize), fbPic) && fbButtonSw) {
				if (isInit && FB.IsLoggedIn) {
					if (fbExtraOpt) {
						fbExtraOpt = false;
						this.arrOut = "<";
					} else {
						fbExtraOpt = true;
						this.arrOut = ">";
					}
				} else {
					setFBfromAuto = false;
					StartCoroutine (this.CheckServerThenSetFB ());
				}
			}

			if (fbExtraOpt && !tScreenshotCorRunning) {
				
				//logout button

				if (GUI.Button (new Rect (Screen.width - fbButtSize * 2 - 10 - 20, 5, fbButtSize, fbButtSize), "Log\nOut")) {
					Screen.sleepTimeout = SleepTimeout.SystemSetting;
					this.CallFBLogout ();
				}

				//share button				
				if (askItemCorRunning) {
					GUI.enabled = false;
				} else {
					GUI.enabled = true;
				}
				if (GUI.Button (new Rect (Screen.width - fbButtSize * 3 - 15 - 20, 5, fbButtSize, fbButtSize), "FB\nShare")) {
					Screen.sleepTimeout = SleepTimeout.NeverSleep;
					this.FBCallFeed();
				}

				GUI.enabled = true;

				if (!tScreenshotCorRunning) {
					if (uploadScrNow) {

					
						if (GUI.Button (new Rect (Screen.width - fbButtSize * 4 - 20 - 20, 5, fbButtSize , fbButtSize), "Upload\nNow")) {

							StartCoroutine (this.TakeScreenshot ());
						}

						if (GUI.Button (new Rect (Screen.width - fbButtSize * 4 - 20 - 20, 10 + fbButtSize, fbButtSize, fbButtSize), "Cancel\nUpload")) {
							this.uploadScrNow = false;
						}

					} else {
						if (GUI.Button (new Rect (Screen.width - fbButtSize * 4 - 20 - 20, 5, fbButtSize, fbButtSize), "Upload\nScreen")) {
							this.uploadScrNow = true;
						}
					}
					
					
				}
				
				GUI.enabled = true;

				// The scores button is hidden while the leaderboard loads. Opening the board
				// fetches fresh scores; closing it only hides the board.
				if (!leaderBoardLoading) {
					if (GUI.Button (new Rect (Screen.width - fbButtSize * 5 - 25 - 20, 5, fbButtSize, fbButtSize), leadGuiStr)) {
						if (showLeaderBoard) {
							this.showLeaderBoard = false;
							leadGuiStr = "Friend\nScores";
						} else {
							this.GetLeaderBoard ();
							this.showLeaderBoard = true;
							leadGuiStr = "Close\nScores";
						}
					}
				}
						
				GUI.enabled = true;

				// Ask Item exists only with withServer, and the running flag stops a second ask
				// from starting while one is in progress.
				if (withServer) {
					if (GUI.Button (new Rect (Screen.width - fbButtSize * 6 - 30 - 20, 5, fbButtSize, fbButtSize), "Ask\nItem")) {
						if (!askItemCorRunning) {
							Screen.sleepTimeout = SleepTimeout.NeverSleep;
							StartCoroutine (AskForItem (0));
						}
					}
				}

			}

			if (showLeaderBoard) {
				if (fbExtraOpt) {
					GUI.Box (new Rect (5, 15 + fbButtSize, Screen.width - 10, Screen.height - 15 - fbButtSize - 5), "FRIENDS LEADERBOARD (FROZEN TROLL)");
					// Two columns: the left one shows the first limitLead/2 ranks and the right
					// one the rest. With limitLead 7, ranks 1-3 go on the left and ranks 4-7 on
					// the right, and the right rows start at the top because i - limitLead/2
					// begins at 0.
					for (int i = 0; i< limitLead / 2; i++) {
						GUI.Box (new Rect (10, 15 + fbButtSize * (2 + i), fbButtSize, fbButtSize), topPics [i]);	
						GUI.Label (
							new Rect (15 + fbButtSize, 15 + fbButtSize * (2 + i), 
							fbButtSize * 3, fbButtSize), 
							"Rank " + (1 + i) + "\n" + topNames [i] + "\nScore: " + topScores [i]);
					}

					for (int i = limitLead / 2; i< limitLead; i++) {
						GUI.Box (new Rect (Screen.width / 2 + 5, 15 + fbButtSize * (2 + i - limitLead / 2), fbButtSize, fbButtSize), topPics [i]);	
						GUI.Label (new Rect (Screen.width / 2 + 10 + fbButtSize, 15 + fbButtSize * (2 + i - limitLead / 2), fbButtSize * 3, fbButtSize), "Rank " + (1 + i) + "\n" + topNames [i] + "\nScore: " + topScores [i]);
					}
					

				}
			}

			
			// The inbox needs a logged-in player and showFBInbox, which Start clears when there is
			// no server.
			if (FB.IsLoggedIn && showFBInbox) {
				GUI.enabled = false;

				if (GUI.Button (new Rect (Screen.width - fbButtSize - 25, 10 + fbButtSize * 1, 20, fbButtSize), this.arrOutInbox)) {
			
				}
				GUI.enabled = true;

				if (GUI.Button (new Rect (Screen.width - fbButtSize - 5, 10 + fbButtSize * 1, fbButtSize, fbButtSize), msgIcon)) {
					if (showFeed) {
						showFeed = false;
						this.arrOutInbox = "<";
					
					} else {
						showFeed = true;
						this.arrOutInbox = ">";
					
						// Both lists are fetched together and only when neither load is running,
						// so the parallel lists are not rebuilt twice at once.
						if (!this.reqDataCorRunning && !this.sendDataCorRunning) {
							StartCoroutine ("GetSendData");
							StartCoroutine ("GetReqData");
						}

					}
				}

				if (showFeed) {
                    
					// The back arrow is disabled on the first request, so AskDir never moves below
					// index 0.
					if (askTab <= 0) {
						GUI.enabled = false;
					} else {
						GUI.enabled = true;
					}

					if (GUI.Button (new Rect (5, 15 + fbButtSize * 2, fbButtSize, fbButtSize), "<<")) {
						AskDir (false);
						
					}
                    
					GUI.enabled = true;
					
					
					if (GUI.Button (new Rect (10 + fbButtSize, 15 + fbButtSize * 2, fbButtSize, fbButtSize), this.askFriendPic)) {
                        
					}
					
					if (sendItemCorRunning) {
						GUI.enabled = false;
					} else {
						GUI.enabled = true;
					}
					
					if (GUI.Button (new Rect (15 + fbButtSize * 2, 15 + fbButtSize * 2, fbButtSize * 3, fbButtSize), this.askStrShow)) {
						// The index is checked against the list before use because the list can be
						// empty or still filling.
						if (askTab < reqFromList.Count && reqFromList [askTab] != null) {
							showFeed = false;
							this.arrOutInbox = "<";
							Screen.sleepTimeout = SleepTimeout.NeverSleep;
							StartCoroutine (SendItem (reqFromList [this.askTab]));
						}
					}

					// The forward arrow is disabled on the last parsed record. When reqCtr is 0,
					// askTab >= -1 holds, so the arrow stays disabled.
					if (askTab >= reqCtr - 1) {
						GUI.enabled = false;
					} else {
						GUI.enabled = true;
					}
					if (GUI.Button (new Rect (20 + fbButtSize * 5, 15 + fbButtSize * 2, fbButtSize, fbButtSize), ">>")) {
                        
						AskDir (true);
						
					}
                    

					GUI.enabled = true;
					
					
					
					
					// Same bounds logic as the request row, this time for the gifts and getTab.
					if (getTab <= 0) {
						GUI.enabled = false;
					} else {
						GUI.enabled = true;
					}

					if (GUI.Button (new Rect (5, 20 + fbButtSize * 3, fbButtSize, fbButtSize), "<<")) {											
						GetDir (false);						
					}

					GUI.enabled = true;					
					if (GUI.Button (new Rect (10 + fbButtSize, 20 + fbButtSize * 3, fbButtSize, fbButtSize), getFriendPic)) {
                        
					}
					
					if (getItemCorRunning) {
						GUI.enabled = false;
					} else {
						GUI.enabled = true;
					}
					if (GUI.Button (new Rect (15 + fbButtSize * 2, 20 + fbButtSize * 3, fbButtSize * 3, fbButtSize), getStrShow)) {
                                                						
						// The index is checked against the gift list before starting the claim.
						if (getTab < sendFromList.Count && sendFromList [getTab] != null) {
							showFeed = false;
							this.arrOutInbox = "<";
							Screen.sleepTimeout = SleepTimeout.NeverSleep;
							StartCoroutine (GetItem (sendFromList [getTab]));
						}
					}

					// The forward arrow is disabled on the last gift, or whenever the list is
					// empty.
					if (getTab >= sendCtr - 1) {
						GUI.enabled = false;
					} else {
						GUI.enabled = true;
					}

					if (GUI.Button (new Rect (20 + fbButtSize * 5, 20 + fbButtSize * 3, fbButtSize, fbButtSize), ">>")) {
                        
						GetDir (true);						
					}
                    
					
					
					GUI.enabled = true;
					
				}
			}
		}
    
	}
}
