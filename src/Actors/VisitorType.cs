/*
 * An asset that identifies a visitor type by reference and exposes its assigned VisitorArchType
 * through GetArchType.
 */
using UnityEngine;

namespace Selmelix.Actors
{
    [CreateAssetMenu(menuName = "Enums/Visitor Type")]
    public class VisitorType : ScriptableObject
    {
        [SerializeField]
        private VisitorArchType archType;

        public VisitorArchType GetArchType()
        {
            return archType;
        }
    }
}
