// Stand-in for the 2D lighting asset: a light; `enabled` turns it on or off.
using UnityEngine;

public class LightingSource2D : MonoBehaviour
{
}
