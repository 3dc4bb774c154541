// Stand-in for the Facebook SDK for Unity (6.x API shape): the types in namespace Facebook (HttpMethod and the
// callback delegates) and the result of a call (FBResult, global namespace). FB itself is in FB.cs.
using UnityEngine;

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public delegate void FacebookDelegate(FBResult result);

	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isGameShown);
}

/// <summary>
/// The answer of an FB call: the JSON text of the answer, or an error (Text null then); picture requests carry a
/// texture.
/// </summary>
public class FBResult
{
	readonly string m_Text;
	readonly string m_Error;
	readonly Texture2D m_Texture;

	public FBResult(string text, string error = null, Texture2D texture = null)
	{
		m_Text = text;
		m_Error = error;
		m_Texture = texture;
	}

	public string Text
	{
		get { return m_Text; }
	}

	public string Error
	{
		get { return m_Error; }
	}

	public Texture2D Texture
	{
		get { return m_Texture; }
	}
}
