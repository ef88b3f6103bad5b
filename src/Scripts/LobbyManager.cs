/*
 * Runs the pre-game lobby UI on Photon. Start hides the Main and Lobby panels and connects. Button
 * handlers create, join, random-match, leave or start a room, and Photon callbacks swap panels and
 * write room names, player names and errors into named Text objects. While a join or matchmaking
 * request is pending, TextAnimation loops a dotted status message until the join callbacks clear
 * the shared animationPlaying flag. Starting the game is an RPC from the master client that makes
 * every client load the same scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LobbyManager : Photon.PunBehaviour {
    Text connectionText;
    GameObject ScoreKeeper;
    bool animationPlaying;
    bool gameStarted;
    // Use this for initialization
    void Start () {
        HidePanel("Main");
        HidePanel("Lobby");
        connectionText = GameObject.Find("ConnectingStatus").GetComponent<Text>();

        // Clients are only matched with others that connected using the same game version string.
        PhotonNetwork.ConnectUsingSettings("0.1");

    }
	
	
	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
        }
        else
        {
        }
    }

    /// <summary>
    /// Panels are hidden by scaling to zero rather than deactivating, so they stay active and
    /// GameObject.Find, which only returns active objects, can still locate them for ShowPanel.
    /// </summary>
    public void HidePanel(string panelName){
		GameObject.Find(panelName).GetComponent<RectTransform>().localScale = new Vector3(0,0,0);
	}	

	public void ShowPanel(string panelName){
		GameObject.Find(panelName).GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
	}

	public override void OnConnectedToMaster()
	{
		base.OnConnectedToMaster();
	}

	public void CreateGame(){
		string userInput = GameObject.Find ("GameNameInputText").GetComponent<Text>().text;
        PhotonNetwork.CreateRoom(userInput);
	}

	public override void OnCreatedRoom()
	{
		base.OnCreatedRoom();
        // Limits the new room to four players, so AddUserNamesToSlots writes at most Slot0Text to
        // Slot3Text.
        PhotonNetwork.room.MaxPlayers = 4;
        HidePanel("Main");
		ShowPanel("Lobby");
		ShowPanel("StartGame");
		GameObject.Find("GameNameText").GetComponent<Text>().text = PhotonNetwork.room.Name;
        PhotonNetwork.Instantiate("ScoreKeeper", transform.position, transform.rotation, 0);
    }

    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        base.OnPhotonCreateRoomFailed(codeAndMsg);
        PhotonNetwork.Destroy(GameObject.Find("ScoreKeeper"));
        Debug.Log("Failed to create room");
        GameObject.Find("HostStatus").GetComponent<Text>().text = "Create Room Failed";
    }


    public void JoinRoom(){
        animationPlaying = true;
        StartCoroutine(TextAnimation("JoinGameConnectingStatus", "Connecting", .5f));
		string roomName = GameObject.Find("InputText").GetComponent<Text>().text;
		PhotonNetwork.JoinRoom(roomName);
	}

	public override void OnJoinedRoom()
	{
		base.OnJoinedRoom();
        animationPlaying = false;
        AddUserNamesToSlots();
        GameObject.Find("GameNameText").GetComponent<Text>().text = PhotonNetwork.room.Name;
		HidePanel ("Main");
		ShowPanel ("Lobby");
	}

    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        base.OnPhotonJoinRoomFailed(codeAndMsg);
        animationPlaying = false;
        // Index 1 of codeAndMsg holds the server's error message; index 0 is the code.
        GameObject.Find("JoinGameConnectingStatus").GetComponent<Text>().text = codeAndMsg[1].ToString();
        GameObject.Find("JoinGameConnectingStatus").GetComponent<Text>().color = Color.red;
    }

    public void MatchMake(){
        PhotonNetwork.JoinRandomRoom();
        animationPlaying = true;
        StartCoroutine(TextAnimation("ConnectingStatus", "Finding Game", .5f));
	}
	public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
	{
		base.OnPhotonRandomJoinFailed (codeAndMsg);
        animationPlaying = false;
        connectionText.text = codeAndMsg[1].ToString();
        connectionText.color = Color.red;
	}

	public override void OnLeftRoom()
	{
		base.OnLeftRoom();
		Debug.Log("Left Game");
        PhotonNetwork.Destroy(GameObject.Find("ScoreKeeper"));
    }

	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		base.OnPhotonPlayerConnected(newPlayer);
        AddUserNamesToSlots();
    }


    public void LeaveRoom(){
        PhotonNetwork.LeaveRoom();
	}



	public void StartGame(){

		if (PhotonNetwork.isMasterClient)
		{
			// Only the master client sends this, and PhotonTargets.All includes the sender, so
			// every client in the room, host included, loads the scene named Level.
			this.photonView.RPC("LoadLevel", PhotonTargets.All, "Level");
		}
	}


	[PunRPC]
	public void LoadLevel(string levelName){


		PhotonNetwork.LoadLevel (levelName);
	}

    /// <summary>
    /// Each outer pass shows text with zero to four dots, one step per animationSpeed. With
    /// Connecting and 0.5 it shows Connecting, then Connecting., up to Connecting.... over 2.5 s,
    /// then restarts. When animationPlaying turns false, the inner break and the while test end the
    /// loop, leaving whatever text the failure callback wrote.
    /// </summary>
    IEnumerator TextAnimation(string name, string text, float animationSpeed)
    {
        // Resets the colour in case an earlier failure turned it red.
        GameObject.Find(name).GetComponent<Text>().color = Color.black;
        while (animationPlaying)
        {
            string dots = string.Empty;

            for (int i = 0; i < 5; ++i)
            {

                if (animationPlaying)
                {
                    GameObject.Find(name).GetComponent<Text>().text = text + dots;
                    dots += ".";
                    yield return new WaitForSeconds(animationSpeed);

                }
                else
                {
                    break;
                }
            }
        }
    }

    void AddUserNamesToSlots()
    {
        // Slots past the current player count keep their old text.
        for (int a = 0; a < PhotonNetwork.room.PlayerCount; ++a)
        {
            GameObject.Find("Slot" + a.ToString() + "Text").GetComponent<Text>().text = PhotonNetwork.playerList[a].NickName;
        }
    }

    public void QuitGame(){
		Application.Quit ();
	}
}
