/*
 * Each frame, in the editor too, turns the object to share the assigned camera's forward and up
 * directions so it stays parallel to the view; with no camera it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Bellanor
{
    [ExecuteInEditMode]
    public class CameraFacingBillboard : MonoBehaviour
    {
        public Camera m_Camera;

        private void Update()
        {
            if (this.m_Camera == null)
            {
                return;
            }
            
            transform.LookAt(transform.position + this.m_Camera.transform.rotation * Vector3.forward, this.m_Camera.transform.rotation * Vector3.up);
        }
    }
}
