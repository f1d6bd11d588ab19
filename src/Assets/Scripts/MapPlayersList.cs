/*
 * Lists the current scene's players in the attached ScrollPane at Start; FetchPlayerSessions then
 * shows the selected player's sessions in sessionsList.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapPlayersList : MonoBehaviour
{

		private ScrollPane playersList;
		public ScrollPane sessionsList;

		// Use this for initialization
		void Start ()
		{
				playersList = GetComponent<ScrollPane> ();
				this.playersList.SetData (DataLogic.GetCurrentScenePlayers ());
		}

		public void FetchPlayerSessions ()
		{
				// The ID is the text before the first colon, so an item "7:..." gives player 7.
				string item = this.playersList.GetSelectedItem ().Split (":".ToCharArray ()) [0];
				int playerID = int.Parse (item);
				List<string>[] data = DataLogic.GetPlayerSessionsForCurrentScene (playerID);
				sessionsList.SetData (data [0], data [1]);
		}
}
