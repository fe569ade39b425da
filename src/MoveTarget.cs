/*
 * Moves this object sideways while an arrow key is held, at speed units per second. If both keys
 * are held, left wins.
 */
using UnityEngine;

public class MoveTarget : MonoBehaviour
{

    public float speed = 10.0f;
    Vector2 force = new Vector2(0, 0);
    void Update()
    {
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            force.x = -1;
        }
        else if (Input.GetKey(KeyCode.RightArrow))
        {
            force.x = 1;
        }
        else
        {
            force.x = 0;
        }

        // Scaling by deltaTime keeps the speed the same at any frame rate.
        transform.Translate(force.x * speed * Time.deltaTime, 0, 0);
    }
}
