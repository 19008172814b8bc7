/*
 * The in-game HUD frame, spawned as a menu so MenuPresenter can keep the perk menu beneath it. The
 * HUD handlers (score, experience, power, crystals, portraits, health) are its children and reset
 * themselves when it is spawned. The frame sprite can be swapped during play (the final boss turns
 * it white), so the sprite it started with is captured once in Awake and put back on every spawn.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamePanel : GameMenu
{
    public Image panelFrameImage;

    Sprite originalFrameSprite;

    private void Awake()
    {
        originalFrameSprite = panelFrameImage.sprite;
    }

    private void OnSpawned()
    {
        panelFrameImage.sprite = originalFrameSprite;
    }
}
