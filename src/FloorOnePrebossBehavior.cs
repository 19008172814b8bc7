/*
 * Room-end action for the floor one pre-boss room. After musicFadeWaitTime real seconds the music
 * fades. Once the fade plus lightTurnOnWaitTime has passed, each light in turn has its children
 * activated and its Animator enabled, and a clip plays at its position, one scaled second apart.
 * Only after the last light does it run TellRoomSpawnCoordinatorFinished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FloorOnePrebossBehavior : RoomEndBehavior
{
    [Header("Floor 1 Preboss")]
    [SerializeField] private GameObject[] lights;
    [SerializeField] private AudioClip lightTurnOnAudioClip;
    [SerializeField] private float lightTurnOnVolume;
    [SerializeField] private float musicFadeWaitTime = 2f;
    [SerializeField] private float musicFadeDuration = 2f;
    [SerializeField] private float lightTurnOnWaitTime = 1f;

    public override void PerformRoomEndAction()
    {
        StartCoroutine(FadeMusic());
    }

    IEnumerator FadeMusic()
    {
        yield return new WaitForSecondsRealtime(musicFadeWaitTime);
        AudioHandler.Instance.FadeMusic(musicFadeDuration);
        StartCoroutine(ShowLights());
    }

    IEnumerator ShowLights()
    {
        // With the defaults, the first light comes on 2 + 1 = 3 real seconds after the fade
        // starts, so after the music is gone. Every entry in lights must have an Animator.
        yield return new WaitForSecondsRealtime(musicFadeDuration + lightTurnOnWaitTime);
        foreach (GameObject light in lights)
        {
            foreach (Transform t in light.transform)
            {
                t.gameObject.SetActive(true);
            }
            light.GetComponent<Animator>().enabled = true;
            AudioHandler.Instance.PlayClipAtLocation(lightTurnOnAudioClip, light.transform.position, lightTurnOnVolume);
            yield return new WaitForSeconds(1f);
        }

        StartCoroutine(TellRoomSpawnCoordinatorFinished());
    }
}
