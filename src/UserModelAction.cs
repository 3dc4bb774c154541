using System;
using System.Collections.Generic;

/// <summary>
/// Represents an action performed against the user model.
/// </summary>
public abstract class UserModelAction
{
    /// <summary>
    /// Holds one prototype for each action name. ConstructAction looks names up here, so every
    /// action type must be registered before its JSON is read.
    /// </summary>
    private static Dictionary<string, UserModelAction> ms_Actions = new Dictionary<string, UserModelAction>();

    private System.DateTime m_CreationTime;

    public string Action
    {
        get { return GetActionName(); }
    }

    /// <summary>
    /// The creation time is set here but is replaced when an action is rebuilt from stored JSON.
    /// </summary>
    protected UserModelAction()
    {
        // Import not to record creation time using UTC.
        // The reason it isn't recorded in the call to RegisterAction is so that it can be completely overridden
        // when action is re-constructed from the user model blob.
        m_CreationTime = PelvivioMetrics.GetUtcTimeTruncated();
    }

    /// <summary>
    /// Compares the creation time of the action with a given timestamp. This is useful for determining
    /// whether an action was created before or after a given time (e.g. timestamp of a replicated user model).
    /// </summary>
    public bool IsYoungerThan(System.DateTime another_time)
    {
        return m_CreationTime > another_time;
    }

    /// <summary>
    /// Applies the change represented by the action to a user model.
    /// </summary>
    public void Apply(Dictionary<string, object> user_data_to_modify)
    {
        Modify(user_data_to_modify);
    }

    protected abstract void Modify(Dictionary<string, object> user_data_to_modify);

    protected abstract string GetActionName();

    /// <summary>
    /// Converts the action to a UTC-UNIX Json dictionary ready for interpretation by the server.
    /// </summary>
    public Dictionary<string, object> Serialise()
    {            
        Dictionary<string, object> args = SerialiseArguments();
        // The creation time travels with the arguments, and ConstructAction reads it back to
        // restore it.
        args.Add("last_action_time", PelvivioMetrics.DateTimeToServerString(m_CreationTime));
        
        var json_data = new Dictionary<string, object>
        {
            { "action", Action },
            { "args", args },
        };

        return json_data;
    }

    protected abstract Dictionary<string, object> SerialiseArguments();

    public static void RegisterAction(UserModelAction action)
    {
        ms_Actions[action.Action] = action;
    }

    public static UserModelAction ConstructAction(
        string action_id,
        Dictionary<string, object> arguments)
    {
        // An unregistered name throws KeyNotFoundException.
        UserModelAction action = ms_Actions[action_id];
        UserModelAction constructed_action = action.DeserialiseArguments(arguments);
        System.DateTime creation_time = arguments.ContainsKey("last_action_time") ?
            DateTime.Parse((string)arguments["last_action_time"]) : DateTime.UtcNow;
        constructed_action.m_CreationTime = creation_time;
        return constructed_action;
    }

    public static List<UserModelAction> ConstructActionList(List<object> json_action_list)
    {
        var actions = new List<UserModelAction>(json_action_list.Count);

        // Every entry must be a dictionary holding "action" and "args", or the cast throws.
        foreach (Dictionary<string, object> json_action in json_action_list)
        {
            // Construct the action itself...          
            UserModelAction action = ConstructAction(json_action["action"] as string, json_action["args"] as Dictionary<string, object>);
            actions.Add(action);
        }

        return actions;
    }

    protected abstract UserModelAction DeserialiseArguments(Dictionary<string, object> arguments);
}
