/*
 * Averages the frame count over each window of just over a third of a second to estimate frames
 * per second, and shows it on an optional text mesh.
 */
using UnityEngine;

public class FrameRateCalculator : MonoBehaviour {

	private int frameCount = 0;
	private float deltaTime = 0;
	private float fps = 0.0f;
	private float updateRate = 3.0f;
	public TextMesh display;

	void Update ()
	{
		frameCount++;
		deltaTime += Time.deltaTime;
		if (deltaTime > 1.0f / updateRate)  {
			// For example, 20 frames in 0.34 s gives about 58.8, which GetFrameRate truncates to
			// 58.
			fps = frameCount / deltaTime;
			frameCount = 0;
			deltaTime = 0;
			if(display != null){
				display.text = "FPS: " + GetFrameRate();
			}
		}
	}

	public int GetFrameRate(){
		return (int)fps;
	}
}
