// Stand-in for the 2D lighting asset: the scene's lighting settings.
using UnityEngine;

public class LightingManager2D : MonoBehaviour
{
    public Color darknessColor = new Color(0f, 0f, 0f, 1f);
}
