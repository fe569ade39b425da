/*
 * Draws a sprite on a car's sorting layer, in front of or behind the car depending on height.
 * EnableSort saves the sorting values, and DisableSort restores them.
 */
using UnityEngine;

public class ParkedSort : MonoBehaviour
{
    private Vector3 carPosition;
    private int oldSortOrder, oldSortLayer;
    private SpriteRenderer carRen, ren;

    void Start()
    {
        enabled = false;
        ren = GetComponent<SpriteRenderer>();
    }

    public void EnableSort(GameObject car)
    {
        enabled = true;
        oldSortOrder = ren.sortingOrder;
        oldSortLayer = ren.sortingLayerID;
        carPosition = car.transform.position;
        carRen = car.GetComponentInChildren<SpriteRenderer>();
        ren.sortingLayerID = carRen.sortingLayerID;
    }

    public void DisableSort()
    {
        ren.sortingOrder = oldSortOrder;
        ren.sortingLayerID = oldSortLayer;
        enabled = false;
    }

    /// <summary>
    /// Uses the car position captured in EnableSort: above the car draws behind, below draws in
    /// front.
    /// </summary>
    void Update()
    {
        ren.sortingOrder = transform.position.y > carPosition.y ? -100 : 100;
    }
}
