/*
 * Shows either a multiple-choice question about a traffic situation or a guided driving tutorial,
 * chosen two seconds after start from a one-shot PlayerPrefs key whose values starting with "T"
 * pick a tutorial. To ask a question, the component saves the current time scale and sets
 * Time.timeScale to 0. OnGUI draws the dialog whenever the time scale is 0, submits a result code
 * for the pressed button, clears the question and restores the saved scale. Tutorials are run by
 * Update, which shows or hides hint objects from the bike's speed and its distance to a chain of
 * goal objects. The layout helpers share the xpos/ypos cursor, so the order in which they are
 * called sets the vertical stacking.
 */
using UnityEngine;
using System.Collections.Generic;

public class TheoriticalQuestionDialog : MonoBehaviour {
	
	string question;
	/// <summary>
	/// Always four slots, drawn in index order; an empty or one-character entry gets no button.
	/// </summary>
	string[] answers = new string[4];
	int correctAnswer;
	public float width = 250;
	public float height = 35;
	public GameObject leftHandSign;
	public GameObject rightHandSign;
	public GameObject lookLeftRight;
	public float xPosFactor = 0.4f;
	
	/// <summary>
	/// Layout cursor: xpos is recomputed and ypos reset on each OnGUI pass, and each DoButton,
	/// DoLabel or DoTextField call moves ypos down.
	/// </summary>
	float xpos;
	float ypos;
	
	float scaledWidth;
	float scaledHeight;
	
	float originalTimeScale;
	
	TrafficVehicle player;
	
	Vector3 targetCamPosition;
	List<Vector3> targetNPCEntrances;
	CompiledGraph graph;
	
	Texture questionImage;
	Font arealFont;
	
	string situationInQuestion;
	
	public int fontSize = 15;
	
	List<GameObject> questionActors = new List<GameObject>();
	List<Transform> rotatedSigns = new List<Transform>();
	
	GameObject goal;
	
	#region following

	/// <summary>
	/// Stays 0 unless ShowTutorial parses a value; with 0, Update changes nothing.
	/// </summary>
	int tutIndex;
	TrafficVehicle bike;
	public GameObject tutorial1Drive;
	public GameObject tutorial1Brake;
	public GameObject tutorial2Right;
	public GameObject tutorial2Left;
	/// <summary>
	/// One hint per turn, indexed by turnIndex alongside the goal points.
	/// </summary>
	GameObject[] turnOrder;
	GameObject[] altTurnOrder;
	#region tutorial
	int turnIndex;
	/// <summary>
	/// Parallel arrays of eleven entries; the trailing null makes Update fall back to the objective
	/// marker for the last leg.
	/// </summary>
	GameObject[] tut3Points;
	GameObject[] tut3AltPoints;
	/// <summary>
	/// Chooses between the alternative and main arrays; it is only recomputed where the two arrays
	/// differ, so it keeps its last value elsewhere.
	/// </summary>
	bool onAlt;
	#endregion
	Transform[] tut4Crossings;
	#endregion
	
	// Use this for initialization
	void Start () {
		player = GlobalSceneManager.GetPlayerVehicle();
		graph = GlobalSceneManager.GetGraph();
		bike = GetComponent<TrafficVehicle>();
		
		// Invoke counts scaled time, so InitTutorials below has already hidden every hint before
		// the question or tutorial is read.
		Invoke("ReadQuestion", 2);
		
		InitTutorials();
		
		arealFont = Resources.Load<Font>("AREAL");
	}
	
	void ReadQuestion() {
		situationInQuestion = PlayerPrefs.GetString("QuestionToAsk", string.Empty);
		
		if (!string.IsNullOrEmpty(situationInQuestion)) {
			// The key is deleted once read, so each stored situation is acted on only once.
			PlayerPrefs.DeleteKey("QuestionToAsk");
			if (situationInQuestion != null && situationInQuestion.StartsWith("T") == false) {
				AskQuestion(situationInQuestion);
			} else {
				// For example "T3" starts tutorial 3.
				ShowTutorial(situationInQuestion);
			}
		}
	}
	
	public void AskQuestion(string situationName) {
		question = DialogDictionary.GetQuestion(IRMainMenu.language, situationName);
		
		// A situation without a question text leaves the game unpaused and draws nothing.
		if (question != null) {
			originalTimeScale = Time.timeScale;
			Time.timeScale = 0;
			
			// The image path uses the situationInQuestion field that ReadQuestion sets, not the
			// parameter.
			questionImage = Resources.Load<Texture>("Situations/" + situationInQuestion);

			answers[0] = DialogDictionary.GetWrong1(IRMainMenu.language, situationName);
			answers[1] = DialogDictionary.GetWrong2(IRMainMenu.language, situationName);
			answers[2] = DialogDictionary.GetWrong3(IRMainMenu.language, situationName);
			answers[3] = DialogDictionary.GetCorrect(IRMainMenu.language, situationName);
			
			// The correct text is always stored last, so its button is always the last answer
			// button.
			correctAnswer = 3;
		}
	}
	
	void InitTutorials() {
		// Only English overrides the hand-signal text; other languages keep the prefab's text.
		if (IRMainMenu.language == "EN") {
			rightHandSign.GetComponentInChildren<TextMesh>().text = "Hand signal";
			leftHandSign.GetComponentInChildren<TextMesh>().text = "Hand signal";
		}
		
		rightHandSign.SetActive(false);
		leftHandSign.SetActive(false);
		
		// "DE" gets German text; any other language gets English.
		tutorial1Drive.GetComponentInChildren<TextMesh>().text = IRMainMenu.language == "DE" ? "FAHREN" : "DRIVE";
		tutorial1Drive.SetActive(false);
		
		tutorial1Brake.GetComponentInChildren<TextMesh>().text = IRMainMenu.language == "DE" ? "BREMSEN" : "BRAKE";
		tutorial1Brake.SetActive(false);
		
		tutorial2Right.GetComponentInChildren<TextMesh>().text = IRMainMenu.language == "DE" ? "ABBIEGEN" : "TURN";
		tutorial2Right.SetActive(false);
		
		tutorial2Left.GetComponentInChildren<TextMesh>().text = IRMainMenu.language == "DE" ? "ABBIEGEN" : "TURN";
		tutorial2Left.SetActive(false);
		
		lookLeftRight.GetComponentInChildren<TextMesh>().text = IRMainMenu.language == "DE" ? "UMSCHAUEN" : "LOOK AROUND";
		lookLeftRight.SetActive(false);
	}
	
	void ShowTutorial(string tutorial) {
		// Everything after the first character must be an integer, e.g. "T12" gives 12; other text
		// makes int.Parse throw.
		tutIndex = int.Parse(tutorial.Substring(1));
		
		switch (tutIndex) {
			case 1 : 
				goal = GameObject.Find("ObjectiveMarker(Clone)");
				break;
			case 2:
				turnOrder = new GameObject[] {
						tutorial2Right,
						tutorial2Left,
						tutorial2Left,
						tutorial2Right
					};
				goal = GameObject.Find("ObjectiveMarker(Clone)");
				break;
			case 3:
				turnOrder = new GameObject[]{
						tutorial2Right,
						tutorial2Left,
						tutorial2Left,
						tutorial2Right,
						tutorial2Left,
						tutorial2Right,
						tutorial2Right,
						tutorial2Left,
						tutorial2Right,
						tutorial2Left
					};
				altTurnOrder = new GameObject[] {
						tutorial2Left,
						tutorial2Right,
						tutorial2Right,
						tutorial2Left,
						tutorial2Right,
						tutorial2Left,
						tutorial2Left,
						tutorial2Right,
						tutorial2Right,
						tutorial2Left
				};
				tut3Points = new GameObject[] {
						GameObject.Find("CR521.512.3.3"),
						GameObject.Find("CR487.512.3.3"),
						GameObject.Find("CR487.536.3.3"),
						GameObject.Find("CR519.536.3.3"),
						GameObject.Find("CR519.554.3.3"),
						GameObject.Find("CR548.554.3.3"),
						GameObject.Find("CR548.575.3.3"),
						GameObject.Find("CR520.575.3.3"),
						GameObject.Find("CR520.591.3.3"),
						GameObject.Find("CR501.591.3.3"),
						null
				};
				tut3AltPoints = new GameObject[] {
						GameObject.Find("CR521.512.3.3"),
						GameObject.Find("CR544.512.3.3"),
						GameObject.Find("CR544.536.3.3"),
						GameObject.Find("CR519.536.3.3"),
						GameObject.Find("CR519.554.3.3"),
						GameObject.Find("CR484.554.3.3"),
						GameObject.Find("CR484.575.3.3"),
						GameObject.Find("CR520.575.3.3"),
						GameObject.Find("CR520.591.3.3"),
						GameObject.Find("CR501.591.3.3"),
						null
				};
				
				goal = tut3Points[0];
				break;
			
			case 4:
				tut4Crossings = new Transform[] {
					GameObject.Find("CR514.502.6.6").transform,
					GameObject.Find("CR514.564.6.6").transform,
					GameObject.Find("CR426.564.6.6").transform
				};
				break;
		}
		
		TrafficGenerator generator = GetComponent<TrafficGenerator>();
		// Tutorials 1 to 3 run without traffic; 4 and 5 allow 10 non-pedestrian vehicles and no
		// pedestrians; higher numbers leave the generator as it is.
		if (tutIndex <= 3) {
			generator.maxNonPedestrians = generator.maxPedestrians = generator.maxTrams = 0;
		} else if (tutIndex <= 5) {
			generator.maxPedestrians = 0;
			generator.maxNonPedestrians = 10;
		}
	}
	
	void Update() {
		if (tutIndex <= 4) {
			if (tutIndex == 4) {
				bool shown = false;
				
				// The hint shows only if a crossing is under 7 units away and under 45 degrees
				// from the heading, and the bike is almost stopped, e.g. a crossing 5 units ahead
				// at 30 degrees at speed 0.5.
				foreach (Transform place in tut4Crossings) {
					if (Vector3.Distance(place.position, transform.position) < 7) {
						Vector3 toPlace = place.position - transform.position;
						if (Vector3.Angle(toPlace, transform.forward) < 45) {
							lookLeftRight.SetActive(bike.currentSpeed <= 1);
							shown = true;
							break;
						}
					}
				}
				
				if (!shown) {
					lookLeftRight.SetActive(false);
				}
			} else {
				if (tutIndex >= 1) {
					// Unity's == null is also true for destroyed objects, so once the goal
					// disappears the drive hint yields to the brake hint while speed is above 1.
					tutorial1Drive.SetActive(goal != null && bike.currentSpeed < 3);
					tutorial1Brake.SetActive(goal == null && !tutorial1Drive.activeSelf && bike.currentSpeed > 1);
				}
				
				if (tutIndex >= 2) {
					if (goal == null) {
						// A missing goal advances to the next turn; in tutorial 3 the trailing
						// null entry switches to the objective marker.
						turnIndex++;
						if (tutIndex == 2) {
							goal = GameObject.Find("ObjectiveMarker(Clone)");
						} else if (tutIndex == 3 && turnIndex < tut3Points.Length) {
							goal = tut3Points[turnIndex];
							if (goal == null) {
								goal = GameObject.Find("ObjectiveMarker(Clone)");
							}
						}
					} else {
						if (tutIndex == 3) {
							// handle alternatives
							if (turnIndex < tut3Points.Length) {
								if (tut3Points[turnIndex] != tut3AltPoints[turnIndex]) {
									// At indices where the two routes differ, the alternative is
									// chosen when its point is closer, e.g. 10 units to the
									// alternative point against 20 to the main one sets onAlt.
									onAlt = tutIndex == 3 &&
												   turnIndex < tut3Points.Length - 1 &&
													   Vector3.Distance(transform.position, tut3Points[turnIndex].transform.position) > Vector3.Distance(transform.position, tut3AltPoints[turnIndex].transform.position);
								}
							}
							
							// Coming within 6 units of the active point clears goal, and the next
							// frame advances turnIndex; the last index is never cleared this way.
							if (turnIndex < tut3Points.Length - 1) {
								if (!onAlt && Vector3.Distance(transform.position, goal.transform.position) < 6 ||
									    onAlt && Vector3.Distance(transform.position, tut3AltPoints[turnIndex].transform.position) < 6) {
									goal = null;
								}
							}
						}
					}
					
					if (goal != null && turnIndex < turnOrder.Length) {
						float dist;
						if (onAlt) {
							dist = Vector3.Distance(bike.transform.position, tut3AltPoints[turnIndex].transform.position);
						} else {
							dist = Vector3.Distance(bike.transform.position, goal.transform.position);
						}
						
						// Turn hints appear only within 12 units of the active point, taken from
						// the order array that matches the route.
						if (dist < 12) {
							GameObject turn = onAlt ? altTurnOrder[turnIndex] : turnOrder[turnIndex];
							tutorial2Left.SetActive(turn == tutorial2Left);
							tutorial2Right.SetActive(turn == tutorial2Right);
							if (tutIndex == 3) {
								// A hand sign shows only in tutorial 3, and only until the bike's
								// intendedTurn matches the required direction.
								bool shouldRight = turn == tutorial2Right && bike.intendedTurn != DirectionLabel.Right;
								bool shouldLeft = turn == tutorial2Left && bike.intendedTurn != DirectionLabel.Left;
								leftHandSign.SetActive(shouldLeft);
								rightHandSign.SetActive(shouldRight);
							} else {
								leftHandSign.SetActive(false);
								rightHandSign.SetActive(false);
							}
						} else {
							tutorial2Left.SetActive(false);
							tutorial2Right.SetActive(false);
							leftHandSign.SetActive(false);
							rightHandSign.SetActive(false);
						}
					} else {
						tutorial2Left.SetActive(false);
						tutorial2Right.SetActive(false);
						leftHandSign.SetActive(false);
						rightHandSign.SetActive(false);
					}
				}
			}
		}
	}
	
	void OnGUI() {
		
		if (Time.timeScale == 0) {
			xpos = Screen.width * xPosFactor;
			
				// Font size rises in steps with screen width; width and height scale against a
				// 1920x1080 reference, e.g. at 1280x720 the 250x35 button becomes about
				// 166.7x23.3.
				if (Screen.width <= 640) {
					fontSize = 15;
				} else if (Screen.width <= 827) {
					fontSize = 20;
				} else if (Screen.width <= 939) {
					fontSize = 21;
				} else {
					fontSize = 23;
				}
				
				scaledWidth = width * (Screen.width / 1920f);
				scaledHeight = height * (Screen.height / 1080f);	
				
				// DoButton and DoLabel add Screen.height/2 - scaledHeight/2, so the first
				// element's top sits scaledHeight/2 below the screen's top edge.
				ypos = -Screen.height * 0.5f + scaledHeight;
				
				GUI.skin.label.fontSize = fontSize;
				GUI.skin.button.fontSize = fontSize;
				GUI.skin.textField.fontSize = fontSize;
				
				GUI.skin.label.font = arealFont;
				GUI.skin.button.font = arealFont;
				GUI.skin.textField.font = arealFont;
				
				GUI.skin.button.wordWrap = true;
			
			// DoRect does not move ypos, so all three boxes sit behind the label and buttons at
			// the same place, each six padded rows tall.
			DoRect(6);
			DoRect(6);
			DoRect(6);
			
			DoLabel(question);
			
			bool changeTimescale = false;
			for (int i = 0; i < answers.Length; i++) {
				// Because of short-circuiting, DoButton is never called for a skipped answer, so
				// it takes no space.
				if (!string.IsNullOrEmpty(answers[i]) && answers[i].Length > 1 && (DoButton(answers[i]))) {
					if (correctAnswer == i) {
						print ("CORRECT");
						
						changeTimescale = true;
						
						try {
							// Result codes are 1 for correct, 2 for wrong and 3 for don't know;
							// any exception, such as no SessionManager in the scene, is caught and
							// the dialog still closes.
							DataLogic.SubmitAnswer(FindObjectOfType<SessionManager>().GetSessionID(), situationInQuestion, 1);
						}
						catch {	
						}
					} else {
						print ("WRONG");
						
						changeTimescale = true;
						
						try {
							DataLogic.SubmitAnswer(FindObjectOfType<SessionManager>().GetSessionID(), situationInQuestion, 2);
						}
						catch {	
						}
					}
				}
			}
			
			if (DoButton(DialogDictionary.GetIDK(IRMainMenu.language))) {
				print ("You dont know");
				
				changeTimescale = true;
				try {
					DataLogic.SubmitAnswer(FindObjectOfType<SessionManager>().GetSessionID(), situationInQuestion, 3);
				}
				catch {	
				}
			}
			
			DoImage();
			
			// Restoring the time scale makes the next OnGUI pass stop drawing the dialog.
			if (changeTimescale) {
				question = null;
				
				for (int i = 0; i < answers.Length; i++) {
					answers[i] = null;
				}
				
				foreach (GameObject questionActor in questionActors) {
					Destroy(questionActor);
				}
				
				foreach (Transform rotatedSign in rotatedSigns) {
					rotatedSign.Rotate(60, 0, 0);
					rotatedSign.localScale = Vector3.one;
				}
				
				rotatedSigns.Clear();
				
				Time.timeScale = originalTimeScale;
			}
		}
	}
	
	bool DoButton(string text) {
		bool toReturn = GUI.Button(new Rect(Screen.width/2 - scaledWidth / 2 + xpos, Screen.height/2 - scaledHeight / 2 + ypos, scaledWidth, scaledHeight), text);
		
		// Buttons move the cursor down 1.1 heights; labels are drawn two heights tall but move it
		// down only 1.5.
		ypos = ypos + scaledHeight * 1.1f;
		
		return toReturn;
	}
	
	void DoLabel(string text) {
		GUI.Label(new Rect(Screen.width/2 - scaledWidth / 2 + xpos, Screen.height/2 - scaledHeight / 2 + ypos, scaledWidth, scaledHeight * 2), text);
		
		ypos = ypos + scaledHeight * 1.5f;
	}
	
	string DoTextField(string text, int length) {
		// Spaces are removed from the shown text before editing, and input is limited to length
		// characters.
		string toReturn = GUI.TextField(new Rect(Screen.width/2 - scaledWidth / 2 + xpos, Screen.height/2 - scaledHeight / 2 + ypos, scaledWidth, scaledHeight), text.Replace(" ", string.Empty), length);
		
		ypos = ypos + scaledHeight * 1.1f;
		
		return toReturn;
	}
	
	void DoRect(int size) {
		float rectWidth = scaledWidth * 1.1f;
		float rectHeight = scaledHeight * 1.25f;
		// The same rectangle is drawn four times, stacking the skin's box background.
		GUI.Box(new Rect(Screen.width/2 - (rectWidth/2) + xpos, Screen.height/2 - (rectHeight/2) + ypos, rectWidth, rectHeight * size),"");
		GUI.Box(new Rect(Screen.width/2 - (rectWidth/2) + xpos, Screen.height/2 - (rectHeight/2) + ypos, rectWidth, rectHeight * size),"");
		GUI.Box(new Rect(Screen.width/2 - (rectWidth/2) + xpos, Screen.height/2 - (rectHeight/2) + ypos, rectWidth, rectHeight * size),"");
		GUI.Box(new Rect(Screen.width/2 - (rectWidth/2) + xpos, Screen.height/2 - (rectHeight/2) + ypos, rectWidth, rectHeight * size),"");
	}
	
	void DoImage() {
		float rectHeight = scaledHeight * 1.25f;
		// Drawn at a fixed top-left offset as a square of six scaled heights, e.g. 210 pixels at a
		// screen height of 1080.
		GUI.DrawTexture(new Rect(30, 50,rectHeight * 4.8f, rectHeight * 4.8f), questionImage);
	}
}
