/*
 * Displays a shop entry: the item's price and stats, and a switch between purchased and
 * not-purchased panels. Purchase and selection state are read every frame from PlayerPrefs under
 * the object's name and that name plus "Selected", where the string "true" means set. Update
 * compares against the previous values, so panels and button text change only on a transition.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemShop : MonoBehaviour {

    [HideInInspector]
    public bool isPurchased;
    [HideInInspector]
    public bool isSelected;
    
    public GameObject Purchased;
    public GameObject NotPurchased;

    public Text PurchasedText;

    [HideInInspector]
    public string message;

    public int Price;
    public Text PriceTxt;

    private bool previousPurchasedValue;
    private bool previousSelectedValue;
    private Item item;
    // Use this for initialization
    void Awake () {
        // Requires PriceTxt to be assigned and an Item on the same object.
        PriceTxt.text = Price.ToString();
        item = GetComponent<Item>();
    }
    void Start () {
        // Recording the starting values means Update reacts only to later changes. Start itself
        // shows the not-purchased panel when needed.
        previousPurchasedValue = isPurchased;
        previousSelectedValue = isSelected;

        // The description depends on the item type. Types without a branch, such as Level or
        // Score, keep whatever message already held.
        if(item.Type == Item.Types.Ammo){
            message = "Ammo <color=white>" + item.AmmoAmount + "</color>";
        }
        else if(item.Type == Item.Types.Weapon){
            if(item.Automatic){
                message = "Time Between Shots <color=white>" + item.TimeBetweenShoot + "</color>" +
                "\nDamage <color=white>" + item.Damage + "</color>" + "\n<color=white>Automatic </color>";
            }
            else{
                message = "Time Between Shots <color=white>" + item.TimeBetweenShoot + "</color>" +
                "\nDamage <color=white>" + item.Damage + "</color>"+ "\n<color=white>Semi-Automatic </color>";
            }
        }
        else if(item.Type ==  Item.Types.Grenade){
            message = "Time To Explote <color=white>" + item.TimeToExplote + "</color>" +
                "\nMaximum Damage <color=white>" + item.MaxDamage + "</color>";
        }
		else if(item.Type ==  Item.Types.Character){
			message = "Description: <color=white>" + GetComponent<Item> ().CharacterDescription + "</color>" +
				"\nSpeed <color=white>" + item.Speed + "</color>";
		}

        if(!isPurchased){
            Purchased.SetActive(false);
            NotPurchased.SetActive(true);
        }
        
	}

    void Update(){  
        // Purchase state only moves to true here, while selection follows the stored value both
        // ways.
        if(PlayerPrefs.GetString(this.gameObject.name) == "true")
            isPurchased = true;
			
        if(PlayerPrefs.GetString(this.gameObject.name + "Selected") == "true"){
            isSelected = true;
            // While a character is selected, its Speed is copied to PlayerData.PlayerSpeed every
            // frame.
            if(GetComponent<Item>() && GetComponent<Item>().Type == Item.Types.Character)
                PlayerData.PlayerSpeed = GetComponent<Item>().Speed;
        }
        else
            isSelected = false;
        
        
        if(isPurchased != previousPurchasedValue){
            previousPurchasedValue = isPurchased;
            if(isPurchased){
                Purchased.SetActive(true);
                NotPurchased.SetActive(false);
            }
            else{
                 Purchased.SetActive(false);
                NotPurchased.SetActive(true);
            }
        }
        
        if(previousSelectedValue != isSelected){
            previousSelectedValue = isSelected;
            if(isSelected){
                // The button shows the action available: UNSELECT while selected, SELECT
                // otherwise.
                PurchasedText.text = "UNSELECT";
            }
            if(!isSelected){
                PurchasedText.text = "SELECT";
            }
        }
    }
}
