/*
 * Sits beside a menu Button, Slider or Toggle. Selecting it plays the menu select sound and moves
 * the shared selection image onto it; deselecting hides that image. InitialSelect, used when a
 * menu gives itself focus, turns the sound off for that one selection. Reset clears what a pooled
 * menu kept from its last showing: the silenced sound and the visible highlight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuButton : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler
{
    private bool playSelectSound = true;

    public void OnPointerEnter(PointerEventData eventData)
    {
        GetComponent<Selectable>().Select();
    }

    /// <summary>
    /// InitialSelect turns the sound off for one selection; this restores it afterwards.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        if (playSelectSound)
        {
            MenuPresenter.Instance.PlayMenuSelect();
        }
        else
        {
            playSelectSound = true;
        }

        ShowHighlight(true);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        ShowHighlight(false);
    }

    /// <summary>
    /// Selecting an object that is already selected does nothing, so callers clear the
    /// EventSystem's selection first; otherwise the sound stays off for the next selection.
    /// </summary>
    public void InitialSelect()
    {
        playSelectSound = false;
        GetComponent<Selectable>().Select();
    }

    public void Reset()
    {
        playSelectSound = true;
        ShowHighlight(false);
    }

    private void ShowHighlight(bool shouldShow)
    {
        if (shouldShow)
        {
            MenuPresenter.Instance.SelectionImage.transform.position = transform.position;
        }

        MenuPresenter.Instance.SelectionImage.SetActive(shouldShow);
    }
}
