using System.Collections.Generic;
using UnityEngine;
using Pelvivio;
using Pelvivio.Utils;

public class SceneManager : Pelvivio.Utils.Singleton<SceneManager>
{
	/// <summary>
	/// Asserts that every registered scene was deregistered before the manager is finalised.
	/// </summary>
	~SceneManager()
	{
		Pelvivio.Debug.Assert(m_Scenes.Count == 0);
	}

	/// <summary>
	/// Scene manager maintains a list of named scenes.  
	/// When calling GetScene, the most recent scene registered with that name 
	/// will be retreived.  A scene name can only legally register once.
	/// </summary>
	public SceneManager(GameObject game) 
	{
		_game = game;
	}

	public GameObject Game 
	{
		get { return _game; }
	}

	public Brawl CurBrawl 
	{
		get { return _curBrawl; }
		set 
		{
			// Allows only null-to-brawl or brawl-to-null. Replacing one brawl directly with
			// another fails the assert.
			Pelvivio.Debug.Assert(_curBrawl == null || value == null);
			_curBrawl = value;
		}
	}

	public AsyncOperation LoadScene(string scene) 
	{
		return Application.LoadLevelAdditiveAsync(scene);
	}

    public void RegisterScene(GameObject sceneObject) 
	{
		Debug.LogRini("Registering scene:" + sceneObject.name);
		// Indexer assignment means a second scene with the same name replaces the first instead of
		// throwing.
		m_Scenes[sceneObject.name] = sceneObject;

		sceneObject.transform.parent = _game.transform;
	}

    public void DeRegisterScene(GameObject sceneObject) 
	{
		Debug.LogRini("Deregistering scene:" + sceneObject.name);
		// Removes whatever object is registered under this name, even if it is not sceneObject.
		m_Scenes.Remove(sceneObject.name);
	}
	
	public GameObject GetScene(string name) 
	{
		GameObject sceneObject = null;
		// Leaves sceneObject null when the name is not registered.
		m_Scenes.TryGetValue(name, out sceneObject);

		return sceneObject;
	}

	private readonly GameObject _game;
	private Brawl _curBrawl = null;
    private Dictionary<string, GameObject> m_Scenes = new Dictionary<string, GameObject>();
}
