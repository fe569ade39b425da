/*
 * Sets the sprite sorting layer of an object and of all its descendants, depth-first. Objects
 * without a SpriteRenderer are skipped, but their children are still visited.
 */
using UnityEngine;

public static class SwitchLayer
{
    /// <summary>
    /// Shared scratch field that holds the renderer of the object being changed.
    /// </summary>
    static SpriteRenderer ren;
    static void ChangeLayer(GameObject obj, string layerName)
    {
        ren = obj.GetComponent<SpriteRenderer>();
        if (ren)
        {
            ren.sortingLayerName = layerName;
        }
    }

    public static void Layer(GameObject obj, string layerName)
    {
        ChangeLayer(obj, layerName);
        foreach (Transform child in obj.transform)
        {
            Layer(child.gameObject, layerName);
        }
    }
}
