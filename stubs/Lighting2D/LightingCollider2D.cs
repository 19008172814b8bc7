// Stand-in for the 2D lighting asset: a shadow caster; `enabled` turns it on or off.
using UnityEngine;

public class LightingCollider2D : MonoBehaviour
{
}
