using UnityEngine;

public class RandomTexturePicker : MonoBehaviour {
    public Texture[] textures;
    public float aspectScale = 10.0f;

	// Use this for initialization
	void Start () {
        GetComponent<Renderer>().material.mainTexture = textures[Random.Range(0, textures.Length)];
    }

    // Update is called once per frame
    void Update() {
        float aspect = Camera.allCameras[0].aspect;
        Vector3 scale = new Vector3(aspect * aspectScale, aspectScale, 1); 
        transform.localScale = scale;

	}
}
