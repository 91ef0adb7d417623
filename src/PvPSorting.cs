/*
 * Sets the object's z to its y plus offset every frame, so depth follows vertical position.
 */
using UnityEngine;
using Spine.Unity;

namespace Bellanor {
  public class PvPSorting : MonoBehaviour {
    public float offset = 0;
    void Update() {
      transform.position = new Vector3( transform.position.x, transform.position.y, transform.position.y + offset );
    }
  }
}
