/*
 * Puts a puddle prefab under the latest-awakened singleton at a world position. Its timings come
 * from Init's defaults.
 */
using UnityEngine;

public class PuddleManager : MonoBehaviour
{
    public static PuddleManager Instance;

    public Puddle prefab;

    private void Awake()
    {
        Instance = this;
    }

    public void CreatePuddle(Vector2 position, float fixedDuration = 30f, float fixedShowTime = 5f)
    {
        var obj = Instantiate(prefab.gameObject) as GameObject;
        obj.transform.SetParent(this.transform);
        obj.transform.localScale = Vector3.one;

        obj.GetComponent<Puddle>().Init();


        obj.transform.position = position;
    }
}
