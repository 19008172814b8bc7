/*
 * Marks the Canvas in a scene that menus are spawned under. MenuPresenter looks for it and uses
 * the Canvas beside it; a scene without one gets a canvas made from MenuPresenter's prefab.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class MenuCanvas : MonoBehaviour
{
}
