/*
 * Shows either the TextMesh's original text or a translation, chosen at start by whether the
 * PlayerPrefs int stored under the language key is nonzero; with realTime set, Update reapplies
 * that choice every frame, so a later change to translate takes effect.
 */
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class HUDTranslator : MonoBehaviour {

    public string language = "DE";
    public bool translate;
    public string translation;
    public bool realTime;
    
    private string original;
    private TextMesh mesh;
    
    // Use this for initialization
    void Start () {
        mesh = GetComponent<TextMesh>();
        original = mesh.text;

        translate = false;
        if( PlayerPrefs.GetInt(language, 0) != 0 ) {
             translate = true;       
        }
        if (translate) {
            mesh.text = translation;
        }
        else {
            mesh.text = original;
        }
    }
	
	// Update is called once per frame
	void Update () {
	    if (realTime) {
            if (translate) {
                mesh.text = translation;
            }
            else {
                mesh.text = original;
            }
        }
	}
}
