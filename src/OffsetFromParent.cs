/*
 * After the parent moves each frame, pins the object at the parent's position plus fixed x and y
 * offsets, ignoring rotation and scale.
 */
using UnityEngine;

public class OffsetFromParent : MonoBehaviour
{
    [SerializeField]
    float xOffset;

    [SerializeField]
    float yOffset;

    void LateUpdate()
    {
        transform.position = new Vector3(transform.parent.position.x + xOffset, transform.parent.position.y + yOffset, transform.parent.position.z);
    }
}
