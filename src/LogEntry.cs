/*
 * Serializable log entry holding title, date, description, zone, sprite and an internal id.
 */
using UnityEngine;
using quarefen.VSS;

[System.Serializable]
public class LogEntry: Model
{
	internal int id;

	public string title;
	public string date;
	
	[TextArea(3,10)]
	public string description;
	
	public Zone zone;
	
	public Sprite image;
}
