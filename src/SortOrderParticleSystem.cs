/*
 * Applies the same screen-height sort as SortOrderByYPosition to the first ParticleSystemRenderer
 * among its children, found again every frame. It samples half a unit lower, plus yModifier.
 */
using UnityEngine;

//To render sprites that are behind other sprites if they're placed lower on the screen, such as walls, props, etc.
public class SortOrderParticleSystem : MonoBehaviour
{
    [SerializeField]
    float yModifier;

    void LateUpdate() {
        GetComponentInChildren<ParticleSystemRenderer>().sortingOrder = -(int)(Camera.main.WorldToScreenPoint(new Vector3(transform.position.x, transform.position.y - .5f + yModifier, transform.position.z)).y);
    }
}
