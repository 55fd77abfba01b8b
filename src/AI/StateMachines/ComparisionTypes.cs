namespace Selmelix.AI.StateMachines
{
    /// <summary>
    /// Comparison of a numeric condition. Equal and NotEqual share the numbering of bool and string
    /// conditions, where 1 means not equal.
    /// </summary>
    public enum ComparisionTypes
    {
        Equal = 0,
        NotEqual = 1,
        Less,
        LessOrEqual,
        Greater,
        GreaterOrEqual
    }
}
