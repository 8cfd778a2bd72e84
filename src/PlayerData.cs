using UnityEngine;

/// <summary>
/// Static fields outlive any single scene, so run statistics and references set here stay readable
/// after a new level loads.
/// </summary>
public class PlayerData
{
	//Character que se instancia en cada -nivel- 
	public static CharacterCreated CharacterData;
	//Existe al inicio los players prefabs para arma sola o granada
	public static Transform PistolBase;
	public static Transform GrenadeBase;
	public static float PlayerSpeed;
	public static int Score;
	public static int Deaths;
	public static int EnemiesKilledInActualRound;
	public static int EnemiesKilled;
	public static int EnemiesKilledWithGrenade;
	public static float TimeInGame;
	public static Transform ShootBase;
	public static Transform InventoryTransform;
	public static int PlayerBulletsAmount = 1000;
	public static PUNPlayer PUNPlayerScript;
	public static bool PlayerIsDead;
	public static Animator PlayerAnimator;
	public static PUNHealth PlayerPUNHealth;


}
