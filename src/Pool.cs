/*
 * Keeps one scene-wide pool of spare GameObjects, grouped by a string name into stacks. Release
 * parents an object under poolRoot and pushes it onto its name's stack. Acquire pops the object
 * most recently released under that name, or returns null when there is none.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Bellanor
{
    public class Pool : MonoBehaviour
    {
        /// <summary>
        /// There is one stack per name. A name's stack is created on its first Release and stays in
        /// the dictionary even after it is emptied.
        /// </summary>
        private Dictionary<string, Stack<GameObject>> _gameObjects = new Dictionary<string, Stack<GameObject>>();

        public Transform poolRoot;

        public static Pool instance { get; private set; }

        public void Awake()
        {
            // Debug.Assert only logs, so a second Pool still replaces instance on the next line.
            Debug.Assert(instance == null, "only one instance of class Pool is allowed");
            instance = this;
        }

        public void Start()
        {
            // The pool's own GameObject is deactivated at Start, so any children parented beneath
            // it are inactive in the hierarchy.
            gameObject.SetActive(false);
        }

        public GameObject Acquire(string name)
        {
            Stack<GameObject> stack = null;
            GameObject gameObject = null;

            // Both an unknown name and an empty stack fall through to return null.
            if (_gameObjects.TryGetValue(name, out stack) && stack.Count != 0)
            {
                gameObject = stack.Pop();
            }

            return gameObject;
        }

        public void Release(string name, GameObject gameObject)
        {
            Stack<GameObject> stack = null;

            if (!_gameObjects.TryGetValue(name, out stack))
            {
                stack = new Stack<GameObject>();
                _gameObjects.Add(name, stack);
            }

            // Passing false keeps the object's local transform values instead of preserving its
            // world position.
            gameObject.transform.SetParent(poolRoot, false);
            stack.Push(gameObject);
        }
    }
}
