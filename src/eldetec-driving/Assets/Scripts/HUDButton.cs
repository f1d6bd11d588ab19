using UnityEngine;

[RequireComponent(typeof(Collider))]
public class HUDButton : HUDElement
{
    /// <summary>
    /// Object to receive appropriate messages. e.g. event target, any listener that you want to know what occurred in case of event.
    /// </summary>
    public GameObject messageReceiver;

    /// <summary>
    /// The name of the message therefore the method that is being invoked on event.
    /// Maybe better to call it method.
    /// </summary>
    public string message;

    /// <summary>
    /// Label in the scene.
    /// </summary>
    public string label;

    /// <summary>
    /// Textures of current buttons piece/object in scene.
    /// In new scene this is the way to give it material, since it responses to object giving it material..
    /// </summary>
    public Texture normal;
    public Texture mouseOver;

    Renderer myRend;

    /// <summary>
    /// Just initializing on start current buttons renderer and
    /// setting button up with the normal type texture.
    /// </summary>
    void Start()
    {
        this.myRend = this.GetComponent<Renderer>();
        this.UpdateButtonText();
        this.SetNormalTexture();
    }

    /// <summary>
    /// The label is pushed to the TextMesh every frame, so changes made to it at runtime or in the
    /// inspector show up without any extra call.
    /// </summary>
    void Update()
    {
        UpdateButtonText();
    }

    /// <summary>
    /// Updates button text.
    /// Gets component from children of type TextMesh
    /// and puts label on it.
    /// </summary>
    private void UpdateButtonText()
    {
        TextMesh textMesh = this.GetComponentInChildren<TextMesh>();
        if (textMesh != null)
        {
            textMesh.text = label;
        }
        
    }
    /// <summary>
    /// With no receiver the message goes to this object's own components, and a missing method is
    /// silently ignored. With a receiver set, RequireReceiver makes Unity log an error if no
    /// component there handles the message.
    /// </summary>
    private void OnMouseUpAsButton()
    {
        if (messageReceiver == null)
        {
            this.SendMessage(this.message, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            this.messageReceiver.SendMessage(this.message, SendMessageOptions.RequireReceiver);
        }
    }

    /// <summary>
    /// Renderer.material gives this renderer its own material instance, so swapping the texture
    /// does not affect other objects that share the original material.
    /// </summary>
    private void OnMouseEnter()
    {
        if (mouseOver != null)
        {
            this.myRend.material.mainTexture = this.mouseOver;
        }
    }

    private void OnMouseExit()
    {
        SetNormalTexture();
    }

    /// <summary>
    /// A null texture leaves whatever texture the material already has.
    /// </summary>
    private void SetNormalTexture()
    {
        if (normal != null)
        {
            this.myRend.material.mainTexture = this.normal;
        }
    }
}
