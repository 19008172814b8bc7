/*
 * Polls every frame and destroys its GameObject once the AudioSource isn't playing; a paused or
 * never-started source counts as finished too.
 */
using UnityEngine;

public class DestroyOnFinishPlaying : MonoBehaviour
{
    AudioSource audioSource;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    void Update()
    {
        //Once the clip has finished playing, destroy the gameObject
        if (!audioSource.isPlaying) {
            Destroy(gameObject);
        }
    }
}
