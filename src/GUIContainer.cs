/*
 * Gives global access to the HUD handlers in the current scene. The container is created on first
 * use and kept across scene loads. Each property finds its handler with FindObjectOfType on first
 * access and caches it. Unity's null comparison treats destroyed objects as null, so after a scene
 * change each property searches again.
 */
using UnityEngine;

public class GUIContainer : MonoBehaviour
{
    private static GUIContainer instance;

    private HealthGUIHandler _healthGUIHandler;
    private PortraitGUIHandler _portraitGUIHandler;
    private ScoreGUIHandler _scoreGUIHandler;
    private XPGUIHandler _xpGUIHandler;
    private SuperGUIHandler _superGUIHandler;
    private CrystalGUIHandler _crystalGUIHandler;
    private CinematicBars _blackBars;

    public static GUIContainer Instance
    {
        get
        {
            // Unity's boolean check is also false for a destroyed component, so a destroyed
            // container is replaced by a new one.
            if (instance)
            {
                return instance;
            }

            instance = new GameObject("GUIContainer").AddComponent<GUIContainer>();
            // Keeps the container across scene loads; only the cached handler references go stale.
            DontDestroyOnLoad(instance);
            return instance;
        }
    }

    public HealthGUIHandler HealthGUI
    {
        get
        {
            // While the scene has no HealthGUIHandler, this returns null and searches again on
            // every access; the other properties behave the same way.
            if(_healthGUIHandler == null)
            {
                _healthGUIHandler = FindObjectOfType<HealthGUIHandler>();
            }
            return _healthGUIHandler;
        }
    }

    public PortraitGUIHandler PortraitGUI
    {
        get
        {
            if (_portraitGUIHandler == null)
            {
                _portraitGUIHandler = FindObjectOfType<PortraitGUIHandler>();
            }
            return _portraitGUIHandler;
        }
    }

    public ScoreGUIHandler ScoreGUI
    {
        get
        {
            if (_scoreGUIHandler == null)
            {
                _scoreGUIHandler = FindObjectOfType<ScoreGUIHandler>();
            }
            return _scoreGUIHandler;
        }
    }

    public XPGUIHandler XPGUI
    {
        get
        {
            if (_xpGUIHandler == null)
            {
                _xpGUIHandler = FindObjectOfType<XPGUIHandler>();
            }
            return _xpGUIHandler;
        }
    }

    public SuperGUIHandler SuperGUI
    {
        get
        {
            if (_superGUIHandler == null)
            {
                _superGUIHandler = FindObjectOfType<SuperGUIHandler>();
            }
            return _superGUIHandler;
        }
    }

    public CrystalGUIHandler CrystalGUI
    {
        get
        {
            if (_crystalGUIHandler == null)
            {
                _crystalGUIHandler = FindObjectOfType<CrystalGUIHandler>();
            }
            return _crystalGUIHandler;
        }
    }

    public CinematicBars BlackBars
    {
        get
        {
            if (_blackBars == null)
            {
                _blackBars = FindObjectOfType<CinematicBars>();
            }
            return _blackBars;
        }
    }
}
