/*
 * Turns short event codes into German descriptions, prefixed with the event time in whole seconds.
 * The static lookup table is built on the first call to GetEventMeaning and then reused by later
 * calls.
 */
using UnityEngine;
using System.Collections.Generic;

public class EventDictionary {
	static Dictionary<string, string> eventsDictionary;
	
	static void FillDictionary(){
		eventsDictionary = new Dictionary<string, string>();
		eventsDictionary.Add("AC","Spieler hat einen Unfall mit einem Auto");
		eventsDictionary.Add("AP","Spieler hat einen Unfall mit einem Fußgänger");
		eventsDictionary.Add("AB","Spieler hat einen Unfall mit einem Fahrrad");
		eventsDictionary.Add("AT","Spieler hat einen Unfall mit der Straßenbahn");
        eventsDictionary.Add("D","Spieler musste stoppen, ist trotzdem nicht gestoppt");
        eventsDictionary.Add("L","Spieler hat Handzeichen-Links gegeben");
        eventsDictionary.Add("O","Spieler hat ein Ziel erreicht");
        eventsDictionary.Add("R","Spieler hat Handzeichen-Rechts gegeben");
        eventsDictionary.Add("U","Spieler durfte nicht stoppen, ist trotzdem gestoppt");
        eventsDictionary.Add("T","Spieler ist in falsche Fahrtrichtung gefahren");
        eventsDictionary.Add("W","Spieler ist auf Gehweg gefahren");
        eventsDictionary.Add("H","Spieler hat richtiges Handzeichnen gegeben.");
        eventsDictionary.Add("C","Spieler ist über Kreuzung gefahren.");
	}
	
	public static string GetEventMeaning(string eventData, float time){
		// The table is filled only once, on first use.
		if(eventsDictionary == null){
			FillDictionary();
		}
		// The cast truncates toward zero, so 12.9 gives "[12]: ". A code that is not in the table
		// throws KeyNotFoundException.
		return "[" + ((int)time) + "]: " + eventsDictionary[eventData];
	}
}
