using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>The layer of the traffic's vehicles: a detector stops only for bodies on its own layer.</summary>
        public const int VehicleLayer = 8;

        /// <summary>
        /// The traffic simulation that levels 5, 8 and 11 hold: the static lane edges and crossing connections of the map
        /// on "Grid", the object tagged "TrafficManager" with the CompiledGraph and the GlobalCarList, the StoryManager and
        /// the GlobalSceneManager that find them, the "PlaySpace" ground, and the SimulationBuilder on "Grid" that turns the
        /// map into the graph with its traffic lights (their prefabs), signs (the sign library under trafficSignsParent)
        /// and the start and goal markers. The TrafficGenerator comes after it, on the vehicle that carries it. In events
        /// mode (the replay, level 9) the map only stands: no graph, lights or traffic, and no GlobalSceneManager (it
        /// looks for a player vehicle every frame).
        /// </summary>
        static SimulationBuilder Traffic(EditorParts e, bool gameMode, bool eventsMode = false)
        {
            // The lane edges and crossing connections are built in static mode, before the
            // simulation that compiles them into the graph.
            e.Grid.AddComponent<InitialGraphBuilder>().edgeEditorPrefab = EdgePrefab(true);
            CrossingBuilder crossings = e.Grid.AddComponent<CrossingBuilder>();
            crossings.crossingEdgePrefab = CrossingEdgePrefab();
            crossings.staticMode = true;

            GameObject manager = new GameObject("TrafficManager");
            manager.tag = GlobalSceneManager.TRAFFIC_MANAGER_TAG;
            manager.AddComponent<CompiledGraph>();
            manager.AddComponent<GlobalCarList>();
            GameObject story = new GameObject("StoryManager");
            story.tag = GlobalSceneManager.STORY_MANAGER_TAG;
            story.AddComponent<StoryManager>();
            if (!eventsMode) new GameObject("GlobalSceneManager").AddComponent<GlobalSceneManager>();

            GameObject ground = Make.Obj("PlaySpace", null, 0, -2, 0);
            ground.tag = GlobalSceneManager.GROUND_TAG;
            // The ground is centred on the origin, 2 below the map, and twice the grid's size in x
            // and z.
            ground.AddComponent<BoxCollider>().size = new Vector3(GridWidth * 2, 1, GridHeight * 2);

            SimulationBuilder simulation = e.Grid.AddComponent<SimulationBuilder>();
            simulation.gameMode = gameMode;
            simulation.eventsMode = eventsMode;
            simulation.trafficLightPrefab = TrafficLightPrefab("TrafficLight");
            simulation.zebraTrafficLightPrefab = TrafficLightPrefab("ZebraTrafficLight");
            simulation.bikeTrafficLightPrefab = TrafficLightPrefab("BikeTrafficLight");
            GameObject signs = new GameObject("SignLibrary");
            SignModels(signs.transform, true);
            simulation.trafficSignsParent = signs.transform;
            simulation.startMarker = Marker("StartMarker", Color.green);
            simulation.goalMarker = Marker("GoalMarker", Color.red);
            return simulation;
        }

        /// <summary>A marker of the player's start or goal, out of sight until the simulation places it.</summary>
        static Transform Marker(string name, Color color)
        {
            GameObject marker = Make.Obj(name, null, 0, -10, 0);
            marker.AddComponent<MeshFilter>();
            marker.AddComponent<MeshRenderer>().sharedMaterial = Make.Material(name, color);
            return marker.transform;
        }

        /// <summary>
        /// The TrafficGenerator on the vehicle that carries it, with the traffic's vehicle prefabs. On the play level it
        /// fills the whole map (simulation mode, visible entrances, whether its carrier moves or not); in the game it
        /// generates around the player's bike, out of its sight.
        /// </summary>
        static TrafficGenerator Generator(GameObject carrier, bool gameMode)
        {
            TrafficGenerator generator = carrier.AddComponent<TrafficGenerator>();
            generator.vehiclesPrefabs = new List<GameObject>
            {
                CarPrefab("Car1", VehicleType.Car, 50, new Vector3(1.4f, 1.4f, 3.6f)),
                CarPrefab("Truck1", VehicleType.LargeVehicle, 40, new Vector3(1.5f, 2.6f, 7f)),
                CyclistPrefab("Bicycle1"),
                TramPrefab("Tram1"),
                PedestrianPrefab("Pedestrian1"),
            };
            generator.distanceBetweenPedestrians = 15;
            // All three settings follow the mode: on the play level the generator fills the map,
            // whether or not its carrier moves, and uses visible nodes; in the game it does
            // neither.
            generator.simulationMode = !gameMode;
            generator.generateWhenPlayerStops = !gameMode;
            generator.generateOnVisibleNodes = !gameMode;
            return generator;
        }

        /// <summary>
        /// The player's bike on levels 8 and 11, tagged "Player" and on the vehicle layer: its TrafficVehicle (the player's), the
        /// Rigidbody that BikingController moves, its body collider (what the objective markers and the traffic's
        /// detectors meet), the bike's sound, BikingController and PlayerMonitor, and the first-person camera with
        /// MouseLook, BicycleCamera and the rider's arms (the Animator that shows steering, braking and hand signals).
        /// It carries the TrafficGenerator.
        /// </summary>
        static GameObject PlayerBike()
        {
            GameObject bike = new GameObject("Player");
            bike.tag = GlobalSceneManager.PLAYER_TAG;
            // On the vehicle layer, so the traffic's detectors stop for the player as they do for
            // any vehicle.
            bike.layer = VehicleLayer;
            // of the default type (Car): the player rides on the car lanes, and picks the next of their edges
            TrafficVehicle vehicle = bike.AddComponent<TrafficVehicle>();
            vehicle.isPlayer = true;
            vehicle.maxSpeed = 20;
            Rigidbody body = bike.AddComponent<Rigidbody>();
            // No gravity and frozen rotation: collisions neither drop nor tip the bike, and only
            // BikingController moves it.
            body.useGravity = false;
            body.freezeRotation = true;
            BoxCollider box = bike.AddComponent<BoxCollider>();
            // Centre 0.9 with height 1.6 spans 0.1 to 1.7 above the bike's origin, the same body
            // that VehiclePrefab gives a cyclist (0.1 + 1.6 / 2).
            box.center = new Vector3(0, 0.9f, 0);
            box.size = new Vector3(0.6f, 1.6f, 1.8f);
            BikingController controller = bike.AddComponent<BikingController>();
            controller.bikeSound = bike.AddComponent<AudioSource>();
            // A one-second mono clip: 44100 samples at 44100 Hz.
            controller.bikeSound.clip = AudioClip.Create("BikeSound", 44100, 1, 44100, false);
            bike.AddComponent<PlayerMonitor>();

            GameObject camera = Make.Obj("BikeCamera", bike.transform, 0, 1.5f, 0.2f);
            // Tagged so that Camera.main finds this camera.
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>().farClipPlane = 500;
            MouseLook look = camera.AddComponent<MouseLook>();
            look.axes = MouseLook.RotationAxes.MouseX;
            look.minimumX = -90;
            look.maximumX = 90;
            camera.AddComponent<BicycleCamera>();
            Make.Obj("Arms", camera.transform, 0, -0.6f, 0.4f).AddComponent<Animator>();
            return bike;
        }

        /// <summary>What levels 8 and 11 hold in common: the map, the player's bike and its ride, the traffic and the telemetry.</summary>
        static EditorParts GameLevel()
        {
            EditorParts e = GameScene();
            GameObject bike = PlayerBike();
            Ride(e, bike);
            Traffic(e, true);
            // The generator is made after Traffic, so it comes after the SimulationBuilder, and it
            // rides on the player's bike.
            Telemetry(e, bike, Generator(bike, true));
            return e;
        }

        /// <summary>
        /// The levels of the game (8 and 11): what loading a map needs (repository, street types, "Grid"), the HUD camera
        /// and the EditorModeManager, without the editor's HUD.
        /// </summary>
        static EditorParts GameScene()
        {
            EditorParts e = MapParts();
            e.HudCamera = HudCameraObject();

            e.Manager = new GameObject("EditorModeManager");
            SetLevelIndices(e.Manager.AddComponent<EditorModeManager>());
            return e;
        }

        /// <summary>
        /// A traffic light: its body with the lamp material (the second) that the masks light, and a Light for each
        /// colour ("Red", "Yellow", "Green"), shown one at a time.
        /// </summary>
        static GameObject TrafficLightPrefab(string name)
        {
            GameObject light = Make.Prefab(name);
            light.AddComponent<MeshFilter>();
            MeshRenderer body = light.AddComponent<MeshRenderer>();
            // The lamp material must be the second, the one the masks light.
            body.sharedMaterials = new[] { Make.Material(name, Color.gray), Make.Material(name + "Lamps", Color.black) };
            TrafficLightSystem system = light.AddComponent<TrafficLightSystem>();
            system.ticksPerSecond = 1f / 3; // a step of the program is a marker of the light editor, 3 s (TransitionEditor)
            system.lightsRenderer = body;
            system.redMask = new Texture2D(1, 1) { name = "RedMask" };
            system.yellowMask = new Texture2D(1, 1) { name = "YellowMask" };
            system.greenMask = new Texture2D(1, 1) { name = "GreenMask" };
            system.red = Lamp("Red", light.transform, 0.6f, Color.red);
            system.yellow = Lamp("Yellow", light.transform, 0.3f, Color.yellow);
            system.green = Lamp("Green", light.transform, 0f, Color.green);
            return light;
        }

        static Light Lamp(string name, Transform parent, float z, Color color)
        {
            Light lamp = Make.Obj(name, parent, 0, 0, z).AddComponent<Light>();
            lamp.color = color;
            // Every lamp starts off; the light shows one colour at a time.
            lamp.gameObject.SetActive(false);
            return lamp;
        }

        /// <summary>
        /// A traffic vehicle's blank body: TrafficVehicle, a Rigidbody that it moves, its body collider (a car's is a
        /// capsule, the others' a box, as TrafficVehicle asks for them) and the trigger sphere in front that detects the
        /// vehicle ahead, all on the vehicle layer.
        /// </summary>
        static GameObject VehiclePrefab(string name, VehicleType type, float maxSpeed, Vector3 size, float detector)
        {
            GameObject vehicle = Make.Prefab(name);
            vehicle.layer = VehicleLayer;
            TrafficVehicle traffic = vehicle.AddComponent<TrafficVehicle>();
            traffic.typeOfVehicle = type;
            traffic.maxSpeed = maxSpeed;
            Rigidbody body = vehicle.AddComponent<Rigidbody>();
            body.useGravity = false;
            body.freezeRotation = true;
            // The body stands 0.1 above the origin: a car of height 1.4 is centred at 0.8.
            Vector3 center = new Vector3(0, 0.1f + size.y / 2, 0);
            if (type == VehicleType.Car)
            {
                CapsuleCollider capsule = vehicle.AddComponent<CapsuleCollider>();
                capsule.center = center;
                capsule.radius = size.x / 2;
                capsule.height = size.z;
                // Direction 2 lays the capsule along z, the vehicle's length: Car1 gets radius 0.7
                // and height 3.6.
                capsule.direction = 2;
            }
            else
            {
                BoxCollider box = vehicle.AddComponent<BoxCollider>();
                box.center = center;
                box.size = size;
            }
            SphereCollider sphere = vehicle.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = detector;
            // The sphere's back touches the body's nose: for Car1, z 1.8 + 0.6 = 2.4, reaching to
            // 3.0. A tram's sphere sits at height 0, level with the nodes.
            sphere.center = new Vector3(0, type == VehicleType.Tram ? 0 : center.y, size.z / 2 + detector);
            vehicle.AddComponent<MeshFilter>();
            vehicle.AddComponent<MeshRenderer>().sharedMaterial = Make.Material(name, Color.white);
            return vehicle;
        }

        /// <summary>A car or a lorry: wheels and front axles (WheelAnimator) and the four blinkers (BlinkerActivator).</summary>
        static GameObject CarPrefab(string name, VehicleType type, float maxSpeed, Vector3 size)
        {
            GameObject car = VehiclePrefab(name, type, maxSpeed, size, 0.6f);
            // Wheels sit at the body's sides, 0.6 in from each end: z ±1.2 for Car1 and ±2.9 for
            // Truck1.
            float x = size.x / 2, z = size.z / 2 - 0.6f;
            Make.Obj("backL", car.transform, -x, 0.35f, -z);
            Make.Obj("backR", car.transform, x, 0.35f, -z);
            Make.Obj("front", Make.Obj("frontAxleL", car.transform, -x, 0.35f, z).transform);
            Make.Obj("front", Make.Obj("frontAxleR", car.transform, x, 0.35f, z).transform);
            // One blinker at each corner of the body, 0.8 up.
            Blinker("BlinkerBR", car.transform, x, -size.z / 2);
            Blinker("BlinkerFR", car.transform, x, size.z / 2);
            Blinker("BlinkerBL", car.transform, -x, -size.z / 2);
            Blinker("BlinkerFL", car.transform, -x, size.z / 2);
            car.AddComponent<WheelAnimator>();
            car.AddComponent<BlinkerActivator>();
            return car;
        }

        static void Blinker(string name, Transform car, float x, float z)
        {
            Light light = Make.Obj(name, car, x, 0.8f, z).AddComponent<Light>();
            light.color = new Color(1f, 0.6f, 0f);
            light.range = 2;
        }

        /// <summary>A tram: its detector is its nose (TrafficVehicle measures a tram's way from it), level with the nodes.</summary>
        static GameObject TramPrefab(string name)
        {
            return VehiclePrefab(name, VehicleType.Tram, 40, new Vector3(1.5f, 2.6f, 10f), 0.75f);
        }

        /// <summary>A cyclist: the Animator its hand signals play on (HandSignalActivator) and a rider whose clothes change.</summary>
        static GameObject CyclistPrefab(string name)
        {
            GameObject bike = VehiclePrefab(name, VehicleType.Bicycle, 20, new Vector3(0.6f, 1.6f, 1.8f), 0.5f);
            bike.AddComponent<Animator>();
            Rider("Rider", bike.transform);
            bike.AddComponent<HandSignalActivator>();
            bike.AddComponent<ClothesSwitcher>().texturesFolder = "Cyclist";
            return bike;
        }

        /// <summary>A pedestrian: its Animator (PedestrianAnimator) and a body whose clothes change.</summary>
        static GameObject PedestrianPrefab(string name)
        {
            GameObject walker = VehiclePrefab(name, VehicleType.Pedestrians, 5, new Vector3(0.6f, 1.7f, 0.6f), 0.4f);
            walker.AddComponent<Animator>();
            Rider("Body", walker.transform);
            PedestrianAnimator animator = walker.AddComponent<PedestrianAnimator>();
            animator.useMecanim = true;
            animator.hitSound = AudioClip.Create("Hit", 44100, 1, 44100, false);
            walker.AddComponent<ClothesSwitcher>().texturesFolder = "Pedestrian";
            return walker;
        }

        static void Rider(string name, Transform parent)
        {
            Make.Obj(name, parent, 0, 1, 0).AddComponent<SkinnedMeshRenderer>().sharedMaterial = Make.Material(name, Color.white);
        }
    }
}
