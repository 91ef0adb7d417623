// Stand-in for the Unity engine's Object.Instantiate: clones a whole hierarchy (serialized fields copied,
// references inside the clone remapped to the clone), puts it in the scene, then Awake/OnEnable.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if ((object)original == null || original.m_Destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
				return CloneAsset(original);
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			EngineLoop.BeginLoad();
			GameObject clone;
			try
			{
				clone = CreateHierarchy(srcGo, null, map);
				clone.name = srcGo.name + "(Clone)";
				foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
				{
					if (pair.Key is Component src)
						SerializedFields.Copy(src, pair.Value, map, 0);
				}
				if (!position.HasValue && parent == null && srcGo.m_Transform.m_Parent != null)
				{
					// A clone of a child starts where the original is in the world.
					clone.m_Transform.position = srcGo.m_Transform.position;
					clone.m_Transform.rotation = srcGo.m_Transform.rotation;
				}
				if (position.HasValue)
				{
					clone.m_Transform.position = position.Value;
					clone.m_Transform.rotation = rotation ?? Quaternion.identity;
				}
				if (parent != null)
					clone.m_Transform.SetParent(parent, worldPositionStays || position.HasValue);
				EngineLoop.Refresh(clone);
			}
			finally
			{
				EngineLoop.EndLoad();
			}
			return (Object)map[original];
		}

		private static GameObject CreateHierarchy(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name, parent, false);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.m_Placeholder = src.m_Placeholder;
			go.m_UnknownChildren = src.m_UnknownChildren;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			map[src.m_Transform] = go.m_Transform;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
					continue;
				Component cc = EngineLoop.CreateComponent(c.GetType());
				cc.m_GameObject = go;
				go.m_Components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in src.m_Transform.m_Children)
				CreateHierarchy(child.m_GameObject, go.m_Transform, map);
			return go;
		}

		private static Object CloneAsset(Object original)
		{
			Object copy;
			if (original is Material m)
				copy = new Material(m);
			else
			{
				copy = (Object)SerializedFields.New(original.GetType());
				SerializedFields.Copy(original, copy, null, 0);
			}
			copy.name = original.name + "(Clone)";
			return copy;
		}
	}
}
