// Stand-in for UnityEngine.Behaviour (engine stand-in): a component that can be enabled or disabled; for
// scripts, enabling on an active object sends OnEnable and disabling sends OnDisable.
namespace UnityEngine
{
	// Sequential layout, so that the game's sequential-layout scripts can derive from it.
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	public class Behaviour : Component
	{
		[SerializeField]
		internal bool m_Enabled = true;
		internal bool m_awoken;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
				{
					return;
				}
				m_Enabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null && !m_destroyed && m_gameObject != null && m_gameObject.activeInHierarchy)
				{
					if (value)
					{
						mb.ActivateBehaviour();
					}
					else
					{
						mb.DeactivateBehaviour();
					}
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_Enabled && !m_destroyed && m_gameObject != null && m_gameObject.activeInHierarchy; }
		}
	}
}
