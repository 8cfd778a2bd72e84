/*
 * UI badge for one saved character whose buttons find the scene's MenuManager to remove or play
 * its data.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterBadge : MonoBehaviour
{
	public RawImage GUIImage;
	public Text GUIName;
	public Text GUIType;
	[HideInInspector]
	public CharacterCreated CharacterData;

	void  Start (){
	}

	public void  Delete (){
		var menu = (MenuManager)FindObjectOfType(typeof(MenuManager));
		// Without a MenuManager the data stays, yet the badge is still destroyed.
		if(menu)
			menu.RemoveCharacter(CharacterData);
		GameObject.Destroy(this.gameObject);
	}

	public void  PlayThisCharacter (){
		var menu = (MenuManager)FindObjectOfType(typeof(MenuManager));
		if(menu)
			menu.PlayCharacter(CharacterData);
	}
}
