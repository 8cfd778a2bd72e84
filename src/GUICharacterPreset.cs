/*
 * Preset entry in the character list: hovering copies its description into the menu's preset
 * loader, and selecting records its prefab for character creation.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUICharacterPreset : MonoBehaviour
{
	public RawImage GUIImage;
	public Text Name;
	public string Description;
	public GameObject PlayerPrefab;
	public bool isCharacter = true;
	public void  Select (){
		var menu = (MenuManager)FindObjectOfType(typeof(MenuManager));
		if(menu){
			// Both steps are skipped if no MenuManager exists.
			menu.OpenPanelByName("NewCharacter");
			menu.CharacterSelected = PlayerPrefab;
		}
	}

	public void  Hover (){
		var menu = (MenuManager)FindObjectOfType(typeof(MenuManager));
		if(menu){
			menu._GUICharacterPresetLoader.Description.text = Description;
		}
	}
}
