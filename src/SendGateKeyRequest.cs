/*
 * Sends a gate key to one Facebook user as an app request whose data carries an encoded
 * ProvideGateKey action naming the gate and the current user as giver. A static list holds each
 * pending response handler until its callback reports the recipient count and gate number to
 * metrics and removes it.
 */
using System.Collections.Generic;
using UnityEngine;

public class SendGateKeyRequest : MonoBehaviour
{
	private class FacebookResponseHandler
	{
		private readonly string m_Request;
		private readonly int m_GateNumber;

		public FacebookResponseHandler(string request, int gate_number)
		{
			m_Request = request;
			m_GateNumber = gate_number;
		}

		public void OnRequestSent(FBResult result)
		{
 			int recipient_count = PelvivioFacebook.GetRecipientCount(result);

			PelvivioMetrics.TrackFacebookRequest(m_Request, recipient_count, m_GateNumber);

			m_ResponseHandlers.Remove(this);
		}
	}

	private static readonly List<FacebookResponseHandler> m_ResponseHandlers = new List<FacebookResponseHandler>();

	public static void SendToUser(string user_id, int gate_number)
	{
		FacebookResponseHandler handler = new FacebookResponseHandler("send_key", gate_number);

		m_ResponseHandlers.Add(handler);

		string game = "REDBALL";
		string network = "FACEBOOK";
		// Here social_id is the recipient's id, and the sender's id travels inside the action
		// instead.
		string action_recipient_social_id = user_id;

		List<UserModelAction> actions = new List<UserModelAction>();
		actions.Add(new UserModelActions.ProvideGateKey(gate_number, FB.UserId));

		string payload_data = RequestPayload.EncodeActionsPayload(game, network, action_recipient_social_id, actions);

		FB.AppRequest(
			message: "Send Key!",
			to: new string[] { user_id },
			maxRecipients: 1,
			data: payload_data,
			title: "Send Key!",
			callback: handler.OnRequestSent
		);
	}
}
