/*
 * When Input_print is called, the node logs one line per variable wired to in_text, each starting
 * with the prefix kept in this node's data values, then fires every receiver in m_Output_printed.
 */
using System;
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class Print : Node
    {
        private enum Fields
        {
            Prefix,
        }

        Receiver[] m_Output_printed;
        Variable[] m_Variables_in_text;
    
        public Print()
        {

        }

        internal void Input_print(GraphInstance.Context graph_context)
        {
            // The prefix is cast straight to string, and string concatenation treats a null prefix
            // as empty text.
            string text = (string)(graph_context.GetNodeDataValues(this)[(int)Fields.Prefix]);
            // Only a null array takes this branch; an empty array logs nothing, but the output
            // still fires.
            if (m_Variables_in_text == null)
            {
                Debug.Log(text + "NULL");
            }
            // Otherwise each connected variable logs its own line.
            else
            foreach (Variable variable in m_Variables_in_text)
            {
                // Arrays print as "[ a, b ]", a null element as NULL.
                if (variable.GetValue(graph_context) is object[])
                {
                    object[] arr = (object[])variable.GetValue(graph_context);
                    string[] arr_str = new string[arr.Length];
                    int i = 0; 
                    foreach (object obj in arr)
                    {
                        arr_str[i] = (obj == null) ? "NULL" : obj.ToString();
                        i++;
                    }
        
                    Debug.Log(text + String.Format("[ {0} ]", String.Join(", ", arr_str)));
                }
                else
                {
                    // Non-array values use ToString directly, with no NULL substitution like the
                    // one used for array elements.
                    Debug.Log(text + variable.GetValue(graph_context).ToString());
                }
            }

            FireOutput(graph_context, m_Output_printed);
        }
    }
}
