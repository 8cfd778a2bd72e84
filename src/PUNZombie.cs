/*
 * Drives an enemy that chases the nearest living player, then either fights in melee or turns,
 * shoots and throws grenades, both offline and over Photon. A state machine with Pursue,
 * LookingAt, Attack and Idle states works alongside a SetDestination component that moves the
 * NavMeshAgent. Pursue switches to LookingAt for shooters or to Attack for melee once
 * SetDestination reports ArrivedEvent, and Attack returns to Pursue when the target is beyond
 * DistanceToAttack on the ground plane. Online, the owner picks targets and only an owner that is
 * also the master client makes attack decisions, while animation, sound, flash and grenade effects
 * reach every client through RPCs. On death the enemy is parked in Idle and deactivated after
 * DesactiveDelay, and OnEnable resets it for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DordeVo;
using UnityEngine.UI;
using System;

public class PUNZombie : Photon.PunBehaviour
{
    #region Inspector
    public AudioClip ReloadSound;
    public AudioClip ShootSound;
    public AudioSource ShootAudioSource;
    public AudioSource ReloadAudioSource;

    /// <summary>
    /// Rounds left before a reload. Shoot decrements it, reaching 0 starts a single reload in
    /// Update, and WeaponReloaded and OnEnable refill it to AmmoInCartridge.
    /// </summary>
    [HideInInspector]
    public int currentAmmoInCartridge;
    /// <summary>
    /// Pickup objects that already exist in the scene. A drop moves a random one 2 units above this
    /// enemy and activates it rather than creating a new one.
    /// </summary>
    public GameObject[] Pickups;
    public Transform InventoryTransform;
    public Transform GrenadeBase;
    /// <summary>
    /// Pool of flash objects. A shot reuses an inactive one, and when every one is active no flash
    /// is shown.
    /// </summary>
    public GameObject[] MuzzleFlashes;
    /// <summary>
    /// Awake searches all children, inactive ones included, for a Transform with exactly this name
    /// and takes its Slider. Update assumes one was found.
    /// </summary>
    public string HealthBarName = "health bar";
    public enum States
    {
        Pursue,
        LookingAt,
        Attack,
        Idle
    }
    public StateMachine<States> fsm;
    public int AmmoInCartridge = 10;
    public float DesactiveDelay = 5f;
    /// <summary>
    /// The odds are one in this value: OnDie drops a pickup when Random.Range(0, 200) returns 0, so
    /// 1 in 200 by default, and only offline.
    /// </summary>
    public int ProbabilityToThrowPickup = 200;
    /// <summary>
    /// Selects the ranged branch (turn, shoot, throw grenades) over the melee branch in Pursue and
    /// Attack.
    /// </summary>
    public bool CanShoot = false;
    /// <summary>
    /// Set up in Start and handed the Grenades list; every throw takes Grenades[0].
    /// </summary>
    public List<Grenade> StartGrenades = new List<Grenade>();
    public List<Grenade> Grenades = new List<Grenade>();
    public float RotationSpeed = 10f;

    public bool CanThrowGrenade = false;
    public float ThrowGrenadeForce = 250f;
    /// <summary>
    /// Rolled on every Attack_Update frame, so with 200 at 60 frames per second a throw is expected
    /// about every 3.3 seconds while grenades remain.
    /// </summary>
    public int ProbabilityToThrowGrenade = 200;
    public Transform ShootBase;
    public float Damage;
    public int ScoreByHit = 10;
    /// <summary>
    /// Seconds between shots or melee swings; attackTimer adds deltaTime until it reaches this
    /// value.
    /// </summary>
    public float AttackInterval = 2f;
    /// <summary>
    /// Measured on the XZ plane only, so height differences do not keep the enemy chasing.
    /// </summary>
    public float DistanceToAttack = 2f;
    /// <summary>
    /// AttackMt fires one of the triggers Attack1 to AttackN, with N being this value.
    /// </summary>
    public int AttackAnimations = 2;
    #endregion

    private SetDestination setDestination;
    private Animator animator;
    private GameObject playerTarget;
    private float attackTimer;
    /// <summary>
    /// While true, Pursue_Enter, Pursue_Update, Attack_Enter's melee branch and Attack_Update skip
    /// their work. Update clears it after one second where photonView.isMine is false.
    /// </summary>
    private bool updatePosition = false;
    private float updatePositionTimer = 0;
    private NavMeshAgent agent;
    /// <summary>
    /// LookAt slerps lastRotation toward desiredRotation each frame. desiredRotation keeps its last
    /// value when the target sits exactly at this position.
    /// </summary>
    private Quaternion lastRotation;
    private Quaternion desiredRotation;
    private Vector3 networkedDestination;
    private bool hasReloaded = false;
    /// <summary>
    /// False from the start of a throw until FinishThrowingGrenade runs. Meanwhile Attack_Update
    /// neither shoots nor throws, and it does not switch back to Pursue.
    /// </summary>
    private bool hasFinishOfThrowingGrenade = true;
    private Slider healthBar;
    private PUNHealth punHealth;
    /// <summary>
    /// Half the capsule collider's world height, set in Start and used as the ray length base in
    /// IsGrounded.
    /// </summary>
    private float distToGround;
    private Rigidbody rigidBody;
    /// <summary>
    /// Set by CarImpact. Update then waits for the body to land before freezing it.
    /// </summary>
    private bool impactedByCar = false;
    private PUNPlayer playerTargetScript;
    /// <summary>
    /// Stops Update from starting SetActiveToFalse again while isDead stays true. The coroutine
    /// clears it when it deactivates the object.
    /// </summary>
    private bool deathCoroutine = false;

    void Awake()
    {
        // Bound to this component. The Pursue_, LookingAt_ and Attack_ methods below are named
        // after the States values and are not called directly in this file.
        fsm = StateMachine<States>.Initialize(this);
        setDestination = GetComponent<SetDestination>();
        animator = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();
        punHealth = GetComponent<PUNHealth>();
        rigidBody = GetComponent<Rigidbody>();

        // Inactive children are included because the health bar is hidden while health is full. If
        // several children match, the last one found wins.
        Component[] childs = transform.GetComponentsInChildren(typeof(Transform), true);
        foreach (Component child in childs)
        {
            Transform t = (Transform)child;
            if (t.name == HealthBarName)
            {
                healthBar = t.GetComponent<Slider>();
            }
        }
    }

    void Start()
    {
        distToGround = GetComponent<CapsuleCollider>().bounds.extents.y;

        // Online only the owner enters Pursue here; other clients leave the state machine
        // untouched.
        if (GameData.Networked)
        {
            if (photonView.isMine)
            {
                fsm.ChangeState(States.Pursue);
            }
        }
        else
        {
            fsm.ChangeState(States.Pursue);
        }

        // Removed again in SetActiveToFalse after death; OnEnable lists a reused enemy again (game
        // over and replay deactivate enemies that stay listed).
        GameManager.current.Enemies.Add(this);

        // Each starting grenade gets the Grenades list, inventory and grenade base transforms,
        // throw force and this enemy, and is then marked picked up, so the enemy begins armed.
        for (int i = 0; i < StartGrenades.Count; i++)
        {
            StartGrenades[i].Initialize(Grenades, InventoryTransform, GrenadeBase, ThrowGrenadeForce, gameObject);
            StartGrenades[i].Pickuped();
        }

    }
    public override void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        base.OnPhotonInstantiate(info);
    }


    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        base.OnPhotonPlayerConnected(newPlayer);
        // A joining client gets the current Run flag so its animator matches. Run is the only
        // parameter synced this way.
        photonView.RPC("SyncAnimatorValues", PhotonTargets.Others, animator.GetBool("Run"));
    }

    [PunRPC]
    void SyncAnimatorValues(bool runValue)
    {
        animator.SetBool("Run", runValue);
    }

    /// <summary>
    /// Refills the cartridge and clears hasReloaded, so the next empty cartridge starts another
    /// reload.
    /// </summary>
    public void WeaponReloaded()
    {
        currentAmmoInCartridge = AmmoInCartridge;
        hasReloaded = false;
    }

    /// <summary>
    /// Sent to all clients by the owner when the cartridge empties. The sound is skipped while the
    /// reload source is still playing.
    /// </summary>
    [PunRPC]
    void PUNReload()
    {
        if (ReloadAudioSource && ReloadSound && !ReloadAudioSource.isPlaying)
            ReloadAudioSource.PlayOneShot(ReloadSound);
        animator.SetTrigger("Reload");
    }

    void Update()
    {
        // Death is detected by polling health each frame. This block halts the enemy and its
        // navigation and schedules the deactivation once.
        if (punHealth.isDead && !deathCoroutine)
        {

            fsm.ChangeState(States.Idle, StateTransition.Overwrite);
            setDestination.fsm.ChangeState(SetDestination.States.ArrivedEvent, StateTransition.Overwrite);
            agent.Stop();
            deathCoroutine = true;
            StartCoroutine(SetActiveToFalse());
        }

        // After a car hit the body is left to physics. Once the downward ray finds ground it is
        // stopped and made kinematic again.
        if (impactedByCar && IsGrounded())
        {
            rigidBody.velocity = Vector3.zero;
            rigidBody.isKinematic = true;
            impactedByCar = false;
        }

        // These three checks run in order each frame. The net effect is that the bar shows only
        // while the enemy is alive and its health differs from the starting value.
        if (!healthBar.gameObject.activeInHierarchy && punHealth.currentHealth != punHealth.startCurrentHealth)
        {
            healthBar.gameObject.SetActive(true);
        }
        if (healthBar.gameObject.activeInHierarchy && punHealth.currentHealth == punHealth.startCurrentHealth)
        {
            healthBar.gameObject.SetActive(false);
        }
        if (healthBar.gameObject.activeInHierarchy && punHealth.isDead)
        {
            healthBar.gameObject.SetActive(false);
        }


        // Assumes health on a 0 to 100 scale, so 75 health sets the slider to 0.75. Online only
        // the owner writes the value.
        if (GameData.Networked)
        {
            if (photonView.isMine)
            {
                healthBar.value = punHealth.currentHealth / 100f;
            }
        }
        else
        {
            healthBar.value = punHealth.currentHealth / 100f;
        }


        // Run playback speed follows agent speed clamped to 1 to 1.4. For example, speed 3 plays
        // at 1.4x and speed 0.8 plays at 1x.
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Run"))
        {
            animator.speed = Mathf.Clamp(agent.speed, 1f, 1.4f);
        }
        else
        {
            animator.speed = 1f;
        }

        if (GameData.Networked)
        {
            // hasReloaded makes an empty cartridge start one reload, sent by the owner, which
            // shoots; WeaponReloaded refills the ammo and clears the flag.
            if (photonView.isMine && currentAmmoInCartridge == 0 && !hasReloaded)
            {
                photonView.RPC("PUNReload", PhotonTargets.All);
                hasReloaded = true;
            }
        }
        else if (currentAmmoInCartridge == 0 && !hasReloaded)
        {
            if (ReloadAudioSource && ReloadSound && !ReloadAudioSource.isPlaying)
                ReloadAudioSource.PlayOneShot(ReloadSound);
            animator.SetTrigger("Reload");
            hasReloaded = true;
        }

        // The countdown runs only where photonView.isMine is false. At one second both the flag
        // and the timer reset.
        if (updatePosition)
        {
            if (!photonView.isMine)
            {
                updatePositionTimer += Time.deltaTime;
                if (updatePositionTimer >= 1)
                {
                    updatePositionTimer = 0;
                    updatePosition = false;
                }
            }
        }

        if (GameData.Networked)
        {
            // Online, the owner retargets as soon as the target is lost.
            if (photonView.isMine && playerTarget == null)
            {
                // Unlike the offline branch, this also forces Pursue even when no living player is
                // found.
                playerTarget = GetPlayerTarget();
                if (playerTarget && fsm.State == States.Pursue)
                {
                    setDestination.fsm.ChangeState(SetDestination.States.goDestination, StateTransition.Overwrite);
                }
                if (playerTarget) playerTargetScript = playerTarget.GetComponent<PUNPlayer>();
                setDestination.target = playerTarget;
                fsm.ChangeState(States.Pursue, StateTransition.Overwrite);
            }

        }
        else
        {
            // Offline, a lost target is replaced but the current state is kept.
            if (playerTarget == null)
            {
                playerTarget = GetPlayerTarget();

                if (playerTarget && fsm.State == States.Pursue)
                {
                    setDestination.fsm.ChangeState(SetDestination.States.goDestination, StateTransition.Overwrite);
                }
                if (playerTarget)
                {
                    playerTargetScript = playerTarget.GetComponent<PUNPlayer>();
                }
                setDestination.target = playerTarget;
            }
        }

        // A dead target is dropped here, so the retarget block above picks the nearest living
        // player on the next frame.
        if (playerTarget && playerTarget.GetComponent<PUNHealth>().isDead)
        {
            playerTarget = null;
        }
    }


    /// <summary>
    /// Collects spawned, living players from GameManager and returns the nearest, or null when none
    /// qualify.
    /// </summary>
    GameObject GetPlayerTarget()
    {

        List<GameObject> players = new List<GameObject>();
        foreach (ConnectedPlayers player in GameManager.current.Players)
        {
            if (player.PlayerInstance != null)
            {
                if (!player.PlayerInstance.GetComponent<PUNHealth>().isDead)
                {
                    players.Add(player.PlayerInstance);
                }
            }
        }

        return GetClosestGO(players);
    }

    /// <summary>
    /// Rebind returns the animator to its defaults before pursuit. The closest target is then
    /// handed to SetDestination, unless updatePosition is set.
    /// </summary>
    void Pursue_Enter()
    {

        if (!updatePosition)
        {
            animator.Rebind();
            playerTarget = GetPlayerTarget();
            if (playerTarget)
            {
                playerTargetScript = playerTarget.GetComponent<PUNPlayer>();
                setDestination.target = playerTarget;
                setDestination.fsm.ChangeState(SetDestination.States.goDestination, StateTransition.Overwrite);
            }
        }
    }

    public void CarImpact(GameObject _car)
    {
        impactedByCar = true;
    }

    /// <summary>
    /// Online, Run = true is sent by RPC to all clients on every frame this runs, not just once.
    /// </summary>
    void Pursue_Update()
    {

        if (!GameData.Networked)
        {
            animator.SetBool("Run", true);
        }
        else
        {
            photonView.RPC("SetAnimatorBool", PhotonTargets.All, "Run", true);
        }


        if (CanShoot)
        {
            // SetDestination reports arrival. Shooters first turn to face the target, while melee
            // enemies attack at once.
            if (!updatePosition && playerTarget && setDestination.fsm.State == SetDestination.States.ArrivedEvent)
            {
                fsm.ChangeState(States.LookingAt, StateTransition.Overwrite);
            }
        }
        else
        {
            if (!updatePosition && playerTarget && setDestination.fsm.State == SetDestination.States.ArrivedEvent)
            {
                fsm.ChangeState(States.Attack, StateTransition.Overwrite);
            }
        }
    }

    void LookingAt_Update()
    {
        LookAt(true);
    }

    /// <summary>
    /// Generic RPC target. Pursue_Update, LookAt and Attack_Enter use it to set Run on every
    /// client.
    /// </summary>
    [PunRPC]
    void SetAnimatorBool(string animParameter, bool value)
    {
        animator.SetBool(animParameter, value);
    }

    /// <summary>
    /// Stops the run animation, turns gradually toward the target and enters Attack once facing it
    /// within 0.2 degrees.
    /// </summary>
    void LookAt(bool changeStateIfCondition)
    {
        if (!GameData.Networked)
        {
            animator.SetBool("Run", false);
        }
        else
        {
            photonView.RPC("SetAnimatorBool", PhotonTargets.All, "Run", false);
        }


        if (playerTarget)
        {
            Vector3 targetDir = playerTarget.transform.position - transform.position;
            if (targetDir != Vector3.zero)
            {
                if (targetDir.sqrMagnitude > 0f)
                {
                    desiredRotation = Quaternion.LookRotation(targetDir, Vector3.up);
                }
            }
            // t = RotationSpeed * deltaTime. At 10 and 60 fps, t is about 0.17, closing roughly a
            // sixth of the remaining angle each frame.
            lastRotation = Quaternion.Slerp(lastRotation, desiredRotation, RotationSpeed * Time.deltaTime);
            transform.rotation = lastRotation;

            Vector3 targetDirection = playerTarget.transform.position - transform.position;
            float angleToTarget = Mathf.Abs(Vector3.Angle(targetDirection, transform.forward));
            if (Mathf.Abs(angleToTarget) <= 0.2f)
            {
                fsm.ChangeState(States.Attack);
            }
        }
    }

    /// <summary>
    /// Runs once on entering Attack. It turns Run off, returns to Pursue when the target is beyond
    /// DistanceToAttack, and makes an opening shot or swing without waiting for AttackInterval.
    /// </summary>
    void Attack_Enter()
    {


        if (playerTarget)
        {


            if (CanShoot)
            {
                if (!GameData.Networked)
                {
                    animator.SetBool("Run", false);
                }
                else
                {
                    photonView.RPC("SetAnimatorBool", PhotonTargets.All, "Run", false);
                }

                // Horizontal distance only: (0,0,0) and (1,5,1) are about 1.41 apart, which is
                // within the default 2.
                if (Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(playerTarget.transform.position.x, playerTarget.transform.position.z)) > DistanceToAttack)
                {
                    fsm.ChangeState(States.Pursue, StateTransition.Overwrite);
                }
                if (currentAmmoInCartridge > 0)
                {
                    Shoot();
                }
            }
            else
            {
                if (!updatePosition && playerTarget)
                {
                    if (!GameData.Networked)
                    {
                        animator.SetBool("Run", false);
                    }
                    else
                    {
                        photonView.RPC("SetAnimatorBool", PhotonTargets.All, "Run", false);
                    }

                    if (Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(playerTarget.transform.position.x, playerTarget.transform.position.z)) > DistanceToAttack)
                    {
                        fsm.ChangeState(States.Pursue, StateTransition.Overwrite);
                    }

                    if (GameData.Networked)
                    {
                        photonView.RPC("AttackMt", PhotonTargets.All);
                    }
                    else
                    {
                        AttackMt();
                    }

                }
            }
        }
    }

    /// <summary>
    /// Fires one hitscan ray up to 100 units from ShootBase against the Player layer only. Online,
    /// effects go by RPC and damage through SendTakeDamageRPC; offline, both are applied directly.
    /// A round is spent even on a miss.
    /// </summary>
    void Shoot()
    {

        if (GameData.Networked)
        {
            photonView.RPC("PUNShootSound", PhotonTargets.All);
            photonView.RPC("PUNActivateMuzzleFlash", PhotonTargets.All);
            RaycastHit hit;
            // 1 << layer index turns the layer into the bit mask Raycast expects. Inactive hit
            // objects take no damage.
            if (Physics.Raycast(ShootBase.position, ShootBase.forward, out hit, 100f, 1 << LayerMask.NameToLayer("Player"))
            && hit.transform.gameObject.activeInHierarchy)
            {
                PUNHealth hitHealth = hit.transform.GetComponent<PUNHealth>();
                hitHealth.SendTakeDamageRPC(Damage, hit.point, hit.normal, true, 0);
            }
            currentAmmoInCartridge--;
        }
        else
        {
            GameObject muzzleFlash = null;
            // Takes the last inactive flash in array order.
            foreach (var flash in MuzzleFlashes)
            {
                if (!flash.activeInHierarchy)
                {
                    muzzleFlash = flash;
                }
            }

            if (muzzleFlash)
            {
                muzzleFlash.transform.position = ShootBase.position;
                muzzleFlash.transform.rotation = ShootBase.rotation;
                muzzleFlash.SetActive(true);
            }

            RaycastHit hit;
            if (Physics.Raycast(ShootBase.position, ShootBase.forward, out hit, 100f, 1 << LayerMask.NameToLayer("Player"))
            && hit.transform.gameObject.activeInHierarchy)
            {
                PUNHealth hitHealth = hit.transform.GetComponent<PUNHealth>();
                hitHealth.TakeDamage(Damage, hit.point, hit.normal, true, 0);
            }
            currentAmmoInCartridge--;
            if (ShootAudioSource && ShootSound)
                ShootAudioSource.PlayOneShot(ShootSound);
        }
    }

    [PunRPC]
    void PUNShootSound()
    {
        if (ShootAudioSource && ShootSound)
            ShootAudioSource.PlayOneShot(ShootSound);
    }

    /// <summary>
    /// Same flash selection as the offline branch of Shoot, run on every client.
    /// </summary>
    [PunRPC]
    void PUNActivateMuzzleFlash()
    {

        GameObject muzzleFlash = null;
        foreach (var flash in MuzzleFlashes)
        {
            if (!flash.activeInHierarchy)
            {
                muzzleFlash = flash;
            }
        }

        if (muzzleFlash)
        {
            muzzleFlash.transform.position = ShootBase.position;
            muzzleFlash.transform.rotation = ShootBase.rotation;
            muzzleFlash.SetActive(true);
        }
    }

    /// <summary>
    /// Online, the logic runs only on a client that owns this enemy and is the master client;
    /// others just receive the RPCs. Offline the same logic runs locally.
    /// </summary>
    void Attack_Update()
    {
        if (!updatePosition && playerTarget)
        {
            if (hasFinishOfThrowingGrenade)
            {
                // While a throw is in progress, the enemy stays in Attack even if the target moves
                // away.
                if (Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(playerTarget.transform.position.x, playerTarget.transform.position.z)) > DistanceToAttack)
                {
                    fsm.ChangeState(States.Pursue, StateTransition.Overwrite);
                }
            }

            if (GameData.Networked)
            {
                if (photonView.isMine)
                {
                    if (PhotonNetwork.isMasterClient)
                    {
                        if (CanShoot)
                        {
                            LookAt(false);
                            attackTimer += Time.deltaTime;

                            bool randomProbabilityToThrowGrenade = UnityEngine.Random.Range(0, ProbabilityToThrowGrenade) == 0 ? true : false;
                            if (randomProbabilityToThrowGrenade && Grenades.Count > 0 && hasFinishOfThrowingGrenade)
                            {
                                hasFinishOfThrowingGrenade = false;

                                // For each GameManager player whose ID is in
                                // PhotonNetwork.playerList, one scene-owned Grenade is
                                // instantiated with this enemy's view ID as data. Two matched
                                // players give two grenades.
                                foreach (var player in GameManager.current.Players)
                                {
                                    for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
                                    {
                                        if (PhotonNetwork.playerList[i].ID == player.ID)
                                        {
                                            List<string> grenadeViewId = new List<string>();
                                            grenadeViewId.Add(GetComponent<PhotonView>().viewID.ToString());
                                            PhotonNetwork.InstantiateSceneObject("Grenade", Vector3.zero, Quaternion.identity, 0, grenadeViewId.ToArray());
                                            break;
                                        }
                                    }
                                }
                                // Every client then starts throwing its own Grenades[0] and plays
                                // the Grenade trigger.
                                photonView.RPC("PUNThrowGrenade", PhotonTargets.All);
                            }
                            // A shot needs the interval, a finished throw and ammo. attackTimer
                            // keeps growing while the cartridge is empty, so the first shot after
                            // a reload fires at once.
                            if (attackTimer >= AttackInterval && hasFinishOfThrowingGrenade && currentAmmoInCartridge > 0)
                            {
                                attackTimer = 0;
                                Shoot();
                            }

                        }
                        else
                        {
                            attackTimer += Time.deltaTime;
                            if (attackTimer >= AttackInterval)
                            {
                                attackTimer = 0;
                                photonView.RPC("AttackMt", PhotonTargets.All);
                            }
                        }
                    }
                }
            }
            else
            {
                if (CanShoot)
                {
                    LookAt(false);
                    attackTimer += Time.deltaTime;

                    bool randomProbabilityToThrowGrenade = UnityEngine.Random.Range(0, ProbabilityToThrowGrenade) == 0 ? true : false;
                    if (randomProbabilityToThrowGrenade && Grenades.Count > 0 && hasFinishOfThrowingGrenade)
                    {
                        hasFinishOfThrowingGrenade = false;

                        // Offline, a local prefab is loaded from Resources, set up like the
                        // starting grenades and thrown through Grenades[0].
                        GameObject grenade = Instantiate(Resources.Load("Grenadeoffline") as GameObject);
                        Grenade grenadeScript = grenade.GetComponent<Grenade>();
                        grenadeScript.IsOfPlayer = false;
                        grenadeScript.Initialize(Grenades, InventoryTransform, GrenadeBase, ThrowGrenadeForce, gameObject);
                        grenadeScript.Pickuped();
                        Grenades[0].StartThrowing();
                        animator.SetTrigger("Grenade");

                    }
                    if (attackTimer >= AttackInterval && hasFinishOfThrowingGrenade && currentAmmoInCartridge > 0)
                    {
                        attackTimer = 0;
                        Shoot();
                    }
                }
                else
                {
                    attackTimer += Time.deltaTime;
                    if (attackTimer >= AttackInterval)
                    {
                        attackTimer = 0;
                        AttackMt();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Expects Grenades to be non-empty on every client receiving it.
    /// </summary>
    [PunRPC]
    void PUNThrowGrenade()
    {
        Grenades[0].StartThrowing();
        animator.SetTrigger("Grenade");
    }

    /// <summary>
    /// Ends the throw lock that Attack_Update sets when a throw starts.
    /// </summary>
    public void FinishThrowingGrenade()
    {
        hasFinishOfThrowingGrenade = true;
    }

    /// <summary>
    /// Runs the release of Grenades[0] as a coroutine on this component.
    /// </summary>
    public void GrenadeThrowed()
    {
        StartCoroutine(Grenades[0].Throw());
    }

    /// <summary>
    /// Melee damage to the current target. The hit point is 1.6 units above its transform, so a
    /// target at y = 0 is hit at y = 1.6, with a zero normal. Nothing happens if the target is gone
    /// or inactive.
    /// </summary>
    public void SendDamageToPlayer()
    {
        if (GameData.Networked)
        {
            if (playerTarget && playerTarget.gameObject.activeInHierarchy)
            {
                playerTarget.GetComponent<PUNHealth>().SendTakeDamageRPC(Damage, new Vector3(playerTarget.transform.position.x, playerTarget.transform.position.y + 1.6f, playerTarget.transform.position.z), Vector3.zero, false, 0);
            }
        }
        else
        {
            if (playerTarget && playerTarget.gameObject.activeInHierarchy)
            {
                playerTarget.GetComponent<PUNHealth>().TakeDamage(Damage, new Vector3(playerTarget.transform.position.x, playerTarget.transform.position.y + 1.6f, playerTarget.transform.position.z), Vector3.zero, false, 0);
            }
        }
    }

    /// <summary>
    /// Online, the kill goes to the player whose ID is playerKillerID (none when no player killed it).
    /// </summary>
    public void OnDie(int playerKillerID)
    {
        // Halts this enemy and its navigation first. The nested loops then credit the killer only
        // if that ID is both connected and has a spawned instance.
        fsm.ChangeState(States.Idle, StateTransition.Overwrite);
        setDestination.fsm.ChangeState(SetDestination.States.ArrivedEvent, StateTransition.Overwrite);
        agent.Stop();

        if (GameData.Networked)
        {

            PUNPlayer player = null;
            foreach (var playerConnected in PhotonNetwork.playerList)
            {
                foreach (var conectplayer in GameManager.current.Players)
                {
                    if (conectplayer.ID == playerConnected.ID && conectplayer.ID == playerKillerID && conectplayer.PlayerInstance != null)
                    {
                        player = conectplayer.PlayerInstance.GetComponent<PUNPlayer>();
                    }
                }
            }
            if (player)
            {
                player.EnemiesKilled++;
            }
        }
        else
        {
            // Offline only: 1 in ProbabilityToThrowPickup deaths reuses a random pickup, placed 2
            // units above this enemy.
            bool randomProbabilityToThrow = UnityEngine.Random.Range(0, ProbabilityToThrowPickup) == 0 ? true : false;
            if (randomProbabilityToThrow)
            {
                if (Pickups.Length > 0)
                {
                    int randomIndex = UnityEngine.Random.Range(0, Pickups.Length);
                    GameObject pickup = Pickups[randomIndex];
                    pickup.transform.position = new Vector3(transform.position.x, transform.position.y + 2f, transform.position.z);
                    pickup.SetActive(true);
                }
            }
        }

        // These counters rise on every death, online or offline, whoever the killer was.
        PlayerData.EnemiesKilled++;
        PlayerData.EnemiesKilledInActualRound++;
        StartCoroutine(SetActiveToFalse());
    }


    /// <summary>
    /// Same placement as the offline drop, with the index chosen by the sender.
    /// </summary>
    [PunRPC]
    void PUNDropPickup(int randomIndex)
    {
        GameObject pickup = Pickups[randomIndex];
        pickup.transform.position = new Vector3(transform.position.x, transform.position.y + 2f, transform.position.z);
        pickup.SetActive(true);
    }

    /// <summary>
    /// Casts down from the transform position for half the capsule height plus 0.1. A 2-unit
    /// capsule gives a 1.1-unit ray.
    /// </summary>
    bool IsGrounded()
    {
        return Physics.Raycast(transform.position, -Vector3.up, distToGround + 0.1f);
    }

    /// <summary>
    /// Also runs on first enable, after Awake and before Start. While startCurrentHealth is 0 the
    /// reset block is skipped.
    /// </summary>
    void OnEnable()
    {
        if (!animator.enabled)
            animator.enabled = true;
        // Each spawn or reuse rolls a new speed between the GameData bounds.
        setDestination.AgentSpeed = UnityEngine.Random.Range(GameData.MinZombiesSpeed, GameData.MaxZombiesSpeed);
        GetComponent<Rigidbody>().isKinematic = true;
        if (GetComponent<PUNHealth>().startCurrentHealth != 0)
        {
            GetComponent<PUNHealth>().ResetAll();
            if (!GameManager.current.Enemies.Contains(this)) GameManager.current.Enemies.Add(this);
            attackTimer = 0f;
            hasFinishOfThrowingGrenade = true;
            currentAmmoInCartridge = AmmoInCartridge;
            fsm.ChangeState(States.Pursue, StateTransition.Overwrite);
        }
    }

    /// <summary>
    /// After DesactiveDelay seconds, removes this enemy from the active list, lowers the spawner's
    /// live count and deactivates it. A later SetActive(true) runs OnEnable's reset.
    /// </summary>
    IEnumerator SetActiveToFalse()
    {
        yield return new WaitForSeconds(DesactiveDelay);
        GameManager.current.Enemies.Remove(this);
        PUNEnemySpawner.current.currentEnemies--;
        deathCoroutine = false;
        gameObject.SetActive(false);
    }

    public void OnRespawn()
    {
        fsm.ChangeState(States.Pursue, StateTransition.Overwrite);
    }

    [PunRPC]
    void AttackMt()
    {
        // The maximum of Random.Range with ints is exclusive, so AttackAnimations 2 picks Attack1
        // or Attack2.
        int animation = UnityEngine.Random.Range(1, AttackAnimations + 1);
        animator.Rebind();
        animator.SetTrigger("Attack" + animation);
    }

    /// <summary>
    /// Linear scan for the smallest straight-line distance. Ties keep the earlier object, and an
    /// empty list returns null.
    /// </summary>
    private GameObject GetClosestGO(List<GameObject> gameObjects)
    {
        GameObject foundObject = null;
        float distance = Mathf.Infinity;
        Vector3 position = transform.position;

        foreach (GameObject gameObject in gameObjects)
        {
            float curDistance = Vector3.Distance(gameObject.transform.position, position);
            if (curDistance < distance)
            {
                foundObject = gameObject;
                distance = curDistance;
            }
        }
        return foundObject;
    }
}
