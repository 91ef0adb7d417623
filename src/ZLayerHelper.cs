/*
 * Keeps a serialized layer number, set through SetLayer and read through Layer, and also runs in
 * edit mode.
 */
using UnityEngine;

namespace Bellanor {
  [ ExecuteInEditMode ]
  public class ZLayerHelper : MonoBehaviour {
    private Transform _skeletonParent;
    [ SerializeField ]
    private int _layer;

    public int Layer {
      get {
        return _layer;
      }
    }

    public void SetLayer( int layer ) {
      _layer = layer;
    }
  }
}
