/*
 * Builds and lays out the improvement unlock tree when the control starts. Start groups
 * improvement records by family into ImprovementNode objects, links each level-1 improvement to
 * the families listed as its parents, and records which heroes and workers each family unlocks.
 * Nodes with no parent become roots. CreateUIFromNodes walks each root depth first and spawns a
 * building widget every time it visits a node, placing it on a grid of 200-unit columns and
 * 250-unit rows. The width value passed through the recursion is the next free column, so roots
 * and sibling subtrees sit side by side.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor
{
    public class UnlockTreeControl : Control
    {
        public UnlockTreeBuilding buildingPrefab;

        public RectTransform unlockTreePanel;

        /// <summary>
        /// Tree nodes keyed by improvement family; a family gets a node only if one of its records
        /// has a parent, hero or worker, or if another record names it as a parent.
        /// </summary>
        Dictionary<string, ImprovementNode> _improvementNodes = new Dictionary<string, ImprovementNode>();

        /// <summary>
        /// Used only as a set of families the user owns at least one improvement of; any family
        /// missing from it is grayed out in the tree.
        /// </summary>
        Dictionary<string, bool> _unlockedBuildings = new Dictionary<string, bool>();

        protected override void Start()
        {
            base.Start();

            foreach (ImprovementData improvementData in Game.instance.data.Improvements.Values)
            {
                // Owning any level marks the whole family, since the key is the family and not the
                // uid.
                if (Game.instance.user.City.improvements.ContainsImprovement(improvementData.uid))
                {
                    _unlockedBuildings[improvementData.family] = true;
                }

                if (!string.IsNullOrEmpty(improvementData.parent) || !string.IsNullOrEmpty(improvementData.hero) || !string.IsNullOrEmpty(improvementData.worker))
                {
                    if (!_improvementNodes.ContainsKey(improvementData.family))
                    {
                        _improvementNodes[improvementData.family] = new ImprovementNode(improvementData.family, improvementData.name);
                    }
                }

                // Only level-1 records create links, so a family is hung under its parents from
                // its first level only.
                if (!string.IsNullOrEmpty(improvementData.parent) && improvementData.level == 1)
                {
                    // The parent field holds comma-separated improvement uids; each uid is looked
                    // up to find the parent family and the parent level at which this family
                    // unlocks.
                    string[] parents = improvementData.parent.Split(',');

                    foreach (string p in parents)
                    {
                        ImprovementData parentImprovementData = Game.instance.data.Improvements[p];

                        if (!_improvementNodes.ContainsKey(parentImprovementData.family))
                        {
                            _improvementNodes[parentImprovementData.family] = new ImprovementNode(parentImprovementData.family, parentImprovementData.name);
                        }

                        // specify unlock level
                        _improvementNodes[parentImprovementData.family].AddChild(new ImprovementLink(parentImprovementData.level,
                            _improvementNodes[improvementData.family]));
                        // The link is stored on both sides: the child link drives layout, and the
                        // parent link keeps this node out of the root list.
                        _improvementNodes[improvementData.family].AddParent(new ImprovementLink(parentImprovementData.level,
                            _improvementNodes[parentImprovementData.family]));
                    }
                }

                // The node for this family always exists here, because a non-empty hero or worker
                // field made the earlier block create it; the value 1 is only a set marker, so
                // repeated ids collapse.
                if (!string.IsNullOrEmpty(improvementData.hero))
                {
                    string[] idList = improvementData.hero.Split(',');
                    foreach (string id in idList)
                        _improvementNodes[improvementData.family]._heroes[id] = 1;
                }

                if (!string.IsNullOrEmpty(improvementData.worker))
                {
                    string[] idList = improvementData.worker.Split(',');
                    foreach (string id in idList)
                        _improvementNodes[improvementData.family]._workers[id] = 1;
                }
            }

            Debug.Assert(_improvementNodes.Values.Count > 0);
            var rootList = new List<ImprovementNode>();
            foreach (ImprovementNode node in _improvementNodes.Values)
            {
                // Children are sorted by unlock level ascending, so they are drawn left to right
                // in the order they become available.
                node.childs.Sort((ImprovementLink l, ImprovementLink r) => { return l.level.CompareTo(r.level); });

                if (node.parents.Count == 0)
                {
                    rootList.Add(node);
                }
            }

            // Starts at column 0; each root continues from the column where the previous root's
            // subtree ended.
            int width = 0;
            foreach (ImprovementNode node in rootList)
            {
                width = CreateUIFromNodes(node, 0, width);
            }
        }

        // width is a changing value that denotes how much space nodes currently take up
        // depth is a constant value that denotes the depth of the tree in general
        // returns the width of all nodes back up the binary tree in a post order traversal
        int CreateUIFromNodes(ImprovementNode rootNode, int depth, int width)
        {
            UnlockTreeBuilding building = Instantiate(buildingPrefab) as UnlockTreeBuilding;
            building.name = rootNode.buildingUid;
            building.image.sprite = Game.instance.assets.GetTexture("building_" + rootNode.buildingUid);
            building.buildingName.text = rootNode.buildingName;
            // Passing false keeps the prefab's local transform, so the offset added below is
            // measured inside the panel.
            building.transform.SetParent(unlockTreePanel, false);

            // Families the user owns nothing of are drawn grayed out.
            if (!_unlockedBuildings.ContainsKey(rootNode.buildingUid))
            {
                building.Grayout();
            }

            // Centers the parent over its children counted one column each, e.g. 3 leaf children
            // gives (1.5 - 0.5) * 200 = 200, the middle child's column.
            float widthOffset = rootNode.childs.Count > 0 ? ((rootNode.childs.Count / 2f - 0.5f) * 200f) : 0f;

            // x is column * 200 plus the centering offset, and y drops 250 per level; e.g. a leaf
            // at column 2 and depth 1 lands 400 right and 250 down from the prefab's position.
            building.transform.localPosition += new Vector3(width * 200 + widthOffset, depth * -1 * 250, 0);

            // Each worker and hero this family unlocks gets an entry, marked locked while the user
            // hasn't unlocked it.
            foreach (string uid in rootNode._workers.Keys)
            {
                Worker worker = Game.instance.user.FindWorkerByUid(uid);
                building.AddUnlockWorker(worker.Uid, worker.data.name, !worker.isUnlocked);
            }

            foreach (string uid in rootNode._heroes.Keys)
            {
                Customer customer = Game.instance.user.FindCustomerByUid(uid);
                building.AddUnlockHero(customer.data.hdAsset, customer.data.name, customer.isLocked);
            }

            // Trace: a root with two leaf children, starting at column 0, sits at x = 100; the
            // leaves take columns 0 and 1, and the call returns 2.
            foreach (ImprovementLink link in rootNode.childs)
            {
                // Each child starts at the column where the previous child's subtree ended.
                width = CreateUIFromNodes(link.node, depth + 1 /* depth can only go down */, width);
            }

            if (rootNode.childs.Count > 0)
            {
                // A single child passes its unlock level to the arrow; several children pass -1.
                if (rootNode.childs.Count == 1)
                    building.SetArrowEnbale(rootNode.childs[0].level);
                else
                    building.SetArrowEnbale(-1);
            }

            // A node without children takes one column.
            return rootNode.childs.Count > 0 ? width : width + 1;
        }

        public void OnClose()
        {
            Game.instance.views.GetView<ViewUnlockTree>().ViewClose();
        }
    }
}
