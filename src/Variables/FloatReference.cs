using System;

namespace Selmelix.Variables
{
    /// <summary>
    /// Either a constant or a shared FloatVariable, read through value or as a float.
    /// </summary>
    [Serializable]
    public class FloatReference
    {
        public bool UseConstant = true;
        public float ConstantValue;
        public FloatVariable Variable;

        public float value { get { return UseConstant ? ConstantValue : Variable.value; } }

        public static implicit operator float(FloatReference reference)
        {
            return reference.value;
        }
    }
}
