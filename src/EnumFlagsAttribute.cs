/*
 * An inspector PropertyAttribute for flag enums that carries an optional enumName, left null by
 * the parameterless constructor.
 */
using UnityEngine;

/// <summary>
/// Use this Attribute instead of default [System.Flags] attribute for editor to display enum correctly.
/// </summary>
public class EnumFlagsAttribute : PropertyAttribute
{
	public string enumName;

    public EnumFlagsAttribute() { }

    public EnumFlagsAttribute(string name)
	{
		enumName = name;
	}
}
