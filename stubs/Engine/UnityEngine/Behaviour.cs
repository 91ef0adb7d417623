// Stand-in for UnityEngine.Behaviour (Unity engine component that can be enabled/disabled).
using System;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		private bool m_Enabled = true;

		/// <summary>Setting it runs OnEnable/OnDisable on a MonoBehaviour of an active object, as Unity does.</summary>
		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				if (m_GameObject != null)
					EngineLoop.RefreshComponent(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; }
		}
	}
}
