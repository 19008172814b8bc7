/*
 * Holds run-wide game state and saved progress: scene and balance settings, per-run counters,
 * references to the active players, and flags saved with ES3. Initialize checks the stored version
 * and may wipe progress through ResetGame, which also resets currency and shop dialogue; it then
 * loads the saved flags. During play, GoToNextFloor steps through floorSceneNames and RoomFinished
 * drives the auto-heal bonus from PerkContainer. UnpauseAfterTime restores the time scale and
 * notifies the players.
 */
using System.Collections;
using UnityEngine;
using yaSingleton;

[CreateAssetMenuAttribute(fileName = "GameCoordinator", menuName = "Systems/GameCoordinator")]
public class GameCoordinator : Singleton<GameCoordinator>
{
    public enum GameMode
    {
        Normal,
        ScoreAttack
    }

    [Header("Scenes")]
    public string loadingSceneName;
    public string mainMenuSceneName;
    public string[] floorSceneNames;
    public string[] floorNames;
    public string creditsSceneName;

    [Header("Floor Enemy Options")]
    public float[] enemyFloorHpMultipliers;

    [Header("Crystal Options")]
    public int warpCrystalCost;
    public int hintCrystalCost;

    [Header("Player Options")]
    public float playerHealthDefault = 6;
    public float playerHealthMax = 10;
    public float twoPlayerHPMultiplier = 1.5f;
    public int perkCrystalCost = 50;
    public int extraPerkCrystalCost = 50;

    [HideInInspector]
    public bool isTwoPlayer;
    [HideInInspector]
    public GameMode gameMode;

    [HideInInspector]
    public bool hasSaveData;
    [HideInInspector]
    public bool hasShownStartOverlay;
    [HideInInspector]
    public bool hasShownPowerOverlay;
    [HideInInspector]
    public bool hasShownDashOverlay;
    [HideInInspector]
    public bool hasShownMineTurretOverlay;
    [HideInInspector]
    public bool hasShownReviveOverlay;
    [HideInInspector]
    public bool hasBeatenGame;
    [HideInInspector]
    public int onePlayerLocalHighScore;
    [HideInInspector]
    public int twoPlayerLocalHighScore;
    [HideInInspector]
    public int furthestFloorReached;

    [HideInInspector]
    public bool roomActive;
    [HideInInspector]
    public PlayerController player1;
    [HideInInspector]
    public PlayerController player2;
    [HideInInspector]
    public RoomSpawnCoordinator activeRoom;
    [HideInInspector]
    public RoomNavigator roomNavigator;
    [HideInInspector]
    public int currentFloor;
    [HideInInspector]
    public int floorsBeatenThisRun;

    [HideInInspector]
    public float savedPlayer1Health;
    [HideInInspector]
    public float savedPlayer2Health;
    [HideInInspector]
    public float savedPlayer1Super;
    [HideInInspector]
    public float savedPlayer2Super;

    [HideInInspector]
    public int autoHealCount;

    protected override void Initialize()
    {
        base.Initialize();
        // Stays empty when no version was ever saved, which counts as a fresh install.
        string oldVersion = string.Empty;
        if(ES3.KeyExists("VersionNumber"))
        {
            oldVersion = ES3.Load<string>("VersionNumber");
        }

        if(oldVersion != Application.version)
        {
            // A missing earlier version, or one whose first character is '0', wipes progress; any
            // other change only records the new version.
            if(oldVersion == string.Empty || oldVersion[0] == '0')
            {
                ResetGame();
            }
            ES3.Save<string>("VersionNumber", Application.version);
        }
        
        // Loaded after the possible wipe, so a wiped save yields all defaults.
        hasSaveData = ES3.Load<bool>("HasSaveData", false);
        hasShownStartOverlay = ES3.Load<bool>("HasShownStartOverlay", false);
        hasShownPowerOverlay = ES3.Load<bool>("HasShownPowerOverlay", false);
        hasShownDashOverlay = ES3.Load<bool>("HasShownDashOverlay", false);
        hasShownMineTurretOverlay = ES3.Load<bool>("HasShownMineTurretOverlay", false);
        hasShownReviveOverlay = ES3.Load<bool>("HasShownReviveOverlay", false);
        hasBeatenGame = ES3.Load<bool>("HasBeatenGame", false);
        furthestFloorReached = ES3.Load<int>("FurthestFloorReached", 0);
        onePlayerLocalHighScore = ES3.Load<int>("OnePlayerLocalHighScore", 0);
        twoPlayerLocalHighScore = ES3.Load<int>("TwoPlayerLocalHighScore", 0);

        // Run counters start at 0 and aren't saved.
        currentFloor = 0;
        floorsBeatenThisRun = 0;
        autoHealCount = 0;
    }

    public void GoToNextFloor(bool floorBeaten)
    {
        currentFloor++;

        // Past the last scene the increment is undone and nothing loads. E.g. with 4 floor scenes
        // and currentFloor 3, it stays 3.
        if(currentFloor >= floorSceneNames.Length)
        {
            currentFloor--;
            return;
        }

        // Counts only floors that were beaten; PerkContainer scales experience by this count.
        if(floorBeaten)
        {
            floorsBeatenThisRun++;
        }

        // currentFloor rises by at most one per call, so a single step keeps the record level with
        // it.
        if(furthestFloorReached < currentFloor)
        {
            furthestFloorReached++;
            ES3.Save<int>("FurthestFloorReached", furthestFloorReached);
        }

        MenuPresenter.Instance.DestroyMenu(FindObjectOfType<GamePanel>());
        LoadingScreen.Instance.Show(floorSceneNames[currentFloor]);
    }

    public void RoomFinished(bool hadEnemies)
    {
        // Only the first finish of an active room counts. roomActive is cleared even for rooms
        // without enemies.
        if(!roomActive)
        {
            return;
        }

        roomActive = false;

        if(!hadEnemies)
        {
            return;
        }

        // -1 means no auto-heal pair; otherwise the value is how many enemy rooms must finish per
        // heal. E.g. with 3, every third cleared enemy room heals each active player by 1 and the
        // count restarts. A value of 0 heals after every enemy room.
        var healBonus = PerkContainer.Instance.HasMatchTwoBonus(MatchTwo.MatchTwoType.AutoHeal);
        if(healBonus >= 0)
        {
            autoHealCount++;
            if(autoHealCount >= healBonus)
            {
                if (player1 && player1.gameObject.activeInHierarchy)
                {
                    player1.GetComponent<PlayerHealth>().IncrementHealth(1, true, false);
                }

                if (player2 && player2.gameObject.activeInHierarchy)
                {
                    player2.GetComponent<PlayerHealth>().IncrementHealth(1, true, false);
                }
                autoHealCount = 0;
            }
        }
    }

    private IEnumerator WaitAndUnpause(float time)
    {
        // Unscaled wait, because scaled time doesn't advance while Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(time);
        Time.timeScale = 1;

        if (player1 && player1.gameObject.activeInHierarchy)
        {
            player1.GameUnpaused();
        }

        if (player2 && player2.gameObject.activeInHierarchy)
        {
            player2.GameUnpaused();
        }
    }

    public void setNewOnePlayerHighScoreIfHigher(int score)
    {
        // A tie doesn't overwrite; only a strictly higher score is stored and saved.
        if (score > onePlayerLocalHighScore)
        {
            onePlayerLocalHighScore = score;
            ES3.Save<int>("OnePlayerLocalHighScore", score);
        }
    }

    public void setNewTwoPlayerHighScoreIfHigher(int score)
    {
        if (score > twoPlayerLocalHighScore)
        {
            twoPlayerLocalHighScore = score;
            ES3.Save<int>("TwoPlayerLocalHighScore", score);
        }
    }

    public void UnpauseAfterTime(float time)
    {
        StartCoroutine(WaitAndUnpause(time));
    }

    public void ResetGame()
    {
        // Clears saved progress and overlay flags, but leaves the high scores and the stored
        // version.
        CurrencyContainer.Instance.Reset();

        ES3.Save<bool>("HasSaveData", false);
        ES3.Save<int>("FurthestFloorReached", 0);
        ES3.Save<bool>("HasShownStartOverlay", false);
        ES3.Save<bool>("HasShownPowerOverlay", false);
        ES3.Save<bool>("HasShownDashOverlay", false);
        ES3.Save<bool>("HasShownMineTurretOverlay", false);
        ES3.Save<bool>("HasShownReviveOverlay", false);
        ES3.Save<bool>("HasBeatenGame", false);

        hasSaveData = false;
        hasShownStartOverlay = false;
        hasShownPowerOverlay = false;
        hasShownDashOverlay = false;
        hasShownMineTurretOverlay = false;
        hasShownReviveOverlay = false;
        hasBeatenGame = false;
        furthestFloorReached = 0;

        DialogCoordinator.Instance.Reset();
    }

    public void ResetTutorial()
    {
        // Clears only the overlay flags, both saved and in memory; progress stays.
        ES3.Save<bool>("HasShownStartOverlay", false);
        ES3.Save<bool>("HasShownPowerOverlay", false);
        ES3.Save<bool>("HasShownDashOverlay", false);
        ES3.Save<bool>("HasShownMineTurretOverlay", false);
        ES3.Save<bool>("HasShownReviveOverlay", false);

        hasShownStartOverlay = false;
        hasShownPowerOverlay = false;
        hasShownDashOverlay = false;
        hasShownMineTurretOverlay = false;
        hasShownReviveOverlay = false;
    }
}
