/*
 * On each pool spawn, picks a random sprite; the exclusive upper bound makes every element
 * reachable.
 */
using UnityEngine;

public class ChooseRandomSpriteOnSpawn : MonoBehaviour
{
    [SerializeField]
    Sprite[] machineGunSprites;

    void OnSpawned() {
        GetComponent<SpriteRenderer>().sprite = machineGunSprites[Random.Range(0, machineGunSprites.Length)];
    }
}
