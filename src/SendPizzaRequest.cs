/*
 * Sends a ConsumePizza action to one Facebook user as an app request, either from static code with
 * just a user id or from a UI row whose recipient is set in m_RecipientUserData. Pending response
 * handlers stay in a static list until Facebook calls back. The callback updates the row's gift
 * button when there is a row, reports the recipient count to metrics and removes the handler.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SendPizzaRequest : MonoBehaviour
{
	private class FacebookResponseHandler
	{
		private readonly GameObject m_UIGameObject;
		private readonly string m_Request;

		public FacebookResponseHandler(GameObject ui_game_object, string request)
		{
			m_UIGameObject = ui_game_object;
			m_Request = request;
		}

		public void OnRequestSent(FBResult result)
		{
			// Null when the request came from SendToUser, which has no row to update.
			if (m_UIGameObject != null)
			{
				// Disable the send pizza UI button
				GameObject buttonSendGift = m_UIGameObject.transform.FindChild("button_send_gift").gameObject;
				GameObject spriteGiftSent = buttonSendGift.transform.FindChild("sprite_gift_sent").gameObject;
				// On success the sent sprite shows and the button stays disabled. On error the
				// sprite hides and the button is re-enabled so the user can try again.
				spriteGiftSent.SetActive(result.Error == null);

				Button buttonSendGiftButton = buttonSendGift.GetComponent<Button>();
				buttonSendGiftButton.interactable = (result.Error != null);
			}
 
 			int recipient_count = PelvivioFacebook.GetRecipientCount(result);

			PelvivioMetrics.TrackFacebookRequest(m_Request, recipient_count);

			m_ResponseHandlers.Remove(this);
		}
	}

	private static readonly List<FacebookResponseHandler> m_ResponseHandlers = new List<FacebookResponseHandler>();

	public static void SendToUser(string user_id)
	{
		FacebookResponseHandler handler = new FacebookResponseHandler(null, "send_pizza");

		m_ResponseHandlers.Add(handler);

		string game = "REDBALL";
		string network = "FACEBOOK";
		string action_recipient_social_id = user_id;

		List<UserModelAction> actions = new List<UserModelAction>();
		actions.Add(new UserModelActions.ConsumePizza());

		string payload_data = RequestPayload.EncodeActionsPayload(game, network, action_recipient_social_id, actions);

		FB.AppRequest(
			message: "Send Pizza!",
			to: new string[] { user_id },
			maxRecipients: 1,
			data: payload_data,
			title: "Send Pizza!",
			callback: handler.OnRequestSent
		);
	}

	public PelvivioFacebook.FBUserData m_RecipientUserData = null;

	public void Send()
	{
		// m_RecipientUserData must be set before Send, because its Id is both the payload
		// social_id and the sole recipient.
		Pelvivio.Debug.Assert(m_RecipientUserData != null);

		GameObject buttonSendGift = gameObject.transform.FindChild("button_send_gift").gameObject;
		Button buttonSendGiftButton = buttonSendGift.GetComponent<Button>();
		// Disabled before sending so the row can't fire a second request while this one is
		// pending; the callback decides whether it comes back on.
		buttonSendGiftButton.interactable = false;

		FacebookResponseHandler handler = new FacebookResponseHandler(gameObject, "send_pizza");

		m_ResponseHandlers.Add(handler);

		string game = "REDBALL";
		string network = "FACEBOOK";
		string action_recipient_social_id = m_RecipientUserData.Id;

		List<UserModelAction> actions = new List<UserModelAction>();
		actions.Add(new UserModelActions.ConsumePizza());

		string payload_data = RequestPayload.EncodeActionsPayload(game, network, action_recipient_social_id, actions);

		FB.AppRequest(
			message: "Send Pizza to " + m_RecipientUserData.Name + "!",
			to: new string[] { m_RecipientUserData.Id },
			maxRecipients: 1,
			data: payload_data,
			title: "Send Pizza!",
			callback: handler.OnRequestSent
			);
	}
}
