/*
 * Spins a vehicle's wheels by the distance it moved each frame and turns its front axles toward
 * the goal node of the vehicle's current graph edge. Start must run first: it finds the wheel and
 * axle child transforms by path, takes the graph from GlobalSceneManager and the TrafficVehicle on
 * the same object.
 */
using UnityEngine;

public class WheelAnimator : MonoBehaviour {
    Transform[] wheels;
    Transform[] axles;

    public float animationSpeed = 0.006f;
    Vector3 lastPos;

    TrafficVehicle vehicle;
    CompiledGraph graph;

    void Start () {
        graph = GlobalSceneManager.GetGraph();
		this.wheels = new Transform[]{
            this.transform.FindChild("backL"),
            this.transform.FindChild("backR"),
            this.transform.FindChild("frontAxleL/front"),
            this.transform.FindChild("frontAxleR/front")};
        this.axles = new Transform[] {
            this.transform.FindChild("frontAxleL"),
            this.transform.FindChild("frontAxleR") };
        this.vehicle = this.GetComponent<TrafficVehicle>();
        this.lastPos = transform.position;
    }
	
	void Update () {
        foreach (var wheel in this.wheels)
        {
            // Rotation grows with the distance moved since last frame, so a standing vehicle
            // doesn't spin; moving 2 units gives 0.006 * 0.1 * 2 = 0.0012.
            wheel.RotateAroundLocal(Vector3.right, 
                animationSpeed * 0.1f * (this.transform.position - this.lastPos).magnitude);
        }
        this.lastPos = this.transform.position;

        // An edge of -1 means no edge, so steering is left unchanged.
        if (vehicle.currentEdge != -1)
        {
            // Steering
            float steerAngle;

            Vector3 forward = this.transform.forward;
            Vector3 toGoal = this.graph.GetGoalNodePosition(vehicle.currentEdge) - this.transform.position;

            // Both vectors are flattened to the ground plane so height differences don't change
            // the steering angle.
            forward.y = toGoal.y = 0;
            steerAngle = Vector3.Angle(forward, toGoal);

            // Vector3.Angle is unsigned, so the sign of the cross product's y sets which way the
            // axles turn.
            float cross = Vector3.Cross(forward, toGoal).y;
            if (cross < 0) steerAngle = -steerAngle;

            // Clamps steering to ±35 degrees; 50 becomes 35.
            if (steerAngle > 35) steerAngle = 35;
            if (steerAngle < -35) steerAngle = -35;

            foreach (var axle in this.axles)
            {
                Vector3 euler = axle.localEulerAngles;
                euler.y = steerAngle;
                axle.localEulerAngles = euler;
            }
        }
    }
}
