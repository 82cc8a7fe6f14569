// Stand-in for UnityEngine.Transform: the hierarchy, local and world position, rotation and scale, and the point transforms.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World,
		Self
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform ParentTransform;
		internal readonly List<Transform> Children = new List<Transform>();
		Vector3 LocalPosition = Vector3.zero;
		Quaternion LocalRotation = Quaternion.identity;
		Vector3 LocalScale = Vector3.one;

		public Vector3 localPosition
		{
			get { return LocalPosition; }
			set { LocalPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return LocalRotation; }
			set { LocalRotation = value; }
		}

		public Vector3 localScale
		{
			get { return LocalScale; }
			set { LocalScale = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return LocalRotation.eulerAngles; }
			set { LocalRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return ParentTransform == null ? LocalPosition : ParentTransform.TransformPoint(LocalPosition); }
			set { LocalPosition = ParentTransform == null ? value : ParentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return ParentTransform == null ? LocalRotation : ParentTransform.rotation * LocalRotation; }
			set { LocalRotation = ParentTransform == null ? value : Quaternion.Inverse(ParentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return ParentTransform == null ? LocalScale : Vector3.Scale(ParentTransform.lossyScale, LocalScale); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Transform parent
		{
			get { return ParentTransform; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get { return ParentTransform == null ? this : ParentTransform.root; }
		}

		public int childCount
		{
			get { return Children.Count; }
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == ParentTransform)
			{
				return;
			}
			bool was_active = gameObject.activeInHierarchy;
			Vector3 world_position = position;
			Quaternion world_rotation = rotation;
			Vector3 world_scale = lossyScale;
			if (ParentTransform != null)
			{
				ParentTransform.Children.Remove(this);
			}
			ParentTransform = parent;
			if (parent != null)
			{
				parent.Children.Add(this);
			}
			if (worldPositionStays)
			{
				position = world_position;
				rotation = world_rotation;
				Vector3 parent_scale = parent == null ? Vector3.one : parent.lossyScale;
				LocalScale = new Vector3(Divide(world_scale.x, parent_scale.x), Divide(world_scale.y, parent_scale.y), Divide(world_scale.z, parent_scale.z));
			}
			Engine.OnHierarchyActivationChanged(gameObject, was_active);
		}

		static float Divide(float value, float by)
		{
			return by == 0f ? 0f : value / by;
		}

		public Transform GetChild(int index)
		{
			// An index out of range throws the List's ArgumentOutOfRangeException here. Unity
			// throws a UnityException saying the transform child is out of bounds.
			return Children[index];
		}

		public Transform Find(string name)
		{
			if (name.StartsWith("/"))
			{
				return Engine.FindPath(name, true);
			}
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.Children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < Children.Count; i++)
			{
				yield return Children[i];
			}
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			// The point is scaled by lossyScale as a whole, then turned and moved. Unity applies
			// each parent's scale, rotation and position in turn, so results differ where a
			// rotated parent has non-uniform scale.
			return position + rotation * Vector3.Scale(lossyScale, point);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 scale = lossyScale;
			Vector3 local = Quaternion.Inverse(rotation) * (point - position);
			return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 direction = worldPosition - position;
			if (direction.sqrMagnitude > 0f)
			{
				rotation = Quaternion.LookRotation(direction, worldUp);
			}
		}

		public void Rotate(Vector3 eulerAngles)
		{
			Rotate(eulerAngles, Space.Self);
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion turn = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self)
			{
				LocalRotation = LocalRotation * turn;
			}
			else
			{
				rotation = turn * rotation;
			}
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			LocalRotation = LocalRotation * Quaternion.AngleAxis(angle, axis);
		}
	}
}
