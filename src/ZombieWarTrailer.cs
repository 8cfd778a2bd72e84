/*
 * Drives one actor in a scripted scene, with the Take and Actor fields choosing which branch of
 * Awake, Start and Update runs. In Take1 the survivor and the zombie steer toward their target
 * through SetDestination until within its arrivedDistance. They then turn to face the target and
 * attack every AttackInterval seconds, while the sniper only turns and shoots. Shooting runs as a
 * coroutine that places a free muzzle flash, fires the Shoot trigger and then raycasts for damage.
 * Whenever the target is missing or dead, the closest live entry of Targets becomes the new
 * target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DordeVo;

public class ZombieWarTrailer : MonoBehaviour
{

    public enum Takes
    {
        Take1,
        Take2,
        Take3
    }

    public enum Actors
    {
        Sniper,
        SurvivorBeenAttacked,
        DeadAgent,
        ZombieEating,
        Zombie,
        RocketLauncher
    }

    public enum States
    {
        Pursue,
        LookingAt,
        Attack,
        Idle
    }
    /// <summary>
    /// Set per object; a combination with no branch, such as Take3 or RocketLauncher, does nothing
    /// in Update.
    /// </summary>
    public Takes Take;
    public Actors Actor;

    #region SURVIVORBEENATTACKED VARIABLES
    public LayerMask TargetMask;
    public string HealthBarName = "health bar";
    public Transform ShootBase;
    public GameObject[] MuzzleFlashes;
    public float Damage = 10f;
    public GameObject[] Targets;
    public float AttackInterval = 0.15f;
    public AudioSource ShootAudioSource;
    public AudioClip ShootSound;
    /// <summary>
    /// Found by name in Awake and left null if absent. The SurvivorBeenAttacked branches write to
    /// it every frame, so that actor needs the object to exist.
    /// </summary>
    Slider healthBar3D;
    PUNHealth punHealth;
    /// <summary>
    /// Grows while a live target is held and drops to 0 at each attack; it is not cleared when the
    /// target changes.
    /// </summary>
    float attackTimer;
    Animator animator;
    #endregion

    #region ZOMBIE VARIABLES
    public GameObject target;
    public float RotationSpeed = 10f;
    SetDestination setDestination;
    /// <summary>
    /// Keeps the last valid look rotation, so a zero direction keeps turning toward the previous
    /// aim.
    /// </summary>
    Quaternion desiredRotation;
    Quaternion lastRotation;
    NavMeshAgent agent;
    #endregion

    #region ZOMBIEWALKING

    Vector3 targetPosition;
    Wander wander;
    float startStoppingDistance;
    #endregion

    public float WalkSpeed = 6f;
    // Use this for initialization
    void Awake()
    {
        // Components are read before any branch runs. animator is used unguarded here and in every
        // behavior, so it must exist.
        animator = GetComponent<Animator>();
        animator.SetBool("Run", false);
        GameObject healthBarObj = GameObject.Find(HealthBarName);

        if(healthBarObj)
        {
            healthBar3D = healthBarObj.GetComponent<Slider>();
        }
        punHealth = GetComponent<PUNHealth>();
        setDestination = GetComponent<SetDestination>();
        wander = GetComponent<Wander>();
        agent = GetComponent<NavMeshAgent>();
        if (agent)
        {
            startStoppingDistance = agent.stoppingDistance;
        }

        // Sets the Take1 starting poses: DeadAgent fires Dead once and ZombieEating sets Eat.
        if (Take == Takes.Take1)
        {
            if (Actor == Actors.SurvivorBeenAttacked)
            {

            }
            if (Actor == Actors.DeadAgent)
            {
                animator.SetTrigger("Dead");
            }
            if (Actor == Actors.ZombieEating)
            {
                animator.SetBool("Eat", true);
            }
            if(Actor == Actors.Zombie)
            {
                punHealth = GetComponent<PUNHealth>();
                setDestination = GetComponent<SetDestination>();
            }
        }

    }

    void Start()
    {
        if (Take == Takes.Take1)
        {
            if (Actor == Actors.SurvivorBeenAttacked)
            {

            }
            if (Actor == Actors.Sniper)
            {
                // Sets the WeaponType float before the first Update.
                animator.SetFloat("WeaponType", 1f);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Take == Takes.Take1)
        {
            #region SURVIVORBEENATTACKED BEHAVIOR
            if (Actor == Actors.SurvivorBeenAttacked)
            {
                healthBar3D.value = punHealth.currentHealth / punHealth.startCurrentHealth;
                // A null or destroyed target fails this test and sends the actor to the
                // reselection branch.
                if (target && !target.GetComponent<PUNHealth>().isDead)
                {
                    attackTimer += Time.deltaTime;
                    // Assigned only on change, so setDestination keeps the same target across
                    // frames.
                    if(setDestination.target!=target)
                    {
                        setDestination.target = target;
                    }
                    // Measures horizontal distance only. At (0,0,0), a target at (3,5,4) counts as
                    // 5 away whatever its height, and that value is compared with arrivedDistance.
                    if (Vector3.Distance(new Vector3(transform.position.x, 0, transform.position.z), new Vector3(target.transform.position.x, 0, target.transform.position.z))> setDestination.arrivedDistance)
                    {
                        setDestination.fsm.ChangeState(SetDestination.States.goDestination);
                        animator.SetBool("Run", true);
                    }
                    else
                    {
                        // On arrival, travel stops, and an attack happens only once LookAt reports
                        // the aim within 0.2 degrees and the interval has elapsed.
                        setDestination.fsm.ChangeState(SetDestination.States.ArrivedEvent);
                        if (LookAt(true))
                        {
                            if (attackTimer >= AttackInterval)
                            {
                                attackTimer = 0f;
                                // The survivor fires with no delay after the Shoot trigger, while
                                // the sniper waits 0.2 seconds.
                                StartCoroutine(Shoot(0));
                            }
                        }
                    }
                }
                else
                {
                    // Collects the Targets entries whose PUNHealth is not dead, so every entry
                    // needs a PUNHealth. An empty list yields null, so the search repeats each
                    // frame.
                    List<GameObject> enemies = new List<GameObject>();
                    for (var i = 0; i < Targets.Length; i++)
                    {
                        if (!Targets[i].GetComponent<PUNHealth>().isDead)
                        {
                            enemies.Add(Targets[i]);
                        }
                    }

                    target = GetClosestEnemy(enemies);
                }

            }
            #endregion
            #region SNIPER BEHAVIOR
            if (Actor == Actors.Sniper)
            {
                if (target && !target.GetComponent<PUNHealth>().isDead)
                {
                    attackTimer += Time.deltaTime;
                    if (LookAt(true))
                    {
                        if (attackTimer >= AttackInterval)
                        {
                            attackTimer = 0f;
                            StartCoroutine(Shoot(0.2f));
                        }
                    }
                }
                else
                {
                    List<GameObject> enemies = new List<GameObject>();
                    for (var i = 0; i < Targets.Length; i++)
                    {
                        if (!Targets[i].GetComponent<PUNHealth>().isDead)
                        {
                            enemies.Add(Targets[i]);
                        }
                    }

                    target = GetClosestEnemy(enemies);
                }

            }
            #endregion
            #region ZOMBIE BEHAVIOR
            if (Actor == Actors.Zombie)
            {
                // Unlike the survivor, the zombie also stops chasing once its own health reports
                // dead.
                if (target && !target.GetComponent<PUNHealth>().isDead && !punHealth.isDead)
                {
                    attackTimer += Time.deltaTime;
                    if (setDestination.target != target)
                    {
                        setDestination.target = target;
                    }
                    if (Vector3.Distance(new Vector3(transform.position.x, 0, transform.position.z), new Vector3(target.transform.position.x, 0, target.transform.position.z)) > setDestination.arrivedDistance)
                    {
                        setDestination.fsm.ChangeState(SetDestination.States.goDestination);
                        animator.SetBool("Run", true);
                    }
                    else
                    {
                        Debug.Log("3 " + name);
                        setDestination.fsm.ChangeState(SetDestination.States.ArrivedEvent);
                        if (LookAt(true))
                        {
                            Debug.Log("4 " + name);
                            if (attackTimer >= AttackInterval)
                            {
                                attackTimer = 0f;
                                // Rebind resets the Animator's state before Attack1, so each
                                // attack starts over.
                                animator.Rebind();
                                animator.SetTrigger("Attack1");
                            }
                        }
                    }
                }
                else
                {
                    List<GameObject> enemies = new List<GameObject>();
                    for (var i = 0; i < Targets.Length; i++)
                    {
                        if (!Targets[i].GetComponent<PUNHealth>().isDead)
                        {
                            enemies.Add(Targets[i]);
                        }
                    }

                    target = GetClosestEnemy(enemies);
                }

            }
            #endregion
        }
        if (Take == Takes.Take2)
        {
            #region SURVIVORBEENATTACKED BEHAVIOR
            if (Actor == Actors.SurvivorBeenAttacked)
            {
                healthBar3D.value = punHealth.currentHealth / punHealth.startCurrentHealth;
                // The Take2 survivor only refreshes the health bar, the timer and the target; it
                // neither moves nor shoots.
                if (target && !target.GetComponent<PUNHealth>().isDead && !punHealth.isDead)
                {
                    attackTimer += Time.deltaTime;

                }
                else
                {
                    List<GameObject> enemies = new List<GameObject>();
                    for (var i = 0; i < Targets.Length; i++)
                    {
                        if (!Targets[i].GetComponent<PUNHealth>().isDead)
                        {
                            enemies.Add(Targets[i]);
                        }
                    }

                    target = GetClosestEnemy(enemies);
                }

            }
            #endregion
        }

    }
    /// <summary>
    /// Damages the current target by Damage at a point 1.6 above its pivot, with a zero normal, and
    /// does nothing when there is no target.
    /// </summary>
    public void SendDamageToPlayer()
    {
        if (target)
        {
            target.GetComponent<PUNHealth>().TakeDamage(Damage,new Vector3(target.transform.position.x,target.transform.position.y + 1.6f,target.transform.position.z),Vector3.zero,false,0);
        }
    }

    #region SNIPER



    /// <summary>
    /// Scans the list by full 3D distance, where strict &lt; keeps the first of equally distant
    /// entries; an empty list returns null.
    /// </summary>
    GameObject GetClosestEnemy(List<GameObject> enemies)
    {
        GameObject bestTarget = null;
        float closestDistance = Mathf.Infinity;
        Vector3 currentPosition = transform.position;
        foreach (GameObject potentialTarget in enemies)
        {
            float distanceToTarget = Vector3.Distance(potentialTarget.transform.position, currentPosition);
            if (distanceToTarget < closestDistance)
            {
                closestDistance = distanceToTarget;
                bestTarget = potentialTarget;
            }
        }
        return bestTarget;
    }

    /// <summary>
    /// Always clears Run, turns part of the way toward the target, and reports whether the aim is
    /// now within 0.2 degrees.
    /// </summary>
    bool LookAt(bool useY = true)
    {
        animator.SetBool("Run", false);
        if (target)
        {

            Vector3 targetDirection = target.transform.position - transform.position;

            if (useY == false)
            {
                targetDirection.y = 0;
            }
            // Skips a zero direction, which gives LookRotation no defined result, and keeps the
            // previous desiredRotation.
            if (targetDirection != Vector3.zero && targetDirection.sqrMagnitude > 0)
            {
                desiredRotation = Quaternion.LookRotation(targetDirection, Vector3.up);
            }
            // Slerps by RotationSpeed·deltaTime, so at 10 and 60 fps each frame closes about a
            // sixth of the remaining angle.
            lastRotation = Quaternion.Slerp(transform.rotation, desiredRotation, RotationSpeed * Time.deltaTime);
            transform.rotation = lastRotation;

            // The angle is measured in 3D, so vertical offset counts; every caller passes useY
            // true, so the turn includes pitch as well.
            Vector3 forward = target.transform.position - transform.position;
            float angleDir = Vector3.Angle(forward, transform.forward);

            if (Mathf.Abs(angleDir) <= 0.2f)
            {
                return true;
            }
        }
        return false;
    }

    IEnumerator Shoot(float waitAfterAnimTrigger)
    {
        GameObject _muzzleFlash = null;
        // The loop has no break, so the last inactive flash in the array is used; if every flash
        // is active, the shot is skipped entirely.
        foreach (var item in MuzzleFlashes)
        {
            if (!item.activeInHierarchy)
            {
                _muzzleFlash = item;
            }
        }
        if (_muzzleFlash)
        {
            _muzzleFlash.transform.position = ShootBase.position;
            _muzzleFlash.transform.rotation = ShootBase.rotation;
            animator.SetTrigger("Shoot");
            // The flash is positioned before the wait but enabled after it, so it appears at the
            // pose ShootBase had when the shot began.
            yield return new WaitForSeconds(waitAfterAnimTrigger);
            _muzzleFlash.SetActive(true);
            if (ShootAudioSource && ShootSound)
            {
                ShootAudioSource.PlayOneShot(ShootSound);
            }
            RaycastHit hit;
            // Casts a ray of 100 units along ShootBase on TargetMask, and the object hit must
            // carry a PUNHealth on hit.transform.
            if (Physics.Raycast(ShootBase.position, ShootBase.forward, out hit, 100, TargetMask))
            {
                PUNHealth _punHealth = hit.transform.GetComponent<PUNHealth>();
                _punHealth.TakeDamage(Damage, hit.point, hit.normal, true, 0);
            }
        }
    }
    #endregion



}
