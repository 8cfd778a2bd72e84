/*
 * Holds the data for one inventory or shop entry: its kind, icons, weapon, grenade, character and
 * health stats, and store product settings. ItemShop reads it to build its description text, and
 * Purchaser reads IAPID and ProductType.
 */
using UnityEngine;

public class Item : MonoBehaviour {
    
    public int Shortcut;
    [HideInInspector]
    public int InventoryIndex;
    [HideInInspector]
    public bool IsShortcut;
    
    public Sprite Icon;
    public Texture CharacterIcon;

    public Types Type;
    public CharacterTypes CharacterType;
    public WeaponTypes WeaponType;
    public string CharacterDescription;
    
    public int AmmoAmount;
    public int TimesToCheckBeforeSpawn = 1;
    
    public float TimeBetweenShoot;
    public float Damage;
    public float TimeToExplote;
    public bool Automatic;
    public float MaxDamage;
    public int ScoreAmount;

    public Transform ShellBase;
    public Transform ShootBase;
    public AudioClip ShootSound;
    public AudioClip NoAmmoSound;
    public AudioClip ReloadSound;

    /// <summary>
    /// Purchaser registers IAPID as the store product ID and matches purchases against it.
    /// ProductType decides whether the product is registered as consumable or non-consumable.
    /// </summary>
    public string IAPID = "com.unity3d.zombiewar2.";
    public IAPProductType ProductType;

    public enum CharacterTypes{
        Businessman, 
        OldMan, 
        Hazard, 
        FemaleHero, 
        FemalePyro,
        Prisoner,
        Biohazard,
        Scout,
        SpecialForces,
        GasMask
    }; 
    
    public enum Types{
        Weapon, 
        Grenade, 
        Ammo, 
        Level, 
        Score, 
        Character,
        Health,
        OnlyCraftable,
    };

    public string ItemName ="Palo";
    public int HealthAmount = 10;
    public int AmmoInCartridge = 10;
    public float Speed = 10f;

    public enum WeaponTypes{Pistol,Rifle};
    public enum IAPProductType{Consumable, NonConsumable}
}
