/*
 * Works out a back-to-front draw order each frame for every sortable IsoSorting. It collects
 * candidates: child objects in the editor when not playing, otherwise Bootstrap's active cache.
 * For each node it builds the list of nodes behind it by comparing iso rectangles. A depth-first
 * walk then gives each node a higher isoDepth than everything behind it. OptimizeBatching gives
 * runs of footprint nodes a shared isoLayer, which IsoSorting.Update turns into sortingOrder and
 * Z; both lists are cleared so the next frame starts fresh.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bellanor
{
    [ExecuteInEditMode]
    public class SortingManager : MonoBehaviour
    {
        int _sortDepth;
        List<IsoSorting> _childsToSort = new List<IsoSorting>();
        List<IsoSorting> _sortedNodes = new List<IsoSorting>();

        void Update()
        {
            if (Application.isEditor && !Application.isPlaying)
            {
                // Outside play mode the objects under this manager are gathered directly from the
                // hierarchy.
                _childsToSort.AddRange(GetComponentsInChildren<IsoSorting>().Where(x => x.CanSort).ToList());
            }
            else
            {
                foreach (IsoSorting obj in Bootstrap.instance.GetObjects(Bootstrap.ObjectCacheType.ActiveIsoSorting))
                {
                    if (obj.CanSort)
                        _childsToSort.Add(obj);
                }
            }

            int count = _childsToSort.Count;

            for (int i = 0; i < count; i++)
            {
                IsoSorting node = _childsToSort[i];
                node._nodesBehind.Clear();
                for (int j = 0; j < count; j++)
                {
                    if (i == j) continue;

                    IsoSorting target = _childsToSort[j];
                    if (node.isSinglePoint)
                    {
                        if (target.isSinglePoint)
                        {
                            // Between two points, the one with higher world Y is behind.
                            if (target.transform.position.y > node.transform.position.y)
                                node._nodesBehind.Add(target);

                            continue;
                        }
                        else if (node.max.x > target.min.x && node.max.x < target.max.x &&
                                 node.max.y > target.min.y && node.max.y < target.max.y)
                        {
                            node._nodesBehind.Add(target);
                            continue;
                        }
                    }

                    // A target starting at or past node.max.x whose max.y reaches node.min.y is
                    // behind: node (0,0)-(2,2) and target (2,1)-(4,3) gives 2>=2 and 3>=0.
                    if (target.min.x >= node.max.x && (target.max.y >= node.min.y))
                        node._nodesBehind.Add(target);
                    else if (target.min.y >= node.max.y && (target.max.x >= node.min.x))
                        node._nodesBehind.Add(target);
                }

                // Reset here so VisitNode below treats every node as unvisited.
                node.visited = false;
            }

            _sortDepth = 0;
            for (int i = 0; i < count; i++)
            {
                // Because visited is set before recursing, a cycle in the graph stops instead of
                // recursing forever.
                VisitNode(_childsToSort[i]);
            }

            OptimizeBatching();

            _childsToSort.Clear();
            _sortedNodes.Clear();
        }

        void OptimizeBatching()
        {
            IsoSorting lastNode = null;
            foreach (var node in _sortedNodes)
            {
                if (node.isSinglePoint)
                {
                    // A single point keeps its own depth as its layer and ends the current run.
                    node.isoLayer = node.isoDepth;
                    lastNode = null;
                    continue;
                }

                if (lastNode == null)
                {
                    lastNode = node;
                    lastNode.isoLayer = lastNode.isoDepth;
                }
                else
                {
                    // Footprint nodes in a run share the first node's layer: depths 4, 5, 6 all
                    // get layer 4 and are told apart by SortingOffset and their Z.
                    node.isoLayer = lastNode.isoLayer;
                }
            }
        }

        void VisitNode(IsoSorting n)
        {
            if (!n.visited)
            {
                n.visited = true;
                int c = n._nodesBehind.Count;
                for (int i = 0; i < c; i++)
                {
                    VisitNode(n._nodesBehind[i]);
                }

                // Post-order numbering: everything behind n is numbered first, so it gets a
                // smaller depth and therefore a less negative Z.
                n.isoDepth = _sortDepth++;
                _sortedNodes.Add(n);
            }
        }
    }
}
