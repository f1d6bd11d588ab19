using UnityEngine;
using System.Xml.Serialization;

//structure holding light states; translated into ints for faster processing
struct TrafficLightStateEntry {
	public int time; //im ms
	public string state; //as read from the xml configuration file
}
