/*
 * Tests whether two circles overlap on the world's horizontal X-Z plane, ignoring height.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CircleCollider2D : MonoBehaviour
{
    public bool isDetector = false;
    public float radious = 1;

    void Update()
    {
    }

    public bool CollidesWith(CircleCollider2D other)
    {
        Vector2 myPos;
        Vector2 otherPos;
        myPos.x = this.transform.position.x;
        // World Z becomes the 2D Y, so a height difference never prevents a hit.
        myPos.y = this.transform.position.z;
        otherPos.x = other.transform.position.x;
        otherPos.y = other.transform.position.z;
        // Touching counts as colliding: radii 1 and 2 at a distance of exactly 3 return true.
        return Vector2.Distance(myPos, otherPos) <= radious + other.radious;
    }
}
