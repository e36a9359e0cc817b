// Stand-in for the Unity engine (UnityEngine): place in the hierarchy; world position = parent's + local (no rotation or scale maths).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 world = position;
				bool was = gameObject.activeInHierarchy;
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
				position = world;
				if (was && !gameObject.activeInHierarchy)
					EngineHost.Deactivated();
				else if (!was && gameObject.activeInHierarchy)
					EngineHost.Activated(gameObject);
			}
		}

		public Transform root
		{
			get { return parentTransform == null ? this : parentTransform.root; }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		public Quaternion rotation
		{
			get { return localRotation; }
			set { localRotation = value; }
		}

		/// <summary>
		/// Matches only direct children by exact name, unlike Unity, which also accepts
		/// slash-separated paths to deeper children.
		/// </summary>
		public Transform Find(string name)
		{
			foreach (Transform child in children)
			{
				if (child.name == name)
					return child;
			}
			return null;
		}

		public IEnumerator GetEnumerator()
		{
			return new List<Transform>(children).GetEnumerator();
		}
	}
}
