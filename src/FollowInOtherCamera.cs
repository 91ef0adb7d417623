/*
 * Keeps this object over followObject as seen through another camera. Whenever the target has
 * moved, its world position is taken to screen space in the first camera and back to world space
 * in the second. Both cameras are found by name once, in Start.
 */
using UnityEngine;
[ExecuteInEditMode]
public class FollowInOtherCamera : MonoBehaviour
{
    public Transform followObject;
    public string fromCameraName;
    public string toCameraName;

    Camera _fromCamera;
    Camera _toCamera;
    Vector3 _otherObjectPos = Vector3.zero;

    void Start()
    {
        _fromCamera = GameObject.Find(fromCameraName).GetComponent<Camera>();
        _toCamera = GameObject.Find(toCameraName).GetComponent<Camera>();
    }
    void Update()
    {
        if (followObject == null || _fromCamera == null || _toCamera == null)
        {
            return;
        }

        if (_otherObjectPos != followObject.position)
        {
            Vector3 temp = _fromCamera.WorldToScreenPoint(followObject.position);
            Vector3 result = _toCamera.ScreenToWorldPoint(temp);
            transform.position = result;
            _otherObjectPos = followObject.position;
        }
    }
}
