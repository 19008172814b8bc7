/*
 * The end of the cake-defence game. When the fruit has eaten the cake, GameOver opens the game
 * over menu, stops game time and pauses every active player, as RoomSpawnCoordinator's
 * ShowGameOverMenu does. Health keeps dropping on later fruit hits, so GameOver is called again;
 * those calls do nothing, which keeps each player's saved control state from being overwritten.
 */
using UnityEngine;

public partial class Cake
{
    private bool gameIsOver;

    void GameOver()
    {
        if (gameIsOver)
        {
            return;
        }
        gameIsOver = true;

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
}
