/*
 * Lists the construction modes, with None as the zero default.
 */
namespace Selmelix.Construction
{
    public enum ConstructionModes
    {
        None = 0,
        Wall,
        Interactable
    }
}
