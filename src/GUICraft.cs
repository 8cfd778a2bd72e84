/*
 * Shows one recipe's result in a craft list and passes clicks to the loader with this entry's
 * index and crafter.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUICraft : MonoBehaviour {

				public Text Name;
	   public Image Icon;
	   public ItemCrafter Crafter;
	   public int Index;
	   public GUICraftListLoader CrafterLoader;

	   /// <summary>
	   /// Icon and name stay hidden until Update finds a crafter with a result.
	   /// </summary>
	   void Start(){
			if(Icon)
				Icon.enabled = false;
			if(Name)
				Name.enabled = false;
	   }

	   void Update(){
			if(Crafter !=null && Crafter.ItemResult != null){
				if(Icon != null && Crafter.ItemResult.Icon !=null){
					Icon.sprite = Crafter.ItemResult.Icon;
					Icon.enabled = true;
				}

				if(Name != null){
					Name.text = Crafter.ItemResult.ItemName;
					Name.enabled = true;
				}
			}
	   }

	   public void Craft(){
				// Clears the manager's current crafter before the loader selects this one.
				GameManager.current.itemCrafter = null;
				if(CrafterLoader)
					CrafterLoader.SelectCraft(Index,Crafter);
	   }
}
