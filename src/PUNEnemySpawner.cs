/*
 * Spawns enemies near players at points no player can see, within MaxEnemies alive and the round's
 * enemy total. Every frame Update advances a shared timer and, once TimeBetweenSpawn has passed,
 * gathers the eligible spawn points and picks one at random. In a networked room only the master
 * client's owned view spawns, through PhotonNetwork scene objects, and it pushes the round
 * counters to the other clients over the OnSpawnedNewEnemy RPC. In a local room it reuses inactive
 * objects from the Enemies pool instead. The shared counters are
 * GameData.EnemiesSpawnedInThisRound and currentEnemies.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class PUNEnemySpawner : Photon.PunBehaviour {

	public GameObject[] Enemies;
	public float MaxDistanceBetweenSpawnPointAndPlayer = 40f;
	public DordeVo.CanSeeObject[] SpawnPoints;
	public GameObject[] EnemyPrefabs;
	public int MaxEnemies = 2;
	public float TimeBetweenSpawn = 2f;
	private float timer;
	[HideInInspector]
	public int currentEnemies;
	/// <summary>
	/// Points at the first spawner that ran Awake; later instances leave it unchanged.
	/// </summary>
	public static PUNEnemySpawner current;

	bool checkForEnemies;

	void Awake() {
		if (current == null)
			current = this;
	}

	public override void OnJoinedRoom() {
		base.OnJoinedRoom();
	}

	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
		base.OnPhotonPlayerConnected(newPlayer);
		// if I'm the master client, send the enemy spawned info to the newplayer
		if (PhotonNetwork.isMasterClient)
			photonView.RPC("OnSpawnedNewEnemy", PhotonTargets.Others, GameData.EnemiesSpawnedInThisRound, currentEnemies);
	}

	void Update () {
		// if room networked
		if (GameData.Networked) {
			// Only the master client's owned view spawns, so one client creates each networked
			// enemy and the others only receive counters.
			if (photonView.isMine && PhotonNetwork.isMasterClient) {
				timer += Time.deltaTime;
				
				// is there players
				if (GameManager.current.Players.Count > 0) {
					
					// if have enemies to spawn on that round
					if (GameData.EnemiesSpawnedInThisRound < GameManager.current.EnemiesForThisRound) {
						
						// if current enemies is lower than maxenemies to asked to have
						if (currentEnemies < MaxEnemies) {

							// timing between spawns
							if (timer >= TimeBetweenSpawn) {
								
								// reset timer so it can wait to instantiate
								timer = 0;
								// The timer is already reset at this point, so if no spawn point
								// qualifies, nothing spawns until another TimeBetweenSpawn has
								// passed.
								List<GameObject> spawnPointsCanReceiveEnemies = new List<GameObject>();
								
								// test all spawnPoints to see if the player can see it or not
								for (int i = 0; i < SpawnPoints.Length; i++) {
									// if cant see the spawn point
									if (!SpawnPoints[i].CanSee()) {
										
										// add the spawn point to the possibilities
										// foreach player
										foreach(ConnectedPlayers p in GameManager.current.Players) {
											// if within distance, add the spawn point to the array of possibilities
											if (Vector3.Distance(SpawnPoints[i].transform.position, p.PlayerInstance.transform.position) < MaxDistanceBetweenSpawnPointAndPlayer) {
												// A spawn point qualifies when no player can see it
												// and at least one player is closer than
												// MaxDistanceBetweenSpawnPointAndPlayer. The break
												// stops a point from being added once for each
												// nearby player.
												spawnPointsCanReceiveEnemies.Add(SpawnPoints[i].gameObject);
												break;
											}
										}
									}
								}

								if (spawnPointsCanReceiveEnemies.Count > 0) {
									// The integer Random.Range excludes its upper bound, so with 3
									// eligible points the index is 0, 1 or 2.
									int rangeSpawnPoint = UnityEngine.Random.Range(0, spawnPointsCanReceiveEnemies.Count);
									int rangeEnemyIndex = UnityEngine.Random.Range(0, EnemyPrefabs.Length);

									// instantiate an enemy on that spawn point randomly by the available array of spawnpoints
									PhotonNetwork.InstantiateSceneObject(EnemyPrefabs[rangeEnemyIndex].name, spawnPointsCanReceiveEnemies[rangeSpawnPoint].gameObject.transform.position, Quaternion.identity, 0, null);
									
									currentEnemies++;
									GameData.EnemiesSpawnedInThisRound++;
									// Sends the counters after incrementing them, so the other
									// clients get absolute values rather than increments.
									photonView.RPC("OnSpawnedNewEnemy", PhotonTargets.Others, GameData.EnemiesSpawnedInThisRound, currentEnemies);
								}
							}
						}
					}
				}
			}
		}
		// if room local
		else {
			timer += Time.deltaTime;
			
			// is there players
			if (GameManager.current.Players.Count > 0) {
				
				// if have enemies to spawn on that round
				if (GameData.EnemiesSpawnedInThisRound < GameManager.current.EnemiesForThisRound) {
					
					// if current enemies is lower than maxenemies to asked to have
					if (currentEnemies < MaxEnemies) {

						// timing between spawns
						if (timer >= TimeBetweenSpawn) {
							
							// reset timer so it can wait to instantiate
							timer = 0;
										
							
							// get random inactive gameobject
							GameObject _enemyToActivate = ReturnRandomInactiveObject(Enemies);
							
							// if got any inactive gameObject on the Enemies array, keep going
							if (_enemyToActivate) {
								
								// temp array of spawn points that can receive or not
								List<GameObject> spawnPointsCanReceiveEnemies = new List<GameObject>();
								
								// test all spawnPoints to see if the player can see it or not
								for (int i = 0; i < SpawnPoints.Length; i++) {
									// if cant see the spawn point
									if (!SpawnPoints[i].CanSee()) {
										
										// add the spawn point to the possibilities
										// foreach player
										foreach(ConnectedPlayers p in GameManager.current.Players) {
											// if within distance, add the spawn point to the array of possibilities
											if (Vector3.Distance(SpawnPoints[i].transform.position, p.PlayerInstance.transform.position) < MaxDistanceBetweenSpawnPointAndPlayer) {
												spawnPointsCanReceiveEnemies.Add(SpawnPoints[i].gameObject);
												break;
											}
										}
									}
								}
								
								
								// if there's any spawn point possible to receive an enemy
								if (spawnPointsCanReceiveEnemies.Count > 0) {
									// get a random spawn point between 0 and defined amount of spawn points
									int rangeSpawnPoint = UnityEngine.Random.Range(0, spawnPointsCanReceiveEnemies.Count);
								   
									// set the current spawn point for the inactive enemy gameObject
									_enemyToActivate.transform.position = spawnPointsCanReceiveEnemies[rangeSpawnPoint].transform.position;
									
									// activate the enemy
									_enemyToActivate.SetActive(true);
									
									// count enemies spawned on the round
									GameData.EnemiesSpawnedInThisRound++;
									
									// count current enemies
									currentEnemies++;
								}
							}
						}
					}
				}
			}
		}
	}

	[PunRPC]
	void OnSpawnedNewEnemy(int mEnemiesSpawnedInRound, int mCurrentEnemies) {
		GameData.EnemiesSpawnedInThisRound = mEnemiesSpawnedInRound;
		currentEnemies = mCurrentEnemies;
	}

	GameObject ReturnRandomInactiveObject(GameObject[] _arrayOfGameObjects) {
		// returns a randomgiven gameobject from an array
		return (from i in _arrayOfGameObjects where !i.activeSelf orderby (UnityEngine.Random.value) select i).FirstOrDefault();
	}
}
