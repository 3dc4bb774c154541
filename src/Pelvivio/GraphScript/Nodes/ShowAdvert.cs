/*
 * Shows the advert held in the in_ad variable if it is ready, then routes control to either the
 * shown or the failure outputs.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class ShowAdvert : Node
    {
        Receiver[] m_Output_shown;
        Receiver[] m_Output_failure;
        Variable[] m_Variables_in_ad;

        public ShowAdvert()
        {

        }

        internal void Input_show(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_ad.Length == 1, "ShowAdvert node requires one connection to in_ad in {0}", graph_context);

            Pelvivio.Advertising.Advert ad = m_Variables_in_ad[0].GetValue(graph_context) as Pelvivio.Advertising.Advert;
            bool success = false;
            // A null value, a value of another type (the as cast gives null), or any status other
            // than Ready counts as failure, and the advert is not shown.
            if (ad != null && ad.Status == Pelvivio.Advertising.EStatus.Ready)
            {
                ad.Show();
                success = true;
            }

            // The status is read after Show has run, so on success the log shows the status as it
            // stands at that point.
            Debug.Log("Show Ad Status " + (ad != null ? ad.Status.ToString() : "null"));
            FireOutput(graph_context, success ? m_Output_shown : m_Output_failure);
        }
    }
}
