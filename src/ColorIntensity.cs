/*
 * Pairs a Unity colour with a float intensity in one plain value type.
 */
using UnityEngine;

using com.belvaro;


public struct ColorIntensity
{
	public Color color;
	public float intensity;
}
