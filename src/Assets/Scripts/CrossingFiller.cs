using UnityEngine;
using System.Collections.Generic;

public class CrossingFiller : MonoBehaviour {

	private GridStateRepository repository;
	private StreetManager streetManager;
	
	public GameObject guiBlocker;
	public GameObject waitingMessage;
	
	private bool updateFillers = false;
	
	/// <summary>
	/// Updates the fillers.
	/// </summary>
	public void UpdateFillers(){
		
		if(repository == null){
			repository = FindObjectOfType<GridStateRepository>();
		}
		
		if(streetManager == null){
			streetManager = FindObjectOfType<StreetManager>();
		}
		
		if(repository.getCurrentGridState().CrossingFillers.Count > 24){
			guiBlocker.SetActive(true);
			waitingMessage.SetActive(true);
		}
		
		updateFillers = true;
		
	}
	
	void Update(){
		if(updateFillers){
			for(int i=0; i<repository.getCurrentGridState().CrossingFillers.Count; i++){
				for(int j=0; j<transform.childCount; j++){
					Transform child = transform.GetChild (j);
					if(child.position == repository.getCurrentGridState().CrossingFillers[i].Center){
						Destroy(child.gameObject);
					}
				}
				repository.getCurrentGridState().CrossingFillers[i].destroy();
			}
			repository.getCurrentGridState().CrossingFillers.Clear();
			
			BuildFillers();
			updateFillers = false;
			guiBlocker.SetActive(false);
			waitingMessage.SetActive(false);
		}
	}
	
	/// <summary>
	/// Builds the crossing fillers.
	/// </summary>
	private void BuildFillers(){

				EditorGrid gridScript = GetComponent<EditorGrid>();
				int height = gridScript.height; 
				int width = gridScript.width;
				
				StreetManager streetManager = GetComponent<StreetManager>();
				
				foreach(RouteElement routeElement in repository.getCurrentGridState().RouteElements){
					if(routeElement is Crossing){
						
						Crossing crossing = (Crossing)routeElement;
						AddCrossingFillers(crossing, Direction.Up);
						AddCrossingFillers(crossing, Direction.Down);
						AddCrossingFillers(crossing, Direction.Right);
						AddCrossingFillers(crossing, Direction.Left);
					}
				}
			
	}
	
	/// <summary>
	/// Adds the crossing fillers and corners on the given side of the specified crossing.
	/// </summary>
	/// <param name="crossing">Crossing.</param>
	/// <param name="checkingSide">Checking side.</param>
	/// <remarks>The method determines whether there are other streetparts directly contacting the crossing filler. 
	/// The method writes the direct contacining streetparts into a list bevor sorting them as a vertical streetpart or as a hoirzontal streetpart.</remarks>
	private void AddCrossingFillers(Crossing crossing, Direction checkingSide){
		
		List<StreetPart> searchingStreetparts = new List<StreetPart>();
		List<StreetPart> parallelStreetparts = new List<StreetPart>();
		
		foreach(StreetPart streetPart in crossing.StreetParts){
			//Vorhandene StrassenParts finden an uns dran sind
			if(streetPart.Bounds[1] + streetPart.Bounds[3] == crossing.Bounds[1]){
				if(checkingSide == Direction.Down){
					searchingStreetparts.Add(streetPart);
				}
				if(checkingSide == Direction.Left || checkingSide == Direction.Right){
					parallelStreetparts.Add(streetPart);
				}
			}
			if(streetPart.Bounds[1] == crossing.Bounds[1] + crossing.Bounds[3]){
				if(checkingSide == Direction.Up){
					searchingStreetparts.Add(streetPart);
				}
				if(checkingSide == Direction.Left || checkingSide == Direction.Right){
					parallelStreetparts.Add(streetPart);
				}
			}
			if(streetPart.Bounds[0] + streetPart.Bounds[2] == crossing.Bounds[0]){
				if(checkingSide == Direction.Right){
					searchingStreetparts.Add(streetPart);
				}
				if(checkingSide == Direction.Up || checkingSide == Direction.Down){
					parallelStreetparts.Add(streetPart);
				}

			}
			if(streetPart.Bounds[0] == crossing.Bounds[0] + crossing.Bounds[2]){
				if(checkingSide == Direction.Left){
					searchingStreetparts.Add(streetPart);
				}
				if(checkingSide == Direction.Up || checkingSide == Direction.Down){
					parallelStreetparts.Add(streetPart);
				}

			}
		
		}
		
		//Exit wenn eine parallele StreetPart nicht an beiden Rändern Fahrspuren hat
		foreach(StreetPart streetPart in parallelStreetparts){
			Lanes[] beltRichtung = streetPart.StreetObject.lanes;
			
			if(beltRichtung[0] != Lanes.Cars || beltRichtung[beltRichtung.Length - 1] != Lanes.Cars){
				return;
			}
		}
		
		
		int searchSize;
		
		//Falls wir gerade hoch oder runter suchen nehmne wir die breite des crossings
		if(checkingSide == Direction.Up || checkingSide == Direction.Down){
			searchSize = crossing.Bounds[2];
		}
		else{
			searchSize = crossing.Bounds[3];
		}
		
		bool[] searchSpace = new bool[searchSize];
		
		StreetManager streetManager = GetComponent<StreetManager>();
		
		int fillersSize = streetManager.fillerStreetSize;
		int fillerID = streetManager.fillerStreetID;
		int cornerId = streetManager.cornerStreetID;
		int externalCornerID = streetManager.externalCornerStreetID;
	
		
		//Schleife über den gesamten Suchschlitz
		for(int i=0; i<searchSpace.Length; i++ ){
			//Wir gehen jeden möglichen Suchspace ab und fragen ob eine Streetpart darauf liegt
			searchSpace[i] = false;
			foreach(StreetPart streetpart in searchingStreetparts){
				
				//finden des freien bestandteils des crossings
				if(checkingSide == Direction.Down || checkingSide == Direction.Up ){
					if( crossing.Bounds[0] + i >= streetpart.Bounds[0] && crossing.Bounds[0] + i < streetpart.Bounds[0] + streetpart.Bounds[2]){
						searchSpace[i] = true;
					}
				}
				if(checkingSide == Direction.Right || checkingSide == Direction.Left){
					if( crossing.Bounds[1] + i >= streetpart.Bounds[1] && crossing.Bounds[1] + i < streetpart.Bounds[1] + streetpart.Bounds[3]){
						searchSpace[i] = true;
					}
				}
			}
				
				
				
			if(!searchSpace[i]){
				//Prüfe auf Collision mit fillern
				List<StreetPart> crossingFillers = repository.getCurrentGridState().CrossingFillers;
				StreetPart collidingStreetPart = null;
				foreach(StreetPart streetPart in crossingFillers){
					//Collide down
					if(checkingSide == Direction.Down ){
						if(crossing.Bounds[1] == streetPart.Bounds[1] && crossing.Bounds[0] + i >= streetPart.Bounds[0] && crossing.Bounds[0] + i < streetPart.Bounds[0]  + streetPart.Bounds[2]){
							if(streetPart.StreetID == cornerId ){
								collidingStreetPart = streetPart;
							}else{
								searchSpace[i] = true;
							}
						}
					}
					//Collide up
					if(checkingSide == Direction.Up){
						if(crossing.Bounds[1] + crossing.Bounds[3] == streetPart.Bounds[1]+ streetPart.Bounds[3] && crossing.Bounds[0] + i >= streetPart.Bounds[0] && crossing.Bounds[0] + i < streetPart.Bounds[0]  + streetPart.Bounds[2]){
							if(streetPart.StreetID == cornerId ){
								collidingStreetPart = streetPart;
							}else{
								searchSpace[i] = true;
							}
						}
					}
					//Colide right
					if(checkingSide == Direction.Right){
						if(crossing.Bounds[0] == streetPart.Bounds[0] && crossing.Bounds[1] + i >= streetPart.Bounds[1] && crossing.Bounds[1] + i < streetPart.Bounds[1]  + streetPart.Bounds[3]){
							if(streetPart.StreetID == cornerId ){
								collidingStreetPart = streetPart;
							}else{
								searchSpace[i] = true;
							}
						}
					}
					//Collide left
					if(checkingSide == Direction.Left){
						if(crossing.Bounds[0]+ crossing.Bounds[2] == streetPart.Bounds[0] + streetPart.Bounds[2]&& crossing.Bounds[1] + i >= streetPart.Bounds[1] && crossing.Bounds[1] + i < streetPart.Bounds[1]  + streetPart.Bounds[3]){
							if(streetPart.StreetID == cornerId ){
								collidingStreetPart = streetPart;
							}else{
								searchSpace[i] = true;
							}
						}
					}
				}
				if(collidingStreetPart != null){
					
					//Find the child who we have to destroy
					string childNameToFind = collidingStreetPart.UniqueName + "_C";
					Transform child = transform.FindChild(childNameToFind);
					
					//Destroy child
					Destroy(child.gameObject);
					//Remove streetpart from fillers
					repository.getCurrentGridState().CrossingFillers.Remove(collidingStreetPart);
					//Cleanpart
					collidingStreetPart.destroy();
				}
				
			}
			
		}
		
		
			int currentSectionStart = 0;
			int currentSectionSize = 0;
		
			EditorGrid gridScript = GetComponent<EditorGrid>();
			int height = gridScript.height; 
			int width = gridScript.width;
		
		//Schleife oder anfang und end der freien folge finden
		for(int i=0; i<searchSpace.Length;i++){
				//Freien Part suchen
				if(!searchSpace[i]){
					if(currentSectionSize == 0){
						currentSectionStart = i;
					}
					currentSectionSize ++;
				}
			//Ausfüllen wenn Section gefüllt ist
			if( searchSpace[i] || i == searchSpace.Length-1 || currentSectionSize == fillersSize){
				if(currentSectionSize > 0){

					//Neue StreetPart mit entsprechenden Maßen erstellen und einfügen
					if(checkingSide == Direction.Up){
						int[] bounds = {crossing.Bounds[0]+currentSectionStart, crossing.Bounds[1] + crossing.Bounds[3] - fillersSize,currentSectionSize,fillersSize};
						
						int symbol = fillerID;
						Direction direction = Direction.Left;
						
						if(bounds[0] == crossing.Bounds[0]){
							if(IsExternalCorner(bounds, Direction.Up, Direction.Right, crossing.StreetParts)){
								symbol = externalCornerID;
								direction = Direction.Down;
							}
						}
						
						if(bounds[0] + bounds[2] == crossing.Bounds[0] + crossing.Bounds[2]){
							if(IsExternalCorner(bounds, Direction.Up, Direction.Left, crossing.StreetParts)){
								symbol = externalCornerID;
								direction = Direction.Right;
							}						
						}
						
						StreetPart streetPartToAdd = new StreetPart (bounds, direction, symbol, fillersSize, fillersSize, height, width);
						streetManager.insertStreetPart(streetPartToAdd);
					}
					if(checkingSide == Direction.Down){
						int[] bounds = {crossing.Bounds[0]+currentSectionStart, crossing.Bounds[1],currentSectionSize,fillersSize};
						
						int symbol = fillerID;
						Direction direction = Direction.Right;
						if(bounds[0] == crossing.Bounds[0]){
							if(IsExternalCorner(bounds, Direction.Down, Direction.Right, crossing.StreetParts)){
								symbol = externalCornerID;
								direction = Direction.Left;
							}
						}
						
						if(bounds[0] + bounds[2] == crossing.Bounds[0] + crossing.Bounds[2]){
							if(IsExternalCorner(bounds, Direction.Down, Direction.Left, crossing.StreetParts)){
								symbol = externalCornerID;
								direction = Direction.Up;
							}						
						}
						
						StreetPart streetPartToAdd = new StreetPart (bounds, direction, symbol,fillersSize, fillersSize, height, width);
						streetManager.insertStreetPart(streetPartToAdd);
					}
					if(checkingSide == Direction.Left){
						int[] bounds = {crossing.Bounds[0]+crossing.Bounds[2] - fillersSize, crossing.Bounds[1] + currentSectionStart, fillersSize,currentSectionSize};
						
						int symbol = fillerID;
						Direction direction = Direction.Down;
						if(bounds[1] == crossing.Bounds[1]){
							if(IsExternalCorner(bounds, Direction.Down, Direction.Left, crossing.StreetParts)){
								symbol = externalCornerID;
								direction = Direction.Up;
							}
						}
						
						if(bounds[1] + bounds[3] == crossing.Bounds[1] + crossing.Bounds[3]){
							if(IsExternalCorner(bounds, Direction.Up, Direction.Left, crossing.StreetParts)){
								symbol = externalCornerID;
								direction = Direction.Right;
							}					
						}

						
						
						StreetPart streetPartToAdd = new StreetPart (bounds, direction, symbol, fillersSize, fillersSize, height, width);
						streetManager.insertStreetPart(streetPartToAdd);					
					}
					if(checkingSide == Direction.Right){
						int[] bounds = {crossing.Bounds[0], crossing.Bounds[1] + currentSectionStart, fillersSize, currentSectionSize};
						
						int symbol = fillerID;
						Direction direction = Direction.Up;
						if(bounds[1] == crossing.Bounds[1]){
							if(IsExternalCorner(bounds, Direction.Down, Direction.Right, crossing.StreetParts)){
								symbol = externalCornerID;
								direction = Direction.Left;
							}
						}
						
						if(bounds[1] + bounds[3] == crossing.Bounds[1] + crossing.Bounds[3]){
							if(IsExternalCorner(bounds, Direction.Up, Direction.Right, crossing.StreetParts)){
								symbol = externalCornerID;
								direction = Direction.Down;
							}					
						}
						
						StreetPart streetPartToAdd = new StreetPart (bounds, direction, symbol, fillersSize, fillersSize, height, width);
						streetManager.insertStreetPart(streetPartToAdd);								
					}
					
					
				}
				currentSectionSize = 0;
			}
		}
		
		//Corners andrücken
		
		//Finde Corners an der gesuchten Seite mit richtungen die zu um 90 Grad versetzt sind
		
		//Überprüfen ob die in einem Abstand von fillersize am crossing liegen falls ja erstelle eine neue streetpart
		foreach(StreetPart streetPart in searchingStreetparts){
		
			bool horizontalCollision = false;
			bool verticalCollision = false;

			Direction currentDirection = streetPart.Direction;
			Lanes[] blockDirections = streetPart.StreetObject.lanes;

			
			//Links vertikal, Rechts horizontal
			if(checkingSide == Direction.Up || checkingSide == Direction.Down){
				horizontalCollision = ( currentDirection == Direction.Up && blockDirections[0] == Lanes.Cars)
					|| ( currentDirection == Direction.Down && blockDirections[blockDirections.Length - 1] == Lanes.Sidewalk);
				verticalCollision = ( currentDirection == Direction.Up && blockDirections[blockDirections.Length - 1] == Lanes.Cars) 
					|| ( currentDirection == Direction.Down && blockDirections[0] == Lanes.Sidewalk);
			}
			// Oben = Hoch, Rechts = Rechts
			if(checkingSide == Direction.Right || checkingSide == Direction.Left){
				horizontalCollision = ( currentDirection == Direction.Right && blockDirections[0] == Lanes.Cars)
					|| ( currentDirection == Direction.Left && blockDirections[blockDirections.Length - 1] == Lanes.Sidewalk);
				verticalCollision = ( currentDirection == Direction.Right  && blockDirections[blockDirections.Length - 1] == Lanes.Cars) 
					|| ( currentDirection == Direction.Left && blockDirections[0] == Lanes.Sidewalk);
			}
		

				if(checkingSide == Direction.Up){
					if(horizontalCollision){
						AddCorner(streetPart, Direction.Down, height, width, false);
					}
					if(verticalCollision){
						AddCorner(streetPart, Direction.Down, height, width, true);
					}
				}
				if(checkingSide == Direction.Down){
					if(horizontalCollision){
						AddCorner(streetPart, Direction.Up, height, width, false);
					}
					if(verticalCollision){
						AddCorner(streetPart, Direction.Up, height, width,  true);
					}
				}
				if(checkingSide == Direction.Right){
					if(horizontalCollision){
						AddCorner(streetPart, Direction.Left, height, width,  false);
					}
					if(verticalCollision){
						AddCorner(streetPart, Direction.Left, height, width,  true);
					}
				}
				if(checkingSide == Direction.Left){
					if(horizontalCollision){
						AddCorner(streetPart, Direction.Right, height, width,  false);
					}
					if(verticalCollision){
						AddCorner(streetPart, Direction.Right, height, width,  true);
					}
				}
		}
	}
	
	/// <summary>
	/// Determines whether this instance is external corner the specified bounds vertical horizontal searchSpace.
	/// </summary>
	/// <returns><c>true</c> if this instance is external corner the specified bounds vertical horizontal searchSpace; otherwise, <c>false</c>.</returns>
	/// <param name="bounds">Bounds.</param>
	/// <param name="vertical">Vertical.</param>
	/// <param name="horizontal">Horizontal.</param>
	/// <param name="searchSpace">Search space.</param>
	private bool IsExternalCorner (int[] bounds, Direction vertical, Direction horizontal, List<StreetPart> searchSpace){
	
		List<StreetPart> verticalStreetParts = new List<StreetPart>();
		List<StreetPart> horizontalStreetParts = new List<StreetPart>();
		
		//Sortieren in Horizontale und VErtikale 
		foreach(StreetPart streetPart in searchSpace){
			if(streetPart.horizontal()){
				horizontalStreetParts.Add(streetPart);
			}else{
				verticalStreetParts.Add(streetPart);
			}
		}
		
		//des search space sollten vertikale Streetparts an den Enden haben 
		foreach(StreetPart streetpart in horizontalStreetParts){
			if(horizontal == Direction.Right && streetpart.Bounds[0] + streetpart.Bounds[2] == bounds[0]){
				return false;
			}
			if(horizontal == Direction.Left && streetpart.Bounds[0] == bounds[0] + bounds[2]){
				return false;
			}
		}		
		
		foreach(StreetPart streetpart in verticalStreetParts){
			if(vertical == Direction.Down && streetpart.Bounds[1] + streetpart.Bounds[3] == bounds[1]){
				return false;
			}
			if(vertical == Direction.Up && streetpart.Bounds[1] == bounds[1] + bounds[3]){
				return false;
			}
		}
		
		return true;
	}
	
	
	
	/// <summary>
	/// Adds the corner to a defined streetpart.
	/// </summary>
	/// <variable name="sp">Streetpart</variable>
	/// <variable name="positionToStreet">Position to street</variable>
	/// <variable name="gridHeight">Grid height. From the editorGrid</variable>
	/// <variable name="gridWidth">Grid width. From the editorGrid</variable>
	/// <variable name="leftSideWalk">If set to <c>true</c> the corner will be placed on the left side of the sideways. <c>false</c> on the right.
	/// Important for directions diagonal to a street.
	/// Like The alignment of horizontal streets and vertical sideways.</variable>
	private void AddCorner(StreetPart sp, Direction positionToStreet, int gridHeight, int gridWidth, bool leftSideWalk){
		int[] bounds = sp.Bounds;
		
		int targetX = 0;
		int targetY = 0;
		
		int fillerStreetSize = streetManager.fillerStreetSize;

		//Street above or below
		if(positionToStreet == Direction.Up || positionToStreet == Direction.Down){
			if(!leftSideWalk){
				targetX = bounds[0];
			}
			else if ( leftSideWalk){
				targetX =  bounds[0] + bounds[2] - fillerStreetSize;
			}
		}
		
		//Street on the right or left
		if(positionToStreet == Direction.Left || positionToStreet == Direction.Right){
			if(!leftSideWalk){
				targetY = bounds[1];
			}
			else if ( leftSideWalk){
				targetY =  bounds[1] + bounds[3] - fillerStreetSize;
			}
		}
		
		//We need another case for the directions to make sure we can check if the streetpart after we found the vertical/horizontal directions
		//If directions are the same we use the default value form before. If they are different we use this extra if to make sure we are still at the other side
		//TLDR we are at vertikal or horizontal pointings streets. If we colide with a street we take the vertikal or horizontal direction and take the other side
		//for our vertical or horizontal handling
		
		if(positionToStreet == Direction.Down){
			targetY = bounds[1] - fillerStreetSize;
		}
		
		if(positionToStreet == Direction.Up){
			targetY = bounds[1] + bounds[3];
		}
		
		if(positionToStreet == Direction.Right){
			targetX = bounds[0] - fillerStreetSize;
		}
		
		if(positionToStreet == Direction.Left){
			targetX = bounds[0] + bounds[2];
		}
		
		Direction dir = Direction.Up;
		
		if(positionToStreet == Direction.Up){
			if(leftSideWalk){
				dir = Direction.Down;
			}else{
				dir = Direction.Right;
			}
		}
		if(positionToStreet == Direction.Down){
			if(leftSideWalk){
				dir = Direction.Left;
			}else{
				dir = Direction.Up;
			}
		}
		if(positionToStreet == Direction.Right){
			if(leftSideWalk){
				dir = Direction.Left;
			}else{
				dir = Direction.Down;
			}
		}
		if(positionToStreet == Direction.Left){
			if(leftSideWalk){
				dir = Direction.Up;
			}else{
				dir = Direction.Right;
			}
		}
		
		
		
		bool valid = true;
		foreach(StreetPart crossingFiller in repository.getCurrentGridState().CrossingFillers){
			if(targetX >= crossingFiller.Bounds[0] && targetX < crossingFiller.Bounds[0] + crossingFiller.Bounds[2] && 
					targetY >= crossingFiller.Bounds[1] && targetY < crossingFiller.Bounds[1] + crossingFiller.Bounds[3]){
				valid = false;
				break;
			}
		}
		
		if(valid){
		
			StreetPart street =  new StreetPart (new int[]{targetX, targetY, fillerStreetSize, fillerStreetSize}, dir, streetManager.cornerStreetID, 
					fillerStreetSize, fillerStreetSize, gridHeight, gridWidth);
					
			streetManager.insertStreetPart(street);
			}
	}
			
			
		}
