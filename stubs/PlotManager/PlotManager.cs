// Stand-in for the PlotManager debug plotter: keeps the plots and their values instead of drawing them.
using System.Collections.Generic;
using UnityEngine;

public class PlotManager : MonoBehaviour
{
	static PlotManager _instance;

	public Dictionary<string, List<float>> Plots { get; } = new Dictionary<string, List<float>>();

	public static PlotManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject holder = new GameObject("PlotManager");
				_instance = holder.AddComponent<PlotManager>();
				Object.DontDestroyOnLoad(holder);
			}
			return _instance;
		}
	}

	/// <summary>
	/// Only the name is kept; size, range, colour and position, used for drawing, are ignored.
	/// </summary>
	public void PlotCreate(string plotName, Vector2 size, float min, float max, Color color, Vector2 position)
	{
		if (!Plots.ContainsKey(plotName))
		{
			Plots.Add(plotName, new List<float>());
		}
	}

	public void PlotAdd(string plotName, float value)
	{
		List<float> values;
		if (!Plots.TryGetValue(plotName, out values))
		{
			values = new List<float>();
			Plots.Add(plotName, values);
		}
		values.Add(value);
	}
}
