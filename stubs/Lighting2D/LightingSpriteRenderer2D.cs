// Stand-in for the 2D lighting asset: a lit copy of a sprite that mirrors its flip and sorting.
using UnityEngine;

public class LightingSpriteRenderer2D : MonoBehaviour
{
    public enum Type
    {
        Particle,
        WhiteMask,
        BlackMask
    }

    public Type type = Type.Particle;
    public bool flipX;
    public string sortingLayer = "Default";
    public int sortingOrder;
}
