using UnityEngine;
using System.Linq;

    /**
     * quick fix to prevent the 30 popup from appearing at the start
     */
    public class EditorLoader : MonoBehaviour
    {
        public bool translateToGerman;
        public bool playerMode;
        public int levelIndexToLoad = 1; //put index to edior level here!
        public int  playerLevelIndexToLoad = 9; // player level index
        public float waitTime = 3f;

        void Start()
        {
            // never elude the editor:
            // Prevent AutoStart
            PlayerPrefs.SetInt("AutoLoadNextMap", 0);

            Invoke("Load", waitTime);
            PlayerPrefs.DeleteKey("MapName");

            //translations
            if (translateToGerman)
            {
                PlayerPrefs.SetInt("DE", 1);
                PlayerPrefs.SetInt("EN", 0);
            }
            else
            {
                PlayerPrefs.SetInt("DE", 0);
                PlayerPrefs.SetInt("EN", 1);
            }
        }

        private void Load()
        {
            Application.LoadLevel(playerMode ? playerLevelIndexToLoad : levelIndexToLoad); //editor level
        
        }
    }
