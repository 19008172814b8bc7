/*
 * Shows the end-of-run score screen. When the pooled menu is spawned, it resets both displayed
 * scores, updates and shows the stored high score, and starts one count-up coroutine per player
 * plus a sound coroutine. The sound coroutine keeps ticking until both count-ups have set their
 * finished flags. Every number is drawn digit by digit by picking sprites from numberSprites. All
 * waits use WaitForSecondsRealtime, so the count runs whatever the time scale is.
 */
using PathologicalGames;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DeathMenu : GameMenu
{
    // Buttons
    public Button quitGameButton;
    public Button restartLevelButton;
    public Button quitToMainMenuButton;

    // Score
    [SerializeField]
    private FloatUpText floatUpText;
    [SerializeField]
    private GameObject p2ScoreContainer;
    [SerializeField]
    private Sprite[] numberSprites;
    [SerializeField]
    private Image[] p1ScoreSprites;
    [SerializeField]
    private Image[] p2ScoreSprites;
    [SerializeField]
    private Text highScoreText;
    [SerializeField]
    private Image[] highScoreSprites;
    [SerializeField]
    private AudioClip countUpSound;
    [SerializeField]
    private float countUpSoundVolume = 0.5f;
    private int p1Score;
    private int p2Score;
    private bool p1ScoreIsFinished;
    private bool p2ScoreIsFinished;

    /// <summary>
    /// Button listeners are added once here. The per-showing reset is done in OnSpawned, because
    /// the pooled menu object is reused.
    /// </summary>
    private void Awake()
    {
        quitGameButton.onClick.AddListener(() => {
            MenuPresenter.Instance.PlayMenuClick();
            Application.Quit();
        } );

        quitToMainMenuButton.onClick.AddListener(() => {
            MenuPresenter.Instance.PlayMenuClick();
            MenuPresenter.Instance.LoadMainMenuScene();
        } );

        restartLevelButton.onClick.AddListener(() => {
            MenuPresenter.Instance.PlayMenuClick();
            MenuPresenter.Instance.RestartFromBeginning();
        } );
    }

    /// <summary>
    /// Runs each time PoolManager spawns this menu, so every showing starts from zeroed scores and
    /// cleared finished flags.
    /// </summary>
    private void OnSpawned()
    {
        // Clearing the selection first lets InitialSelect give the restart button a fresh
        // selection rather than keeping focus from the previous screen.
        EventSystem.current.SetSelectedGameObject(null);
        restartLevelButton.GetComponent<MenuButton>().InitialSelect();

        if (GameCoordinator.Instance.gameMode == GameCoordinator.GameMode.Normal) {
            if (!GameCoordinator.Instance.hasSaveData) {
                ES3.Save<bool>("HasSaveData", true);
                GameCoordinator.Instance.hasSaveData = true;
            }
        }

        // Score / Crystals

        // Reset score
        p1Score = 0;
        p2Score = 0;
        // Draws zeros at once, because the count-up coroutines wait 0.5 s before their first
        // update.
        UpdateP1ScoreSprites();
        p1ScoreIsFinished = false;
        StartCoroutine(CountUpP1Score());
        if (GameCoordinator.Instance.isTwoPlayer) {
            p2ScoreIsFinished = false;
            UpdateP2ScoreSprites();
            p2ScoreContainer.SetActive(true);
            StartCoroutine(CountUpP2Score());

            // Update high score
            GameCoordinator.Instance.setNewTwoPlayerHighScoreIfHigher(GUIContainer.Instance.ScoreGUI.leftPointValue);
            // The same check runs on each player's score separately, so the stored two-player high
            // score is the larger single score, never the sum of both.
            GameCoordinator.Instance.setNewTwoPlayerHighScoreIfHigher(GUIContainer.Instance.ScoreGUI.rightPointValue);
            UpdateHighScoreSprites(GameCoordinator.Instance.twoPlayerLocalHighScore);
        }
        else {
            // Marked finished up front so the sound loop in PlayScoreSound waits only on player 1.
            p2ScoreIsFinished = true;
            p2ScoreContainer.SetActive(false);

            // Update high score
            GameCoordinator.Instance.setNewOnePlayerHighScoreIfHigher(GUIContainer.Instance.ScoreGUI.leftPointValue);
            UpdateHighScoreSprites(GameCoordinator.Instance.onePlayerLocalHighScore);
        }
        StartCoroutine(PlayScoreSound());
    }

    private IEnumerator ShowCrystalIncrease()
    {
        CurrencyContainer.Instance.AddFloorCrystals();
        yield break;
    }

    private IEnumerator CountUpP1Score()
    {
        // The target is read once when the coroutine starts, so later changes to the score GUI are
        // not picked up by this count.
        int targetScore = GUIContainer.Instance.ScoreGUI.leftPointValue;

        yield return new WaitForSecondsRealtime(0.5f);

        // Start count up
        if (targetScore > 0) {
            // Starting from 50 is needed because a value of 0 or 4 multiplied by 1.2 and truncated
            // never grows. For a target of 200 the screen shows 50, 60, 72, 86, 103, 123, 147,
            // 176, and then 211 exits the loop and is replaced by 200. A target below 50 skips the
            // loop and is shown directly.
            p1Score = 50;
        }
        while (p1Score < targetScore) {
            UpdateP1ScoreSprites();

            p1Score = (int)(p1Score * 1.2);

            yield return new WaitForSecondsRealtime(0.02f);
        }

        // End at correct score
        p1Score = targetScore;
        UpdateP1ScoreSprites();
        p1ScoreIsFinished = true;
    }

    private IEnumerator CountUpP2Score()
    {
        int targetScore = GUIContainer.Instance.ScoreGUI.rightPointValue;

        yield return new WaitForSecondsRealtime(0.5f);

        // Start count up
        if (targetScore > 0) {
            p2Score = 50;
        }
        while (p2Score < targetScore) {
            UpdateP2ScoreSprites();

            p2Score = (int)(p2Score * 1.2);

            yield return new WaitForSecondsRealtime(0.02f);
        }

        p2Score = targetScore;
        UpdateP2ScoreSprites();
        p2ScoreIsFinished = true;
    }

    private IEnumerator PlayScoreSound()
    {
        yield return new WaitForSecondsRealtime(0.5f);

        // Plays a tick every 0.02 s, the same step as the count-ups, until both finished flags are
        // true.
        while (!p1ScoreIsFinished || !p2ScoreIsFinished) {
            AudioHandler.Instance.PlayClipAtLocation(countUpSound, Vector3.zero, countUpSoundVolume);

            yield return new WaitForSecondsRealtime(0.02f);
        }

        // One last tick marks the final value, but only if either player actually has a score.
        if (p1Score != 0 || p2Score != 0) {
            AudioHandler.Instance.PlayClipAtLocation(countUpSound, Vector3.zero, countUpSoundVolume);
        }
    }

    private void UpdateP1ScoreSprites()
    {
        for (int i = 0; i < p1ScoreSprites.Length; i++) {
            // Digit positions are 1-based, so sprite 0 shows the ones digit, sprite 1 the tens,
            // and so on. Any digits beyond the array length are not shown.
            p1ScoreSprites[i].sprite = numberSprites[GetNthDigit(p1Score, i + 1)];
        }
    }

    private void UpdateP2ScoreSprites()
    {
        for (int i = 0; i < p2ScoreSprites.Length; i++) {
            p2ScoreSprites[i].sprite = numberSprites[GetNthDigit(p2Score, i + 1)];
        }
    }

    private void UpdateHighScoreSprites(int score)
    {
        for (int i = 0; i < highScoreSprites.Length; i++) {
            highScoreSprites[i].sprite = numberSprites[GetNthDigit(score, i + 1)];
        }
    }

    private int GetNthDigit(int number, int digit)
    {
        // Divides by a power of ten and keeps the remainder. For 4725 with digit 3: 4725 / 100 =
        // 47.25, then % 10 = 7.25, truncated to 7.
        return (int)((number / Mathf.Pow(10, digit - 1)) % 10);
    }
}
