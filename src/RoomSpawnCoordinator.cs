/*
 * Coordinates one room's combat from enable to clear. StartRoom locks every door and resets spawn
 * and difficulty state; after timeUntilStart, a self-restarting coroutine walks a time-based
 * difficulty curve and queues enemies onto randomly chosen hallways so each prefab keeps a
 * difficulty-scaled number alive. Enemies that are queued but have not yet appeared are tracked in
 * queuedCount, which reportEnemySpawned lowers. Update watches for the clear condition (boss gone,
 * or every pooled enemy and spawner dead with nothing left to queue), then plays clear audio and
 * steps through room-end behavior, the perk menu and door unlocking. DoneWithPerkSelection and
 * FinishedRoomEndBehavior are the callbacks that let that sequence continue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using Pathfinding;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine.UI;
using System.Linq;

// script for managing enemy and powerup spawning in a room
public class RoomSpawnCoordinator : MonoBehaviour
{
    // options for where to put exit arrow, or lock doors
    [EnumFlags] 
    public HallwayTrigger.HallwayTriggerDirection exitHallways;

    // options for where to put exit arrow, or lock doors
    [EnumFlags]
    public HallwayTrigger.HallwayTriggerDirection entryWays;

    // prefabs
    [Header("Prefabs")]
    [Tooltip("Enemy prefabs in order of most common enemy for this room.")]
    [SerializeField]
    private Enemy[] enemyPrefabs;
    /// <summary>
    /// A non-null boss makes this a boss room: StartRoom sets hasBoss, and Update then waits on the
    /// boss instead of the enemy counts.
    /// </summary>
    [Tooltip("Boss prefab.")]
    [SerializeField]
    private EnemyBoss boss;
    [Tooltip("Powerup prefabs in order of most common powerup for this room.")]
    [SerializeField]
    private Powerup[] powerupPrefabs;
    [Tooltip("Arrow prefab.")]
    [SerializeField]
    private Transform arrowPrefab;
    [Tooltip("Game Over prefab.")]
    [SerializeField]
    private Transform gameOverPrefab;

    // music
    [Header("Music")]
    [Tooltip("Starting music.")]
    [SerializeField]
    private AudioClip startMusic;
    [Tooltip("Music audio, to be played on repeat.")]
    [SerializeField]
    private AudioClip loopingMusic;
    [Tooltip("Room clear sound.")]
    [SerializeField]
    private AudioClip roomClearAudio;
    [Tooltip("Music volume")]
    [SerializeField]
    private float musicVolume = 0.2f;
    /// <summary>
    /// When false, StartRoom skips the music, and StartMusic can start the same clips later.
    /// </summary>
    [SerializeField]
    private bool shouldPlayMusicAtStart = true;

    // enemy spawn
    [Header("Enemy Spawn")]
    [Tooltip("Seconds to wait before coordinating the enemy attack.")]
    [SerializeField]
    private float timeUntilStart = 5f;
    [Tooltip("Seconds to wait before checking if new enemies should spawn.")]
    [SerializeField]
    private float secondsBetweenCoordinatorUpdates = .5f;
    /// <summary>
    /// Read by index in lockstep with enemyPrefabs, so it needs at least as many entries; the cap
    /// uses integer division, so difficulty 29 with y 10 still allows 2.
    /// </summary>
    [Tooltip("For each enemy in enemyPrefabs, what difficulty to spawn beyond and how many to have on screen as a factor of difficulty 1 = 1:1, 2 = 1:2, etc.")]
    [SerializeField]
    private Vector2Int[] startDifficultyAndSimultaneousSpawnCount;
    /// <summary>
    /// Copied into enemiesRemaining on each room start, which also sets that array's length; read
    /// by the same index as enemyPrefabs.
    /// </summary>
    [Tooltip("For each enemy in enemyPrefabs, the number to spawn; -1 if an indefinite amount should spawn")]
    [SerializeField]
    private int[] numberOfEnemiesToSpawn;
    [Tooltip("Initial difficulty at game start. Min value 0, max value 100")]
    [SerializeField]
    private int difficultyCurveStartValue;
    /// <summary>
    /// Timestamps are compared with timeElapsedInSeconds, which is 0 on the first coordinator tick
    /// and grows by secondsBetweenCoordinatorUpdates per tick; points are used in array order.
    /// </summary>
    [Tooltip("Difficulty curve values over time. First value timestamp > 0 and in seconds. Second value difficulty min value 0, max value 100.")]
    [SerializeField]
    private Vector2Int[] difficultyCurveValues;

    // powerup spawn
    [Header("Powerup Spawn")]
    [Tooltip("Seconds between powerup spawns")]
    [SerializeField]
    private float timeBetweenPowerups = 15f;
    [Tooltip("Seconds randomly +/- to add or subtract from time between powerups.")]
    [SerializeField]
    private float timePowerupsPlusMinus = 3f;
    [Tooltip("Layers to detect colliders for so powerups dont spawn behind interior walls.")]
    [SerializeField]
    private LayerMask powerupLayerMask;

    public int roomDifficulty = 1;

    [HideInInspector] public int deathNumber = 0;

    // hallway spawn points
    private Hallway[] hallwaySpawnPoints;
    /// <summary>
    /// Like hallwaySpawnPoints, filled in Awake from every active matching object in the scene, not
    /// just this object's children.
    /// </summary>
    private HallwayTrigger[] hallwayTriggers;
    private RemoveableCollider[] removeableWalls;

    // player(s)
    private PlayerController[] players;

    // list of spawned powerups
    private List<Transform> powerups;

    /// <summary>
    /// Arrows created by UnlockDoors; destroyed on disable and before each unlock.
    /// </summary>
    private List<Transform> exitArrows;

    private RoomEndBehavior roomEndBehavior;

    /// <summary>
    /// Counts coordinator ticks times the tick length, not measured time.
    /// </summary>
    private float timeElapsedInSeconds = 0f;
    private float nextDifficultyTimestamp = -1f;
    private int nextDifficulty = -1;
    /// <summary>
    /// Elapsed time at which the current curve segment began.
    /// </summary>
    private float startDifficultyTimestamp;
    private int currentDifficulty;
    /// <summary>
    /// Serialized start difficulty kept apart because GetNextDifficultyTarget overwrites
    /// difficultyCurveStartValue as segments advance.
    /// </summary>
    private int originalDifficultyCurveStartValue;
    private int placeOnDifficultyCurve = 0;

    /// <summary>
    /// Per prefab, how many are still to be queued; a negative value means no limit and keeps
    /// falling as enemies are queued.
    /// </summary>
    private int[] enemiesRemaining;
    // queuedCount is the number of each enemy which has been queued on hallways
    // to spawn, but have not actually spawned yet.
    private int[] queuedCount;

    private bool haveReachedEndOfCurve = false;
    private bool haveReachedNextTimestamp = false;
    // whether room has a boss or not
    private bool hasBoss = false;
    /// <summary>
    /// While true, Update neither reopens the perk menu nor unlocks the doors;
    /// DoneWithPerkSelection clears it.
    /// </summary>
    private bool perkMenuShown = false;
    private bool doorsLocked = true;

    /// <summary>
    /// Together these make the RoomEndBehavior run once per room start and hold Update back until
    /// it finishes.
    /// </summary>
    private bool roomEndBehaviorDone = false;
    private bool roomEndBehaviorInProgress = false;
    private bool hasPlayedRoomClearAudio = false;

    /// <summary>
    /// Releases one queued slot for each enemyPrefabs entry that is the same object as enemy; the
    /// comparison is object identity, so the caller must pass the prefab reference the enemy was
    /// queued with.
    /// </summary>
    public void reportEnemySpawned(Enemy enemy) {
        for (int i = 0; i < enemyPrefabs.Length; ++i) {
            if (enemy == enemyPrefabs[i]) {
                queuedCount[i] -= 1;
            }
        }
    }

    /// <summary>
    /// Callback after a perk is picked. In a boss room, the boss death sequence only finishes once
    /// no XP bar is still full; otherwise, the doors unlock.
    /// </summary>
    public void DoneWithPerkSelection()
    {
        perkMenuShown = false;
        if (hasBoss)
        {
            XPGUIHandler xpGui = GUIContainer.Instance.XPGUI;
            if (!xpGui)
                return;
            // Another perk is still due if either player's XP bar is full, so the menu reopens
            // after a short delay instead of moving on.
            if (!PerkContainer.Instance.hasAllPerks && (xpGui.rightXPBar.fillAmount >= 1 || xpGui.leftXPBar.fillAmount >= 1))
            {
                perkMenuShown = true;
                StartCoroutine(OpenPerkMenu(.15f));
            }
            else
            {
                // With no further perk pending, the boss death sequence finishes after 2 seconds.
                GetComponent<FloorBossBehavior>().BossDead(2f);
            }
        } else
        {
            UnlockDoors();
        }
    }

    /// <summary>
    /// Clears the flag that makes Update return early, so the perk menu and door unlocking can run
    /// on the next frame, and marks the behavior done so it is not performed again.
    /// </summary>
    public void FinishedRoomEndBehavior()
    {
        roomEndBehaviorInProgress = false;
        roomEndBehaviorDone = true;
        PlayerInputManager.Instance.cutsceneInProgress = false;
    }

    public void StartMusic()
    {
        AudioHandler.Instance.PlayMusic(startMusic, loopingMusic, musicVolume);
    }

    void Awake()
    {
        hallwaySpawnPoints = FindObjectsOfType<Hallway>();
        hallwayTriggers = FindObjectsOfType<HallwayTrigger>();
        removeableWalls = FindObjectsOfType<RemoveableCollider>();
        // StartRoom restores this value on every enable, so a re-enabled room starts from the same
        // difficulty.
        originalDifficultyCurveStartValue = difficultyCurveStartValue;
        roomEndBehavior = GetComponent<RoomEndBehavior>();
    }

    private void OnEnable()
    {
        // Each enable restarts the room from scratch; Awake has already gathered the doors that
        // StartRoom locks.
        StartRoom();
    }

    private void OnDisable()
    {
        // Returns every pooled enemy, spawner, projectile and extra object to its pool; pools that
        // do not exist are skipped.
        if (PoolManager.Pools.ContainsKey("Enemy"))
        {
            PoolManager.Pools["Enemy"].DespawnAll();
        }
        if (PoolManager.Pools.ContainsKey("Spawner"))
        {
            PoolManager.Pools["Spawner"].DespawnAll();
        }
        if (PoolManager.Pools.ContainsKey("Projectile"))
        {
            PoolManager.Pools["Projectile"].DespawnAll();
        }
        if (PoolManager.Pools.ContainsKey("Extra"))
        {
            PoolManager.Pools["Extra"].DespawnAll();
        }
        DestroyExitArrows();
        // Also ends the coordinator chain and any pending overlay or perk menu coroutine.
        StopAllCoroutines();
    }

    private void DestroyExitArrows()
    {
        // Arrows already destroyed elsewhere are skipped; the list is emptied either way.
        foreach (Transform arrow in exitArrows)
        {
            if (arrow)
                Destroy(arrow.gameObject);
        }
        exitArrows.Clear();
    }


    void Update()
    {
        // Boss rooms clear when the boss is disabled or marked dead; the roomActive check confines
        // the cleanup below to while the room is still live.
        if (hasBoss)
        {
            if (!boss.isActiveAndEnabled || boss.hasDied)
            {
                if (GameCoordinator.Instance.roomActive)
                {
                    // Halts the enemy coordinator and any pending overlay or perk coroutine before
                    // the cleanup.
                    StopAllCoroutines();
                    if (roomClearAudio)
                    {
                        AudioHandler.Instance.PlayClipAtLocation(roomClearAudio, Vector3.zero, 0.75f);
                    }
                    // Every remaining live non-boss enemy from the Enemy or Spawner pool is killed
                    // off; already dead ones and the boss are left alone.
                    Enemy[] enemies = FindObjectsOfType<Enemy>();
                    foreach (Enemy enem in enemies)
                    {
                        if (PoolManager.Pools["Enemy"].IsSpawned(enem.transform) && !enem.hasDied && !enem.GetComponent<EnemyBoss>())
                        {
                            enem.AutoDeath();
                        }
                        else if (PoolManager.Pools["Spawner"].IsSpawned(enem.transform) && !enem.hasDied && !enem.GetComponent<EnemyBoss>())
                        {
                            enem.AutoDeath();
                        }
                    }
                    // Enemy projectiles still spawned from the Projectile pool are returned to it.
                    EnemyProjectile[] projectiles = FindObjectsOfType<EnemyProjectile>();
                    foreach (EnemyProjectile proj in projectiles)
                    {
                        if (PoolManager.Pools["Projectile"].IsSpawned(proj.transform))
                        {
                            PoolManager.Pools["Projectile"].Despawn(proj.transform);
                        }
                    }
                    GetComponent<FloorBossBehavior>().CutMusic();
                    // Only when a later floor exists: with floorSceneNames of length 3, floors 0
                    // and 1 qualify, and floor 2 skips both the perk menu and BossDead.
                    if (GameCoordinator.Instance.floorSceneNames.Length-1 > GameCoordinator.Instance.currentFloor)
                    {
                        XPGUIHandler xpGui = GUIContainer.Instance.XPGUI;
                        // Without an XP GUI, this returns before RoomFinished is reported for this
                        // frame.
                        if (!xpGui)
                            return;
                        if (!PerkContainer.Instance.hasAllPerks && (xpGui.rightXPBar.fillAmount >= 1 || xpGui.leftXPBar.fillAmount >= 1))
                        {
                            perkMenuShown = true;
                            // The perk menu waits for the boss death duration;
                            // DoneWithPerkSelection calls BossDead later.
                            StartCoroutine(OpenPerkMenu(GetComponent<FloorBossBehavior>().deathDuration));
                        } else
                        {
                            GetComponent<FloorBossBehavior>().BossDead(GetComponent<FloorBossBehavior>().deathDuration);
                        }
                    }
                    GameCoordinator.Instance.RoomFinished(true);
                }
            }
        }
        else if (AllEnemiesDead() && AllSpawnersDied() && AllEnemiesSpawned())
        {
            // Reached when no pooled enemy or spawner is alive and nothing remains to queue; the
            // block then runs on every frame the condition holds, and the flags below pick which
            // clear stage runs.
            CurrencyContainer.Instance.AddFloorCrystals();
            // Passes true only if the room had enemy prefabs to spawn.
            GameCoordinator.Instance.RoomFinished(enemyPrefabs.Length > 0);
            if (roomClearAudio && !hasPlayedRoomClearAudio)
            {
                AudioHandler.Instance.PlayClipAtLocation(roomClearAudio, Vector3.zero, 0.75f);
                hasPlayedRoomClearAudio = true;
            }
            // A RoomEndBehavior on this object runs once before anything else: spawning stops,
            // input enters cutscene mode, and later frames return at the check below until
            // FinishedRoomEndBehavior is called.
            if (roomEndBehavior && !roomEndBehaviorDone && !roomEndBehaviorInProgress)
            {
                StopAllCoroutines();
                roomEndBehavior.PerformRoomEndAction();
                roomEndBehaviorInProgress = true;
                PlayerInputManager.Instance.cutsceneInProgress = true;
                return;
            }
            if (roomEndBehaviorInProgress)
            {
                return;
            }
            // First pass after the room ends: if either XP bar is full, the perk menu opens after
            // 2 seconds and DoneWithPerkSelection unlocks the doors; otherwise, the doors unlock
            // now.
            if (doorsLocked && !perkMenuShown)
            {
                StopAllCoroutines();
                XPGUIHandler xpGui = GUIContainer.Instance.XPGUI;
                if (!xpGui)
                    return;
                if (!PerkContainer.Instance.hasAllPerks && (xpGui.rightXPBar.fillAmount >= 1 || xpGui.leftXPBar.fillAmount >= 1))
                {
                    perkMenuShown = true;
                    StartCoroutine(OpenPerkMenu(2f));
                }
                else
                {
                    UnlockDoors();
                }
            } else if (!perkMenuShown)
            {
                // Doors already open: if an XP bar fills afterwards, the doors lock again and the
                // perk menu is shown, and DoneWithPerkSelection reopens them.
                XPGUIHandler xpGui = GUIContainer.Instance.XPGUI;
                if (!xpGui)
                    return;
                if (!PerkContainer.Instance.hasAllPerks && (xpGui.rightXPBar.fillAmount >= 1 || xpGui.leftXPBar.fillAmount >= 1))
                {
                    perkMenuShown = true;
                    StartCoroutine(OpenPerkMenu(.15f));
                    LockDoors();
                }
            }
        }
    }
    
    /// <summary>
    /// The wait runs in scaled time, so it has to finish before timeScale is set to 0 below, which
    /// freezes the game until other code changes it.
    /// </summary>
    private IEnumerator OpenPerkMenu(float timeToWait)
    {
        yield return new WaitForSeconds(timeToWait);
        GUIContainer.Instance.HealthGUI.DisableBossHealth();
        PlayerInputManager.Instance.levelUpInProgress = true;
        MenuPresenter.Instance.OpenPerkMenu();
        Time.timeScale = 0;
        // Each player that exists and is active in the hierarchy is told the game is paused; a
        // missing or inactive second player is skipped.
        if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player1.GamePaused();
        }
        if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player2.GamePaused();
        }
    }

    private IEnumerator ShowGameOverMenu()
    {
        yield return new WaitForSeconds(10f);
        MenuPresenter.Instance.OpenGameOverMenu();
        Time.timeScale = 0;
        if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player1.GamePaused();
        }
        if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.player2.GamePaused();
        }
    }

    private IEnumerator GoToNextFloor()
    {
        yield return new WaitForSeconds(5f);
        if (GameCoordinator.Instance.player1 && GameCoordinator.Instance.player1.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.savedPlayer1Health = GameCoordinator.Instance.player1.GetComponent<PlayerHealth>().currentHealth;
            GameCoordinator.Instance.savedPlayer1Super = GameCoordinator.Instance.player1.GetComponent<PlayerSuper>().superCountdown;
        }
        if (GameCoordinator.Instance.player2 && GameCoordinator.Instance.player2.gameObject.activeInHierarchy)
        {
            GameCoordinator.Instance.savedPlayer2Health = GameCoordinator.Instance.player2.GetComponent<PlayerHealth>().currentHealth;
            GameCoordinator.Instance.savedPlayer2Super = GameCoordinator.Instance.player2.GetComponent<PlayerSuper>().superCountdown;
        }

        GameCoordinator.Instance.GoToNextFloor(true);
    }

    // initializes spawning of enemies and powerups
    private void StartRoom()
    {
        // Doors close first, so the pathfinding scan further down runs with these walls shut.
        LockDoors();
        if (boss)
            hasBoss = true;
        else
            hasBoss = false;
        if (shouldPlayMusicAtStart)
        {
            AudioHandler.Instance.PlayMusic(startMusic, loopingMusic, musicVolume);
        }
        // Rescans the A* graphs for the room's current colliders.
        AstarPath.active.Scan();
        // Restores spawn state so a re-enabled room starts over: difficulty back to the serialized
        // start value, curve position 0, counts copied fresh and nothing queued.
        currentDifficulty = originalDifficultyCurveStartValue;
        timeElapsedInSeconds = 0f;
        nextDifficulty = -1;
        nextDifficultyTimestamp = -1f;
        placeOnDifficultyCurve = 0;
        enemiesRemaining = new int[numberOfEnemiesToSpawn.Length];
        Array.Copy(numberOfEnemiesToSpawn, enemiesRemaining, numberOfEnemiesToSpawn.Length);
        queuedCount = new int[numberOfEnemiesToSpawn.Length];
        haveReachedEndOfCurve = false;
        haveReachedNextTimestamp = false;
        perkMenuShown = false;
        roomEndBehaviorDone = false;
        roomEndBehaviorInProgress = false;
        hasPlayedRoomClearAudio = false;
        StartCoroutine(CommenceTheAttack());
        exitArrows = new List<Transform>();
        // The room counts as active if it has a boss or enemy prefabs, or if pooled enemies or
        // spawners are still alive; otherwise, roomActive is cleared at once.
        if (hasBoss || enemyPrefabs.Length > 0 || !AllEnemiesDead() || !AllSpawnersDied())
        {
            // roomActive is set after a 0.01 second delay rather than here.
            StartCoroutine(ActivateRoom());  
            // At most one tutorial overlay per room start: the mine-turret one until it is flagged
            // as shown, then the dash one.
            if (!GameCoordinator.Instance.hasShownMineTurretOverlay)
            {
                StartCoroutine(ShowMineTurretOverlay());
            } else if (!GameCoordinator.Instance.hasShownDashOverlay)
            {
                StartCoroutine(ShowDashOverlay());
            }
        }
        else
        {
            GameCoordinator.Instance.roomActive = false;
        }
    }

    private IEnumerator ShowDashOverlay()
    {
        yield return new WaitForSeconds(5f);
        var overlay = MenuPresenter.Instance.OpenDashOverlay();
        // The overlay goes on the side opposite player 1: an x below 0 puts it on the right.
        if (GameCoordinator.Instance.player1.transform.position.x < 0)
        {
            overlay.SetRightPosition();
        }
        else
        {
            overlay.SetLeftPosition();
        }
    }

    private IEnumerator ShowMineTurretOverlay()
    {
        yield return new WaitForSeconds(5f);
        var overlay = MenuPresenter.Instance.OpenMineTurretOverlay();
        // Same placement rule as the dash overlay.
        if (GameCoordinator.Instance.player1.transform.position.x < 0)
        {
            overlay.SetRightPosition();
        } else
        {
            overlay.SetLeftPosition();
        }
    }

    private IEnumerator ActivateRoom()
    {
        yield return new WaitForSeconds(0.01f);
        GameCoordinator.Instance.roomActive = true;

    }

    /// <summary>
    /// Closes every hallway trigger and removable wall regardless of direction; UnlockDoors reopens
    /// only the ones in exitHallways.
    /// </summary>
    private void LockDoors()
    {
        doorsLocked = true;
        foreach (HallwayTrigger hallTrigger in hallwayTriggers)
        {
            hallTrigger.isOpen = false;
        }
        foreach (RemoveableCollider wall in removeableWalls)
        {
            wall.ToggleOpen(false);
        }
    }

    private void UnlockDoors()
    {
        doorsLocked = false;
        // The arrows of an earlier unlock go first, so unlocking again after a level-up's lock
        // adds no second set.
        DestroyExitArrows();
        foreach (HallwayTrigger hallTrigger in hallwayTriggers)
        {
            // A trigger opens when any of its direction flags is set in exitHallways.
            if ((hallTrigger.direction & exitHallways) != 0)
            {
                hallTrigger.isOpen = true;
                float rotation;
                Vector2 offset;
                // The arrow sits 2 units off the trigger and is rotated about z by direction; for
                // example, a Left trigger at (-10, 0, 0) gets an arrow at (-8, 0, 0) turned 180
                // degrees. A direction with several flags or none falls to default, with no offset
                // and no rotation.
                switch (hallTrigger.direction)
                {
                    case HallwayTrigger.HallwayTriggerDirection.Left:
                        rotation = 180f;
                        offset = new Vector2(2, 0);
                        break;
                    case HallwayTrigger.HallwayTriggerDirection.Right:
                        rotation = 0f;
                        offset = new Vector2(-2, 0);
                        break;
                    case HallwayTrigger.HallwayTriggerDirection.Top:
                        rotation = 90f;
                        offset = new Vector2(0, -2);
                        break;
                    case HallwayTrigger.HallwayTriggerDirection.Bottom:
                        rotation = 270f;
                        offset = new Vector2(0, 2);
                        break;
                    default:
                        rotation = 0f;
                        offset = new Vector2(0, 0);
                        break;
                }
                exitArrows.Add(Instantiate(arrowPrefab, new Vector3(
                    hallTrigger.transform.position.x + offset.x,
                    hallTrigger.transform.position.y + offset.y,
                    hallTrigger.transform.position.z),
                    Quaternion.Euler(new Vector3(0f, 0f, rotation))));
            }
        }
        foreach (RemoveableCollider wall in removeableWalls)
        {
            // Walls use the same flag test as the triggers.
            if ((wall.direction & exitHallways) != 0)
            {
                wall.ToggleOpen(true);
            }
        }
    }

    /// <summary>
    /// After timeUntilStart, loads the first curve segment so CalculateCurrentDifficulty has a
    /// target, then starts the recurring coordinator.
    /// </summary>
    private IEnumerator CommenceTheAttack()
    {
        yield return new WaitForSeconds(timeUntilStart);
        players = FindObjectsOfType<PlayerController>();
        GetNextDifficultyTarget();
        StartCoroutine(EnemyCoordinatorUpdate());
    }

    // updates against the enemy spawn context to coordinate enemy difficulty and how many to have spawned at once
    // in addition, calls itself again after the time between updates has elapsed
    private IEnumerator EnemyCoordinatorUpdate()
    {
        // Difficulty is recomputed once per tick before any prefab is considered.
        CalculateCurrentDifficulty();
        for (int enemyPrefabIndex = 0; enemyPrefabIndex < enemyPrefabs.Length; ++enemyPrefabIndex)
        {
            // Prefabs whose start difficulty is above the current value are skipped this tick.
            if (currentDifficulty < startDifficultyAndSimultaneousSpawnCount[enemyPrefabIndex].x)
                continue;

            PrefabPool pool = PoolManager.Pools["Enemy"].GetPrefabPool(enemyPrefabs[enemyPrefabIndex].transform);
            int numSpawned = 0;
            // Counts live instances of this prefab in the Enemy pool; spawned instances marked
            // dead free up a slot.
            foreach (var spawnedEnemy in pool.spawned)
            {
                if (!spawnedEnemy.GetComponent<Enemy>().hasDied)
                {
                    numSpawned += 1;
                }
            }

            // Cap minus live minus queued; for example, difficulty 25, y 10, one alive and none
            // queued gives 25/10 - 1 - 0 = 1. Queued enemies are subtracted so slots already
            // promised to a hallway are not filled again on the next tick.
            int maxToSpawn = currentDifficulty / startDifficultyAndSimultaneousSpawnCount[enemyPrefabIndex].y - numSpawned - queuedCount[enemyPrefabIndex];
            // actual amount to spawn now, negative if not enough currentDifficulty for next spawn
            int amountToSpawn = 0;
            if (enemiesRemaining[enemyPrefabIndex] < 0) // if spawning infinite enemies
            {
                amountToSpawn = maxToSpawn;
            }
            else
            {
                // With a limit, no more than remain are spawned: 3 remaining and a cap of 1 spawns
                // 1, and 0 remaining spawns none.
                amountToSpawn = enemiesRemaining[enemyPrefabIndex] <= maxToSpawn ? enemiesRemaining[enemyPrefabIndex] : maxToSpawn;
            }
            if (amountToSpawn <= 0)
            {
                continue;
            }
                        
            // randomly distribute amount to spawn across all hallways
            // caclulate number to spawn per hallway
            int hallwaysVisited = 0;
            float timeCounter = 0;
            // Starts at a random hallway and walks forward, wrapping to 0; each hallway takes a
            // random share from 0 to all that remain, and the last hallway of one lap takes the
            // rest. Example: 3 hallways, 4 to spawn, start at 2; hallway 2 draws 1, then hallway 0
            // draws 3, done.
            int hallwayIndex = UnityEngine.Random.Range(0, hallwaySpawnPoints.Length);
            while (amountToSpawn > 0)
            {
                int numToSpawnInHall = 0;
                if (hallwaysVisited == hallwaySpawnPoints.Length - 1)
                    numToSpawnInHall = amountToSpawn;
                else
                    numToSpawnInHall = UnityEngine.Random.Range(0, amountToSpawn+1);
                // Each successive hallway's batch is delayed a further 0.5 seconds (0, 0.5, 1.0
                // and so on), even when it was given 0.
                hallwaySpawnPoints[hallwayIndex].SpawnEnemyInHallway(enemyPrefabs[enemyPrefabIndex], numToSpawnInHall, timeCounter);
                // The batch counts as queued now; reportEnemySpawned releases it as enemies
                // appear.
                queuedCount[enemyPrefabIndex] += numToSpawnInHall;
                // For an unlimited entry, this drives the negative value further down, which never
                // stops spawning.
                enemiesRemaining[enemyPrefabIndex] -= numToSpawnInHall;
                amountToSpawn -= numToSpawnInHall;
                timeCounter += 0.5f;
                if (hallwayIndex == hallwaySpawnPoints.Length - 1)
                    hallwayIndex = 0;
                else
                    hallwayIndex += 1;

                hallwaysVisited += 1;
            }
        }
        // The chain ends once nothing is left to queue in a non-boss room; boss rooms keep ticking
        // until Update stops all coroutines.
        yield return new WaitForSeconds(secondsBetweenCoordinatorUpdates);
        if (AllEnemiesSpawned() && !hasBoss)
            yield break;
        // When the previous target was reached this tick, the next curve point is loaded; after
        // the last one, difficulty stays at its final value.
        if (!haveReachedEndOfCurve && haveReachedNextTimestamp)
        {
            GetNextDifficultyTarget();
            haveReachedNextTimestamp = false;
        }
        timeElapsedInSeconds += secondsBetweenCoordinatorUpdates;
        // Starts a fresh instance instead of looping; StopAllCoroutines halts the chain.
        StartCoroutine(EnemyCoordinatorUpdate());
    }


    /// <summary>
    /// True when no prefab has a positive remaining count or anything queued; a negative
    /// (unlimited) count never keeps it false, only its queued enemies do.
    /// </summary>
    private bool AllEnemiesSpawned()
    {
        for (int i = 0; i < enemiesRemaining.Length; ++i)
        {
            if (enemiesRemaining[i] > 0 || queuedCount[i] > 0)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Walks every spawned instance in the Enemy pool; an empty pool counts as all dead.
    /// </summary>
    private bool AllEnemiesDead()
    {
        foreach (Transform enemy in PoolManager.Pools["Enemy"])
        {
            if (!enemy.GetComponent<Enemy>().hasDied)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Same test over the Spawner pool, whose members also carry an Enemy component.
    /// </summary>
    private bool AllSpawnersDied() 
    {
        foreach (Transform enemy in PoolManager.Pools["Spawner"])
        {
            if (!enemy.GetComponent<Enemy>().hasDied)
                return false;
        }
        return true;
    }

    // updates against powerup spawn context to spawn random powerups
    // in addition, calls itself again after the
    // time between powerup updates has elapsed
    private IEnumerator PowerupCoordinatorUpdate()
    {
        SpawnRandomPowerup();
        yield return new WaitForSeconds(timeBetweenPowerups + UnityEngine.Random.Range(-timePowerupsPlusMinus, timePowerupsPlusMinus));
        StartCoroutine(PowerupCoordinatorUpdate());
    }

    private void SpawnRandomPowerup()
    {
        if (powerups.Count >= 5)
        {
            return;
        }
        Vector2 randomPosition = new Vector2(UnityEngine.Random.Range(-12f,12f), UnityEngine.Random.Range(-10f, 8f));
        while(PositionIsCloseToPlayerOrPowerup(randomPosition))
        {
            randomPosition = new Vector2(UnityEngine.Random.Range(-12f, 12f), UnityEngine.Random.Range(-10f, 8f));
        }
        powerups.Add(PoolManager.Pools["Extra"].Spawn(powerupPrefabs[UnityEngine.Random.Range(0, powerupPrefabs.Length)].transform,
            randomPosition, Quaternion.identity));
    }

    private bool PositionIsCloseToPlayerOrPowerup(Vector2 randomPosition)
    {
        players = FindObjectsOfType<PlayerController>();
        for (int i = 0; i < players.Length; ++i)
        {
            if (Math.Abs(Vector2.Distance(players[i].transform.position, randomPosition)) <= 3)
            {
                return true;
            }
        }

        for (int i = powerups.Count - 1; i >= 0; --i)
        {
            if (PoolManager.Pools["Extra"].IsSpawned(powerups[i]))
            {
                if (Math.Abs(Vector2.Distance(powerups[i].transform.position, randomPosition)) <= 1.5f)
                {
                    return true;
                }
            } else
            {
                powerups.RemoveAt(i);
            }
        }
        Collider2D col = Physics2D.OverlapCircle(randomPosition, 2f, powerupLayerMask);
        if (col)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts a new segment at the current time and difficulty, aimed at the next (timestamp,
    /// difficulty) pair; once all pairs are used, it only sets haveReachedEndOfCurve.
    /// </summary>
    private void GetNextDifficultyTarget()
    {
        if (placeOnDifficultyCurve < difficultyCurveValues.Length)
        {
            startDifficultyTimestamp = timeElapsedInSeconds;
            difficultyCurveStartValue = currentDifficulty;
            nextDifficulty = difficultyCurveValues[placeOnDifficultyCurve].y;
            nextDifficultyTimestamp = difficultyCurveValues[placeOnDifficultyCurve].x;
            placeOnDifficultyCurve += 1;
        } else
        {
            haveReachedEndOfCurve = true;
        }
    }

    /// <summary>
    /// Linear interpolation from the segment's start difficulty to its target, truncated to int.
    /// Example: start 10 at time 0, target 40 at 60; at 30 seconds, 30/60 of 30 adds 15, giving 25.
    /// At or after the target timestamp, the target is used and the segment is flagged reached.
    /// </summary>
    private void CalculateCurrentDifficulty()
    {
        float timeToNextTimestamp = nextDifficultyTimestamp - timeElapsedInSeconds;
        if (timeToNextTimestamp <= 0f)
        {
            currentDifficulty = nextDifficulty;
            haveReachedNextTimestamp = true;
        } else
        {
            float totalTimeToTarget = nextDifficultyTimestamp - startDifficultyTimestamp;
            float timePassedInSegment = totalTimeToTarget - timeToNextTimestamp;
            int amountToDifficulty = nextDifficulty - difficultyCurveStartValue;
            currentDifficulty = difficultyCurveStartValue + (int)((timePassedInSegment / totalTimeToTarget) * amountToDifficulty);
        }
    }
}
