/*
 * In edit and play mode, each frame sets the marker sprite's scale to 3 if spawnable or 2
 * otherwise, and tints it yellow for the tavern, blue for the barman and green for any other floor
 * id.
 */
using UnityEngine;

namespace Bellanor
{
[ExecuteInEditMode]
public class NavMeshInfo : MonoBehaviour {

    public eFloorId id = eFloorId.eTavern;
    public bool spawnable = false;
    public void Update()
    {
        SpriteRenderer sprite = GetComponent<SpriteRenderer>();
        if (spawnable)
        {
            transform.localScale = new Vector3(3f, 3f);
        }
        else
        {
            transform.localScale = new Vector3(2f, 2f);
        }

        switch (id)
        {
            case eFloorId.eTavern:
                sprite.color = Color.yellow;
                break;
            case eFloorId.eBarMan:
                sprite.color = Color.blue;
                break;
            default:
                sprite.color = Color.green;
                break;
        }
    }
}
}
