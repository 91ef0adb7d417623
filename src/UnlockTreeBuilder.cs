/*
 * Models the building unlock graph: each node holds a building's uid and name, maps of heroes and
 * workers to integers, and lists of child and parent links. Each link carries a level. AddChild
 * and AddParent only append without checking for duplicates, so the caller must add both
 * directions of an edge.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor{
    // for building the unlock route
    struct ImprovementLink
    {
        public int level;
        public ImprovementNode node;

        public ImprovementLink(int ilevel, ImprovementNode targetNode)
        {
            level = ilevel;
            node = targetNode;
        }
    }

    // for building the unlock route
    class ImprovementNode
    {
        public string buildingUid;
        public string buildingName;
        public Dictionary<string, int> _heroes = new Dictionary<string, int>();
        public Dictionary<string, int> _workers = new Dictionary<string, int>();

        private List<ImprovementLink> _childs = new List<ImprovementLink>();
        public List<ImprovementLink> childs { get { return _childs; } }

        private List<ImprovementLink> _parents = new List<ImprovementLink>();
        public List<ImprovementLink> parents { get { return _parents; } }

        public ImprovementNode(string uid, string name)
        {
            buildingUid = uid;
            buildingName = name;
        }

        public void AddChild(ImprovementLink child)
        {
            _childs.Add(child);
        }

        public void AddParent(ImprovementLink parent)
        {
            _parents.Add(parent);
        }
    }
}
