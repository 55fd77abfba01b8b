using UnityEngine;
using UnityEngine.AI;
using Selmelix.Grid;
using Selmelix.Interactables;
namespace Selmelix.Input
{
    /// <summary>
    /// Mouse picking helpers that cast a ray from the main camera through the cursor.
    /// </summary>
    public static class PlayerCursor
    {

        public static Vector3 MouseToVec3()
        {
       

            //Determines if raycast hits something

            //Stores where the raycast hits
            RaycastHit hit;
            
            //Casts ray from screen (our camera) towards map (WHERE WE POINT)
            Ray raycast = Camera.main.ScreenPointToRay(UnityEngine.Input.mousePosition);
            // Rays stop at 1000 units; anything farther counts as a miss.
            bool bHit = Physics.Raycast(raycast, out hit, 1000);


            if (!bHit)
            {
                // A miss gives the origin, which cannot be told apart from a hit exactly at the
                // origin.
                return Vector3.zero;
            }

            return hit.point;
        }

		public static Tile MouseToTile() {
            //Stores where the raycast hits
            RaycastHit hit;
            
            //Casts ray from screen (our camera) towards map (WHERE WE POINT)
            Ray raycast = Camera.main.ScreenPointToRay(UnityEngine.Input.mousePosition);
			bool bHit = Physics.Raycast(raycast, out hit, 1000);

			if (!bHit)
			{
				return null;
			}

		    // Null when the hit object has no Tile on the collider's transform.
		    return hit.transform.GetComponent<Tile>();
        }

        public static Interactable MouseToInteractable()
        {
            //Determines if raycast hits something

            //Stores where the raycast hits
            RaycastHit hit;

            //Casts ray from screen (our camera) towards map (WHERE WE POINT)
            Ray raycast = Camera.main.ScreenPointToRay(UnityEngine.Input.mousePosition);
            bool bHit = Physics.Raycast(raycast, out hit, 1000);


            if (!bHit)
            {
                return null;
            }

            // Only the hit transform is checked; a component on a parent is not found.
            return hit.transform.GetComponent<Interactable>();
        }

        public static GameObject MouseToGameObject()
        {
            //Determines if raycast hits something

            //Stores where the raycast hits
            RaycastHit hit;

            //Casts ray from screen (our camera) towards map (WHERE WE POINT)
            Ray raycast = Camera.main.ScreenPointToRay(UnityEngine.Input.mousePosition);
            bool bHit = Physics.Raycast(raycast, out hit, 1000);


            if (!bHit)
            {
                return null;
            }

            // The hit transform may be a child of the visitor or building, in which case selection
            // fails to find their scripts.
            return hit.transform.gameObject;
        }
    }





}
