/*
 * Restores the saved user name into the UserName field and the Photon player name at start, and
 * SaveUserName stores a new one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class UserNameManager : MonoBehaviour {
    string defaultName;

    public List<string> userNameList;

    private static string UserNamePrefKey = "UserName";

    void Start () {
        defaultName = string.Empty;
        if (PlayerPrefs.HasKey(UserNamePrefKey))
        {
            defaultName = PlayerPrefs.GetString(UserNamePrefKey);
            GameObject.Find("UserName").GetComponent<InputField>().text = defaultName;
        }
        // Empty string when no name was saved.
        PhotonNetwork.playerName = defaultName;
    }
	
	void Update () {
	
	}

    public void SaveUserName()
    {
        string userName = GameObject.Find("UserName").GetComponent<InputField>().text;
        // A space is appended to the network name only; PlayerPrefs keeps the name without it.
        PhotonNetwork.playerName = userName + " ";
        GameObject.Find("UserNameLabel").GetComponent<Text>().text = PhotonNetwork.playerName;
        PlayerPrefs.SetString(UserNamePrefKey, userName);
    }
}
