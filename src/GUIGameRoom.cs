/*
 * Represents one room entry in the lobby and reacts to Photon join results. JoinRoom stores this
 * entry's name in GameData.RoomToJoin and opens the character loading panel through the scene's
 * MenuManager. A successful join switches panels and sets GameData.Networked; a failed join shows
 * a popup message and returns to the Welcome panel. CheckTimeout waits the given seconds and shows
 * the same failure popup if Photon is still not connected and ready.
 */
using ExitGames.Client.Photon;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GUIGameRoom : Photon.PunBehaviour
{
    public Text RoomName;
    public HostData hostData;
    private MenuManager menu;
	// Use this for initialization
	void Start ()
    {
        menu = (MenuManager)FindObjectOfType(typeof(MenuManager));
	}

    public void JoinRoom()
    {
        if (menu)
        {
            // The room name is taken from the label text, so the label must show the exact room
            // name.
            GameData.RoomToJoin = RoomName.text;
            menu.LoadCharacters();
            menu.OpenPanelByName("LoadCharacter");
        }
    }
    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        Debug.Log(PhotonNetwork.connectionStateDetailed);
        // Stopping by string only stops a CheckTimeout started with the string overload on this
        // component.
        StopCoroutine("CheckTimeout");
        menu.OpenPanelByName("LoadCharacter");
        menu.ClosePanelByName("Connecting");
        // ApplyDamageOnTrigger reads this flag to choose between the RPC and the local damage
        // call.
        GameData.Networked = true;
    }
    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        base.OnPhotonJoinRoomFailed(codeAndMsg);
        StopCoroutine("CheckTimeout");
        menu.OpenPanelByName("PopUp");
        // Each panel named PopUp gets the message in the first Text found on it or its children.
        for (int i = 0; i < menu.Panels.Length; i++)
        {
            if (menu.Panels[i].name == "PopUp")
            {
                menu.Panels[i].GetComponentInChildren<Text>().text = "Failed to join to room";
            }
        }
        // Welcome opens without closing the popup, as in MenuManager.OnPhotonJoinRoomFailed.
        menu.OpenPanelByNameNoCloseOthers("Welcome");
        menu.ClosePanelByName("Connecting");
    }
    IEnumerator CheckTimeout(float timeout)
    {
        yield return new WaitForSeconds(timeout);
        if (!PhotonNetwork.connectedAndReady)
        {
            menu.OpenPanelByName("PopUp");
            for (int i = 0; i < menu.Panels.Length; i++)
            {
                if (menu.Panels[i].name == "PopUp")
                {
                    menu.Panels[i].GetComponentInChildren<Text>().text = "Failed to join to room";
                }
            }
            menu.OpenPanelByName("Welcome");
            menu.ClosePanelByName("Connecting");
        }
    }
}
