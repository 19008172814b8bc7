/*
 * The host's typed commands and its screen as text. A command is an action name, pressed for one
 * frame ("UISubmit", "2 UISubmit" for player 2; an axis takes a value: "UIVertical -1"), "hold
 * <action> <value>" (held until set to 0), or "wait <seconds>" (frames of 1/60 s). After a press
 * or a hold a few frames run. Screen() lists the canvas children that are active, in drawing
 * order, with their visible texts and values, and the selected element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class HostConsole
{
    public const float FrameTime = 1f / 60f;
    public const int FramesAfterCommand = 12;

    static readonly string[] Buttons = { "UISubmit", "UICancel", "Pause", "Status", "Interact", "Fire", "Dash", "Super", "Heal", "Ability" };
    static readonly string[] Axes = { "UIHorizontal", "UIVertical", "Move Horizontal", "Move Vertical", "Look Horizontal", "Look Vertical" };
    static readonly Regex Tags = new Regex("</?[A-Za-z#][^<>]*>");

    #region Commands
    /// <summary>
    /// Runs one command line and its frames; returns null, or the reason it was refused (then
    /// nothing changed).
    /// </summary>
    public static string Execute(string line)
    {
        var words = new List<string>((line ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        if (words.Count == 0)
        {
            return "refused: empty line (try UISubmit, 2 UISubmit, UIVertical -1, hold Fire 1, wait 1)";
        }

        int playerId = 0;
        if ((words[0] == "1" || words[0] == "2") && words.Count > 1)
        {
            playerId = words[0] == "1" ? 0 : 1;
            words.RemoveAt(0);
        }

        if (words[0] == "wait")
        {
            if (words.Count != 2 || !TryNumber(words[1], out float seconds) || seconds < 0)
            {
                return "refused: wait takes one number of seconds, e.g. wait 1.5";
            }
            Frames((int)Math.Round(seconds / FrameTime));
            return null;
        }

        bool hold = words[0] == "hold";
        if (hold)
        {
            words.RemoveAt(0);
        }
        float value = 0;
        bool hasValue = words.Count > 1 && TryNumber(words[words.Count - 1], out value);
        if (hasValue)
        {
            words.RemoveAt(words.Count - 1);
        }

        string action = Find(Buttons, words) ?? Find(Axes, words);
        if (action == null)
        {
            return "refused: unknown action '" + string.Join(" ", words) + "' (buttons: " + string.Join(", ", Buttons)
                + "; axes: " + string.Join(", ", Axes) + ")";
        }
        bool axis = Array.IndexOf(Axes, action) >= 0;
        if ((hold || axis) && !hasValue)
        {
            return "refused: give a value, e.g. " + (hold ? "hold " : "") + action + (axis ? " -1" : " 1");
        }

        Player player = ReInput.players.GetPlayer(playerId);
        if (hold && axis)
        {
            player.SetAxis(action, value);
        }
        else if (hold)
        {
            player.SetButton(action, value != 0);
        }
        else if (axis)
        {
            player.SetAxis(action, value);
            Frames(1);
            player.SetAxis(action, 0);
            Frames(FramesAfterCommand - 1);
            return null;
        }
        else
        {
            player.Press(action);
        }
        Frames(FramesAfterCommand);
        return null;
    }

    /// <summary>
    /// Runs frames of 1/60 s, stopping once the game asks to quit.
    /// </summary>
    public static void Frames(int count)
    {
        for (int i = 0; i < count && !Application.isQuitRequested; i++)
        {
            EngineLoop.Frame(FrameTime);
        }
    }

    static bool TryNumber(string word, out float value)
    {
        return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    // Matches case and spaces loosely: "movehorizontal" is "Move Horizontal".
    static string Find(string[] names, List<string> words)
    {
        string wanted = string.Concat(words).ToLowerInvariant();
        foreach (string name in names)
        {
            if (name.Replace(" ", "").ToLowerInvariant() == wanted)
            {
                return name;
            }
        }
        return null;
    }
    #endregion

    #region Screen
    /// <summary>
    /// The scene, then one line per open menu (the active children of each canvas, back to front):
    /// texts in quotes, [buttons], sliders and toggles with their values, named images (bars with
    /// their fill); ">" marks the selected element, named again on the last line.
    /// </summary>
    public static string Screen()
    {
        var text = new StringBuilder();
        text.Append("== ").Append(SceneManager.loadedSceneName)
            .Append(Time.timeScale == 0 ? " (paused)" : "").AppendLine(" ==");
        GameObject selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
        foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
        {
            foreach (Transform child in canvas.transform)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    var parts = new List<string>();
                    Describe(child, selected, parts);
                    text.Append(Name(child.gameObject)).Append(": ").AppendLine(string.Join("  ", parts));
                }
            }
        }
        text.Append("selected: ");
        if (selected == null)
        {
            text.Append("none");
        }
        else
        {
            text.Append(Label(selected.transform) ?? Name(selected)).Append(selected.activeInHierarchy ? "" : " (hidden)");
        }
        return text.ToString();
    }

    static void Describe(Transform t, GameObject selected, List<string> parts)
    {
        GameObject go = t.gameObject;
        string mark = go == selected ? ">" : "";
        Selectable selectable = go.GetComponent<Selectable>();
        if (selectable && selectable.isActiveAndEnabled)
        {
            string label = Label(t) ?? Name(go);
            if (selectable is Slider slider)
            {
                parts.Add(mark + label + "=" + slider.value.ToString("0.00", CultureInfo.InvariantCulture));
            }
            else if (selectable is Toggle toggle)
            {
                parts.Add(mark + label + "=" + (toggle.isOn ? "on" : "off"));
            }
            else
            {
                parts.Add(mark + "[" + label + "]" + (selectable.interactable ? "" : "(off)"));
            }
            return;
        }

        string digits = Digits(t);
        if (digits != null)
        {
            parts.Add(go.name + "=" + digits);
            return;
        }

        string shown = Shown(go);
        if (!string.IsNullOrEmpty(shown))
        {
            parts.Add(char.IsDigit(shown[0]) && double.TryParse(shown, out _) ? go.name + "=" + shown : "\"" + shown + "\"");
        }

        Image image = go.GetComponent<Image>();
        if (image && image.isActiveAndEnabled)
        {
            if (go.name.EndsWith("Bar"))
            {
                parts.Add(go.name + "=" + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
            }
            else if (image.sprite && image.sprite.name != "" && go.name != "Digit")
            {
                parts.Add(go.name + "=" + image.sprite.name + (image.color.a < 1 ? " (dim)" : ""));
            }
        }

        foreach (Transform child in t)
        {
            if (child.gameObject.activeSelf)
            {
                Describe(child, selected, parts);
            }
        }
    }

    // The visible text of a Text or rich text on the object, if any.
    static string Shown(GameObject go)
    {
        Text text = go.GetComponent<Text>();
        if (text && text.isActiveAndEnabled)
        {
            return text.text;
        }
        TMP_Text rich = go.GetComponent<TMP_Text>();
        if (rich && rich.isActiveAndEnabled)
        {
            string plain = Tags.Replace(rich.text, "");
            return plain.Substring(0, Math.Min(plain.Length, Math.Max(0, rich.maxVisibleCharacters)));
        }
        return null;
    }

    // The texts under a button, slider or toggle, joined.
    static string Label(Transform t)
    {
        var words = new List<string>();
        foreach (Transform child in t)
        {
            string shown = child.gameObject.activeSelf ? Shown(child.gameObject) : null;
            if (!string.IsNullOrEmpty(shown))
            {
                words.Add(shown);
            }
        }
        return words.Count > 0 ? string.Join(" ", words) : null;
    }

    // A row of digit images (ones first) read as a number; null unless every child is a digit.
    static string Digits(Transform t)
    {
        if (t.childCount == 0)
        {
            return null;
        }
        string number = "";
        foreach (Transform child in t)
        {
            Image digit = child.GetComponent<Image>();
            if (child.name != "Digit" || !digit)
            {
                return null;
            }
            if (digit.isActiveAndEnabled && digit.sprite)
            {
                number = digit.sprite.name + number;
            }
        }
        return number.Length > 0 ? number : null;
    }

    static string Name(GameObject go)
    {
        return go.name.Replace("(Clone)", "");
    }
    #endregion
}
