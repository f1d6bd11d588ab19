/*
 * Picks the street whose GameObject name matches this object's name and makes it the cursor's
 * current street, leaving delete mode; both lookups happen once in Start.
 */
using UnityEngine;

public class DrawStreetTileChanger : MonoBehaviour {

    private StreetRepository streetRepository;
    private Cursor cursor;

    // Use this for initialization
    void Start () {
        this.streetRepository = FindObjectOfType<StreetRepository>();
        this.cursor = FindObjectOfType<Cursor>();
    }

    private void ChangeCurrentStreet()
    {
        foreach(Street street in this.streetRepository.streets)
        {
            // The first matching street wins; if none matches, the cursor is left unchanged.
            if(street.streetObject.name.Equals(this.name))
            {
                this.cursor.CurrentStreet = street;
                this.cursor.Delete = false;
                break;
            }
        }
    }
}
