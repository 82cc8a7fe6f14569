// Stand-in for UnityEngine's Collider, BoxCollider and SphereCollider: shapes with world bounds; nothing is simulated (whoever plays the engine sends OnTriggerEnter/Stay/Exit(Collider) by message).
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		bool Enabled = true;

		public bool enabled
		{
			get { return Enabled; }
			set { Enabled = value; }
		}

		public Bounds bounds
		{
			get { return WorldBounds(); }
		}

		// A bare collider is a point at its transform.
		internal virtual Bounds WorldBounds()
		{
			return new Bounds(transform.position, Vector3.zero);
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		// The axis-aligned box around the scaled and turned box.
		internal override Bounds WorldBounds()
		{
			Vector3 half = Vector3.Scale(size * 0.5f, transform.lossyScale);
			Quaternion rotation = transform.rotation;
			Vector3 x = rotation * new Vector3(half.x, 0f, 0f);
			Vector3 y = rotation * new Vector3(0f, half.y, 0f);
			Vector3 z = rotation * new Vector3(0f, 0f, half.z);
			Vector3 extents = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
			return new Bounds(transform.TransformPoint(center), extents * 2f);
		}
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Bounds WorldBounds()
		{
			Vector3 scale = transform.lossyScale;
			float world_radius = radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
			return new Bounds(transform.TransformPoint(center), Vector3.one * (world_radius * 2f));
		}
	}
}
