/*
 * Controls one player character in single-player and in Photon networked play. The locally owned
 * or offline instance reads movement, fire and grenade input, moves and turns its Rigidbody, and
 * fires from a cartridge that is refilled from a bullet reserve saved in PlayerPrefs. In networked
 * play the owner raycasts and applies damage itself. It then broadcasts shell, muzzle flash, hit
 * mark, sound, reload and grenade effects to every client by RPC, while OnPhotonSerializeView
 * streams death state, pose and input axes to remote copies. Offline, the same effects run
 * directly from preplaced inactive objects that are reused by activating a free one. Awake
 * registers the owned instance in PlayerData and GameManager and attaches the follow camera, and
 * Start then adds the player to the list, readies the starting grenades and fills the first
 * cartridge.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

public class PUNPlayer : Photon.PunBehaviour
{
    /// <summary>
    /// Update sets this only on the owned or offline instance, from whether
    /// GameManager.current.PlayerCar is set. WaitToLoadData reads it on other players' copies to
    /// decide whether to hide them.
    /// </summary>
    [HideInInspector]
    public bool IsInCar;
    public Item[] Items;
    public GameObject model;
    public GameObject ragdollCopy;
    /// <summary>
    /// Base impulse along the shell's local X axis. Each shot adds a random 0 to shellForceRandom,
    /// so with 1.0 and 0.5 a shell is pushed with between 1.0 and 1.5.
    /// </summary>
    public float shellSpitForce = 1.0f;
    public float shellForceRandom = 0.5f;
    /// <summary>
    /// Base torques about the shell's local X and Y axes. Each axis gets its own random offset in
    /// the range -shellTorqueRandom to +shellTorqueRandom per shot.
    /// </summary>
    public float shellSpitTorqueX;
    public float shellSpitTorqueY;
    public float shellTorqueRandom = 1.0f;
    /// <summary>
    /// Point and orientation where ejected shells appear. PUNActivateShell does nothing while this
    /// is unset.
    /// </summary>
    public Transform ShellRef;
    /// <summary>
    /// Grenades the player currently holds. Index 0 is always the one that starts throwing, and
    /// Start passes this list to each starting grenade's Initialize.
    /// </summary>
    public List<Grenade> PlayerGrenades = new List<Grenade>();

    public GameObject[] MySkins;

    [HideInInspector]
    public int EnemiesKilled;

    [HideInInspector]
    public int EnemiesKilledInRound;

    public PlayerData ReferenceToData;
    /// <summary>
    /// Size of a full cartridge. WeaponReloaded moves up to this many rounds from BulletsAmmount
    /// into currentAmmoInCartridge.
    /// </summary>
    public int AmmoInCartridge;
    public AudioSource ShootAudioSource;
    public AudioSource ReloadAudioSource;
    /// <summary>
    /// Reserve outside the cartridge. Awake replaces the inspector value with
    /// PlayerData.PlayerBulletsAmount, so the 1000 default only matters if that value is itself
    /// 1000.
    /// </summary>
    public int BulletsAmmount = 1000;
    [HideInInspector]
    public int currentAmmoInCartridge;
    public Transform InventoryTransform;
    public Transform GrenadeBase;
    public float ThrowGrenadeForce = 250;
    public List<Grenade> StartGrenades = new List<Grenade>();
    public AudioClip ShootSound;
    public AudioClip NoAmmoSound;
    public AudioClip ReloadSound;
    /// <summary>
    /// True lets a held button fire once per ShootInterval. False needs a fresh press for every
    /// shot.
    /// </summary>
    public bool AutomaticWeapon;
    public Transform PistolBase;
    /// <summary>
    /// Preplaced effect objects. A shot reuses an inactive one, so an effect is skipped when all of
    /// them are active.
    /// </summary>
    public GameObject[] MuzzleFlashes;
    public GameObject[] Shells;
    public GameObject[] HitsMark;

    private Rigidbody rigidBody;
    private Animator animator;

    /// <summary>
    /// Seconds added up while a weapon item is equipped. It goes back to 0 at each shot attempt
    /// that passes the interval check, even when the cartridge is empty.
    /// </summary>
    float shootTimer;
    /// <summary>
    /// Input axis times Speed. Vertical drives forward and back movement and horizontal drives
    /// turning. On remote copies both come from the network stream, not from input.
    /// </summary>
    float horizontal;
    float vertical;
    /// <summary>
    /// Last pose received from the owner in OnPhotonSerializeView.
    /// </summary>
    Vector3 correctPlayerPos;
    Quaternion correctPlayerRot;
    /// <summary>
    /// On-screen health slider found by name in Awake. Only the owned or offline instance writes
    /// it.
    /// </summary>
    Slider healthBar;
    PUNHealth punHealth;
    public int MuzzleFlashesToSpawn = 10;
    [HideInInspector]
    public Transform startPosition;
    /// <summary>
    /// Set when a reload animation starts and cleared by WeaponReloaded, so an empty cartridge
    /// starts only one reload instead of one per physics step.
    /// </summary>
    bool hasReloaded;
    [HideInInspector]
    public SmoothCameraFollow cameraScript;
    /// <summary>
    /// Last health value the owner broadcast. Update sends UpdateMy3DHealthbar only when current
    /// health differs from it.
    /// </summary>
    float previousHealth;

    //3D Health bar
    Slider healthBar3D;
    /// <summary>
    /// Name label in this player's own hierarchy, found in Awake only in networked play. Start
    /// fills it with the Photon nickname.
    /// </summary>
    Text playerNameTxt;

    [HideInInspector]
    public bool GrenadeHasBeenThrowed;
    public GameObject MuzzleFlashPrefab;
    public Transform ShootBase;

    /// <summary>
    /// Used twice: GameObject.Find looks it up scene-wide for the screen bar, and Awake searches
    /// for it among this player's children for the 3D bar.
    /// </summary>
    public string HealthBarName = "health bar";
    public string PlayerNameNameGM = "player name";
    public float Speed = 10;
    public float Damage = 10;
    public float RotationSpeed = 15;
    /// <summary>
    /// Checked in FixedUpdate, where Time.deltaTime is the fixed step. With a 0.02 s step, 0.15 is
    /// first reached on the 8th step, so automatic fire gives one shot per 0.16 s.
    /// </summary>
    public float ShootInterval = 0.15f;

    [HideInInspector]
    public bool takeInput = true;

    /// <summary>
    /// Runs before Start, which relies on the PlayerData.InventoryTransform and GrenadeBase values
    /// assigned here for the local player.
    /// </summary>
    private void Awake()
    {
        // Detaches the object two levels above the first shell, the holder of the shell set, from
        // the player. Ejected shells then stay where they land in the world instead of moving with
        // the character.
        if (Shells.Length > 0)
        {
            Shells[0].transform.parent.parent = null;
        }
        // Unity appends "(Clone)" to instantiated objects. Cutting it turns "Player(Clone)" into
        // "Player", so code that looks the player up by name still finds it.
        if (this.name.IndexOf("(Clone)") >= 0)
        {
            this.name = this.name.Remove(this.name.IndexOf("(Clone)"));
        }

        // Offline only, a saved nonzero speed replaces the inspector Speed. A saved 0 keeps the
        // inspector value.
        if (!GameData.Networked)
        {
            if (PlayerData.PlayerSpeed != 0)
            {
                Speed = PlayerData.PlayerSpeed;
            }
        }

        // The scene must contain an object with this name that carries a Slider, or GetComponent
        // is called on null and Awake throws.
        healthBar = GameObject.Find(HealthBarName).GetComponent<Slider>();
        // Transform is a reference, so this follows the player as it moves instead of keeping the
        // spawn pose.
        startPosition = this.transform;
        rigidBody = GetComponent<Rigidbody>();
        animator = GetComponent<Animator>();
        punHealth = GetComponent<PUNHealth>();

        // Saved ammunition is stored under "PlayerBulletsAmount", where the shop adds bought
        // bullets. Each reload writes it back, so ammo carries over between sessions.
        if (PlayerPrefs.HasKey("PlayerBulletsAmount"))
        {
            PlayerData.PlayerBulletsAmount = PlayerPrefs.GetInt("PlayerBulletsAmount");
        }

        // Both branches below and WeaponReloaded work from this reserve, so it must be set before
        // Start fills the first cartridge.
        BulletsAmmount = PlayerData.PlayerBulletsAmount;

        if (GameData.Networked)
        {
            // Only the instance this client owns publishes itself through GameManager and
            // PlayerData and takes the camera. Remote copies skip this so they do not overwrite
            // the local player's references.
            if (photonView.isMine)
            {
                GameManager.current.Player = this;

                PlayerData.PUNPlayerScript = this;
                PlayerData.PlayerPUNHealth = punHealth;
                PlayerData.PlayerAnimator = animator;
                PlayerData.PistolBase = PistolBase;
                PlayerData.InventoryTransform = InventoryTransform;
                PlayerData.GrenadeBase = GrenadeBase;

                cameraScript = Camera.main.gameObject.AddComponent<SmoothCameraFollow>();
                // Bit mask with only the Collider layer's bit set; for a layer numbered 9 it would
                // be 1 << 9 = 512.
                cameraScript.layerToTransparent = (1 << LayerMask.NameToLayer("Collider"));
                cameraScript.target = this.gameObject;
            }
        }
        else
        {
            GameManager.current.Player = this;

            PlayerData.PUNPlayerScript = this;
            PlayerData.PlayerPUNHealth = punHealth;
            PlayerData.PlayerAnimator = animator;
            PlayerData.PistolBase = PistolBase;
            PlayerData.InventoryTransform = InventoryTransform;
            PlayerData.GrenadeBase = GrenadeBase;

            // Offline, a follow script is added only when the camera has none, so a second player
            // object never stacks another one, and the existing script keeps its current target.
            if (!Camera.main.gameObject.GetComponent<SmoothCameraFollow>())
            {
                cameraScript = Camera.main.gameObject.AddComponent<SmoothCameraFollow>();
                cameraScript.layerToTransparent = (1 << LayerMask.NameToLayer("Collider"));
                cameraScript.target = this.gameObject;
            }
        }

        if (GameData.Networked)
        {
            // The true argument includes inactive children. The 3D bar and name label may start
            // hidden, and Update switches them on for remote copies later.
            Component[] trans = transform.GetComponentsInChildren(typeof(Transform), true);

            foreach (Transform t in trans)
            {
                if (t.name == HealthBarName)
                {
                    healthBar3D = t.GetComponent<Slider>();
                }
                if (t.name == PlayerNameNameGM)
                {
                    playerNameTxt = t.GetComponent<Text>();
                }
            }
        }

        // Seeding with the current health keeps the owner's first Update from broadcasting a value
        // that has not changed.
        previousHealth = punHealth.currentHealth;
    }

    private void Start()
    {
        // Every instance, owned or remote, adds its own entry keyed by the Photon owner id, so
        // each client lists every player it sees.
        ConnectedPlayers newPlayer = new ConnectedPlayers();
        newPlayer.PlayerInstance = this.gameObject;
        newPlayer.ID = photonView.ownerId;

        GameManager.current.Players.Add(newPlayer);
        if (GameData.Networked)
        {
            if (photonView.isMine)
            {
                GameManager.current.LocalPlayerInventory = GetComponent<PlayerInventory>();
                GameManager.current.LocalPlayer = this;
            }

            GameManager.current.SendRPCUpdateOtherPlayerList();
        }
        else
        {
            GameManager.current.LocalPlayerInventory = GetComponent<PlayerInventory>();
        }

        // Each starting grenade is bound to this player's PlayerGrenades list and then picked up.
        // The inventory and grenade transforms come from PlayerData, which Awake filled from the
        // locally owned player.
        for (int i = 0; i < StartGrenades.Count; i++)
        {
            StartGrenades[i].Initialize(PlayerGrenades, PlayerData.InventoryTransform, PlayerData.GrenadeBase, ThrowGrenadeForce, this.gameObject);
            StartGrenades[i].Pickuped();
        }

        // Stops physics from tipping the body over. Turning comes only from transform.Rotate in
        // FixedUpdate.
        rigidBody.freezeRotation = true;
        if (GameData.Networked)
        {
            playerNameTxt.text = photonView.owner.NickName;
        }
        // Fills the first cartridge at spawn by taking AmmoInCartridge rounds from the reserve.
        WeaponReloaded();
    }

    [PunRPC]
    void ActivateSkin()
    {
        // Each entry is a child object name, matched only among direct children by FindChild.
        // Names with no matching child are skipped and hide nothing.
        foreach (var item in GameData.SelectedItems)
        {
            // Activates each selected skin item found as a direct child. Before that, it hides
            // every active child Item that is not selected, so all selected items stay visible.
            Transform skin = transform.FindChild(item);
            if (skin != null)
            {
                foreach (Transform child in this.transform)
                {
                    // Iterating a Transform already gives direct children only. The other checks
                    // limit hiding to active children that carry an Item component and are not in
                    // the selected list.
                    if (child.parent == this.transform && child.gameObject.activeInHierarchy && child.GetComponent<Item>() && !GameData.SelectedItems.Contains(child.name))
                    {
                        child.gameObject.SetActive(false);
                    }
                }
                skin.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Worked example: reserve 1000 and cartridge size 30 give reserve 970 and 30 loaded. Reserve
    /// 12 gives 12 loaded and reserve 0. Rounds still in the cartridge are overwritten, not
    /// returned to the reserve.
    /// </summary>
    public void WeaponReloaded()
    {
        if (BulletsAmmount - AmmoInCartridge >= 0)
        {
            BulletsAmmount -= AmmoInCartridge;
            currentAmmoInCartridge = AmmoInCartridge;
        }
        else
        {
            currentAmmoInCartridge = BulletsAmmount;
            BulletsAmmount = 0;
        }
        if (!GameData.Networked || photonView.isMine) // another player's copy must not spend our saved stock
        {
            PlayerData.PlayerBulletsAmount = BulletsAmmount;
            PlayerPrefs.SetInt("PlayerBulletsAmount", PlayerData.PlayerBulletsAmount);
        }
        // Re-arms the automatic reload check in FixedUpdate for the next time the cartridge runs
        // dry.
        hasReloaded = false;
    }


    /// <summary>
    /// Broadcast to all clients by the owner when its cartridge empties, so every copy plays the
    /// reload sound and animation. The sound is skipped while the reload source is still playing.
    /// </summary>
    [PunRPC]
    void PUNReload()
    {
        if (ReloadAudioSource && ReloadSound)
        {
            if (!ReloadAudioSource.isPlaying)
            {
                ReloadAudioSource.PlayOneShot(ReloadSound);
            }
        }
        animator.SetTrigger("Reload");
    }

    private void Update()
    {
        if ((GameData.Networked && photonView.isMine) || (!GameData.Networked))
        {
            IsInCar = (GameManager.current.PlayerCar != null);
        }

        if (GameData.Networked)
        {
            // Remote copies always show their floating health bar and name label. The owned
            // instance leaves its own as the prefab set them.
            if (!photonView.isMine)
            {
                if (!healthBar3D.gameObject.activeInHierarchy)
                {
                    healthBar3D.gameObject.SetActive(true);
                }
                if (!playerNameTxt.gameObject.activeInHierarchy)
                {
                    playerNameTxt.gameObject.SetActive(true);
                }
            }
            else
            {
                if (punHealth.currentHealth != previousHealth)
                {
                    previousHealth = punHealth.currentHealth;
                    // Health is sent as a fraction of a fixed 100, so 75 arrives as 0.75 on the
                    // slider of the other clients' copy of this player.
                    photonView.RPC("UpdateMy3DHealthbar", PhotonTargets.Others, (punHealth.currentHealth / 100f));
                }
            }
        }
    }

    /// <summary>
    /// Runs on other clients' copies of the player that sent it, setting the bar found in Awake.
    /// </summary>
    [PunRPC]
    void UpdateMy3DHealthbar(float value)
    {
        healthBar3D.value = value;
    }

    /// <summary>
    /// Runs for every instance, including remote copies. Those replay the streamed axes, so they
    /// walk, turn and switch the Run flag like the owner.
    /// </summary>
    void FixedUpdate()
    {
        // Reads the Run flag set near the end of the previous step and sets the Body_Vertical_f
        // float from it.
        if (animator.GetBool("Run"))
        {
            animator.SetFloat("Body_Vertical_f", 0.2f);
        }
        else
        {
            animator.SetFloat("Body_Vertical_f", 0);
        }
        // A dead player neither moves, turns, reloads nor fires. Only the animator float above
        // still updates.
        if (!punHealth.isDead)
        {
            if (!GameData.Networked || photonView.isMine) EnemiesKilledInRound = PlayerData.EnemiesKilledInActualRound; // another player's copy must not count our kills again

            if (GameData.Networked)
            {
                // Fires at most once per empty cartridge, because hasReloaded stays true until
                // WeaponReloaded clears it. An empty reserve never starts a reload.
                if (currentAmmoInCartridge == 0 && !hasReloaded && BulletsAmmount > 0)
                {
                    photonView.RPC("PUNReload", PhotonTargets.All);
                    hasReloaded = true;
                }
            }
            else
            {
                if (currentAmmoInCartridge == 0 && !hasReloaded && BulletsAmmount > 0)
                {
                    if (ReloadAudioSource && ReloadSound)
                    {
                        if (!ReloadAudioSource.isPlaying)
                        {
                            ReloadAudioSource.PlayOneShot(ReloadSound);
                        }
                    }
                    animator.SetTrigger("Reload");
                    hasReloaded = true;
                }
            }

            if (GameData.Networked)
            {
                // Android and iPhone builds read the on-screen "Grenade" button. Every other
                // platform uses the right mouse button.
                if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    if (photonView.isMine && CrossPlatformInputManager.GetButtonDown("Grenade"))
                    {
                        // A throw needs an equipped item of type Grenade and at least one held
                        // grenade. Otherwise the press does nothing.
                        if (GameManager.current.LocalPlayerInventory.usingItem)
                        {
                            if (GameManager.current.LocalPlayerInventory.usingItem.Type == Item.Types.Grenade)
                            {
                                if (PlayerGrenades.Count > 0)
                                {
                                    GrenadeHasBeenThrowed = true;
                                    // Sent to all clients, the sender included, so every copy
                                    // plays the throw animation through PUNThrowGrenade.
                                    photonView.RPC("PUNThrowGrenade", PhotonTargets.All);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (photonView.isMine && Input.GetKeyDown(KeyCode.Mouse1))
                    {
                        if (GameManager.current.LocalPlayerInventory.usingItem)
                        {
                            if (GameManager.current.LocalPlayerInventory.usingItem.Type == Item.Types.Grenade)
                            {
                                if (PlayerGrenades.Count > 0)
                                {
                                    GrenadeHasBeenThrowed = true;
                                    photonView.RPC("PUNThrowGrenade", PhotonTargets.All);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    if (CrossPlatformInputManager.GetButtonDown("Grenade"))
                    {
                        if (GameManager.current.LocalPlayerInventory.usingItem)
                        {
                            if (GameManager.current.LocalPlayerInventory.usingItem.Type == Item.Types.Grenade)
                            {
                                if (PlayerGrenades.Count > 0)
                                {
                                    GrenadeHasBeenThrowed = true;
                                    // Offline there is no RPC, so the first held grenade starts
                                    // throwing here and the animation is triggered directly.
                                    PlayerGrenades[0].StartThrowing();
                                    animator.SetTrigger("Grenade");
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (Input.GetKeyDown(KeyCode.Mouse1))
                    {
                        if (GameManager.current.LocalPlayerInventory.usingItem)
                        {
                            if (GameManager.current.LocalPlayerInventory.usingItem.Type == Item.Types.Grenade)
                            {
                                if (PlayerGrenades.Count > 0)
                                {
                                    GrenadeHasBeenThrowed = true;
                                    PlayerGrenades[0].StartThrowing();
                                    animator.SetTrigger("Grenade");
                                }
                            }
                        }
                    }
                }
            }

            

            if (GameData.Networked)
            {
                if(photonView.isMine)
                {
                    // Health as a fraction of starting health; 50 of 100 shows 0.5.
                    healthBar.value = punHealth.currentHealth / punHealth.startCurrentHealth;
                }

                // Only the owner reads input. Remote copies keep the axes received in
                // OnPhotonSerializeView, and the movement code below applies them.
                if (photonView.isMine)
                {
                    if (takeInput)
                    {
                        if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.IPhonePlayer)
                        {
                            horizontal = CrossPlatformInputManager.GetAxisRaw("Horizontal") * Speed;
                            vertical = CrossPlatformInputManager.GetAxisRaw("Vertical") * Speed;
                        }
                        else
                        {
                            horizontal = Input.GetAxisRaw("Horizontal") * Speed;
                            vertical = Input.GetAxisRaw("Vertical") * Speed;
                        }
                    }
                    else
                    {
                        horizontal = 0;
                        vertical = 0;
                    }
                }
            }
            else
            {
                healthBar.value = punHealth.currentHealth / punHealth.startCurrentHealth;

                if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    horizontal = CrossPlatformInputManager.GetAxisRaw("Horizontal") * Speed;
                    vertical = CrossPlatformInputManager.GetAxisRaw("Vertical") * Speed;
                }
                else
                {
                    horizontal = Input.GetAxisRaw("Horizontal") * Speed;
                    vertical = Input.GetAxisRaw("Vertical") * Speed;
                }
            }


            // Moves only along the facing direction. With Speed 10, a full axis and a 0.02 s step,
            // that is 10 × 0.02 = 0.2 units per step, and a negative axis moves backwards.
            rigidBody.MovePosition(rigidBody.position + transform.forward * vertical * Time.deltaTime);
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                // In the Windows editor, turn speed is reset to 15 on every step, so inspector
                // changes to RotationSpeed have no effect there.
                RotationSpeed = 15;
            }
            // Degrees about Y per step. With Speed 10, a full axis, a 0.02 s step and
            // RotationSpeed 15, that is 10 × 0.02 × 15 = 3°.
            transform.Rotate(new Vector3(0, horizontal * Time.deltaTime * RotationSpeed, 0));

            // Together these four checks set Run true when the absolute value of vertical is above
            // 0.1 and false below it. A value of exactly 0.1 or -0.1 matches none of them and
            // leaves the flag unchanged.
            if (vertical < 0.1f && vertical >= 0)
            {
                animator.SetBool("Run", false);
            }
            if (vertical > 0.1f)
            {
                animator.SetBool("Run", true);
            }
            if (vertical > -0.1f && vertical <= 0)
            {
                animator.SetBool("Run", false);
            }
            if (vertical < -0.1f)
            {
                animator.SetBool("Run", true);
            }

            // Only the owner fires in networked play. Shoot then handles damage and broadcasts the
            // effects, so remote copies never call it.
            if (GameData.Networked)
            {
                if (photonView.isMine)
                {
                    if (GameManager.current.LocalPlayerInventory.usingItem)
                    {
                        if (GameManager.current.LocalPlayerInventory.usingItem.Type == Item.Types.Weapon)
                        {
                            // Automatic fire polls the held state and fires again each time the
                            // timer passes the interval. Semi-automatic fire needs a fresh press
                            // that lands after the interval; an earlier press is ignored.
                            if (AutomaticWeapon)
                            {
                                shootTimer += Time.deltaTime;

                                if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.IPhonePlayer)
                                {
                                    if (CrossPlatformInputManager.GetButton("Shoot") && shootTimer >= ShootInterval)
                                    {
                                        // The timer is reset before the ammo check, so pulling the
                                        // trigger on an empty cartridge still starts a new
                                        // interval.
                                        shootTimer = 0;
                                        if (currentAmmoInCartridge > 0)
                                        {
                                            Shoot();
                                        }
                                    }
                                }
                                else
                                {
                                    if (Input.GetKey(KeyCode.Mouse0) && shootTimer >= ShootInterval)
                                    {
                                        shootTimer = 0;
                                        if (currentAmmoInCartridge > 0)
                                        {
                                            Shoot();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                shootTimer += Time.deltaTime;

                                if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.IPhonePlayer)
                                {
                                    if (CrossPlatformInputManager.GetButtonDown("Shoot") && shootTimer >= ShootInterval)
                                    {
                                        shootTimer = 0;
                                        if (currentAmmoInCartridge > 0)
                                        {
                                            Shoot();
                                        }
                                    }
                                }
                                else
                                {
                                    if (Input.GetKeyDown(KeyCode.Mouse0) && shootTimer >= ShootInterval)
                                    {
                                        shootTimer = 0;
                                        if (currentAmmoInCartridge > 0)
                                        {
                                            Shoot();
                                        }
                                    }
                                }
                            }


                        }
                    }
                }
            }
            else
            {
                // Offline uses the same weapon rules as the networked owner, without the ownership
                // check.
                if (GameManager.current.LocalPlayerInventory.usingItem)
                {
                    if (GameManager.current.LocalPlayerInventory.usingItem.Type == Item.Types.Weapon)
                    {
                        if (AutomaticWeapon)
                        {
                            shootTimer += Time.deltaTime;

                            if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.IPhonePlayer)
                            {
                                if (CrossPlatformInputManager.GetButton("Shoot") && shootTimer >= ShootInterval)
                                {
                                    shootTimer = 0;
                                    if (currentAmmoInCartridge > 0)
                                    {
                                        Shoot();
                                    }
                                }
                            }
                            else
                            {
                                if (Input.GetKey(KeyCode.Mouse0) && shootTimer >= ShootInterval)
                                {
                                    shootTimer = 0;
                                    if (currentAmmoInCartridge > 0)
                                    {
                                        Shoot();
                                    }
                                }
                            }
                        }
                        else
                        {
                            shootTimer += Time.deltaTime;

                            if (Application.platform == RuntimePlatform.Android | Application.platform == RuntimePlatform.IPhonePlayer)
                            {
                                if (CrossPlatformInputManager.GetButtonDown("Shoot") && shootTimer >= ShootInterval)
                                {
                                    shootTimer = 0;
                                    if (currentAmmoInCartridge > 0)
                                    {
                                        Shoot();
                                    }
                                }
                            }
                            else
                            {
                                if (Input.GetKeyDown(KeyCode.Mouse0) && shootTimer >= ShootInterval)
                                {
                                    shootTimer = 0;
                                    if (currentAmmoInCartridge > 0)
                                    {
                                        Shoot();
                                    }
                                }
                            }
                        }


                    }
                }
            }
        }
    }

    [PunRPC]
    void PUNThrowGrenade()
    {
        // Every client plays the animation, but the throw itself starts only where a grenade is
        // held.
        animator.SetTrigger("Grenade");
        if (PlayerGrenades.Count > 0) PlayerGrenades[0].StartThrowing(); // other players' copies hold none: only the owner's is thrown
    }

    public void FinishThrowingGrenade()
    {
    }

    /// <summary>
    /// Lets any client show or hide this player's object on every copy through one RPC.
    /// </summary>
    [PunRPC]
    void SetActiveThis(bool value)
    {
        this.gameObject.SetActive(value);
    }

    /// <summary>
    /// Only the owning or offline instance runs the throw coroutine for the first held grenade, so
    /// a throw broadcast to all clients is carried out once.
    /// </summary>
    public void GrenadeThrowed()
    {
        if (GameData.Networked)
        {
            if (photonView.isMine)
            {
                StartCoroutine(PlayerGrenades[0].Throw());
            }
        }
        else
        {
            StartCoroutine(PlayerGrenades[0].Throw());
        }
    }

    /// <summary>
    /// Photon calls this on each player object when someone leaves. If several entries share the
    /// ID, the last one found is used, and if none match, the instance stays null.
    /// </summary>
    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        base.OnPhotonPlayerDisconnected(otherPlayer);
        GameObject playerDissconnected = null;
        foreach (ConnectedPlayers player in GameManager.current.Players)
        {
            if (player.ID == otherPlayer.ID)
            {
                playerDissconnected = player.PlayerInstance;
            }
        }
        ConnectedPlayers playerToRemove = new ConnectedPlayers();
        playerToRemove.PlayerInstance = playerDissconnected;
        playerToRemove.ID = otherPlayer.ID;
        // List.Remove takes out the first element that Equals the new entry built from the found
        // instance and ID. If none is equal, the list is left unchanged.
        GameManager.current.Players.Remove(playerToRemove);
    }

    void Shoot()
    {
        if (GameData.Networked)
        {
            // Effects go to every client, this one included, while the raycast, damage and score
            // below run only on the shooter.
            photonView.RPC("PUNShootSound", PhotonTargets.All);
            photonView.RPC("PUNActivateShell", PhotonTargets.All);
            photonView.RPC("PUNActivateMuzzleFlash", PhotonTargets.All);

            RaycastHit hit;
            // Hitscan from ShootBase along its forward axis, reaching at most 100 units. A miss
            // still spends a round below.
            if (Physics.Raycast(ShootBase.position, ShootBase.forward, out hit, 100))
            {
                if (hit.transform.gameObject.layer == LayerMask.NameToLayer("Zombie"))
                {
                    Transform hitTransform = hit.transform.parent;
                    PUNHealth hitHealth = hit.transform.GetComponent<PUNHealth>();
                    PUNZombie hitZombie = hit.transform.GetComponent<PUNZombie>();

                    // Starts with the hit collider's own object, then climbs from its parent
                    // upward until a PUNHealth is found. The search for PUNZombie below starts
                    // again from the same parent.
                    while (hitHealth == null)
                    {
                        hitHealth = hitTransform.GetComponent<PUNHealth>();

                        // if the script is still not found
                        if (hitHealth == null)
                        {
                            // move up the hierarchy one more level
                            hitTransform = hitTransform.parent;
                        }
                    }

                    hitTransform = hit.transform.parent;

                    while (hitZombie == null)
                    {
                        hitZombie = hitTransform.GetComponent<PUNZombie>();

                        // if the script is still not found
                        if (hitZombie == null)
                        {
                            // move up the hierarchy one more level
                            hitTransform = hitTransform.parent;
                        }
                    }

                    // Damage goes out by RPC with this client's Photon id. Score is added to the
                    // Photon player and then synced to the others.
                    hitHealth.SendTakeDamageRPC(Damage, hit.point, hit.normal, this, PhotonNetwork.player.ID);
                    PhotonNetwork.player.AddScore(hitZombie.ScoreByHit);
                    GameManager.current.SendRPCSetPlayerScore();
                    // Adds one to the saved "ZombiesKilled" counter whenever the health read right
                    // after the damage call is 0 or below.
                    if (hitHealth.currentHealth <= 0)
                    {
                        PlayerPrefs.SetInt("ZombiesKilled", PlayerPrefs.GetInt("ZombiesKilled") + 1);
                    }
                }
                else
                {
                    // Anything outside the Zombie layer gets a hit mark on every client at the
                    // exact point and surface normal found here.
                    photonView.RPC("PUNActivateHitMark", PhotonTargets.All, hit.point, hit.normal);
                }
            }
            currentAmmoInCartridge--;
        }
        else
        {
            GameObject flashToActivate = null;
            // Keeps the last inactive flash in array order: with A, B and C all inactive, C is
            // used. When every flash is active, this shot shows none.
            foreach (var flash in MuzzleFlashes)
            {
                if (!flash.activeInHierarchy)
                {
                    flashToActivate = flash;
                }
            }
            if (flashToActivate)
            {
                flashToActivate.transform.position = ShootBase.position;
                flashToActivate.transform.rotation = ShootBase.rotation;
                flashToActivate.SetActive(true);
            }

            GameObject shellToActivate = null;
            foreach (var shell in Shells)
            {
                if (!shell.activeInHierarchy)
                {
                    shellToActivate = shell;
                }
            }
            if (shellToActivate)
            {
                shellToActivate.transform.position = ShellRef.position;
                shellToActivate.transform.rotation = ShellRef.rotation;
                shellToActivate.SetActive(true);
                // Adds the random impulse and torque spread described at the shell fields, applied
                // in the shell's own axes.
                shellToActivate.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(shellSpitForce + Random.Range(0.0f, shellForceRandom), 0, 0), ForceMode.Impulse);
                shellToActivate.GetComponent<Rigidbody>().AddRelativeTorque(new Vector3(shellSpitTorqueX + Random.Range(-shellTorqueRandom, shellTorqueRandom), shellSpitTorqueY + Random.Range(-shellTorqueRandom, shellTorqueRandom), 0), ForceMode.Impulse);
            }

            RaycastHit hit;
            if (Physics.Raycast(ShootBase.position, ShootBase.forward, out hit, 100))
            {
                if (hit.transform.gameObject.layer == LayerMask.NameToLayer("Zombie"))
                {
                    Transform hitTransform = hit.transform.parent;
                    PUNHealth hitHealth = hit.transform.GetComponent<PUNHealth>();
                    PUNZombie hitZombie = hit.transform.GetComponent<PUNZombie>();

                    while (hitHealth == null)
                    {
                        hitHealth = hitTransform.GetComponent<PUNHealth>();

                        // if the script is still not found
                        if (hitHealth == null)
                        {
                            // move up the hierarchy one more level
                            hitTransform = hitTransform.parent;
                        }
                    }

                    hitTransform = hit.transform.parent;

                    while (hitZombie == null)
                    {
                        hitZombie = hitTransform.GetComponent<PUNZombie>();

                        // if the script is still not found
                        if (hitZombie == null)
                        {
                            // move up the hierarchy one more level
                            hitTransform = hitTransform.parent;
                        }
                    }

                    // Offline, damage is applied directly instead of by RPC, and the score goes to
                    // GameManager instead of the Photon player.
                    hitHealth.TakeDamage(Damage, hit.point, hit.normal, this, 0);
                    GameManager.current.Score += hitZombie.ScoreByHit;
                    if (hitHealth.currentHealth <= 0)
                    {
                        PlayerPrefs.SetInt("ZombiesKilled", PlayerPrefs.GetInt("ZombiesKilled") + 1);
                    }
                }
                else
                {
                    GameObject hitMarkToActivate = null;
                    foreach (var hitM in HitsMark)
                    {
                        if (!hitM.activeInHierarchy)
                        {
                            hitMarkToActivate = hitM;
                        }
                    }
                    if (hitMarkToActivate)
                    {
                        hitMarkToActivate.transform.position = hit.point;
                        // Rotates the mark so its up axis matches the surface normal, so a mark on
                        // a wall lies flat against the wall.
                        hitMarkToActivate.transform.rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
                        hitMarkToActivate.SetActive(true);
                    }
                }
            }

            if (ShootAudioSource && ShootSound)
            {
                ShootAudioSource.PlayOneShot(ShootSound);
            }
            currentAmmoInCartridge--;
        }
    }

    /// <summary>
    /// Runs on every client. Each one rolls its own random force and torque, so the same shell can
    /// fly differently on different screens.
    /// </summary>
    [PunRPC]
    void PUNActivateShell()
    {
        if (ShellRef)
        {
            GameObject shellToActivate = null;
            foreach (var shell in Shells)
            {
                if (!shell.activeInHierarchy)
                {
                    shellToActivate = shell;
                }
            }
            if (shellToActivate)
            {
                shellToActivate.transform.position = ShellRef.position;
                shellToActivate.transform.rotation = ShellRef.rotation;
                shellToActivate.SetActive(true);
                shellToActivate.GetComponent<Rigidbody>().AddRelativeForce(new Vector3(shellSpitForce + Random.Range(0.0f, shellForceRandom), 0, 0), ForceMode.Impulse);
                shellToActivate.GetComponent<Rigidbody>().AddRelativeTorque(new Vector3(shellSpitTorqueX + Random.Range(-shellTorqueRandom, shellTorqueRandom), shellSpitTorqueY + Random.Range(-shellTorqueRandom, shellTorqueRandom), 0), ForceMode.Impulse);
            }
        }
    }

    [PunRPC]
    void PUNActivateHitMark(Vector3 point, Vector3 normal)
    {
        GameObject hitMarkToActivate = null;
        foreach (var hitM in HitsMark)
        {
            if (!hitM.activeInHierarchy)
            {
                hitMarkToActivate = hitM;
            }
        }
        if (hitMarkToActivate)
        {
            hitMarkToActivate.transform.position = point;
            hitMarkToActivate.transform.rotation = Quaternion.FromToRotation(Vector3.up, normal);
            hitMarkToActivate.SetActive(true);
        }
    }

    [PunRPC]
    void PUNShootSound()
    {
        if (ShootAudioSource && ShootSound)
        {
            ShootAudioSource.PlayOneShot(ShootSound);
        }
    }

    [PunRPC]
    void PUNActivateMuzzleFlash()
    {
        GameObject flashToActivate = null;
        foreach (var flash in MuzzleFlashes)
        {
            if (!flash.activeInHierarchy)
            {
                flashToActivate = flash;
            }
        }
        if (flashToActivate)
        {
            flashToActivate.transform.position = ShootBase.position;
            flashToActivate.transform.rotation = ShootBase.rotation;
            flashToActivate.SetActive(true);
        }
    }

    /// <summary>
    /// Networked, only the owner reacts. It tells the others of the death, then counts other
    /// players whose PUNHealth is not dead. If any are alive it enters spectator mode; otherwise it
    /// shows game over with the retry button hidden.
    /// </summary>
    public void OnDie(int playerKillerID)
    {
        if (GameData.Networked)
        {
            if (photonView.isMine)
            {
                GameManager.current.SendRPCSomePlayerHasDeath();

                List<GameObject> playersAlive = new List<GameObject>();
                foreach (var item in GameManager.current.OtherPlayers)
                {
                    if (!item.PlayerInstance.GetComponent<PUNHealth>().isDead)
                    {
                        playersAlive.Add(item.PlayerInstance);
                    }
                }

                if (playersAlive.Count > 0)
                {
                    GameManager.current.ActivateSpecterMode();
                }
                else
                {
                    GameManager.current.SpecterUI.DoFadeOut();
                    GameManager.current.GameOverPanel.DoFadeIn();
                    GameManager.current.GameOver();
                    GameManager.current.GameOverButtonRetry.SetActive(false);
                }
            }
        }
        else
        {
            GameManager.current.GameOver();
        }
    }

    /// <summary>
    /// Only the owner starts the delayed refresh. After one second it updates the player list and
    /// hides every other player whose IsInCar flag is true on this client.
    /// </summary>
    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        base.OnPhotonInstantiate(info);
        if (photonView.isMine)
        {
            StartCoroutine(WaitToLoadData());
        }
    }

    IEnumerator WaitToLoadData()
    {
        yield return new WaitForSeconds(1f);
        GameManager.current.SendRPCUpdateOtherPlayerList();
        foreach (var player in GameManager.current.OtherPlayers)
        {
            Debug.Log("player name " + player.PlayerInstance.name + " player is in car " +  player.PlayerInstance.GetComponent<PUNPlayer>().IsInCar);
            if (player.PlayerInstance.GetComponent<PUNPlayer>().IsInCar)
            {
                player.PlayerInstance.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The reader must take values in the order written: isDead, position, rotation, horizontal,
    /// vertical. Only remote copies read, and a living copy eases toward the received pose while a
    /// dead one jumps to it.
    /// </summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(punHealth.isDead);
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
            stream.SendNext(horizontal);
            stream.SendNext(vertical);
        }
        else if (!photonView.isMine)
        {
            bool isDeath = (bool)stream.ReceiveNext();
            if (!isDeath)
            {
                correctPlayerPos = (Vector3)stream.ReceiveNext();
                correctPlayerRot = (Quaternion)stream.ReceiveNext();
                // Time.deltaTime × 10 is the share of the gap closed per received update. With a
                // 0.02 s delta that is 0.2, so each packet closes one fifth of the distance.
                transform.position = Vector3.Lerp(transform.position, correctPlayerPos, Time.deltaTime * 10);
                transform.rotation = Quaternion.Lerp(transform.rotation, correctPlayerRot, Time.deltaTime * 10);
                horizontal = (float)stream.ReceiveNext();
                vertical = (float)stream.ReceiveNext();
            }
            else
            {
                correctPlayerPos = (Vector3)stream.ReceiveNext();
                correctPlayerRot = (Quaternion)stream.ReceiveNext();

                transform.position = correctPlayerPos;
                transform.rotation = correctPlayerRot;
                horizontal = (float)stream.ReceiveNext();
                vertical = (float)stream.ReceiveNext();
            }
        }
    }
}
