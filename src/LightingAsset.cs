/*
 * Declares option enums for lighting layers, masks, draw ordering and collision event states; it
 * holds only named values for other code to select.
 */
using UnityEngine;
using UnityEngine.Rendering;

public enum LightingLayerEffect
{
    Default,
    InvisibleBellow
}

public enum LightingLayerType
{
    Default,
    ShadowOnly,
    MaskOnly
}

public enum LightingLayerOrder
{
    Default,
    DistanceToLight,
    YAxis
}

public enum LightingLayer
{
    Layer1,
    Layer2,
    Layer3,
    Layer4,
    Layer5,
    Layer6
}

public enum LightingMaskMode
{
    Visible,
    Invisible
}

public enum LightingEventState
{
    OnCollision,
    OnCollisionEnter,
    OnCollisionExit,
    None
}
