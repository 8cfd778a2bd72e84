/*
 * Applies an item to the assigned player when this component is enabled, then removes itself. The
 * Item component fetched in Awake picks the branch. Weapons copy their firing stats onto the
 * player and snap under its hand base. Grenades are set up and put first in the local player's
 * grenade list. Character items set speed, and health or ammo items are used up at once and taken
 * from the local inventory. The player field must be set before the object is enabled.
 */
using UnityEngine;
using System.Collections;

public class ItemToLevel : Photon.PunBehaviour {

	private Item item;
	[HideInInspector]
	public Vector3 menuScale;
	public PUNPlayer player;

	void Awake()
	{
		item = GetComponent<Item>();
	}

	void OnEnable()
	{
		if(item.Type == Item.Types.Weapon)
		{
			foreach(Transform child in transform)
			{

				// Child transforms named exactly "shootbase" and "shellbase" become the muzzle and
				// shell points copied to the player below.
				if(child.name == "shootbase")
				{
					item.ShootBase = child;

				}else if(child.name == "shellbase")
				{
					item.ShellBase = child;
				}
			}

			player.ShellRef = item.ShellBase;
			player.ShootSound = item.ShootSound;
			player.Damage = item.Damage;
			player.NoAmmoSound = item.NoAmmoSound;
			player.AmmoInCartridge = item.AmmoInCartridge;
			player.ReloadSound = item.ReloadSound;
			player.ShootBase = item.ShootBase;
			player.ShootInterval = item.TimeBetweenShoot;
			player.ShootBase = item.ShootBase;
			player.AutomaticWeapon = item.Automatic;

			if(item.WeaponType == Item.WeaponTypes.Pistol)
			{
				transform.parent = player.PistolBase;
				transform.localRotation = new Quaternion(0,0,0,0);
				transform.localPosition = Vector3.zero;
				transform.localScale = Vector3.one;
			}

			if(item.WeaponType == Item.WeaponTypes.Rifle)
			{
				transform.parent = player.PistolBase;
				transform.localRotation = new Quaternion(0,0,0,0);
				transform.localPosition = Vector3.zero;
				transform.localScale = Vector3.one;
			}

		}else if(item.Type == Item.Types.Grenade)
		{
			transform.parent = player.GrenadeBase;
			transform.localRotation = new Quaternion(0,0,0,0);
			Grenade grenadeComp = GetComponent<Grenade>();
			grenadeComp.MaxDamage = item.MaxDamage;
			grenadeComp.ExploteAfter = item.TimeToExplote;
			grenadeComp.enabled = true;
			// Offline every client does this; online only the owner of the photon view changes the
			// local player's grenade list.
			if((GameData.Networked && photonView.isMine) || !GameData.Networked)
			{
				// The initialized flag keeps a grenade that is enabled again from being
				// initialized and picked up twice.
				if(!grenadeComp.initialized)
				{
					grenadeComp.Initialize(GameManager.current.Player.PlayerGrenades,PlayerData.InventoryTransform, PlayerData.GrenadeBase, GameManager.current.Player.ThrowGrenadeForce, gameObject);
					grenadeComp.Pickuped();
				}
				// The grenade taken in hand is the next one thrown.
				GameManager.current.Player.PlayerGrenades.Remove(grenadeComp);
				GameManager.current.Player.PlayerGrenades.Insert(0, grenadeComp);
			}
			transform.localPosition = Vector3.zero;

		}else if(item.Type == Item.Types.Character)
		{
			player.Speed = item.Speed;
		}else if(item.Type == Item.Types.Health)
		{
			player.GetComponent<PUNHealth>().currentHealth += item.HealthAmount;
			// Healing is capped at the starting health: 80 plus 50 with a start of 100 gives 130,
			// clamped to 100.
			if(player.GetComponent<PUNHealth>().currentHealth > player.GetComponent<PUNHealth>().startCurrentHealth)
			{
				player.GetComponent<PUNHealth>().currentHealth = player.GetComponent<PUNHealth>().startCurrentHealth;
			}
			GameManager.current.LocalPlayerInventory.RemoveUsingItem();

		}else if(item.Type == Item.Types.Ammo)
		{
			player.BulletsAmmount += item.AmmoAmount;
			PlayerData.PlayerBulletsAmount = player.BulletsAmmount;
			PlayerPrefs.SetInt("PlayerBulletsAmount", PlayerData.PlayerBulletsAmount);
			GameManager.current.LocalPlayerInventory.RemoveUsingItem();
		}
		// Only this component is destroyed, not the item object, so the setup does not run again
		// on a later enable.
		DestroyImmediate(this);
	}

	IEnumerator SetScaleWithDelay(GameObject _target,float _delay, Vector3 _scale)
	{
		yield return new WaitForSeconds(_delay);
		_target.transform.localScale = _scale;
	}
}
