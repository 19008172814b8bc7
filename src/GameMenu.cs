/*
 * Shared base for game menus. It supplies the exit button that subclasses such as
 * DialogChoicesMenu hook up.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class GameMenu : MonoBehaviour
{
    public Button exitMenuButton;
}
