using UnityEngine;
using System.Collections.Generic;
using System;

//Classe que recebe as informações de um cenário criado e gera a simulação desse cenário
//na cena que a chama. Verifique as cenas GeneratedScenarios para ver exemplo de uso.
 
public class SimulationBuilder : MonoBehaviour {
	//Estado atual do cenário
	private GridState current;

	//Grafo de simulação carregado na cena
	private CompiledGraph graph;

	//Prefabs de semáforos que podem ser utilizados
	public GameObject trafficLightPrefab, zebraTrafficLightPrefab, bikeTrafficLightPrefab;


	//Listas que contém as arestas e arestas de cruzamento que definem o traçado da simulação
	private List<EdgeProperties> edges;
	private List<CrossingEdgeProperties> crossingEdges;

	//Se verdadeiro, gera a simulação como uma simulação de jogo. Se falso, gera modo editor.
	public bool gameMode;
	/// <summary>
	/// Events mode skips conflict resolution, node, edge and light building, the markers, density,
	/// and the intersection fix. It also moves the fly camera to (0, 180, 0).
	/// </summary>
	public bool eventsMode = false;

	//Quantidade de pedestres e veículos que irão ser gerados inicialmente na cena. Altere na cena na UI
	public int pedestriansCount = 25, vehiclesCount = 20, maxPedestrians = 70, maxVehicles = 45, maxTrams = 2;

	//Prefabs de árvores que podem ser adicionadas ao redor da cena
	public GameObject[] treesPrefabs;

	//Marcadores de ponto inicial e final do cenário
	public Transform startMarker, goalMarker;

	//GameObject que é pai de todos as placas de trânsito usadas na cena
	public Transform trafficSignsParent;

	//Display que mostra a densidade da simulação
	public TextMesh pedestriansDensityDisplay, vehiclesDensityDisplay;

	//Booleano que define se os conjuntos de intersecção já foram ajustados
	private bool intersectionsFixed = false;


	// Use this for initialization
	void Start () {
		//Inicializa o estado do cenário e grafo e monta a
		current = FindObjectOfType<GridStateRepository> ().getCurrentGridState ();
		graph = GlobalSceneManager.GetGraph ();

		BuildSimulation ();

		//Se a cena carregada for as que possuem árvores, remove os colisores delas
		//para que carros não colidam com árvores. Ajuda a manter a suavidade das simulações
		//que possuem árvores.
		if (DataLogic.SceneID == 23 || DataLogic.SceneID == 24) {
			for (int i = 0; i < transform.childCount; i++) {
				var child = transform.GetChild (i);
				if (child.name.StartsWith ("Tree")) {
					Collider coll = child.GetComponent<Collider> ();
					if (coll != null) {
						Destroy (coll);
					}
				}
			}
		} else if (DataLogic.SceneID == 133 || DataLogic.SceneID == 139) {
			// Here whole Tree objects are removed, not just their colliders. The deferred Destroy
			// keeps the index loop valid.
			for (int i = 0; i < transform.childCount; i++) {
				var child = transform.GetChild (i);
				if (child.name.StartsWith ("Tree")) {
					Destroy (child.gameObject);
				}
			}
			if (DataLogic.SceneID == 139) {
				FindObjectOfType<TrafficGenerator> ().maxNonPedestrians = 17;
			}
		} else if (DataLogic.SceneID == 138) {
			// Scales ticksPerSecond to 65% for every light found, including those built above.
			// Example: 10 becomes 6.5.
			var lights = FindObjectsOfType<TrafficLightSystem> ();
			foreach (var trafficLight in lights) {
				trafficLight.ticksPerSecond *= 0.65f;
			}
		}

		Destroy(GetComponent<MeshRenderer> ());
		Destroy (GetComponent<MeshFilter> ());

		//Se o modo de jogo está ligado, termina o jogo configurando a cena.
		if (gameMode) {
			StartGame ();
		}
	}

	//Método que configura cena para a inicialização do modo de jogo
	public void StartGame(){
		PositionPlayer ();
		BuildObjectives ();
	}

	void LateUpdate(){
		//Late update foi usado para a consertar o ajuste de conjuntos de interseção(explicado no método
		//FixIntersectionGroups) por duas especial
		//razões: As colisões na cena não são verificadas instantanestamente entre objetos criados por código
		//(geralmente acaba que colliders de um objeto criado é atualizado na frame seguinte)
		//Além disso, no início do programa(Start), os objetos na cena são acessíveis mas os mesmos
		//ainda não estão posicionados corretamente.
		if (!intersectionsFixed) {
			// The flag is set before the call and also in events mode, so the fix runs at most
			// once, on the first LateUpdate.
			intersectionsFixed = true;
			if(!eventsMode) {
				FixIntersectionGroups ();
			}
		}
	}

	//Posiciona o player na posição inicial dada pelo estado carregado.
	private void PositionPlayer() {
		if (current.PlayerObjectives.Count > 0) {
			Transform playerT = GlobalSceneManager.GetPlayerGameObject().transform;
			Vector3 startPosition = Vector3.zero;
			// Objectives hold the 2D position in x and y and the visit order in z; order 1 is the
			// start. Without one, the player goes to Convert of zero, which is (0, 0, -1).
			foreach (Vector3 v in current.PlayerObjectives) {
				if (v.z == 1) {
					startPosition = v;
					break;
				}
			}
			startPosition = Convert (startPosition);
			startPosition.y = 0;
			playerT.position = startPosition;
			int node = FindNodeAtPosition (startPosition);
			if (node != -1) {
				// The player faces the goal of the start node's first outgoing edge, at ground
				// height.
				int edge = graph.GetOutgoingEdges (node) [0];
				Vector3 destination = graph.GetGoalNodePosition (edge);
				destination.y = 0;
				playerT.LookAt (destination);
			}
		}
	}

	//Método que constrói os objetivos de jogo na cena
	private void BuildObjectives() {
		PlayerScenario ps = FindObjectOfType<PlayerScenario> ();
		ps.objectiveID = "PS";

		//Loop que localiza o objetivo de cada posição no estado carregado e o marca no grafo.

		for (int i = 0; i < current.PlayerObjectives.Count; i++) {
			int objectiveIndex = (int)(current.PlayerObjectives [i].z);
			// Order 1 becomes "PS0", order 2 "PS1", and so on.
			--objectiveIndex;
			//Converte o vetor que estava em coordenadas 2D (x, z, ordem desse nó)
			//para coordenadas 3D
			Vector3 pos = Convert (current.PlayerObjectives [i]);
			pos.y = 0;

			//acha o nó no grafo na posição correta e marca como objetivo
			graph.SetObjectiveID (FindNodeAtPosition (pos), "PS" + objectiveIndex);
		}

		FindObjectOfType<ObjectiveListBuilder> ().BuildList ();

		GlobalSceneManager.GetStoryManager ().currentObjectives = ps;
		ps.RestartScenario ();
	}

	//Aumenta em 5 o número de pedestres na cena, limitado pelo máximo de pedestres na cena
	//Usado para igualar o número de pedestres com os números suportados no estado
	public void IncreasePedestriansDensity(){
		// Also pulls a count above the maximum down to it. With max 70, 68 becomes 70 and 72
		// becomes 70.
		if (pedestriansCount + 5 < maxPedestrians)
			pedestriansCount += 5;
		else
			pedestriansCount = maxPedestrians;
		AdjustTrafficDensity ();
	}

	//Diminui 5 em pedestriansCount com limite 0
	public void DecreasePedestriansDensity(){
		// 3 becomes 0, and a negative count becomes 0.
		if (pedestriansCount - 5 > 0)
			pedestriansCount -= 5;
		else
			pedestriansCount = 0;
		AdjustTrafficDensity ();
	}

	//Semelhante aos métodos acima mas para quandidade de veículos na cena
	//Geralmente, Incline e Decline usados para alterar a densidade de cenários feitas para jogo 
	public void IncreaseVehiclesDensity(){
		if (vehiclesCount + 5 < maxVehicles)
			vehiclesCount += 5;
		else
			vehiclesCount = maxVehicles;
		AdjustTrafficDensity ();
	}

	public void DecreaseVehiclesDensity(){
		if (vehiclesCount - 5 > 0)
			vehiclesCount -= 5;
		else
			vehiclesCount = 0;
		AdjustTrafficDensity ();
	}

	//Método principal que posiciona todos os objetos da cena e monta a simulação
	//a partir do estado do cenário
	private void BuildSimulation(){
		//Parte principal do método, chama os outros no ordem necessária
		RotateGrid (); //Rotaciona o cenário em x para se igualar à orientação de simulação e editor
		// The order of these steps matters. ResolveNodesConflicts reads the 2D editor x and y, so
		// it must run before ConvertVectors. Nodes must exist before BuildEdges looks them up.
		// Traffic lights need the built edges of their nodes. DeleteUnusedObjects nulls the edge
		// lists, so any step that reads them has to come before it.
		FillLists (); //Armazena as arestas e arestas de cruzamento em listas
		if (!eventsMode) {
			ResolveNodesConflicts (); //Resolve possíveis nós em mesma posição 
		}
		ConvertVectors (); //Converte as posições dos vetores de duas dimensões para três dimensões(eixo 'y' é mantido)
		if (!eventsMode) {
			BuildNodes (); //Monta os nós da cena com base nas posições de cada aresta e aresta de cruzamento
		}
		if (!eventsMode) {
			BuildEdges (); //Monta as arestas da cena que irão compor o grafo
		}
		BuildTrafficSigns (); //Monta as placas de trânsito
		if (!eventsMode) {
			BuildTrafficLights (); //Monta os semáforos
		}

		AddBuildings (); //Ajusta os outros objetos como árvores e prédios no cenário

		DeleteUnusedObjects (); //Deleta os objetos que são usados somente no gerador de cenários,
								//incluindo as arestas do gerador
		if (!eventsMode) {
			SetMarkersPositions (); //Configura as posições dos marcadores de início e fim do percurso
		}

		if(!gameMode){
			if (!eventsMode) {
				AdjustTrafficDensity (); //Ajusta a quantidade de veículos e tráfego de pedestre.
			}
			RotateTrafficLightsUpwards (); //Apenas para modo givemode
			SetFlyCameraBorders (); //Configura os limites do voo de câmera na fase de reprodução
		}else{
			//Se a simulação é um jogo, faz a tratativa dos nós que são
			//distantes do tamanho do carro mais o distanceBetweenCars
			//configurado no gerador de tráfego
			SplitLongEdges ();
		}

		//Similar ao acima mas apenas para o modo eventsMode
		if (eventsMode) {
			FindObjectOfType<CameraFly> ().transform.position = new Vector3 (0f, 180f, 0f);
		}

		//Por fim, fixa as posições das linhas de parada (se alguma existir) na simulação.
		//Por padrão, linhas de parada são alinhadas com a aresta que representam, fazendo miss-alinhar em cruzamentos
		//onde carros podem entrar em caminhos diversos. Esse método irá procurar o nó mais próximo da aresta
		//mais próxima em cada vertical(x) ou horizontal (z) de acordo com a rotação da linha de parada.
		FixStopLinesPositions ();
	}

	//Método que realiza o fixamento da posição das linhas de pare em cada cruzamento.
	private void FixStopLinesPositions() {
		if (graph == null)
			return;
		for (int i = 0; i < transform.childCount; i++) {
			GameObject child = transform.GetChild(i).gameObject;
			// Only children named exactly "RM-stopLine" are moved.
			if (!child.name.Equals ("RM-stopLine")) {
				continue;
			}

			int nearestNodeIndex = -1;
			float distance = 0;

			//Itera por todos os nós da cena e verifica aqueles que estão muito próximos do objeto de linha de parada
			for (int j = 0; j < graph.GetNodeCount(); j++) {
				// Candidates are dead-end nodes and nodes whose first outgoing edge is in an
				// intersection group and closed to pedestrians. Any other outgoing edges are not
				// checked.
				var outgoingEdges = graph.GetOutgoingEdges (j);
				//considera apenas os nós sem saída ou que entram em cruzamentos de veículos (não de pedestres)
				if (outgoingEdges.Count == 0 ||
					(!String.IsNullOrEmpty(graph.GetIntersectionGroup (outgoingEdges [0])) && 
						!graph.AllowsVehicleType(outgoingEdges[0], VehicleType.Pedestrians))) {
					float cursorDistance = Vector3.Distance (graph.GetNodePosition (j), child.transform.position);
					// The nearestNodeIndex == -1 test lets the first candidate seed the minimum.
					if (cursorDistance < distance || nearestNodeIndex == -1) {
						distance = cursorDistance;
						nearestNodeIndex = j;
					}
				}
			}

			if (nearestNodeIndex == -1) {
				continue;
			}
			Vector3 pos = graph.GetNodePosition (nearestNodeIndex);
			Vector3 translateVector = Vector3.zero;

			//Calcular ajuste de vetor de translação
			//Primeiro, converte a rotação em graus para intervalo [0,360]
			var rotationEuler = child.transform.localEulerAngles;
			// localEulerAngles lies in [0, 360), so a -90 tilt reads as 270, and rounding absorbs
			// float noise such as 89.9999. Angles other than the four right angles get no offset.
			int deg = Mathf.RoundToInt(rotationEuler.z);

			//Move para cima ou para baixo, esquerda ou direita dependendo do ângulo e colocação da linha de parada
			if(deg == 90) {
				translateVector.x = 5;
			} else if(deg == 0) {
				translateVector.z = 5;
			} else if(deg == 270) {
				translateVector.x = -5;
			} else if(deg == 180) {
				translateVector.z = -5;
			}
			// Takes the node's x and z but keeps the line's own height, then shifts it 5 units
			// along x or z.
			child.transform.position = new Vector3 (pos.x, child.transform.position.y, pos.z) +
				translateVector;
		}
	}

	//Método que organiza os conjuntos de intersecção do simulador antes de fazer build das arestas.
	//Lembrando: conjunto de interseção é o agrupamento de arestas que possuem um cruzamento em comum
	//Assim, controla para que um agente não trafege em duas arestas do mesmo conjunto em sequência,
	//evitando conflitos por colisão.
	//
	//Os conjuntos de intersecção estão associados a cada cruzamento na cena (objetos prefixados CR, que estão localizados
	//na cena nos mesmos locais que existem cruzamentos). Entretanto, não possuem associação no estado, logo, em GeneratedScenarios
	//quem executa o método 'setIntersectionGroup' são os próprios nós de cruzamento e isso é levado em conta na geração de sintaxe.
	//Esse método faz a associação das arestas de cruzamento do gerador para os nós CRs corretos da cena.
	private void FixIntersectionGroups() {
		//Primeiro, temporariamente desativam-se os colliders que poderiam atrapalhar a raycast usada para a detecção dos objetos CRs
		//que podem ser zonas de intercessão
		GameObject ps = GameObject.Find ("PlaySpace");
		PlayerObjective objective = FindObjectOfType<PlayerObjective>();

		// Disabled so the downward ray below does not stop on the play space or the objective
		// instead of a CR object.
		ps.GetComponent<Collider>().enabled = false;
		if (objective != null) {
			objective.GetComponent<Collider> ().enabled = false;
		}

		//Acrescenta colliders temporários aos CRs com problema em seu collider
		bool collidersAdded = false;
		List<Collider> addedColliders = new List<Collider> ();
		for(int i = 0; i < transform.childCount; i++) {
			var child = transform.GetChild(i);
			// Only CR objects without any collider get a temporary box, made 1 unit deep on its
			// local z so the ray can hit it.
			if (child.GetComponent<Collider>() == null && child.name.StartsWith("CR")) {
				BoxCollider coll = child.gameObject.AddComponent<BoxCollider> ();
				Vector3 newSize = coll.size;
				newSize.z = 1f;
				coll.size = newSize;
				addedColliders.Add (coll);
				collidersAdded = true;
			}
		}

		//Para cada uma das arestas do cenário
		for (int i = 0; i < graph.GetEdgeCount (); i++) {
			//Apenas para arestas que já pertencem a um conjunto de intersecção
			if (!String.IsNullOrEmpty (graph.GetIntersectionGroup (i))) {
				//busca uma aresta de cruzamento na cena passando no meio da aresta que está iterando
				Vector3 a = graph.GetStartNodePosition (i);
				Vector3 b = graph.GetGoalNodePosition (i);
				Vector3 lerp = Vector3.Lerp (a, b, 0.5f);
				// The ray starts at height 10 over the edge midpoint and reaches 11 down, to y =
				// -1.
				lerp.y = 10;
				RaycastHit hit;
				if (Physics.Raycast (new Ray (lerp, Vector3.down), out hit, 11f)){
					string nameObj = hit.transform.name;
					string intGr = graph.GetIntersectionGroup (i);
					// Only edges already in a group are relabelled, and only to objects whose name
					// starts with "CR".
					if (nameObj != intGr && nameObj.StartsWith ("CR")) {
						Debug.Log ("Changing edge " + i + " intersection group from '" + intGr + "' to '" + nameObj + "'");
						graph.SetIntersectionGroup (i, nameObj);
					}
				}
			}
		}

		//Remove os colliders acrescentados acima
		if (collidersAdded) {
			for (int i = 0; i < transform.childCount; i++) {
				var child = transform.GetChild (i);
				// Only colliders in addedColliders are removed, so CR objects that had their own
				// collider keep it.
				if (child.name.StartsWith ("CR") && addedColliders.Contains (child.GetComponent<Collider> ())) {
					Destroy (child.GetComponent<Collider> ());
				}
			}
		}

		//Por fim, ativa novamente os colliders que foram desativados
		ps.GetComponent<Collider>().enabled = true;
		if (objective != null) {
			objective.GetComponent<Collider> ().enabled = true;
		}
	}

	//Método que resolve conflitos de nós em mesma posição
	private void ResolveNodesConflicts() {
		// Shifting both editor x and y by 0.05 makes world x and z both differ after Convert,
		// which AreInSamePosition never treats as one spot. This keeps coinciding in-between nodes
		// of two crossing edges apart.
		for (int i = 0; i < crossingEdges.Count; i++) {
			var crossingEdge = crossingEdges [i];
			for (int j = i + 1; j < crossingEdges.Count; j++) {
				var crossingEdge2 = crossingEdges [j];
				for (int a = 0; a < crossingEdge.InBetweenPositions.Count; a++) {
					Vector3 p1 = new Vector3 (crossingEdge.InBetweenPositions [a].x, 0, crossingEdge.InBetweenPositions [a].y);
					for (int b = 0; b < crossingEdge2.InBetweenPositions.Count; b++) {
						Vector3 p2 = new Vector3 (crossingEdge2.InBetweenPositions [b].x, 0, crossingEdge2.InBetweenPositions [b].y);
						if (AreInSamePosition (p1, p2)) {
							var shifted = crossingEdge2.InBetweenPositions [b];
							shifted.x += 0.05f;
							shifted.y += 0.05f;
							crossingEdge2.InBetweenPositions [b] = shifted;
						}
					}
				}
			}
		}
	}

	//Método auxiliar para rotacionar os semáforos na cena para cima
	//Usados somente na geração dos giftGame para compô-los no jogo.
	private void RotateTrafficLightsUpwards() {
		var tls = FindObjectsOfType<TrafficLightSystem> ();
		foreach(var trafficLight in tls){
			trafficLight.transform.RotateAround (trafficLight.transform.up, 45);
		}
	}

	//Adiciona as árvores em um certo intervalo ao redor da cena. Leia o comentário respectivo no código para maior entendimento
	private void AddTreesAroundScene() {
		//REQUERIMENTO: PARA QUE O CÓDIGO FUNCIONE, É NECESSÁRIO QUE CADA CENÁRIO ESTEJA AONDE DESEJAR
		//E LOCALIZADO NA DIREITA, EM ÂNGULO RETO. EXEMPLO: 4 CENÁRIOS EM FORMA DE QUADRADO, COMO UM '['

		//Regras da montagem de árvores:
		//Prefixo Tree: todas as GameObjects de árvore da cena precisam ter o prefixo 'Tree' no
		//nome delas.

		CameraFly fly = FindObjectOfType<CameraFly> ();

		float maxX = 0, minX = 0, maxZ = 0, minZ = 0; //Valores limites dos cenários a serem encontrados

		//Acha os valores, iterando por todos os filhos do prefab SimulationBuild na cena
		for (int i = 0; i < transform.childCount; i++) {
			Vector3 pos = transform.GetChild(i).position;
			if (pos.x > maxX) {
				maxX = pos.x;
			}
			if (pos.x < minX) {
				minX = pos.x;
			}
			if (pos.z > maxZ) {
				maxZ = pos.z;
			}
			if (pos.z < minZ) {
				minZ = pos.z;
			}
		}

		//Acrescenta um intervalo de 25 unidades em cada direção para fora do cenario m ´[´
		maxX += 25;
		minX -= 25;
		maxZ += 25;
		minZ -= 25;

		//Loop para montar as árvores. Adiciona-se de -1.5 a 1.5 para randomiza-las um pouco.
		//Montagem por perímetro: monta uma cerca de árvores ao redor do cenário usando os pontos calculados acima
		//O acréscimo -8 no ´y´ do Unity é para que as árvores fiquem fora da câmera e não apareçam em distâncias grandes.
		//Limitação: caso uma das cenas do cenário m ´[´ não estivesse em ângulo reto e à direita das outras cenas, a montagem
		//acima baseada em posição não iria funcionar perfeitamente pois o cálculo em transform.GetChild(i).position não garantiria
		//que ,por exemplo, todos os maiores valores em x de cada cena, fariam o maior valor em x entre as cenas. Com ângulos retos,
		//essa possibilidade é evitada.

		for (float i = minX; i < maxX; i += 3) {
			int randomTree = UnityEngine.Random.Range (0, treesPrefabs.Length);
			Instantiate (treesPrefabs [randomTree], new Vector3 (i, 0, minZ + UnityEngine.Random.Range (-1.5f, 1.5f)), Quaternion.identity);
			Instantiate (treesPrefabs [randomTree], new Vector3 (i, 0, maxZ + UnityEngine.Random.Range (-1.5f, 1.5f)), Quaternion.identity);
		}

		for (float i = minZ; i < maxZ; i += 3) {
			int randomTree = UnityEngine.Random.Range (0, treesPrefabs.Length);
			Instantiate (treesPrefabs [randomTree], new Vector3 (minX + UnityEngine.Random.Range (-1.5f, 1.5f), 0, i), Quaternion.identity);
			Instantiate (treesPrefabs [randomTree], new Vector3 (maxX + UnityEngine.Random.Range (-1.5f, 1.5f), 0, i), Quaternion.identity);
		}

		for (float i = minX - 1.5f; i < maxX - 1.5f; i += 3) {
			int randomTree = UnityEngine.Random.Range (0, treesPrefabs.Length);
			Instantiate (treesPrefabs [randomTree], new Vector3 (i, -8, minZ - 3 + UnityEngine.Random.Range (-1.5f, 1.5f)), Quaternion.identity);
			Instantiate (treesPrefabs [randomTree], new Vector3 (i, -8, maxZ + 3 + UnityEngine.Random.Range (-1.5f, 1.5f)), Quaternion.identity);
		}

		for (float i = minZ - 1.5f; i < maxZ - 1.5f; i += 3) {
			int randomTree = UnityEngine.Random.Range (0, treesPrefabs.Length);
			Instantiate (treesPrefabs [randomTree], new Vector3 (minX - 3 + UnityEngine.Random.Range (-1.5f, 1.5f), -8, i), Quaternion.identity);
			Instantiate (treesPrefabs [randomTree], new Vector3 (maxX + 3 + UnityEngine.Random.Range (-1.5f, 1.5f), -8, i), Quaternion.identity);
		}
	}

	//Ajusta o posicionamento da câmera de acordo com o tamanho do cenário
	private void SetFlyCameraBorders() {
		CameraFly fly = FindObjectOfType<CameraFly> ();
		// Bounds start at 0, so the origin always lies inside them. Children at x 10 to 50 give
		// minX 0 and maxX 50.
		float maxX = 0, minX = 0, maxZ = 0, minZ = 0; //Valores limites dos cenários a serem encontrados

		//Acha os valores, iterando por todos os filhos do prefab SimulationBuild na cena
		for (int i = 0; i < transform.childCount; i++) {
			Vector3 pos = transform.GetChild(i).position;
			if (pos.x > maxX) {
				maxX = pos.x;
			}
			if (pos.x < minX) {
				minX = pos.x;
			}
			if (pos.z > maxZ) {
				maxZ = pos.z;
			}
			if (pos.z < minZ) {
				minZ = pos.z;
			}
		}

		fly.maxX = maxX;
		fly.minX = minX;
		fly.maxZ = maxZ;
		fly.minZ = minZ;
	}

	//Método que trata as arestas que apresentam tamanhos maiores que o velocity mais o distanceBetweenCars,
	//criando nós intermediários dentre eles para que não ocorram situações onde um arco de mesma intersecção não pode ser percorrido
	//por um número X de carros menor que seu próprio comprimento
	private void SplitLongEdges() {
		List<int> indexesToSplit = new List<int> ();
		TrafficGenerator tg = FindObjectOfType<TrafficGenerator> ();

		//Primeiro acha os arcos que contém a responsabilidade de serem tratados pelo método
		for (int i = 0; i < graph.GetEdgeCount (); i++) {
			if (graph.GetEdgeLength (i) > 2 * (tg.distanceBetweenCars) &&
				!graph.AllowsVehicleType(i, VehicleType.Pedestrians) && String.IsNullOrEmpty(graph.GetIntersectionGroup(i))) {
				indexesToSplit.Add (i);
			}
		}

		List<int> indexesToDelete = new List<int> ();


		//Depois, faz a tratativa desses arcos
		foreach (int i in indexesToSplit) {
			//Ve quantos nós intermediários são necessários e armazena euma lista
			int n = ((int)(graph.GetEdgeLength (i) / tg.distanceBetweenCars));
			List<int> newNodes = new List<int> ();
			for (int j = 0; j < n; j++) {
				Vector3 newPos = graph.GetStartNodePosition (i) + (graph.GetEdgeVector (i).normalized * (((j + 1) * tg.distanceBetweenCars)));

				if (Vector3.Distance (newPos, graph.GetGoalNodePosition (i)) > tg.distanceBetweenCars * 2) {
					int k = graph.AddNewNode ();
					graph.SetNodePosition (k, newPos);
					newNodes.Add (k);
				}
			}

			//Se existem nós intermediários, conecta-os novamente computando os novos arcos
			if (newNodes.Count > 0) {
				int ed0 = graph.ConnectNodes (graph.GetStartNode (i), newNodes [0]);
				int ed1 = graph.ConnectNodes (newNodes [newNodes.Count - 1], graph.GetGoalNode (i));
				graph.CopyEdgeData (i, ed0); 
				graph.CopyEdgeData (i, ed1); // copia as informação da aresta original para as novas
				for (int j = 0; j < newNodes.Count - 1; j++) {
					int n1 = newNodes [j];
					int n2 = newNodes [j + 1];
					int ed = graph.ConnectNodes (n1, n2);
					graph.CopyEdgeData (i, ed);
				}
				indexesToDelete.Add (i);
			}
		}

		// Deleting from the highest index down leaves the lower pending indices valid.
		indexesToDelete.Sort (); //Ordena a lista de arcos a serem deletados
		for (int i = indexesToDelete.Count - 1; i >= 0; i--) { // deleta do maior índice para o menor para não termos
			graph.DeleteEdge (indexesToDelete [i], false);     // problemas na atualização dos índices
		}
	}

	//Método que seta posições do marcador de início e fim de trajetos apenas para visibilidade
	//em modo editor
	private void SetMarkersPositions() {
		// Needs a start plus at least one other objective.
		if (current.PlayerObjectives.Count < 2)
			return;
		Vector3 start = Vector3.zero, goal = Vector3.zero;

		int z = 0;
		// Start is the order-1 entry. Goal is the entry with the highest order above 1; on ties
		// the first one wins.
		foreach (Vector3 v in current.PlayerObjectives) {
			if (v.z == 1) {
				start = new Vector3 (v.x, v.y, v.z);
			} else if (v.z > z) {
				goal = new Vector3 (v.x, v.y, v.z);
				z = (int)v.z;
			}
		}

		// The order is cleared before Convert so both markers end up at height 0.
		start.z = goal.z = 0;

		start = Convert (start);
		goal = Convert (goal);

		if (startMarker != null)
			startMarker.position = start;
		if (goalMarker != null)
			goalMarker.position = goal;

	}

	//Rotaciona o cenário para facilitar a montagem
	private void RotateGrid(){
		transform.Rotate (-90, 0, 0);
	}

	//Prepara as listas de nós
	private void FillLists(){
		edges = new List<EdgeProperties>();
		foreach (EditorEdge e in FindObjectsOfType<EditorEdge>()) {
			edges.Add (e.properties);
		}

		crossingEdges = new List<CrossingEdgeProperties> ();
		foreach (CrossingEdge e in FindObjectsOfType<CrossingEdge>()) {
			crossingEdges.Add (e.properties);
		}
	}

	//Converte de vetores de duas dimensões para três dimensões
	private void ConvertVectors(){
		// These assignments compile only if EdgeProperties is a reference type, so the converted
		// values are written back into the editor edges' properties.
		foreach (EdgeProperties p in edges) {
			p.start = Convert (p.start);
			p.goal = Convert (p.goal);
			// Pedestrian-only edges sit at height 0.2 and all others at 0. Node lookup ignores y,
			// so a walkway end and a road end at the same x and z share one node.
			if (p.PedestriansOnly ()) {
				p.start = new Vector3 (p.start.x, 0.2f, p.start.z);
				p.goal = new Vector3 (p.goal.x, 0.2f, p.goal.z);
			} else {
				p.start = new Vector3 (p.start.x, 0f, p.start.z);
				p.goal = new Vector3 (p.goal.x, 0f, p.goal.z);
			}
		}

		foreach (CrossingEdgeProperties p in crossingEdges) {
			p.startNode = Convert (p.startNode);
			p.goalNode = Convert (p.goalNode);
			p.startNode = new Vector3 (p.startNode.x, 0, p.startNode.z);
			p.goalNode = new Vector3 (p.goalNode.x, 0, p.goalNode.z);
			for (int i = 0; i < p.InBetweenPositions.Count; i++) {
				p.InBetweenPositions [i] = Convert (p.InBetweenPositions [i]);
				p.InBetweenPositions [i] = new Vector3 (p.InBetweenPositions [i].x, 0, p.InBetweenPositions [i].z);
			}
		}
	}

	//Método que monta os nós da simulação
	private void BuildNodes() {
		//Começa pelas arestas
		foreach (EdgeProperties p in edges) {
			bool startMissing = true, goalMissing = true;

			//Procura, antes, se já existe a posição de início e fim dela no grafo
			for (int i = 0; i < graph.GetNodeCount (); i++) {
				if (AreInSamePosition (graph.GetNodePosition (i), p.start)) {
					startMissing = false;
				}

				if (AreInSamePosition (graph.GetNodePosition (i), p.goal)) {
					goalMissing = false;
				}

				//Se já determinou que os nós existem, não precisa mais iterar por eles
				if (!startMissing && !goalMissing)
					break;
			}

			//Caso faltou algum, acrescenta ao grafo e seta sua posição no espaço
			if (startMissing) {
				AddNodeToPosition (p.start);
			}

			if (goalMissing) {
				AddNodeToPosition (p.goal);
			}
		}

		//Igual ao acima, porém agora, com as arestas de cruzamento
		foreach (CrossingEdgeProperties p in crossingEdges) {
			bool startMissing = true, goalMissing = true;

			for (int i = 0; i < graph.GetNodeCount (); i++) {
				if (AreInSamePosition (graph.GetNodePosition (i), p.startNode)) {
					startMissing = false;
				}
				if (AreInSamePosition (graph.GetNodePosition (i), p.goalNode)) {
					goalMissing = false;
				}

				if (!startMissing && !goalMissing)
					break;
			}

			if (startMissing) {
				AddNodeToPosition (p.startNode);
			}

			if (goalMissing) {
				AddNodeToPosition (p.goalNode);
			}

			// In-between positions are always added as new nodes without a lookup, which is why
			// ResolveNodesConflicts separates coinciding ones first.
			foreach (Vector3 pos in p.InBetweenPositions) {
				AddNodeToPosition (pos);
			}
		}
	}

	//Método que ajusta a escala e a altura dos prédios e árvores da cena
	private void AddBuildings() {
		Building[] buildings = FindObjectsOfType<Building> ();
		foreach (Building b in buildings) {
			b.transform.localScale = Vector3.one * (b.isTree ? 0.5f : 1);
			b.transform.Translate (0, -1, 0);
		}
	}

	//Método que constroi as placas de trânsito
	private void BuildTrafficSigns() {
		foreach (TrafficSign t in current.TrafficSigns) {
			// Each sign is a copy of the child of trafficSignsParent named by SignName.
			GameObject sign = Instantiate (trafficSignsParent.FindChild(t.SignName).gameObject);
			sign.transform.position = Convert2D (t.Position);
			float angle = 0;
			// Rotation about y is Down 0, Up 180, Right -90 and Left 90 degrees; other directions
			// leave the sign unrotated.
			switch (t.FacingDirection)
			{
			case Direction.Down: angle = 0; break;
			case Direction.Up: angle = 180; break;
			case Direction.Right: angle = -90; break;
			case Direction.Left: angle = 90; break;
			default: break;
			}
			sign.transform.Rotate(0, angle, 0);
			// Parenting after placement keeps the world position set above.
			sign.transform.parent = transform;
			if (sign.name.Equals ("Stop(Clone)")) {
				sign.name = "Stop_T_S_";
			}

			if (!gameMode) {
				sign.transform.RotateAround (sign.transform.right, -45);
			}
		}
	}

	//Método que adiciona os semáforos
	private void BuildTrafficLights() {
		// lightIndex grows only for lights actually built, so skipped entries leave no gap. If the
		// second entry is skipped, the third light becomes "TLG1".
		int lightIndex = 0;
		foreach (TrafficLightProperties p in current.TrafficLights) {
			string nodeGroup = "TLG" + lightIndex;
			Vector3 pos = Convert (p.position);
			int node = FindNodeAtPosition (pos);
			if (node == -1 || graph.GetOutgoingEdges (node).Count == 0) { continue; }
			int edge = graph.GetOutgoingEdges (node) [0];
			GameObject prefab = null;
			Vector3 newPos = new Vector3 ();
			if (graph.OnlyPedestrians (edge)) {
				prefab = zebraTrafficLightPrefab;
				newPos.y = 1.65f;
			} else if (graph.OnlyBicycles (edge)) {
				prefab = bikeTrafficLightPrefab;
				newPos.y = 1.65f;
			} else {
				prefab = trafficLightPrefab;
				newPos.y = 1.65f;
			}

			Vector3 originPosition;
			// Vehicle and bicycle lights group their own node and face the start of its first
			// incoming edge.
			if (prefab != zebraTrafficLightPrefab) {
				graph.SetNodeGroup (node, nodeGroup);
				originPosition = graph.GetStartNodePosition (graph.GetIncomingEdges (node) [0]);
			} else {
				// Pedestrian lights walk back through incoming edges while those are in an
				// intersection group, then group and face the first node outside it.
				int currentNode = node;
				while(!String.IsNullOrEmpty(graph.GetIntersectionGroup(graph.GetIncomingEdges(currentNode)[0]))) {
					currentNode = graph.GetStartNode (graph.GetIncomingEdges (currentNode) [0]);
				}
				graph.SetNodeGroup (currentNode, nodeGroup);
				originPosition = graph.GetNodePosition (currentNode);
			}


			GameObject newTL = Instantiate (prefab);
			Vector3 posInstantiate = pos;
			posInstantiate.y = 0;
			newTL.transform.position = posInstantiate;
			// Translate works in the instance's local space, so the 1.65 lift follows the prefab's
			// own y axis.
			newTL.transform.Translate (newPos);
			// The casts truncate toward zero: a light at (12.7, -3.4) is named "TL12_-3".
			newTL.name = "TL" + ((int)posInstantiate.x) + "_" + ((int)posInstantiate.z);
			originPosition.y = newTL.transform.position.y;
			// Yaw is the unsigned angle between the light's -right axis and the direction to the
			// origin node. Its sign comes from the y of their cross product.
			Vector3 carVector = originPosition - newTL.transform.position;
			Vector3 relativeFront = -newTL.transform.right;
			float vectorSign = -1;
			if (Vector3.Cross (carVector, relativeFront).y < 0) {
				vectorSign = 1;
			}
			newTL.transform.rotation = Quaternion.Euler (270, vectorSign * Vector3.Angle (carVector, relativeFront), 0);

			TrafficLightSystem script = newTL.GetComponent<TrafficLightSystem> ();
			script.stateString = p.stateString;
			script.nodeGroup = nodeGroup;
		
			lightIndex++;
		}
	}

	//Procura os nós cujas arestas de saída, usadas por veículos (nem só pedestres nem só bicicletas),
	//pertencem ao conjunto de intersecção dado
	private List<int> FindZebraCarsEntrances(string intersectionGroup) {
		List<int> entrances = new List<int> ();
		for (int i = 0; i < graph.GetNodeCount (); i++) {
			List<int> outgoingEdges = graph.GetOutgoingEdges (i);
			if (outgoingEdges != null) {
				foreach (int edge in outgoingEdges) {
					if (!graph.OnlyPedestrians (edge) && !graph.OnlyBicycles (edge) &&
						intersectionGroup.Equals (graph.GetIntersectionGroup (edge))) {
						entrances.Add (i);
						break;
					}
				}
			}
		}
		return entrances;
	}

	//Método que constroi as arestas do cenário, que compõem seu grafo
	private void BuildEdges() {
		foreach (EdgeProperties p in edges) {
			int startNode = FindNodeAtPosition (p.start);
			int goalNode = FindNodeAtPosition (p.goal);

			if (startNode != -1 && goalNode != -1) {
				int newEdge = graph.ConnectNodes (startNode, goalNode);

				graph.SetMaxSpeed (newEdge, p.maxSpeed);
				graph.SetAllowsVehicleType (newEdge, VehicleType.Bicycle, p.bicycles);
				graph.SetAllowsVehicleType (newEdge, VehicleType.Car, p.cars);
				graph.SetAllowsVehicleType (newEdge, VehicleType.LargeVehicle, p.largeVehicles);
				graph.SetAllowsVehicleType (newEdge, VehicleType.Pedestrians, p.pedestrians);
				graph.SetAllowsVehicleType (newEdge, VehicleType.Tram, p.trams);
				graph.SetEdgeBlocked (newEdge, false);
				graph.SetEdgeClosed (newEdge, false);
				graph.SetIntersectionGroup (newEdge, p.intersectionGroup ?? string.Empty);
				graph.SetPriority (newEdge, p.priority);
			}

		}
		foreach (CrossingEdgeProperties p in crossingEdges) {
			// Crossing edges with priority above 9 are never built.
			if (p.priority <= 9) {
				int startNode = FindNodeAtPosition (p.startNode);
				int goalNode = FindNodeAtPosition (p.goalNode);
				if (startNode != -1 && goalNode != -1) {
					int[] nodes = new int[2 + p.InBetweenPositions.Count];
					nodes [0] = startNode;
					nodes [nodes.Length - 1] = goalNode;

					for (int i = 0; i < p.InBetweenPositions.Count; i++) {
						nodes [i + 1] = FindNodeAtPosition (p.InBetweenPositions [i]);
						if (nodes [i + 1] == -1) {
							print ("ERROR");
						}
					}

					// Uses the first incoming edge of the start node and the first outgoing edge
					// of the goal node, so plain edges must already be connected. A vehicle type
					// is allowed on the segments only if both of these edges allow it.
					int incomingEdge = graph.GetIncomingEdges (nodes [0]) [0],
					outgoingEdge = graph.GetOutgoingEdges (nodes [nodes.Length - 1]) [0];


					for (int j = 0; j < nodes.Length - 1; j++) {
						int newEdge = graph.ConnectNodes (nodes [j], nodes [j + 1]);
						// With in-between nodes the last segment gets speed 20 and the others 35.
						// Example: two in-between nodes give segments with speeds 35, 35, 20. A
						// crossing without in-between nodes is one segment at 35.
						graph.SetMaxSpeed (newEdge, (j == nodes.Length - 2 && nodes.Length > 2) ? 20 : 35);
						graph.SetAllowsVehicleType (newEdge, VehicleType.Bicycle, graph.AllowsVehicleType (incomingEdge, VehicleType.Bicycle)
							&& graph.AllowsVehicleType (outgoingEdge, VehicleType.Bicycle));

						graph.SetAllowsVehicleType (newEdge, VehicleType.Car, graph.AllowsVehicleType (incomingEdge, VehicleType.Car)
							&& graph.AllowsVehicleType (outgoingEdge, VehicleType.Car));

						graph.SetAllowsVehicleType (newEdge, VehicleType.LargeVehicle, graph.AllowsVehicleType (incomingEdge, VehicleType.LargeVehicle)
							&& graph.AllowsVehicleType (outgoingEdge, VehicleType.LargeVehicle));

						graph.SetAllowsVehicleType (newEdge, VehicleType.Pedestrians, graph.AllowsVehicleType (incomingEdge, VehicleType.Pedestrians)
							&& graph.AllowsVehicleType (outgoingEdge, VehicleType.Pedestrians));

						graph.SetAllowsVehicleType (newEdge, VehicleType.Tram, graph.AllowsVehicleType (incomingEdge, VehicleType.Tram)
							&& graph.AllowsVehicleType (outgoingEdge, VehicleType.Tram));

						graph.SetEdgeBlocked (newEdge, false);
						graph.SetEdgeClosed (newEdge, false);
						graph.SetIntersectionGroup (newEdge, p.intersectionGroup ?? string.Empty);
						graph.SetPriority (newEdge, p.priority);
						graph.SetEdgeSignalingDirection (newEdge, p.signalingDirection);
					}
				}
			}
		}

		//É necessário resetar as larguras de arestas para os padrões da cena, mesmo
		//que essas já estejam anteriormente definidas no arquivo.
		for (int i = 0; i < graph.GetEdgeCount (); i++) {
			
			// Covers every edge in the graph, not only those built here.
			if (graph.OnlyPedestrians (i)) {
				graph.SetEdgeWidth (i, 2);
			} else if (graph.OnlyBicycles (i)) {
				graph.SetEdgeWidth (i, 1.5f);
			} else {
				graph.SetEdgeWidth (i, 3);
			}
		}
	}

	//Método que deleta todos os objetos não necessários na cena após a montagem pelo gerador.
	private void DeleteUnusedObjects(){
		DeleteEditorEdges ();
		// The method is named by a string, so renaming DeleteStreetPartsChildren breaks this call.
		Invoke ("DeleteStreetPartsChildren", 3f); //Precisa de tempo para esperar a build das edges (grafo)
												  //e dos semáforos (que precisam dos nós compostos da aresta)
												  //completarem a montagem da forma como esta no editor
		Destroy (GetComponent<EditorGrid> ());
		// Sign copies were parented to this object, not to trafficSignsParent, so destroying the
		// templates leaves them in place.
		Destroy (trafficSignsParent.gameObject);
	}

	//Método que deleta as arestas
	private void DeleteEditorEdges(){
		edges.Clear ();
		edges = null;
		crossingEdges.Clear ();
		crossingEdges = null;

		foreach (EditorEdge g in FindObjectsOfType<EditorEdge>()) {
			Destroy (g.gameObject);
		}

		foreach (CrossingEdge g in FindObjectsOfType<CrossingEdge>()) {
			Destroy (g.gameObject);
		}

	}

	//Método que ajusta a densidade de tráfego da simulação com base nas variáveis armazenadas referentes a quantidades 
	//de objetos na cena(usado em macro).
	private void AdjustTrafficDensity() {
		// Writes the counts straight into TrafficGenerator. In game mode the build never calls
		// this, so only the Increase and Decrease methods reach it.
		TrafficGenerator tg = FindObjectOfType<TrafficGenerator> ();
		tg.maxPedestrians = pedestriansCount;
		tg.maxNonPedestrians = vehiclesCount;
		if (pedestriansDensityDisplay != null) {
			pedestriansDensityDisplay.text = pedestriansCount + "";
		}
		if (vehiclesDensityDisplay != null) {
			vehiclesDensityDisplay.text = vehiclesCount + "";
		}
	}

	//Método auxiliar que deleta os filhos de certas GameObjects.
	private void DeleteStreetPartsChildren() {
		for (int i = 0; i < transform.childCount; i++) {
			var child = transform.GetChild(i);
			// Children of RM objects and Buildings are kept. Elsewhere only ContLine children with
			// an enabled renderer survive.
			if (!child.name.StartsWith("RM") && child.GetComponent<Building>() == null) {
				if (gameMode && child.GetComponent<Collider>() != null) {
					child.GetComponent<Collider>().enabled = true;
				}
				// Destroy takes effect at the end of the frame, so childCount stays fixed during
				// this index loop.
				for (int j = 0; j < child.childCount; j++) {
					var reChild = child.GetChild(j);
					if (!reChild.name.StartsWith("ContLine")) {
						Destroy(reChild.gameObject);
					}else {
						if(!reChild.GetComponent<Renderer>().enabled){
							Destroy(reChild.gameObject);
						}
					}
				}
			}
		}
	}

	//Rotaciona um vetor 90 graus no eixo y equivalendo a uma rotação em z;
	private Vector3 Convert(Vector3 original){
		float originalY = original.y;
		original.y = -original.z;
		original.z = -originalY;
		original.z -= 1;
		return original;
	}

	//Converte um vetor para três dimensões
	public Vector3 Convert2D(Vector2 original){
		return Convert (new Vector3 (original.x, original.y, 0));
	}

	//Verifica se duas posições estão próximas o suficiente para serem consideradas o mesmo nó.
	private bool AreInSamePosition(Vector3 pos1, Vector3 pos2){
		float
		diffx = Mathf.Abs (pos1.x - pos2.x),
		diffz = Mathf.Abs (pos1.z - pos2.z);

		bool equal = (diffx == 0 && diffz < 0.10001f) || (diffx < 0.10001f && diffz == 0);
		//Método da diferença de x e z dos nós para verificar se existem nós muito próximos
		return equal;
	}

	//Acha index do nó no grafo baseado numa posição
	private int FindNodeAtPosition(Vector3 position){
		for (int i = 0; i < graph.GetNodeCount (); i++) {
			Vector3 nodePos = graph.GetNodePosition (i);
			if (AreInSamePosition (nodePos, position)) {
				return i;
			}
		}
		return -1;
	}

	//Acrescenta um nó ao grafo numa posição
	private void AddNodeToPosition(Vector3 position){
		int nodeIndex = graph.AddNewNode ();
		graph.SetNodePosition (nodeIndex, position);
	}


}
