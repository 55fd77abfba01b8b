/*
 * Lists wall piece shapes; Null is an ordinary member whose value comes from its position in the
 * list, not zero.
 */
namespace Selmelix.Grid
{
    public enum WallType
    {
        Double_Single,
        Filled,
        Inner_Double_Adjacent,
        Inner_Double_Diagonal,
        Inner_Quad,
        Inner_Single,
        Inner_Triple,
        Null,
        Outer_Corner,
        Outer_Inner_Corner,
        Pillar,
        Single,
        Single_Inner_Double,
        Single_Inner_Left,
        Single_Inner_Right,
        U_Turn,
    }
}
