/*
 * Sends a Facebook app request carrying an encoded RequestPizza action, either to one given user
 * or through a request dialog with no preset recipients. Each send creates a handler tagged with a
 * metrics name and keeps it in a static list. When Facebook calls back, the handler reports the
 * recipient count and removes itself from the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class RequestPizzaRequest : MonoBehaviour
{
	private class FacebookResponseHandler
	{
		private string m_Request;

		public FacebookResponseHandler(string request)
		{
			m_Request = request;
		}

		public void OnRequestSent(FBResult result)
		{
			int recipient_count = PelvivioFacebook.GetRecipientCount(result);

			PelvivioMetrics.TrackFacebookRequest(m_Request, recipient_count);

			m_ResponseHandlers.Remove(this);
		}
	}

	private static readonly List<FacebookResponseHandler> m_ResponseHandlers = new List<FacebookResponseHandler>();

	public static void RequestFromUser(string user_id)
	{
		FacebookResponseHandler handler = new FacebookResponseHandler("request_pizza_map");

		m_ResponseHandlers.Add(handler);

		string game = "REDBALL";
		string network = "FACEBOOK";
		// The payload's social_id here is the current user's own id, not the recipient's.
		string action_sender_social_id = FB.UserId;

		List<UserModelAction> actions = new List<UserModelAction>();
		actions.Add(new UserModelActions.RequestPizza());

		string payload_data = RequestPayload.EncodeActionsPayload(game, network, action_sender_social_id, actions);

		FB.AppRequest(
			message: "Request Pizza!",
			to: new string[] { user_id },
			maxRecipients: 1,
			data: payload_data,
			title: "Request Pizza!",
			callback: handler.OnRequestSent
		);
	}

	public void Send()
	{
		// Same flow as RequestFromUser but without to or maxRecipients, and tagged "request_pizza"
		// instead of "request_pizza_map" in metrics.
		FacebookResponseHandler handler = new FacebookResponseHandler("request_pizza");

		m_ResponseHandlers.Add(handler);

		string game = "REDBALL";
		string network = "FACEBOOK";
		string action_sender_social_id = FB.UserId;

		List<UserModelAction> actions = new List<UserModelAction>();
		actions.Add(new UserModelActions.RequestPizza());

		string payload_data = RequestPayload.EncodeActionsPayload(game, network, action_sender_social_id, actions);

		FB.AppRequest(
			message: "Request Pizza!",
			data: payload_data,
			title: "Request Pizza!",
			callback: handler.OnRequestSent
		);
	}
}
