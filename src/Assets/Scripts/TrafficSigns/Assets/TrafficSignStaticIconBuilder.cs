using UnityEngine;

public class TrafficSignStaticIconBuilder : MonoBehaviour {

    // The static icon prefab to use for our traffic sign icons
    public GameObject staticIconPrefab;


    /**
     * Serialize information from a TrafficSign and build icons to represent it on the grid
     *
     * @param {TrafficSign} sign     Sign object defining traffic sign
     * @return {void}
     */
    public void DeSerialize(TrafficSign sign)
    {

        // Create a static icon
        TrafficSignStaticIcon staticIcon = Instantiate(staticIconPrefab).GetComponent<TrafficSignStaticIcon>();

        // Initialize our static icon (set up materials)
        staticIcon.Initialize();

        // Add our static icon to the grid
        staticIcon.transform.parent = GameObject.Find("Grid").transform;

        // Position our static icon based on the sign's position vector
        staticIcon.transform.localPosition = new Vector3(sign.Position.x, sign.Position.y, 0);

        // Get the sign shape and glyph's material (material indices 1 and 3)
        Transform planeTransform = transform.FindChild(sign.SignName);
        Renderer signRenderer = planeTransform.GetComponent<Renderer>();

        // The shape material of the plane
        Material signShapeMaterial = signRenderer.materials[1];

        // The default null value for the glyph material
        Material signGlyphMaterial = null;

        // The position of glyph material in materials array
        int glyphMaterialIndex = 3;

        // Specifies if this sign has a glyph (images that are not speedlimits don't have a glyph)
        if (signRenderer.materials.Length >= (glyphMaterialIndex + 1))
        {
            signGlyphMaterial = signRenderer.materials[glyphMaterialIndex];
        }

        // Set our traffic sign static icon
        staticIcon.SetTrafficSign(signShapeMaterial, signGlyphMaterial);

        // Rotate sign to match given facing direction
        while (staticIcon.FacingDirection != sign.FacingDirection)
        {
            staticIcon.Rotate();
        }

    }

}
