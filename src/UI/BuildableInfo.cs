/*
 * Serializable description of one buildable item: display name, text, icon, the prefab to place,
 * and a locked flag.
 */
using Selmelix.Construction;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Selmelix.UI
{
    [System.Serializable]
    public struct BuildableInfo
    {
        public string name;
        public string description;
        public Sprite icon;
        public GameObject prefab;
        public bool locked;
    }
}
