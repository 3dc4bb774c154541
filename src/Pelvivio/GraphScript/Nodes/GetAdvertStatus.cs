/*
 * Reads the status of the advert in in_ad and fires the one output that matches it. A missing
 * advert fires failure. The node writes no variables.
 */
using UnityEngine;

using Pelvivio;
using Pelvivio.Advertising;

namespace Pelvivio.GraphScript.Nodes
{
    internal class GetAdvertStatus : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_dismissed = null;
        Node.Receiver[] m_Output_failure = null;
        Node.Receiver[] m_Output_loading = null;
        Node.Receiver[] m_Output_ready = null;
        Node.Receiver[] m_Output_showing = null;

        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_ad = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_get(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_ad.Length == 1,
                         "GetAdvertStatus node requires one connection to in_ad in {0}",
                          graph_context);
            // The as cast turns anything that is not an Advert into null, which then takes the
            // failure path.
            Advert ad = m_Variables_in_ad[0].GetValue(graph_context) as Advert;
            if(ad != null)
            {
                // The status is logged on every call.
                Debug.Log("Get Ad Status " + ad.Status.ToString());
                // Preload and Loading both map to the loading output. A status not listed among
                // these cases fires no output at all.
                switch(ad.Status)
                {   
                case EStatus.Dismissed:
                    FireOutput(graph_context, m_Output_dismissed);
                    break;
                case EStatus.Failure:
                    FireOutput(graph_context, m_Output_failure);
                    break;
                case EStatus.Preload:
                    FireOutput(graph_context, m_Output_loading);
                    break;
                case EStatus.Loading:
                    FireOutput(graph_context, m_Output_loading);
                    break;
                case EStatus.Ready:
                    FireOutput(graph_context, m_Output_ready);
                    break;
                case EStatus.Showing:
                    FireOutput(graph_context, m_Output_showing);
                    break;
                }
            }
            else
            {
                Debug.Log("Get Ad Status - Ad is NULL");
                // A null advert, such as CreateAdvert stores when none could be created, is
                // reported as failure.
                FireOutput(graph_context, m_Output_failure);
            }
        }

        // ----------------------------------------------------------------------------------------------
    }
}
