/*
 * Sets and shows a left and a right portrait image from a fixed set of groom and bride sprites,
 * with dead variants. Both portraits start hidden on spawn and are shown separately by the Enable
 * methods.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PortraitGUIHandler : MonoBehaviour
{
    // portraits
    [SerializeField] private Image leftPortrait;
    [SerializeField] private Image rightPortrait;
    // sprites
    [SerializeField] private Sprite groomSprite;
    [SerializeField] private Sprite brideSprite;
    [SerializeField] private Sprite groomDeadSprite;
    [SerializeField] private Sprite brideDeadSprite;

    public void EnableLeftPortrait()
	{
        leftPortrait.enabled = true;
	}

    public void EnableRightPortrait()
    {
        rightPortrait.enabled = true;
    }

    /// <summary>
    /// Only the sprites trade places; each image keeps its own enabled state.
    /// </summary>
    public void SwapSides()
    {
        Sprite temp = leftPortrait.sprite;
        leftPortrait.sprite = rightPortrait.sprite;
        rightPortrait.sprite = temp;
    }

    /// <summary>
    /// Any value other than "Groom", including null, selects the bride sprite.
    /// </summary>
    public void SetLeftPortrait(string characterType)
    {
        if (characterType == "Groom")
        {
            leftPortrait.sprite = groomSprite;
        } else
        {
            leftPortrait.sprite = brideSprite;
        }
    }

    public void SetRightPortrait(string characterType)
    {
        if (characterType == "Groom")
        {
            rightPortrait.sprite = groomSprite;
        }
        else
        {
            rightPortrait.sprite = brideSprite;
        }
    }

    /// <summary>
    /// The dead sprites may be unassigned. "Groom" without a groom dead sprite falls through to the
    /// bride dead sprite, and with no bride dead sprite either, the portrait keeps its current
    /// sprite.
    /// </summary>
    public void SetLeftDead(string characterType)
    {
        if (characterType == "Groom" && groomDeadSprite)
        {
            leftPortrait.sprite = groomDeadSprite;
        } else if (brideDeadSprite)
		{
            leftPortrait.sprite = brideDeadSprite;
        }
    }

    public void SetRightDead(string characterType)
    {
        if (characterType == "Groom" && groomDeadSprite)
        {
            rightPortrait.sprite = groomDeadSprite;
        }
        else if (brideDeadSprite)
        {
            rightPortrait.sprite = brideDeadSprite;
        }
    }

    private void OnSpawned()
    {
        // Both portraits start hidden on each spawn until an Enable method is called.
        leftPortrait.enabled = false;
        rightPortrait.enabled = false;
    }
}
