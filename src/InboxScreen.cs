/*
 * Builds the inbox list each time the screen is enabled with Facebook attached. It refreshes mail,
 * instantiates the "inbox_item" prefab once per message, activates the child matching the
 * message's source and content, and wires that child's open button to a MessageHandler. A handler
 * acts on its message when clicked, deletes it, hides its row and resizes the grid. Disabling
 * destroys every row through the handler list and clears it, so the next enable rebuilds the list
 * from scratch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Assertions;

public class InboxScreen : MonoBehaviour {

	public GameObject m_Grid;
	public GameObject m_ScrollView;
	public Inbox m_Inbox;
    public GameObject m_PizzaScreen;

	private GameObject m_MessageItemPrefab;

	/// <summary>
	/// Binds one message to its row, so the button callback knows which message, inbox and row to
	/// act on. It reaches back to the screen for m_PizzaScreen and for resizing.
	/// </summary>
	public class MessageHandler
	{
		private readonly Inbox.Message m_Message;
		private readonly Inbox m_Inbox;
		private readonly GameObject m_MessageGUI;
		private readonly InboxScreen m_InboxGUI;

		public MessageHandler(InboxScreen inbox_gui, Inbox.Message message, Inbox inbox, GameObject message_gui)
		{
			m_InboxGUI = inbox_gui;
			m_Message = message;
			m_Inbox = inbox;
			m_MessageGUI = message_gui;
		}

		public GameObject MessageGUI { get { return m_MessageGUI; } }

		/// <summary>
		/// Called from the row's open button.
		/// </summary>
		public void OnAction()
		{
			// Messages from the Welmenia source are grants to the player; other sources send
			// replies to the sender or apply the received item.
			if (m_Message.MessageSource == Inbox.Message.Source.Welmenia_Message)
			{
				if(m_Message.ContentAction is UserModelActions.ConsumePizza)
				{
					Debug.Log("Notification: you consumed a pizza from " + m_Message.SenderId + " - this should ne non-interactable");
				} 
				else if (m_Message.ContentAction is UserModelActions.RequestPizza)
				{
					Debug.Log("You acquired a pizza from " + m_Message.SenderId);
					// A Welmenia pizza request is applied to the player as a new ConsumePizza
					// action rather than answered.
					Player.ApplyUserUpdateAction(new UserModelActions.ConsumePizza());
				}
				else if (m_Message.ContentAction is UserModelActions.RequestGateKey)
				{
					UserModelActions.RequestGateKey request = (UserModelActions.RequestGateKey) m_Message.ContentAction;
					Debug.Log("You acquired a key from " + m_Message.SenderId);
					// Grants the key for the requested gate, with the sender recorded as the
					// provider.
					Player.ApplyUserUpdateAction(new UserModelActions.ProvideGateKey(request.GateNumber, m_Message.SenderId));
				}
				else if (m_Message.ContentAction is UserModelActions.ProvideGateKey)
				{
					Debug.Log("Notification: You acquired a key from " + m_Message.SenderId + " - this should ne non-interactable");
				}
			}
			else
			{
				// A content action of none of the four types does nothing in either branch, but
				// the message is still deleted below.
				if(m_Message.ContentAction is UserModelActions.ConsumePizza)
				{
					Debug.Log("You consumed a pizza from " + m_Message.SenderId);
                    if (m_InboxGUI.m_PizzaScreen != null)
                        m_InboxGUI.m_PizzaScreen.SetActive(true);

                    Player.ApplyUserUpdateAction(m_Message.ContentAction);
				} 
				else if (m_Message.ContentAction is UserModelActions.RequestPizza)
				{
					Debug.Log("You sent a pizza to " + m_Message.SenderId);
					// A pizza request from another player is answered by sending one back to the
					// sender.
					SendPizzaRequest.SendToUser(m_Message.SenderId);
				}
				else if (m_Message.ContentAction is UserModelActions.RequestGateKey)
				{
					UserModelActions.RequestGateKey request = (UserModelActions.RequestGateKey) m_Message.ContentAction;
					Debug.Log("You sent a key to " + m_Message.SenderId);
					SendGateKeyRequest.SendToUser(m_Message.SenderId, request.GateNumber);
				}
				else if (m_Message.ContentAction is UserModelActions.ProvideGateKey)
				{
					Debug.Log("You acquired a key from " + m_Message.SenderId);
					Player.ApplyUserUpdateAction(m_Message.ContentAction);
				}
			}
			
			// The message is deleted before resizing, so ResizeToFitMessages counts only the
			// messages that remain.
			m_Inbox.DeleteMessage(m_Message);
			m_MessageGUI.SetActive(false);
			m_InboxGUI.ResizeToFitMessages();
		}
	}

    private void Awake()
    {
    }

	/// <summary>
	/// Sizes the grid from the prefab's row height, not from the rows themselves, and scrolls to
	/// the top, where normalized y is 1. m_MessageItemPrefab must already be loaded, which
	/// FillMessages does before its first call.
	/// </summary>
	public void ResizeToFitMessages()
	{
		RectTransform child = m_MessageItemPrefab.transform as RectTransform;
		VerticalLayoutGroup gui_layout = m_Grid.GetComponent<VerticalLayoutGroup>();
		RectTransform gui_transform = m_Grid.transform as RectTransform;
		// Spacing occurs between rows only, e.g. 3 messages with spacing 10 and row height 100
		// give 20 + 300 = 320; zero messages give 0.
		float padding = gui_layout.spacing * Mathf.Max(m_Inbox.Messages.Count - 1, 0);
		gui_transform.sizeDelta = new Vector2(gui_transform.sizeDelta.x, padding + m_Inbox.Messages.Count * child.sizeDelta.y);
		ScrollRect scroll_view = m_ScrollView.GetComponent<ScrollRect>();
		scroll_view.normalizedPosition = new Vector2(0, 1);
	}

	/// <summary>
	/// Returns the name of the prefab child to show. Facebook requests use a distinct name for each
	/// of the four content types. Welmenia messages share "message_pizza" for both pizza actions
	/// and "message_gate" for both gate actions. Any other combination logs an error and returns
	/// null.
	/// </summary>
	private string MessageContentToMessageObjectName(Inbox.Message message)
	{
		if(message.MessageSource == Inbox.Message.Source.Facebook_Request)
		{
			if(message.ContentAction is UserModelActions.ConsumePizza)
			{
				return "message_pizza";
			}
			else if (message.ContentAction is UserModelActions.RequestPizza)
			{
				return "message_pizza_request";
			}
			else if (message.ContentAction is UserModelActions.RequestGateKey)
			{
				return "message_gate_request";
			}
			else if (message.ContentAction is UserModelActions.ProvideGateKey)
			{
				return "message_gate";
			}
		} else if (message.MessageSource == Inbox.Message.Source.Welmenia_Message)
		{
			if(message.ContentAction is UserModelActions.ConsumePizza)
			{
				return "message_pizza";
			}
			else if (message.ContentAction is UserModelActions.RequestPizza)
			{
				return "message_pizza";
			}
			else if (message.ContentAction is UserModelActions.RequestGateKey)
			{
				return "message_gate";
			}
			else if (message.ContentAction is UserModelActions.ProvideGateKey)
			{
				return "message_gate";
			}
		}


		Debug.LogError("Unexpected Inbox.Message, should be caught by IsValidMessage");
		return null;
	}

	/// <summary>
	/// All the work happens before the single yield, so the rows are built inside the
	/// StartCoroutine call itself.
	/// </summary>
	private IEnumerator FillMessages()
	{
		if(m_MessageItemPrefab == null)
		{
			m_MessageItemPrefab = Resources.Load<GameObject>("inbox_item");
		}
		// The grid is sized for the full message count before any rows are added.
		ResizeToFitMessages();

		foreach(Inbox.Message message in m_Inbox.Messages)
		{
			GameObject message_item_gui = GameObject.Instantiate(m_MessageItemPrefab);
			message_item_gui.transform.SetParent(m_Grid.transform, false);
			string message_object_name = MessageContentToMessageObjectName(message);
			// Only the child named for this message kind is activated, and the row's name, picture
			// and button are looked up inside that child.
			GameObject message_item_object_gui = message_item_gui.transform.FindChild(message_object_name).gameObject;
			message_item_object_gui.SetActive(true);
			RawImage facebook_image = message_item_object_gui.transform.FindChild("sprite_friend").GetComponent<RawImage>();
			PelvivioGUIText name_text = message_item_object_gui.transform.FindChild("text_friend_name").GetComponent<PelvivioGUIText>();

			GameObject open_button = null;
			{
				 open_button = message_item_object_gui.transform.FindChild("open_dialogue/button_open").gameObject;
			}
			Button button = open_button.GetComponent<Button>();
			// The handler keeps the whole row, not just the activated child, so OnAction hides the
			// entire row and OnDisable destroys it.
			MessageHandler message_handler = new MessageHandler(this, message, m_Inbox, message_item_gui);
			
			m_MessageHandlers.Add(message_handler);
			button.onClick.AddListener(message_handler.OnAction);

			// Senders not found among the Facebook friends are shown as "Unknown" and keep the
			// prefab's image.
			PelvivioFacebook.FBUserData friend_data = PelvivioFacebook.FindFriend(message.SenderId);
			if (friend_data != null)
			{
				name_text.text = friend_data.Name;
				facebook_image.texture = friend_data.ProfileTexture;
			}
			else
			{
				name_text.text = "Unknown";
			}

			message_item_gui.SetActive(true);
		}

		// Scrolls to the top again now that the rows have been added.
		ScrollRect scroll_rect = m_ScrollView.GetComponent<ScrollRect>();
		scroll_rect.normalizedPosition = new Vector2(0, 1);

		yield return null;
	}

	/// <summary>
	/// The only record of the built rows; OnDisable walks it to destroy them.
	/// </summary>
	private List<MessageHandler> m_MessageHandlers = new List<MessageHandler>();
	/// <summary>
	/// Without Facebook attached, nothing is built and the list stays empty. Handlers left from an
	/// earlier fill are cleared before refilling.
	/// </summary>
	void OnEnable()
	{
		if(PelvivioFacebook.FacebookAttached)
		{
			gameObject.SetActive(true);
			m_MessageHandlers.Clear();
			m_Inbox.CheckForMail();
			StartCoroutine(FillMessages());
		}
	}

	/// <summary>
	/// Destroys every row, including rows OnAction has already hidden, then checks mail again when
	/// Facebook is attached.
	/// </summary>
	void OnDisable()
	{
		gameObject.SetActive(false);
		foreach (MessageHandler handler in m_MessageHandlers)
		{
			GameObject.Destroy(handler.MessageGUI);
		}
		m_MessageHandlers.Clear();
		if(PelvivioFacebook.FacebookAttached)
		{
			m_Inbox.CheckForMail();
		}	
	}
}
