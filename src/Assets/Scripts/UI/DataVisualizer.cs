using UnityEngine;
using System.Collections.Generic;

public class DataVisualizer : MonoBehaviour {

	public Material lineMat;
	
	private List<AnalysisEvent> events;
	
	int sessStart = 7500;
	int sessEnd = 25000;
	bool playerMovement = true;
	bool aiMovement = false;
	
	// Use this for initialization
	void Start () {
		events = new List<AnalysisEvent>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnGUI(){
	}
	
	/// <summary>
	/// Builds one LineRenderer object for each movement path, using only events whose session id
	/// lies in sessStart..sessEnd inclusive.
	/// </summary>
	void DrawEvents(){
	
		if(events.Count == 0){ return;}
	
		int lastSessID = -1;
		Color color = Color.white;
		Vector3 lastPos = Vector3.zero;
		LineRenderer renderer = null;
		List<Vector3> vecs = new List<Vector3>();
	
		//create renderers here - a maximum band with we have to mind
		for(int i=0; i < events.Count;i++){
			AnalysisEvent evt = events[i];
			if( evt.sessID < sessStart || evt.sessID > sessEnd){
				continue;
			}
			Vector3 next = new Vector3(evt.posX, 1, evt.posZ);
			//movement only
			if(playerMovement && evt.owner == "P" && evt.eventData == "M" ||
				aiMovement && evt.owner != "P" && evt.eventData == "M" )
			{
				//new session, close existing path first (only if greater than X units to remove camera jumps
				if(evt.sessID != lastSessID || (evt.owner != "P" && Vector3.Distance(lastPos, next)>10)){
					lastSessID = evt.sessID;
					// Player paths keep red at 1 and AI paths keep blue at 1. The other channels
					// vary from 0.25 to 1.
					if(evt.owner == "P")
						color = new Color(1, Random.Range(.25f,1), Random.Range(.25f,1));
					else
						color = new Color(Random.Range(.25f,1), Random.Range(.25f,1), 1);
					
					if(vecs.Count >0){
						//init renderer
						GameObject lineObj = new GameObject ();
						renderer = lineObj.AddComponent<LineRenderer> ();
						renderer.SetColors(color , color );
						renderer.SetWidth (0.1f, 0.1f);
						renderer.SetVertexCount (vecs.Count);
						renderer.sharedMaterial = lineMat;
						for(int k=0; k<vecs.Count;k++){
							renderer.SetPosition(k, vecs[k]);
						}
					}
					vecs.Clear();
					lastPos = new Vector3(evt.posX, 1, evt.posZ);
					vecs.Add(lastPos);
				}else{
					vecs.Add(next);
				}
				
			}
		}
		//close the last path
		if(vecs.Count >0){
			GameObject lineObj = new GameObject ();
			renderer = lineObj.AddComponent<LineRenderer> ();
			renderer.SetColors(color , color );
			renderer.SetWidth (0.1f, 0.1f);
			renderer.SetVertexCount (vecs.Count);
			renderer.sharedMaterial = lineMat;
			for(int k=0; k<vecs.Count;k++){
				renderer.SetPosition(k, vecs[k]);
			}
		}
	}
}
