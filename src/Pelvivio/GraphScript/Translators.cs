using UnityEngine;

namespace Pelvivio.GraphScript
{
    // Pelvivio.GraphScript.Translators.Translate_*()
    //
    // Translates from string data to the type of variable each data field is.
    // Result is assigned to the value variable.
    //
    // Eg: float Translate_float(string value) will translate to
    //     value = (float)Translate_float(data[i]);
    //

    public class Translators
    {
        public Translators()
        {
        }

        public static float Translate_float(string value)
        {
            // Template data is written with a dot, whatever the machine's locale.
            return float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static int Translate_int(string value)
        {
            return int.Parse(value);
        }

        public static bool Translate_bool(string value)
        {
            // Only the first character counts: "0", "F..." and "f..." are false, anything else is
            // true; an empty string throws.
            if (value[0] == '0' || value[0] == 'F' || value[0] == 'f')
                return false;
            return true;
        }

        /// <summary>
        /// Expects three space-separated numbers, e.g. "1 2.5 0".
        /// </summary>
        public static Vector3 Translate_vector(string value)
        {
            // split value into component parts
            string[] components = value.Split(' ');
            Debug.Assert(components.Length == 3, "Invalid number of components for vector.");

            float x = float.Parse(components[0], System.Globalization.CultureInfo.InvariantCulture);
            float y = float.Parse(components[1], System.Globalization.CultureInfo.InvariantCulture);
            float z = float.Parse(components[2], System.Globalization.CultureInfo.InvariantCulture);

            return new Vector3(x, y, z);
        }

        public static int Translate_enum(string value)
        {
            return int.Parse(value);
        }

        public static Object[] Translate_collection(string value)
        {
            return new Object[0];
        }

        public static object Translate_uint64(string value)
        {
            return null;
        }

        public static string Translate_string(string value)
        {
            return value;
        }

        // eg: Look for particle system given name of particle system as string
        public static string Translate_string_ptr(string value)
        {
            return value;
        }

        public static int Translate_hash(string value)
        {
            // string.GetHashCode is not guaranteed stable across runtimes, so this value should
            // not be stored across runs.
            return value.GetHashCode();
        }

        public static string Translate_graph_file(string value)
        {
            return value;
        }

        public static object Translate_data_block(string value)
        {
            return null;
        }
    }
}
