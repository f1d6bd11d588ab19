/*
 * Drives a pedestrian's animation from the speed of the TrafficVehicle on the same object. It uses
 * either legacy Animation clips (idle below 0.1, walking otherwise) or an Animator fed Speed,
 * AnimType and PlayerHitAngle. SetHitAngle handles a hit: it plays a sound once, then SlowDestroy
 * detaches the vehicle from the graph and the global list. After that, DecreaseVisibility fades
 * the mesh and pushes it away from the stored player position until the object is destroyed.
 */
using UnityEngine;

public class PedestrianAnimator : MonoBehaviour 
{

	public AnimationClip idle;
	public AnimationClip walking;
    public bool useMecanim = false;
   
    Vector3 lastPosition;
    public bool female = false;
    public bool child = false;

    public AudioClip hitSound;

    private Animator anim;

    /// <summary>
    /// Full-path hashes of the two knocked-down states, compared with the current state's nameHash
    /// in HeightUnderAnimationControl.
    /// </summary>
    private int fallingForward = Animator.StringToHash("Base Layer.Knocked_forward");
    private int fallingBackwards = Animator.StringToHash("Base Layer.Knocked_backward_onPlace");

    private TrafficVehicle pedestrian;

    private float lastSpeed = 0;

    private Vector3 playerPos;

    void Start () 
    {
        pedestrian = GetComponent<TrafficVehicle>();
		
		if(!useMecanim)
		{
			// The Animator is turned off so it cannot override the legacy Animation component.
			GetComponent<Animator>().enabled = false;
			GetComponent<Animation>().Play(idle.name);
		}
		else
		{
            anim = GetComponent<Animator>();
            // AnimType is 0 for female and 0.5 otherwise, and child overrides either to 1.
            if (female)
            {
                anim.SetFloat("AnimType", 0);
            }
            else
            {
                anim.SetFloat("AnimType", 0.5f);
            }
            if (child)
            {
                anim.SetFloat("AnimType", 1f);
            }
		}
        lastPosition = transform.position;

        Collider col = GetComponent<Collider>();
        // Only colliders tagged Building that exist when Start runs are ignored.
        GameObject[] buildings = GameObject.FindGameObjectsWithTag("Building");
        foreach (var building in buildings)
        {
            Physics.IgnoreCollision(col, building.GetComponent<Collider>());
        }
	}
	
	void Update () {

        if (useMecanim)
        {
            float currentSpeed = pedestrian.currentSpeed;
            // Speed is pushed only after it drifts more than 0.5 from the last pushed value: from
            // 2, a speed of 2.4 is skipped but 2.6 is sent.
            if (Mathf.Abs(currentSpeed - lastSpeed) > 0.5)
            {
                anim.SetFloat("Speed", currentSpeed);

                lastSpeed = currentSpeed;
            }

            // While a knocked-down state plays, the pedestrian sinks 1 unit per second.
            if (HeightUnderAnimationControl())
            {
                transform.Translate(Vector3.down * Time.deltaTime);
            }
        }
        else
        {
            if (pedestrian.currentSpeed < 0.1f)
            {
                if (!GetComponent<Animation>().IsPlaying(idle.name))
                {
                    GetComponent<Animation>().CrossFade(idle.name);
                }
            }
            else
            {
                if (!GetComponent<Animation>().IsPlaying(walking.name))
                {
                    GetComponent<Animation>().CrossFade(walking.name);
                }

            }

        }
	}

    public bool HeightUnderAnimationControl()
    {
        AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);

        return (stateInfo.nameHash == fallingForward || stateInfo.nameHash == fallingBackwards);
    }

    public void SetHitAngle(float angle, Vector3 playerPosition)
    {
        playerPos = playerPosition;
        if (useMecanim)
        {
            anim.SetFloat("PlayerHitAngle", angle);
        }
        // Repeated hits within the pending second update the angle and player position but play
        // one sound and schedule one SlowDestroy.
        if (!IsInvoking("SlowDestroy"))
        {
            AudioSource.PlayClipAtPoint(hitSound, transform.position, 0.5f);
            Invoke("SlowDestroy", 1);
        }
    }

    void ResetHitAngle()
    {
        if (useMecanim)
        {
            anim.SetFloat("PlayerHitAngle", 0);
        }

    }

    void SlowDestroy()
    {
        // The collider is disabled first so the fading body takes no further hits.
        GetComponent<Collider>().enabled = false;
        var vehicle = GetComponent<TrafficVehicle>();
        // Destroy here removes only the TrafficVehicle component, so the GameObject remains for
        // the fade.
        if (vehicle != null && vehicle.currentEdge != -1)
        {
            var graph = GlobalSceneManager.GetGraph();
            graph.GetCarsList(vehicle.currentEdge).Remove(vehicle);

            var carlist = GlobalSceneManager.GetCarList();
            carlist.allVehicles.Remove(vehicle);
            Destroy(vehicle);
        }
        // Starts a fade step immediately, then one every 0.5 seconds.
        InvokeRepeating("DecreaseVisibility", 0, 0.5f);
    }

    void DecreaseVisibility()
    {
        var renderer = GetComponentInChildren<SkinnedMeshRenderer>();
        // The shader is swapped to a transparent one so the alpha change becomes visible.
        renderer.material.shader = Shader.Find("Transparent/Diffuse");
        float alpha = renderer.material.color.a;

        // Starting from alpha 1, the 14th step reaches -0.05, so the object is destroyed about 6.5
        // seconds after the fade starts.
        alpha -= 0.075f;
        Color col = renderer.material.color;
        col.a = alpha;
        renderer.material.color = col;
        if (alpha < 0)
        {
            CancelInvoke("DecreaseVisibility");
            Destroy(gameObject);
        }
        // Each step also slides the body 0.2 world units directly away from the position given to
        // SetHitAngle.
        transform.Translate((transform.position - playerPos).normalized * 0.2f, Space.World);
    }
}
