// Stand-in for Colorful's CC_Levels effect: plays the given curve and keeps its current value (no rendering).
using UnityEngine;

public class CC_Base : MonoBehaviour
{
}

public class CC_Levels : CC_Base
{
	public float CurrentValue;

	AnimationCurve _curve;
	float _time;
	float _duration;

	public void StartEffect(AnimationCurve curve)
	{
		_curve = curve;
		_time = 0f;
		if (curve == null || curve.length == 0)
		{
			_curve = null;
			return;
		}
		_duration = curve.keys[curve.length - 1].time;
		CurrentValue = curve.Evaluate(0f);
	}

	void Update()
	{
		if (_curve == null)
			return;
		_time += Time.deltaTime;
		if (_time >= _duration)
		{
			_time = _duration;
			CurrentValue = _curve.Evaluate(_time);
			_curve = null;
			return;
		}
		CurrentValue = _curve.Evaluate(_time);
	}
}
