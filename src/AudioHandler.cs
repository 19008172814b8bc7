/*
 * A lazily created, scene-persistent audio singleton for sound effects and a music track that can
 * open with an intro. Each effect gets a new child GameObject whose AudioSource plays at once and
 * destroys itself when done. A dictionary keyed by clip tracks those objects, so a repeated clip
 * quiets its earlier copies. Music uses one AudioSource on the handler; the intro-to-loop handoff
 * and fades run as coroutines, which PlayMusic and FadeMusic cancel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioHandler : MonoBehaviour
{
    private static AudioHandler instance;

    public AudioMixer audioMixer;

    //Dictionary of Lists of AudioSources. If the dict doesn't have the List for that AudioClip yet, add one and play, else, modify the list and play the new gameobject.
    Dictionary<AudioClip, ArrayList> audioClipDictionary;

    AudioSource musicAudioSource;

    /// <summary>
    /// The track to loop after the intro, and the intro most recently started (null once music
    /// without one takes over); PlayMusic compares against startClip so it doesn't restart an
    /// intro already in place.
    /// </summary>
    AudioClip loopClip;
    AudioClip startClip;

    Coroutine fadeCoroutine;

    public static AudioHandler Instance {
        get {
            if (instance) { return instance; }

            // AddComponent runs Awake at once, so the clip dictionary exists before the instance
            // is returned.
            instance = new GameObject("AudioHandler").AddComponent<AudioHandler>();

            instance.audioMixer = Resources.Load("AudioMixer") as AudioMixer;
            // Converts the saved linear volume to decibels: 1 gives 0 dB, 0.5 about -6 dB, 0.1
            // gives -20 dB.
            instance.audioMixer.SetFloat("MusicVolume", Mathf.Log10(PlayerPrefs.GetFloat("MusicVolume", 1)) * 20);
            instance.audioMixer.SetFloat("SFXVolume", Mathf.Log10(PlayerPrefs.GetFloat("SFXVolume", 1)) * 20);


            DontDestroyOnLoad(instance);
            return instance;
        }
    }

    void Start() {
        audioMixer.SetFloat("MusicVolume", Mathf.Log10(PlayerPrefs.GetFloat("MusicVolume", 1)) * 20);
        audioMixer.SetFloat("SFXVolume", Mathf.Log10(PlayerPrefs.GetFloat("SFXVolume", 1)) * 20);
    }

    public void Reset() {
        if (musicAudioSource && musicAudioSource.isPlaying) {
            musicAudioSource.Stop();
        }

        loopClip = null;
        startClip = null;
        if (musicAudioSource) {
            musicAudioSource.clip = null;
        }

        // Replacing the dictionary drops tracking of sounds already playing; they keep playing and
        // destroy themselves as usual.
        audioClipDictionary = new Dictionary<AudioClip, ArrayList>();
    }

    public void PlayClipAtLocation(AudioClip clip, Vector3 positionToPlayFrom, float volume, float pitchBasis = 1, bool randomPitch = true) {
        
        //This is a safety check, but cuts down on cheap sound effects being very loud
        if (audioClipDictionary.ContainsKey(clip)) {
            ArrayList clipObjects = audioClipDictionary[clip];
            
            //Remove the Null objects from the list before reducing volume
            ArrayList placeHolderList = new ArrayList();
            // The bool test uses Unity's null check, which is false for GameObjects already
            // destroyed by DestroyOnFinishPlaying.
            foreach (GameObject go in clipObjects) {
                if (go) {
                    placeHolderList.Add(go);
                }
            }

            clipObjects = placeHolderList;
            audioClipDictionary[clip] = clipObjects;

            //Decrease the volume of all other chords being played, for organizational purposes.
            foreach (GameObject go in clipObjects) {
                var goAudioSource = go.GetComponent<AudioSource>();
                // Every live copy is scaled by 0.2 divided by the copy count, while the new copy
                // keeps its full volume: two copies at 0.5 each drop to 0.05.
                goAudioSource.volume = goAudioSource.volume * .2f / clipObjects.Count;            
            }

            //Create a new object
            clipObjects.Add(CreateNewAudioGameObject(clip, positionToPlayFrom, volume, pitchBasis, randomPitch));
        } 
        else {
            ArrayList clipObjects = new ArrayList();
            clipObjects.Add(CreateNewAudioGameObject(clip, positionToPlayFrom, volume, pitchBasis, randomPitch));
            audioClipDictionary.Add(clip, clipObjects);
        }      
    }

    public void PlayMusic(AudioClip startMusic, AudioClip loopMusic, float volume) {
        // This also ends a pending intro-to-loop wait, which the branches below restart when it is
        // still needed.
        StopAllCoroutines(); //Stop a fade back coroutine, if there is one.

        //Find the music audio source
        if (!musicAudioSource) {
            musicAudioSource = gameObject.AddComponent<AudioSource>();
            musicAudioSource.outputAudioMixerGroup = audioMixer.FindMatchingGroups("Music")[0];
        }

        //Stop a fade back coroutine, if there is one, and put back the volume it was lowering.
        if (fadeCoroutine != null) {
            StopCoroutine(fadeCoroutine);
            fadeCoroutine = null;
            musicAudioSource.volume = volume;
        }

        //If there is a start music
        if (startMusic && startMusic != startClip) {
            //Play it, if its not already playing
            if (musicAudioSource.isPlaying) {
               musicAudioSource.Stop();
            }

            loopClip = loopMusic;
            startClip = startMusic;
            musicAudioSource.volume = volume;
            musicAudioSource.loop = false;
            musicAudioSource.clip = startMusic;
            musicAudioSource.Play();

            //Set to loop music when start music is done, if there is loopMusic
            if (loopClip) {
                StartCoroutine(WaitForStartMusicEnd());
            }
        }
        else {
            // Switches to loopMusic unless it is already the clip and playing or the intro is still
            // in place, so repeated calls with the same loop keep playing without a restart, and a
            // loop that was faded out and stopped starts again.
            if (musicAudioSource.clip != startClip || musicAudioSource.clip == null) {
                if (musicAudioSource.clip != loopMusic || !musicAudioSource.isPlaying) {
                    if (musicAudioSource.isPlaying) {
                        musicAudioSource.Stop();
                    }
                    loopClip = loopMusic;
                    // Music without an intro leaves none in place, so a later request with an
                    // intro plays it again.
                    startClip = startMusic;
                    musicAudioSource.volume = volume;
                    musicAudioSource.clip = loopMusic;
                    musicAudioSource.loop = true;
                    musicAudioSource.Play();
                    return;
                }
            }
            //if the currentClip was just the start clip, we still need to set the loopMusic
            if (musicAudioSource.clip == startClip) {
                loopClip = loopMusic;
                StartCoroutine(WaitForStartMusicEnd());
            }
        }
    }

    public void FadeMusic(float musicFadeDuration) {
        // This cancels any intro wait, so a fade that starts during an intro never switches to the
        // loop.
        StopAllCoroutines();

        // Before any music has played there is no music source and nothing to fade.
        if (!musicAudioSource) {
            return;
        }

        fadeCoroutine = StartCoroutine(FadeOutMusic(musicFadeDuration));
    }

    IEnumerator FadeOutMusic(float musicFadeDuration) {
        float startVolume = musicAudioSource.volume;
        while (musicAudioSource.volume > 0) {
            // Each frame removes a share in proportion to unscaled time, so the fade lasts about
            // musicFadeDuration even when paused: 0.8 over 2 s at 60 fps loses about 0.0067 per
            // frame and ends after roughly 120 frames.
            musicAudioSource.volume -= startVolume * Time.unscaledDeltaTime / musicFadeDuration;
            yield return null;
        }

        musicAudioSource.Stop();
        // Restores the starting volume once the source has stopped, so the fade leaves no lasting
        // change to the source.
        musicAudioSource.volume = startVolume;
        fadeCoroutine = null;
    }

    IEnumerator WaitForStartMusicEnd() {
        // Any stop ends this wait, not only the intro finishing, and the loop clip then starts.
        while (musicAudioSource.isPlaying) {
            yield return null;
        }

        musicAudioSource.clip = loopClip;
        musicAudioSource.loop = true;
        musicAudioSource.Play();
    }

    private void Awake()
    {
        audioClipDictionary = new Dictionary<AudioClip, ArrayList>();
    }

    GameObject CreateNewAudioGameObject(AudioClip clip, Vector3 positionToPlayFrom, float volume, float pitchBasis, bool shouldVaryPitch) {
        GameObject go = new GameObject();
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.playOnAwake = true;
        // With variation, a basis of 1 gives a pitch between 0.95 and 1.05.
        source.pitch = shouldVaryPitch ? Random.Range(pitchBasis - .05f, pitchBasis + .05f) : pitchBasis;
        source.spatialBlend = .5f;
        source.dopplerLevel = 0;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.spread = 0;
        go.transform.position = positionToPlayFrom;
        // Parenting to the persistent handler keeps the sound alive across scene loads.
        go.transform.parent = transform;
        go.AddComponent<DestroyOnFinishPlaying>();
        source.outputAudioMixerGroup = audioMixer.FindMatchingGroups("SFX")[0];

        source.Play();

        return go;
    }
}
