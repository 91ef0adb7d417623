/*
 * Holds a per-part integer sort offset set in the inspector.
 */
using UnityEngine;

public class AttachmentSortOffset : MonoBehaviour {
	public int sortOffset;
}
