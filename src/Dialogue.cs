/*
 * Serializable data for one dialogue line: speaker name, text, name color and a trigger string.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

[Serializable]
public struct Dialogue
{
    public string characterName;
    [TextArea]
    public string characterDialogue;
    public string trigger;
    public Color nameColor;
}
