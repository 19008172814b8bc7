/*
 * Keeps UI focus from being lost. Each LateUpdate it remembers the selected object, and whenever
 * the selection becomes null it reselects the object it remembered.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EventSystemRefocus : MonoBehaviour
{
    GameObject lastSelected;

    void LateUpdate()
    {
        if (EventSystem.current && EventSystem.current.currentSelectedGameObject == null) {
            EventSystem.current.SetSelectedGameObject(lastSelected);
        }
        else if (EventSystem.current) {
            lastSelected = EventSystem.current.currentSelectedGameObject;
        }
    }

    // Need this for some reason or it seems to sort of save data across level loads
    private void OnDisable()
    {
        lastSelected = null;
    }
}
