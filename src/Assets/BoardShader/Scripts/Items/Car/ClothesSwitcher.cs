/*
 * Assigns a clothing texture to the first SkinnedMeshRenderer found under this object at start,
 * loading all Textures from a Resources subfolder; an in-range startIndex picks a fixed one,
 * otherwise instances take turns from a shared counter.
 */
using UnityEngine;

public class ClothesSwitcher : MonoBehaviour 
{
    public string texturesFolder;
    public int startIndex = -1;

    static int textureIndex = -1;

	void Start () 
    {
        string texPath = "Avatars/ClothesTextures/" + texturesFolder;
        Object[] textures = Resources.LoadAll(texPath, typeof(Texture));

        if (textureIndex == -1 || textureIndex >= textures.Length)
        {
            //set a starting textureIndex
            textureIndex = Random.Range(0, textures.Length);
        }
	    
        if (startIndex < 0 || startIndex >= textures.Length)
        {
            GetComponentInChildren<SkinnedMeshRenderer>().material.mainTexture =
                textures[textureIndex] as Texture;

            // Advance and wrap for the next instance: with 4 textures, index 3 becomes 0.
            textureIndex++;
            textureIndex %= textures.Length;
        }
        else
        {
            GetComponentInChildren<SkinnedMeshRenderer>().material.mainTexture =
                textures[startIndex] as Texture;
        }
	}
	
}
