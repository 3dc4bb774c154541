/*
 * Keeps the player's pending social messages. While Facebook is attached and the friend list is
 * loaded, Update polls the app requests every 60 seconds. Each poll rebuilds the list from
 * Player.PelvivioMessages plus this app's Facebook requests, each decoded into a Message whose
 * first action is its content. Requests that fail to decode or duplicate an existing sender and
 * action are deleted from Facebook. The badge indicator then shows the count. DeleteMessage
 * removes a message locally and remotely: a Graph DELETE for Facebook requests, or a
 * RemoveSocialMessage player action otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pelvivio.JSON;
using Pelvivio;
using Facebook;

public class Inbox : MonoBehaviour {

    /// <summary>
    /// Read-only once built. The constructor decodes the payload and keeps the first action; any
    /// decode failure, including an empty list whose index throws, logs a warning and leaves
    /// ContentAction null.
    /// </summary>
    public class Message {

        public enum Source {
            Facebook_Request,
            Welmenia_Message
        };
        
        private readonly UserModelAction m_ContentAction;
        private readonly string m_RequestId;
        private readonly Source m_Source;
        private readonly string m_SenderId;

        public Message(string from_id, string message, string request_id, Source source)
        {
            if (source == Source.Facebook_Request)
            {
                try
                {
                    string social_id;
                    List<UserModelAction> actions;
                    RequestPayload.DecodeActionsPayload(message, out social_id, out actions);
                    // Only the first decoded action is kept; any others are dropped.
                    m_ContentAction = actions[0];
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Error processing social message: " + e.Message);
                    m_ContentAction = null;
                }
            }
            else if (source == Source.Welmenia_Message)
            {
                try
                {
                    // Welmenia payloads are a JSON array; a non-list result fails the cast and
                    // lands in the catch below.
                    var deserialized_message = (List<object>)Json.Deserialize(message);
                    var actions = UserModelAction.ConstructActionList(deserialized_message);
                    m_ContentAction = actions[0];
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Error processing social message: " + e.Message);
                    m_ContentAction = null;
                }
            }

            // Set even when decoding failed, so a rejected message can still be deleted by its
            // request id.
            m_SenderId = from_id;
            m_RequestId = request_id;
            m_Source = source;
        }

        public UserModelAction ContentAction
        {
            get
            {
                return m_ContentAction;
            }
        }

        public string RequestId
        {
            get
            {
                return m_RequestId;
            }
        }

        public string SenderId
        {
            get
            {
                return m_SenderId;
            }
        }

        public Source MessageSource
        {
            get
            {
                return m_Source;
            }
        }

        public override string ToString()
        {
            // Needs a non-null ContentAction, since it reads ContentAction.Action.
            return string.Format("[Message: Content={0}, RequestId={1}, Sender={2}, Source={3}]",
                ContentAction.Action, RequestId, SenderId, MessageSource);
        }
    }

    private List<Message>           m_Messages = new List<Message>();
    public GameObject               m_HasMessagesIndicator;
    public int                      m_MaxPizzaMessagesAllowed = 5;
    public int                      m_MaxPizzaRequestsAllowed = 5;
    /// <summary>
    /// Poll interval in seconds.
    /// </summary>
    private static readonly float   PollTime = 60.0f;
    /// <summary>
    /// Starts at zero, so the first poll runs on the first frame where Facebook is ready.
    /// </summary>
    private float                   m_TimeLeftUntilNextPoll;

    public List<Message> Messages
    {
        get
        {
            return m_Messages;
        }
    }

    public void DeleteMessage(Message message)
    {
        // Message does not override Equals, so this removes by reference; it does nothing for
        // rejected messages that were never added.
        m_Messages.Remove(message);

        if (message.MessageSource == Message.Source.Facebook_Request)
        {
            // The request id is used as the Graph path; with no callback, the result is ignored.
            FB.API(message.RequestId, Facebook.HttpMethod.DELETE, null, null);
        }
        else
        {
            Player.ApplyUserUpdateAction(new UserModelActions.RemoveSocialMessage(message.RequestId, true));
        }   
    }

    /// <summary>
    /// Valid only with a sender and decoded content, and when no listed message has the same action
    /// from the same sender. Example: two identical requests from one friend keep the first and
    /// reject the second.
    /// </summary>
    private bool IsValidMessage(Message message)
    {
        if (message.SenderId == null || message.ContentAction == null)
        {
            return false;
        }

        foreach (Message m in m_Messages)
        {
            if (m.ContentAction.Action == message.ContentAction.Action && m.SenderId == message.SenderId)
            {
                return false;
            }
        }

        return true;
    }

    private void OnReceiveFBMail(FBResult response)
    {
        if (response.Text != null)
        {
            var json = Json.Deserialize(response.Text) as IDictionary;
            var data = json["data"] as IList;
           
            // The list is rebuilt on every poll: local messages first, then Facebook requests.
            m_Messages.Clear();
            m_Messages.AddRange(Player.PelvivioMessages);
            
            foreach (var request in data)
            {
                var application = ((request as IDictionary)["application"] as IDictionary);
                var app_id = application["id"] as string;
                // Requests belonging to other apps are skipped and left on Facebook.
                if (app_id == FB.AppId)
                {
                    var from = (request as IDictionary)["from"] as IDictionary;
                    var from_id = from["id"] as string;
                    var request_id = (request as IDictionary)["id"] as string;
                    var message_object = (request as IDictionary)["data"] as string;

                    Message message = new Message(from_id, message_object, request_id, Message.Source.Facebook_Request);

                    if (IsValidMessage(message))
                    {
                        m_Messages.Add(message);
                    }
                    else
                    {
                        // Deleting rejected requests remotely keeps them from returning on the
                        // next poll.
                        DeleteMessage(message);
                    }
                }
            }
        }

        // Runs even when the response had no text, so the badge still reflects the current list.
        UpdateMessageIndicator();

        foreach(var m in m_Messages)
        {
            Debug.Log(m);
        }
    }

    public void UpdateMessageIndicator()
    {
        bool has_messages = m_Messages.Count > 0;

        if (m_HasMessagesIndicator)
        {
            m_HasMessagesIndicator.SetActive(has_messages);

            var badge = m_HasMessagesIndicator.transform.FindChild("badge_amount_text");
            if (badge)
            {
                badge.GetComponent<PelvivioGUIText>().text = m_Messages.Count.ToString();
            }
        }
    }

    public void CheckForMail()
    {
        FB.API("/me/apprequests?", HttpMethod.GET, OnReceiveFBMail, null);
    }

    void Update()
    {
        // The countdown pauses while Facebook is detached or friends are not loaded yet.
        if (PelvivioFacebook.FacebookAttached && PelvivioFacebook.Friends != null)
        {
            m_TimeLeftUntilNextPoll -= UnityEngine.Time.deltaTime;

            if (m_TimeLeftUntilNextPoll <= 0.0f)
            {
                m_TimeLeftUntilNextPoll = PollTime;
                CheckForMail();
            }
        }
    }

}
