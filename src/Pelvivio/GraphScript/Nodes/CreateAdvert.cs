/*
 * Asks the advert manager for a new start-screen advert, starts it loading, stores it in out_ad
 * and fires created.
 */
using UnityEngine;

using Pelvivio;
using Pelvivio.Advertising;

namespace Pelvivio.GraphScript.Nodes
{
    internal class CreateAdvert : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_created = null;

        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_out_ad = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_create(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_out_ad.Length == 1,
                         "CreateAdvert node requires one connection to out_ad in {0}",
                          graph_context);

            // The entry point is fixed to the start screen; the node has no port or field to
            // choose another.
            Advert ad = AdManager.instance.CreateAd(EAdEntryPoint.StartScreen);
            // A null advert skips loading. Null is still written to out_ad, so GetAdvertStatus
            // later reports failure for it.
            if (ad != null)
            {
                ad.StartLoading();

                Debug.Log("Creating Ad " + ad.Status.ToString());
            }
            // created fires whether or not an advert was obtained.
            m_Variables_out_ad[0].SetValue (graph_context, ad);

            // Fire Outputs
            FireOutput(graph_context, m_Output_created);
        }

        // ----------------------------------------------------------------------------------------------
    }
}
