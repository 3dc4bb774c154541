/*
 * Send looks up the gate for the current level, encodes a RequestGateKey action into a payload and
 * opens the Facebook app request dialog. Nothing happens if the level has no gate. Each send gets
 * its own handler in a static list that keeps it until its callback. The callback logs the
 * response, counts recipients, records the metric with the gate number and removes the handler.
 */
using System.Collections.Generic;
using UnityEngine;

public class RequestGateKeyRequest : MonoBehaviour
{
    private class FacebookResponseHandler
    {
        private string m_Request;
        private int m_GateNumber;

        public FacebookResponseHandler(string request, int gate_number)
        {
            m_Request = request;
            m_GateNumber = gate_number;
        }

        public void OnRequestSent(FBResult result)
        {
            // The error text takes precedence over the response body when logging.
            Debug.Log("Key request response: " + (result.Error != null ? result.Error : result.Text));

            int count = PelvivioFacebook.GetRecipientCount(result);
            PelvivioMetrics.TrackFacebookRequest(m_Request, count, m_GateNumber);

            // Removed by reference; a handler whose callback never fires stays in the list.
            m_ResponseHandlers.Remove(this);
        }
    }

    /// <summary>
    /// Static, so handlers from every instance share it and outlive the component that sent them.
    /// </summary>
    private static List<FacebookResponseHandler> m_ResponseHandlers = new List<FacebookResponseHandler>();

	public void Send()
    {
        GateInfo gate_info = null;
        if (Configure.LevelNumberToGateInfo.TryGetValue(Player.CurrentLevel.LevelNumber, out gate_info))
        {
            var game = "REDBALL";
            var network = "FACEBOOK";
            var action_sender_social_id = FB.UserId;

            var actions = new List<UserModelAction>();
            actions.Add(new UserModelActions.RequestGateKey(gate_info.GateNumber));

            // Inbox reads Facebook request data with RequestPayload.DecodeActionsPayload and keeps
            // the first action.
            var message = RequestPayload.EncodeActionsPayload(game, network, action_sender_social_id, actions);
            var response_handler = new FacebookResponseHandler("request_key", gate_info.GateNumber);
            m_ResponseHandlers.Add(response_handler);
            FB.AppRequest(title: "Request Key!", message: "Request Key!", data:message, callback: response_handler.OnRequestSent);
        }
	}

}
