using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>
        /// Level 5, play (the traffic preview): the map's traffic seen from above by the flying camera, with the
        /// density buttons and displays.
        /// </summary>
        static void BuildLevel5()
        {
            EditorParts e = EditorScene(false, true);
            SignIcons();
            SimulationBuilder simulation = Traffic(e, false);
            TrafficGenerator generator = Generator(Make.Obj("TrafficGenerator", null, 0, 50, 0), false);
            DensityBar(e, simulation, generator);
        }

        /// <summary>
        /// The pedestrians' and the vehicles' density: "-" and "+" (the SimulationBuilder's Decrease/Increase messages),
        /// the limit that it shows, and how many are on the map (the TrafficGenerator's count displays).
        /// </summary>
        static void DensityBar(EditorParts e, SimulationBuilder simulation, TrafficGenerator generator)
        {
            GameObject bar = HudBar("DensityBar", e.HudCamera.transform, HUDAnchor.left);
            Make.Text("PedestriansLabel", bar.transform, "Pedestrians", 1.4f, 3.4f);
            Make.Button("PedestriansDown", bar.transform, 0.5f, 3f, "-", Make.Msg(e.Grid, "DecreasePedestriansDensity"));
            simulation.pedestriansDensityDisplay = Make.Text("PedestriansDensity", bar.transform, "", 1.4f, 3f);
            Make.Button("PedestriansUp", bar.transform, 2.3f, 3f, "+", Make.Msg(e.Grid, "IncreasePedestriansDensity"));
            generator.pedesteriansCountDisplay = Make.Text("PedestriansCount", bar.transform, "", 1.4f, 2.6f);
            Make.Text("VehiclesLabel", bar.transform, "Vehicles", 1.4f, 2.2f);
            Make.Button("VehiclesDown", bar.transform, 0.5f, 1.8f, "-", Make.Msg(e.Grid, "DecreaseVehiclesDensity"));
            simulation.vehiclesDensityDisplay = Make.Text("VehiclesDensity", bar.transform, "", 1.4f, 1.8f);
            Make.Button("VehiclesUp", bar.transform, 2.3f, 1.8f, "+", Make.Msg(e.Grid, "IncreaseVehiclesDensity"));
            generator.vehiclesCountDisplay = Make.Text("VehiclesCount", bar.transform, "", 1.4f, 1.4f);
        }
    }
}
