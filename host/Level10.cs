using UnityEngine;

namespace Host
{
    public static partial class Levels
    {
        /// <summary>
        /// Level 10, the player main menu: the immediate-GUI menu (IRMainMenu), the map loader with its id and key
        /// boxes, the name box that keeps the nickname, and what loading a map needs (repository, streets, Grid).
        /// </summary>
        static void BuildLevel10()
        {
            MapParts();
            new GameObject("DataAccess").AddComponent<DataAccess>();

            GameObject main = new GameObject("Main Camera");
            main.tag = "MainCamera";
            main.AddComponent<Camera>();
            GameObject hudCamera = HudCameraObject();
            Transform bar = HudBar("MapLoaderBar", hudCamera.transform, HUDAnchor.downLeft).transform;

            PlayerMapLoader loader = Make.Obj("PlayerMapLoader", bar).AddComponent<PlayerMapLoader>();
            Translated("MapIdLabel", loader.transform, "Map ID", "Karten-ID", 0.6f, 1.2f);
            loader.mapID = TextField("MapIdBox", loader.transform, 1.8f, 1.2f);
            Translated("MapKeyLabel", loader.transform, "Key", "Schluessel", 0.6f, 0.8f);
            loader.mapKey = TextField("MapKeyBox", loader.transform, 1.8f, 0.8f);
            loader.errorMessage = Make.ToolTip("MapLoadError", hudCamera.transform, "The map could not be loaded");
            GameObject load = Make.Button("LoadMapById", loader.transform, 1.8f, 0.4f, null, Make.Msg(loader.gameObject, "LoadMap"));
            Translated("Label", load.transform, "Load map", "Karte laden", 0, 0);

            TextBox name = TextField("NameBox", bar, 1.8f, 1.6f);
            name.textChangedMessages = new[] { Make.Msg(null, "UpdateNickname") };
            name.gameObject.AddComponent<NicknameUpdater>();
            Translated("NameLabel", bar, "Name", "Name", 0.6f, 1.6f);

            GameObject manager = new GameObject("EditorModeManager");
            EditorModeManager modes = manager.AddComponent<EditorModeManager>();
            SetLevelIndices(modes);
            new GameObject("IRMainMenu").AddComponent<IRMainMenu>();
        }

        /// <summary>A HUD text shown in English, or in German where the DE pref is set (HUDTranslator).</summary>
        static void Translated(string name, Transform parent, string english, string german, float x, float y)
        {
            TextMesh text = Make.Text(name, parent, english, x, y);
            HUDTranslator translator = text.gameObject.AddComponent<HUDTranslator>();
            translator.language = "DE";
            translator.translation = german;
        }
    }
}
