using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Image effect on the game camera that draws the people's shadows: casters throw a shadow
/// skewed and scaled by the time of day, occluders hide it. Nothing is drawn here; it keeps the
/// lists and the settings.
/// </summary>
public class ShadowEffect : MonoBehaviour
{
	public List<Renderer> casters = new List<Renderer>();
	public List<GameObject> occluders = new List<GameObject>();
	public float horizontalSkew;
	public float scale = 0.23f;
}
