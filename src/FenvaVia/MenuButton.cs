/*
 * Toggles a pop-up menu on pointer clicks, where the first click calls PopIn and the next calls
 * PopOut, alternating from then on.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace FenvaVia
{
    public class MenuButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public MenuPop menuPop;

        /// <summary>
        /// Records which call comes next; it starts false, so the first click pops the menu in.
        /// </summary>
        private bool clicked;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!clicked)
            {
                menuPop.PopIn();
                clicked = true;
            }
            else
            {
                menuPop.PopOut();
                clicked = false;
            }
        }


        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
        }

    }
}
