/*
 * Positions a tile on the isometric floor grid and swaps its texture. Snap rounds the current
 * local position to a grid cell and stores it in isoPos, while PlaceFromIsoPos rebuilds the
 * position from isoPos. LoadTextureAsync loads a prefab, and its TextureReference texture is
 * applied to this object's PickableMesh.
 */
using UnityEngine;

namespace Bellanor
{
    [ExecuteInEditMode]
    public class IsoPlacementGfxTile : MonoBehaviour
    {

        public Vector3 positionOffset = Vector3.zero;
        public Vector2i isoPos;
        public int sizeX = 1;
        public int sizeY = 1;
        private LoadingReference _loadRef;


        public void Snap()
        {
            // Unlike PlaceFromIsoPos, this replaces z with the grid vectors' z plus
            // positionOffset's z.
            isoPos = Floor.GetFloorIsoPosFromLocalPos(transform.localPosition);
            transform.localPosition =  isoPos.x * Floor.xGraphicUnitVector
                                    + isoPos.y * Floor.yGraphicUnitVector
                                    + positionOffset;
        }
        
        public void PlaceFromIsoPos()
        {
            // z is kept so only x and y follow the grid; positionOffset is then added on all three
            // axes.
            float z = transform.localPosition.z;
            transform.localPosition =  isoPos.x * Floor.xGraphicUnitVector
                                     + isoPos.y * Floor.yGraphicUnitVector;
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, z) + positionOffset;
        }

        public void LoadTextureAsync(string texture)
        {
            // Detaching the previous reference stops an earlier load still in progress from
            // applying its texture, so the latest request wins.
            if (_loadRef != null)
            {
                _loadRef.OnAsyncResult -= OnAsyncTextureLoad;
                _loadRef = null;
            }
            _loadRef = new LoadingReference();
            _loadRef.OnAsyncResult += OnAsyncTextureLoad;
            _loadRef.LoadAsync(string.Format("shop{0}", texture), typeof(GameObject));
        }

        private void OnAsyncTextureLoad(LoadResult result)
        {
            _loadRef.OnAsyncResult -= OnAsyncTextureLoad;
            if (result != LoadResult.Success)
                return;

            GameObject textureObject = _loadRef.Instanciate<GameObject>();
            Texture tex = textureObject.GetComponent<TextureReference>().texture;
            PickableMesh pickable = gameObject.GetComponent<PickableMesh>();
            pickable.SetTexture(tex);
            // The instance is only needed to read the texture, so it is destroyed right after.
            Game.Destroy(textureObject);
        }
    }
            
}
