using System;

namespace Selmelix.Variables
{
    /// <summary>
    /// Either a constant or a shared IntVariable, read through value or as an int.
    /// </summary>
    [Serializable]
    public class IntReference
    {
        public bool UseConstant = true;
        public int ConstantValue;
        public IntVariable Variable;

        public int value { get { return UseConstant ? ConstantValue : Variable.value; } }

        public static implicit operator int(IntReference reference)
        {
            return reference.value;
        }
    }
}
