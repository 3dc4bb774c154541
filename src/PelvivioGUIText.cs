using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.Text.RegularExpressions;

// Pelvivio specific extensions to the Unity UI Text.

// Supports the concept of localisation using keys
// Supports the concept of databinding variables within the keys

[AddComponentMenu("UI/PelvivioText", 10)] // Add PelvivioText to the UI Menu

public class PelvivioGUIText : Text
{
    #region Variables

    // If a variable name is found in the text string prefixed with this character then we lookup the real value of the variable and display that in the text
    private const char VARIABLE_PREFIX = '$';

    // List of known data bindings
    // We create a recipie to bind a named variable to our text component. Whenever that value changes the text will be updated.
    private static Dictionary<string, IObservedValue> ms_KeyToValueBindings = new Dictionary<string, IObservedValue>();

    // List of text components that are bound to a given variable
    private static Dictionary<IObservedValue, List<PelvivioGUIText> > ms_ValueToTextBindings = new Dictionary<IObservedValue, List<PelvivioGUIText> >();

    // The original text string we were bound with
    private string m_RawText;

    // The localised text string we have actually displayed (before variable substitution)
    private string m_LocalisedText;

    // The list of variables we have pulled from the localised text string
    private string[] m_VariableNames;


    private static HashSet<String> UnlocalisedText = new HashSet<string> { };


    #endregion

    #region Static Functions

    /// <summary>
    /// Create a data binding entry
    /// </summary>
    public static void AddKeyToValueDataBinding(string id, IObservedValue value)
	{
		// Dictionary.Add throws if the id is already bound, so each variable name can be
		// registered only once.
		ms_KeyToValueBindings.Add(id, value);
	}

    /// <summary>
    /// Retrieve the value of a given variable
    /// </summary>
    public static object GetValueFromKeyDataBinding(string id)
	{
		IObservedValue value = null;
		
		// Unknown ids return null rather than throwing, so callers must handle a missing binding.
		if(ms_KeyToValueBindings.TryGetValue(id, out value))
        {
			return value.GetValueRaw();
        }

		return null;
	}

    /// <summary>
    /// Add the specified text to the databinding callbacks for this variable name
    /// We need to resolve the variable to a variable name before calling this (inc $ character)
    /// </summary>
    private static void CreateDataBinding(string variable_name, PelvivioGUIText text)
	{
		// Check we have the data binding entry for the name
		if(ms_KeyToValueBindings.ContainsKey(variable_name))
		{
			// Each call adds another observer, so a text that rebuilds without clearing first
			// would be notified more than once per change.
			IObservedValue value = ms_KeyToValueBindings[variable_name];

			// Tell the data binding value to call us when it changes
			value.AddObserver(new OnValueChangedGeneric(text.OnDataChanged));

			// Create the text binding if required
			if(!ms_ValueToTextBindings.ContainsKey(value))
            {
				ms_ValueToTextBindings.Add(value, new List<PelvivioGUIText> { } );
			}
		
			// Add this to the list of observers
			List<PelvivioGUIText> text_list = ms_ValueToTextBindings[value];
			// A text can appear in this list more than once if it is bound repeatedly; removal
			// takes out one entry per call.
			text_list.Add(text);			
		}
		else
        {
			Debug.LogWarning("Databinding not found for " + variable_name);
        }
	}


    /// <summary>
    /// Remove the specified text from the databinding callbacks for this variable name
    /// We need to resolve the name to a variable name before calling this.
    /// </summary>
    private static void DestroyDataBinding(string variable_name, PelvivioGUIText text)
	{
		// Variables without a data binding entry were never bound to the text object
		IObservedValue value = null;
		// Names that were never registered were skipped by CreateDataBinding, so there is nothing
		// to undo for them.
		if(!ms_KeyToValueBindings.TryGetValue(variable_name, out value))
		{
			return;
		}

		// Remove the callback
		value.RemoveObserver(new OnValueChangedGeneric(text.OnDataChanged));

		// Remove the text from the list of callbacks; a value bound after the text was built has
		// no list yet.
		List<PelvivioGUIText> text_list = null;
		// List.Remove takes out only the first matching entry, mirroring one Add per
		// CreateDataBinding call.
		if(ms_ValueToTextBindings.TryGetValue(value, out text_list))
		{
			text_list.Remove(text);
		}
	}
	
    /// <summary>
    /// Determine if the given string should be localised using the localisation textasset
    /// </summary>
    private bool ShouldBeLocalised(string text)
    {
		if(text.Length == 0)
        {
			return false;
        }

		// Determine if the string just contains a number in which case we shouldn't localise it
		int value = 0;
		// This tests m_RawText rather than the text argument; the only caller passes m_RawText, so
		// the two agree today.
		if(Int32.TryParse(m_RawText, out value))
			return false;

		// Determine if the string is a parsable date in which case we shouldn't localise it
		DateTime time = new DateTime();
		if(System.DateTime.TryParse(m_RawText, out time))
			return false;
			
		// Just look for any variables to set - we don't localise these because they are bindings
		if(text.StartsWith("$"))
        {
			// A string is treated as a pure binding only when it is "$" followed by one whole
			// variable name, e.g. "$score"; "$score pts" is still localised.
			string name = ExtractVariableName(text.ToCharArray(), 1);
			
			if(("$" + name).Equals(text))
            {
				return false;
            }
		}	
		
		// We should localise this
		return true;
    }

	void OnApplicationQuit ()
	{
		// Copies the set into a list so the saved dictionary holds an ordered list under
		// "missing_text".
		List<string> unlocalised = new List<string>(UnlocalisedText.Count);
		foreach(string text in UnlocalisedText)
		{
			unlocalised.Add(text);
		}
		
		string path = "unlocalised.txt";
		Dictionary<String, object> obj = new Dictionary<string, object>();
		obj.Add("missing_text", unlocalised);
		
		PelvivioFileHelpers.SaveDictionaryToDisk(path, obj, false, false);
	}
	
	
    /// <summary>
    /// Determine if this text has a localised replacement.
    /// </summary>
    public static string GetLocalisedText(string text_id)
    {
        // Returns null when no localisation has been loaded or the id has no entry, which
        // RebuildText treats as "use the raw text".
        object value = null;

        // And any localisation
        if(ms_Localisation != null && ms_Localisation.TryGetValue(text_id, out value))
        {
            // Return a clone so that the original can't be modified
            return (value as string).Clone() as string;
        }

        return null;
    }
    
    /// <summary>
    /// Refresh the text setup using the m_RawText string.
    /// Call this whenever a new text string is added / when the ui is configured the first 
    /// time or whenever the data binding changes. Needs to be called before 
    /// Start / Awake is called.
    /// </summary>
	private void RebuildText()
	{
        // Look up translation for this string
        // If it doesn't exist then don't localise it

        m_LocalisedText = GetLocalisedText(m_RawText);

        // Untranslated strings fall back to the raw text; only those that look like real words are
        // recorded for the unlocalised report.
        if(m_LocalisedText == null)
        {
			if(ShouldBeLocalised(m_RawText))
			{
				UnlocalisedText.Add(m_RawText.Clone() as string);
			}
			
            m_LocalisedText = m_RawText.Clone() as string;
        }

        // Determine the list of all variables in the text
        m_VariableNames = ExtractVariables(m_LocalisedText);

        // Bindings are created from the localised string, so a translation may use different
        // variables from the raw text.
        foreach(string variable_name in m_VariableNames)
        {
            CreateDataBinding(variable_name, this);
        }

        // Must come after m_VariableNames is filled, since substitution walks that array.
        UpdateText();
    }

    /// <summary>
    /// Wrap the standard setter to perform databinding rebuilding
    /// </summary>
    public override string text
    {
        get 
        {
            return base.text;
        }
        set
        {
            SetText(value);
        }
    }

    /// <summary>
    /// Rebuilding in the editor would overwrite base.text with substituted values and lose the raw
    /// key saved in Awake.
    /// </summary>
    protected override void Start ()
    {
        // Only rebuild the text when we are actually playing the game
        // Otherwise we will lose our raw text information in all our components
        if(Application.isPlaying)
        {
            // Text set from code before Start is already bound.
            ClearDataBindings();
            RebuildText();
        }

        base.Start();
    }

    /// <summary>
    /// Set the input text
    /// </summary>
    private void SetText(string text)
    {
        // Old bindings are cleared before m_RawText changes, because ClearDataBindings walks the
        // variable names of the previous text.
        ClearDataBindings();

        m_RawText = text;

        RebuildText();
    }


    /// <summary>
    /// Called when any of the data bindings we are attached to change and force us to update our text
    /// </summary>
    private void OnDataChanged(IObservedValue value, object context, object previous_value, object new_value)
    {
        // We probably need to iterate through all our texts and find any that use this data bound value as any one variable could
        // be bound to many components
        List<PelvivioGUIText> texts = ms_ValueToTextBindings[value];
        // Refreshes every text bound to this value, not just this one, so each bound text is
        // updated once per registered observer.
        foreach(PelvivioGUIText text in texts)
        {
            text.UpdateText();
        }
    }

    /// <summary>
    /// Update the text displayed - automatically called when an observed value changes
    /// </summary>
    private void UpdateText()
    {
        if(Application.isPlaying)
        {
            // Substitution works on a copy so m_LocalisedText keeps its $names for the next
            // update.
            string modified = m_LocalisedText.Clone() as string;

            // Perform all the variable substitution only in the game - this is so we are always editing
            // the raw / localised string
            foreach (string variable_name in m_VariableNames)
            {
                IObservedValue binding = null;
                if(!ms_KeyToValueBindings.TryGetValue(variable_name, out binding))
                {
                    continue;
                }

                string value = binding.ToString();
                // Only whole names are replaced; with "$hp" and "$hpmax" both bound, "$hp" leaves
                // "$hpmax" alone.
                modified = Regex.Replace(modified, Regex.Escape(VARIABLE_PREFIX + variable_name) + @"(?![\p{L}\p{Nd}_])", match => value);
            }

            // Set the UI text to this value
            base.text = modified;            
        }
        else
        {
            // Set the base text to the raw text
            base.text = m_RawText;
        }
    }

    /// <summary>
    /// Determine if this character is valid as a bindable variable
    /// </summary>
    private static bool IsValidVariableNameChar(System.Char character)
    {
        return char.IsLetterOrDigit(character) || character == '_';
    }

    /// <summary>
    /// Get the rest of a variable name from the given buffer at the given offset
    /// </summary>
    private static string ExtractVariableName(char[] in_buffer, int offset)
    {
        int length = 0;
        int index = offset;
        // Stops at the first character that is not a letter, digit or underscore, or at the end of
        // the buffer; an empty result means no name followed.
        while(index < in_buffer.Length && IsValidVariableNameChar(in_buffer[index]))
        {
            index++;
            length++;
        }

        // Extract the rest of the name
        return new string(in_buffer, offset, length);
    }

    /// <summary>
    /// Extract a list of variables from the raw text
    /// Variable definitions need to be prefixed with $ and only contain a valid variable name
    /// Function doesn't know anything about our databindings - it will extract all possible variables
    /// </summary>
    private static string[] ExtractVariables(string raw_text)
    {
        HashSet<string> variables = new HashSet<string> { };

        char[] buffer = raw_text.ToCharArray();

        for (int i = 0; i < buffer.Length; ++i)
        {
            // Determine if this character is a variable prefix
            if (buffer[i] == VARIABLE_PREFIX)
            {
                // Determine the rest of the variable name
                string key = ExtractVariableName(buffer, i + 1);

                // Determine if the variable name is a number - if it is as alpha identifier then we don't support it
                int number;
                // Pure numbers such as "$5" are skipped so prices in text are not treated as
                // bindings.
                if (key.Length > 0 && !Int32.TryParse(key, out number))
                {
                    variables.Add(key);
                }

                // Skip the variable
                i += key.Length;
            }
        }

        // A HashSet removes duplicates, so a variable used twice is bound once, but the array
        // order is not guaranteed.
        string[] return_value = new string[variables.Count];
        variables.CopyTo(return_value);
        return return_value;
    }

    #endregion

    #region Overridden Virtual Functions

    protected override void Awake()
    {
        // Initialise to the text we have set
        // This is fairly arbitrary but it should be the right value at both edit
        // time and run time. Rebuild text is only called in run time only
        m_RawText = base.text;
        // Both fields start as the editor text so UpdateText has a value to show before
        // RebuildText has run.
        m_LocalisedText = m_RawText.Clone() as string;

        base.Awake();
    }

    /// <summary>
    /// Remove all databinding for this text object
    /// </summary>
    private void ClearDataBindings()
    {
        if(m_VariableNames != null)
        {
            foreach (string variable_name in m_VariableNames)
            {
                DestroyDataBinding(variable_name, this);
            }
        }
    }

    /// <summary>
    /// Bindings are static, so without this the shared lists would keep references to destroyed
    /// components.
    /// </summary>
    protected override void OnDestroy()
    {
        // Remove databinding
        ClearDataBindings();

        base.OnDestroy();
    }

    /// <summary>
    /// Attempt to convert the given Unity system language into a standard language id code
    /// Derived from: http://www.loc.gov/standards/iso639-2/php/code_list.php
    /// </summary>
    private static string SystemLanguageToLocaleId(SystemLanguage language)
    {
        switch(language)
        {
        case SystemLanguage.English:
            return "en";
        case SystemLanguage.French:
            return "fr";
        case SystemLanguage.Italian:
            return "it";
        case SystemLanguage.German:
            return "de";
        case SystemLanguage.Spanish:
            return "es";
        case SystemLanguage.Swedish:
            return "sv";
        }

        // Any language not listed, including unknown, falls back to English.
        return "en";
    }


    private static void SetLocalisation(string locale)
    {
        string filename = "localisation_" + locale;
        
        PelvivioMetrics.TrackLanguage(Application.systemLanguage.ToString(), locale);

        // Replaces the whole table; texts already built keep their previous translation until
        // rebuilt.
        ms_Localisation = PelvivioFileHelpers.LoadDictionaryFromDisk(filename, false, false);        
    }

    /// <summary>
    /// Initialise the whole system - this needs to be called on static init
    /// </summary>
	public static void InitLocalisation()
	{
        // We need to open the correct language definition file and store it in a database
        SystemLanguage language = Application.systemLanguage;

        string locale = SystemLanguageToLocaleId(language);

        SetLocalisation (locale);
	}

    #endregion

    #region Static Variables

    // The localisation data
    private static Dictionary<string, object> ms_Localisation = null;

    #endregion
}
