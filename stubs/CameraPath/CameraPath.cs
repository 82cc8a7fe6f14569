// Stand-in for Camera Path 3: a straight path through the children of the path object, walked by the animator in Update.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CameraPath : MonoBehaviour
{
	public Vector3 GetPathPosition(float percentage)
	{
		if (transform.childCount == 0)
			return transform.position;
		if (transform.childCount == 1)
			return transform.GetChild(0).position;
		int index;
		float t;
		Locate(percentage, false, out index, out t);
		// Positions follow straight lines between neighbouring children, whereas Camera Path 3
		// interpolates a curve through its control points with a selectable mode such as Bezier or
		// Catmull-Rom.
		return Vector3.Lerp(transform.GetChild(index).position, transform.GetChild(index + 1).position, t);
	}

	public Quaternion GetPathRotation(float percentage, bool ignoreNormalisation)
	{
		if (transform.childCount == 0)
			return transform.rotation;
		if (transform.childCount == 1)
			return transform.GetChild(0).rotation;
		int index;
		float t;
		Locate(percentage, ignoreNormalisation, out index, out t);
		return Quaternion.Slerp(transform.GetChild(index).rotation, transform.GetChild(index + 1).rotation, t);
	}

	// Finds the segment (index, index + 1) of two or more children and the fraction along it: by distance, or by point count when ignoreNormalisation.
	void Locate(float percentage, bool ignoreNormalisation, out int index, out float t)
	{
		index = 0;
		t = 0f;
		int count = transform.childCount;
		percentage = Mathf.Clamp(percentage, 0f, 1f);
		float[] lengths = new float[count - 1];
		float total = 0f;
		for (int i = 0; i < count - 1; i++)
		{
			lengths[i] = ignoreNormalisation ? 1f : Vector3.Distance(transform.GetChild(i).position, transform.GetChild(i + 1).position);
			total += lengths[i];
		}
		if (total <= 0f)
		{
			for (int i = 0; i < count - 1; i++)
				lengths[i] = 1f;
			total = count - 1;
		}
		float distance = percentage * total;
		for (int i = 0; i < count - 1; i++)
		{
			if (distance <= lengths[i] || i == count - 2)
			{
				index = i;
				t = lengths[i] > 0f ? Mathf.Clamp(distance / lengths[i], 0f, 1f) : 1f;
				return;
			}
			distance -= lengths[i];
		}
	}
}

public class CameraPathAnimator : MonoBehaviour
{
	public delegate void AnimationFinishedEventHandler();
	public delegate void AnimationCustomEventHandler(string eventName);

	public class CustomEvent
	{
		public string eventName;
		public float percentage;

		public CustomEvent(string eventName, float percentage)
		{
			this.eventName = eventName;
			this.percentage = percentage;
		}
	}

	public event AnimationFinishedEventHandler AnimationFinishedEvent;
	public event AnimationCustomEventHandler AnimationCustomEvent;

	public Transform animationObject;
	public float animationDuration = 10f;
	public List<CustomEvent> customEvents = new List<CustomEvent>();

	bool _isPlaying;
	float _percentage;

	public CameraPath cameraPath
	{
		get { return GetComponent<CameraPath>(); }
	}

	public bool isPlaying
	{
		get { return _isPlaying; }
	}

	public void Play()
	{
		if (_percentage >= 1f)
			_percentage = 0f;
		_isPlaying = true;
	}

	public void Seek(float value)
	{
		_percentage = Mathf.Clamp(value, 0f, 1f);
		MoveObject();
	}

	void Update()
	{
		if (!_isPlaying)
			return;
		float previous = _percentage;
		// Playback only goes forward, once, and stops at 1; Camera Path 3's animator also offers
		// looping, reversed and ping-pong modes.
		_percentage = animationDuration > 0f ? Mathf.Min(1f, _percentage + Time.deltaTime / animationDuration) : 1f;
		bool finished = _percentage >= 1f;
		MoveObject();
		List<CustomEvent> passed = customEvents
			.Where(e => e.percentage >= previous && (e.percentage < _percentage || (finished && e.percentage <= _percentage)))
			.OrderBy(e => e.percentage).ToList();
		foreach (CustomEvent e in passed)
		{
			if (AnimationCustomEvent != null)
				AnimationCustomEvent(e.eventName);
		}
		if (finished)
		{
			_isPlaying = false;
			if (AnimationFinishedEvent != null)
				AnimationFinishedEvent();
		}
	}

	void MoveObject()
	{
		CameraPath path = cameraPath;
		if (animationObject == null || path == null)
			return;
		animationObject.position = path.GetPathPosition(_percentage);
		animationObject.rotation = path.GetPathRotation(_percentage, false);
	}
}
