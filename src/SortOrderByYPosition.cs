/*
 * Sets the sprite's sorting order to minus its screen-space height in pixels, so lower sprites
 * draw in front, and copies that layer and order onto a LightingSpriteRenderer2D when one is
 * present.
 */
using UnityEngine;

//To render sprites that are behind other sprites if they're placed lower on the screen, such as walls, props, etc.
public class SortOrderByYPosition : MonoBehaviour
{
    [SerializeField]
    public float yModifier;

    SpriteRenderer spriteRenderer;
    LightingSpriteRenderer2D lightingSpriteRenderer;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        lightingSpriteRenderer = GetComponent<LightingSpriteRenderer2D>();
    }

    //Needs to be late update because other objects have tendancies to spin y quickly. 

    void LateUpdate() {
        if (spriteRenderer) {
            // A point 300 pixels up gets order -300 and one at 500 gets -500, so the lower one
            // draws on top; yModifier moves the sampled point in world units.
            spriteRenderer.sortingOrder = -(int)(Camera.main.WorldToScreenPoint(new Vector3(transform.position.x, transform.position.y + yModifier, transform.position.z)).y);
            if (lightingSpriteRenderer) {
                lightingSpriteRenderer.sortingLayer = spriteRenderer.sortingLayerName;
                lightingSpriteRenderer.sortingOrder = spriteRenderer.sortingOrder;
            }        
        }
    }
}
