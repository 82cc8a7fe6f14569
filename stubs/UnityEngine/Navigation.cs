// Stand-in for UnityEngine's navigation (NavMesh, NavMeshAgent, NavMeshHit, NavMeshObstacle, NavMeshPath; pre-5.5 namespace): the world is walkable ground, paths are straight lines, and a test can mark boxes as other areas.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct NavMeshHit
	{
		public bool hit { get; set; }
		public int mask { get; set; }
		public Vector3 position { get; set; }
	}

	public sealed class NavMeshPath
	{
		public Vector3[] corners { get; internal set; } = new Vector3[0];
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;

		static readonly string[] AreaNames = { "Walkable", "Not Walkable", "Jump", "Ice" };
		static readonly List<KeyValuePair<Bounds, int>> MarkedAreas = new List<KeyValuePair<Bounds, int>>();

		// Stand-in only: marks a box of the world as an area (the box marked last wins where boxes overlap).
		public static void AddArea(Bounds box, int area)
		{
			MarkedAreas.Add(new KeyValuePair<Bounds, int>(box, area));
		}

		// Stand-in only: the whole world walkable again.
		public static void ClearAreas()
		{
			MarkedAreas.Clear();
		}

		public static int GetAreaFromName(string areaName)
		{
			return Array.IndexOf(AreaNames, areaName);
		}

		static int AreaAt(Vector3 point)
		{
			for (int i = MarkedAreas.Count - 1; i >= 0; i--)
			{
				if (MarkedAreas[i].Key.Contains(point))
				{
					return MarkedAreas[i].Value;
				}
			}
			return 0;
		}

		// The mesh is where the point is, unless its area is not walkable or not in the mask.
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			int area = AreaAt(sourcePosition);
			hit = new NavMeshHit();
			hit.position = sourcePosition;
			if (area != 1 && ((1 << area) & areaMask) != 0)
			{
				hit.hit = true;
				hit.mask = 1 << area;
			}
			return hit.hit;
		}
	}

	public sealed class NavMeshObstacle : Behaviour
	{
		public bool carving { get; set; }
	}

	public sealed class NavMeshAgent : Behaviour
	{
		bool HasPath;
		Vector3 Destination;

		public float speed { get; set; } = 3.5f;
		public Vector3 velocity { get; private set; }
		public bool autoRepath { get; set; } = true;
		public bool updatePosition { get; set; } = true;
		public bool updateRotation { get; set; } = true;

		public bool pathPending
		{
			get { return false; }
		}

		public bool isOnNavMesh
		{
			get { return isActiveAndEnabled; }
		}

		public float remainingDistance
		{
			get { return HasPath ? Vector3.Distance(transform.position, Destination) : 0f; }
		}

		public Vector3 destination
		{
			get { return HasPath ? Destination : transform.position; }
			set { SetDestination(value); }
		}

		public bool SetDestination(Vector3 target)
		{
			if (!isOnNavMesh)
			{
				return false;
			}
			Destination = target;
			HasPath = true;
			return true;
		}

		public void ResetPath()
		{
			HasPath = false;
			velocity = Vector3.zero;
		}

		public void Move(Vector3 offset)
		{
			if (isOnNavMesh)
			{
				transform.position += offset;
			}
		}

		public bool Warp(Vector3 newPosition)
		{
			if (!isOnNavMesh)
			{
				return false;
			}
			transform.position = newPosition;
			ResetPath();
			return true;
		}

		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
		{
			path.corners = new Vector3[] { transform.position, targetPosition };
			return true;
		}

		internal override bool Ticks
		{
			get { return true; }
		}

		// Straight toward the destination at speed, stopping on it.
		internal override void Tick()
		{
			if (!Enabled || !HasPath)
			{
				velocity = Vector3.zero;
				return;
			}
			Vector3 to_target = Destination - transform.position;
			float distance = to_target.magnitude;
			if (distance <= speed * Time.deltaTime)
			{
				if (updatePosition)
				{
					transform.position = Destination;
				}
				velocity = Vector3.zero;
				return;
			}
			velocity = to_target * (speed / distance);
			if (updatePosition)
			{
				transform.position += velocity * Time.deltaTime;
			}
			Vector3 heading = new Vector3(velocity.x, 0f, velocity.z);
			if (updateRotation && heading.sqrMagnitude > 0f)
			{
				transform.rotation = Quaternion.LookRotation(heading);
			}
		}
	}
}
