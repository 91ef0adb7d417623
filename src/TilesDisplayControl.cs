/*
 * Lays out tiles in a diamond grid under root. SpawnTiles instantiates currentTile for every cell
 * of currentSize, then nextTile for the cells that nextSize adds beyond it. Step i moves a tile by
 * (+tileHalfWidth, -tileHalfHeight) and step j by (-tileHalfWidth, -tileHalfHeight), and an offset
 * computed from nextSize shifts the whole grid.
 */
using UnityEngine;
using System;

namespace Bellanor
{
    [ExecuteInEditMode]
    public class TilesDisplayControl : Control
    {
        public GameObject   currentTile;
        public GameObject   nextTile;
        public RectTransform   root;
        public float        tileHalfWidth;
        public float        tileHalfHeight;

        public Vector2i currentSize { get; set; }
        public Vector2i nextSize { get; set; }

        protected override void Start()
        {
            base.Start();
        }

        public void SpawnTiles()
        {
            Vector3 tilePosRight    = new Vector3( this.tileHalfWidth, -this.tileHalfHeight);
            Vector3 tilePosLeft     = new Vector3( -this.tileHalfWidth, -this.tileHalfHeight);

            // A nextSize smaller than currentSize in either axis is replaced by currentSize, so no
            // next tiles are added.
            if( nextSize.x < currentSize.x || nextSize.y < currentSize.y)
            {
                this.nextSize = currentSize;
            }

            float minX              = -(nextSize.y * this.tileHalfWidth);
            float minY              = -(nextSize.y * this.tileHalfHeight);
            float maxX              = (nextSize.x * this.tileHalfWidth);
            float maxY              = -(nextSize.x * this.tileHalfHeight);

            float xOffset           = Mathf.Abs( Mathf.Abs(minX) - Mathf.Abs(maxX));
            float yOffset           = Mathf.Abs( Mathf.Abs(minY) - Mathf.Abs(maxY));

            float mapWidth          = minX + maxX;
            float mapHeight         = minY + maxY;

            // Example with half sizes 1 and 0.5 and nextSize (3,2): minX -2, maxX 3, minY -1, maxY
            // -1.5, so xOffset 1, yOffset 0.5, mapHeight -2.5 and offsetVec (0, -0.625).
            Vector3 offsetVec       = new Vector3( xOffset - yOffset - this.tileHalfWidth/2.0f, -Mathf.Abs(mapHeight / 4.0f));

            for( int i = 0; i < currentSize.x; ++i)
            {
                for( int j = 0; j < currentSize.y; ++j)
                {
                    GameObject card     = UnityEngine.Object.Instantiate( this.currentTile) as GameObject;
                    card.transform.SetParent( this.root);
                    // offsetVec is subtracted twice, once per axis term; with the example offset,
                    // cell (1,0) lands at (1, 0.75).
                    card.transform.localPosition = ((tilePosRight * i) - offsetVec) + ((tilePosLeft * j) - offsetVec);
                    card.transform.localScale    = Vector3.one;
                }
            }

            for( int i = 0; i < nextSize.x; ++i)
            {
                // Rows already in currentSize start past its columns, and new rows start at 0.
                // Example: current (2,2) and next (3,2) spawn next tiles only at i 2 with j 0 and
                // 1.
                int startPos = i >= currentSize.x ? 0 : currentSize.y;
                for( int j = startPos; j < nextSize.y; ++j)
                {
                    GameObject card     = UnityEngine.Object.Instantiate( this.nextTile) as GameObject;
                    card.transform.SetParent( this.root);
                    card.transform.localPosition = ((tilePosRight * i) - offsetVec) + ((tilePosLeft * j) - offsetVec);
                    card.transform.localScale    = Vector3.one;
                }
            }
        }
    }
}
