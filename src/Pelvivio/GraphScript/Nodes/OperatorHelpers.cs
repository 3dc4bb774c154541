using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class OperatorHelpers
    {
        public static float ObjectToFloat(object obj) 
        {
            float float_val = 0.0f;
            bool success = ObjectToFloat(obj, out float_val);
            if (!success) {
                Debug.LogError("Failed to convert " + obj + " to float");
            }
            return float_val;
        }

        public static bool ObjectToFloat(object obj, out float out_float)
        {
            if (obj is float) {
                out_float = (float)obj;
                return true;
            }
            else if (obj is int) {
                out_float = (int)obj;
                return true;
            }

            out_float = float.NaN;
            return false;
        }
    }
#endif // PELVIVIO_DEBUG
}
