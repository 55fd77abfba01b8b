/*
 * Sizes the linked MenuPop's menuWidth from this object's children when it wakes: 100 per child,
 * plus 40 once if any exist, so three children give 340.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FenvaVia
{
    public class Scalable : MonoBehaviour
    {
        List<GameObject> buttons = new List<GameObject>();

        public MenuPop menuPop;

        void Awake()
        {
            menuPop.menuWidth = 0;
            foreach(Transform b in transform)
            {
                buttons.Add(b.gameObject);
                menuPop.menuWidth += 100;

            }
        if(buttons.Count > 0) {
            menuPop.menuWidth += 40;
        }
        }
    }
}
