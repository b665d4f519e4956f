/*
 * Loads the lobby scene from an asset bundle and chains its setup: when the bundle finishes, it
 * finds the lobby object, sets up islands and the camera behaviour, and starts the effects
 * manager, whose ready event triggers the GUI scene load. IsReady turns true only when the lobby
 * exists and the form manager reports the GUI scene and lobby items ready. Dispose unloads forms,
 * destroys the lobby and unloads each tracked resource name.
 */
using UnityEngine;
using System.Collections.Generic;

class SceneLoadingManager
{
	private IResourceManager resourceManager;
	private IPathBuilder pathBuilder;
	private FormManager formManager;
	private FxManager fxManager;
	private AppConfig config;
	private ILogger logger;

	private const string guiSceneName = "guiscene";

	string levelName = string.Empty;
	public string LevelName
	{
		get
		{
			return levelName;
		}
	}

	List<string> resources = new List<string>();
	GameObject lobby;
	Transform fxRoot;
	public static SceneLoadingManager Instance = null;
	bool isFirstGameSession;

	public SceneLoadingManager(IResourceManager resourceManager, FormManager formManager, FxManager fxManager, IPathBuilder pathBuilder, AppConfig config, ILogger logger)
	{
		this.resourceManager = resourceManager;
		this.pathBuilder = pathBuilder;
		this.formManager = formManager;
		this.fxManager = fxManager;
		this.config = config;
		this.logger = logger;
		// The static field always points at the most recently constructed manager.
		SceneLoadingManager.Instance = this;
	}

	public void StartLoading()
	{
		levelName = "lobby";

		string sceneAssetBundlePath = pathBuilder.GetScenePath(LevelName);

		var resource = (resourceManager.GetSceneAssetBundle(sceneAssetBundlePath, levelName) as SceneAssetBundleResource);
		// Loading completes through this callback, so lobby stays null and IsReady false until it
		// runs.
		resource.Load(() => 
			{
				OnLobbyReady(resource);
			}, null);
	}

	public bool IsReady()
	{
		if(lobby == null)
		{
			return false;
		}

		if (!formManager.IsReady(guiSceneName) || !formManager.AreLobbyItemsReady())
		{
			return false;
		}

		return true;
	}	

	public void Dispose()
	{
		if(this.formManager != null)
		{
			this.formManager.UnloadAll();
		}

		if (lobby != null)
		{
			GameObject.Destroy(lobby);
			lobby = null;
		}

		if (this.resourceManager != null)
		{
			for(int i = 0; i < resources.Count; ++i)
			{
				this.resourceManager.Unload(resources[i]);
			}
		}
		this.resources.Clear();
	}

	private void OnLobbyReady(SceneAssetBundleResource resource)
	{
		// The scene root is found by the same name used for the bundle path.
		lobby = GameObject.Find(LevelName);

		IslandCollection.Instance.Init(lobby);

		GameObject camera = GameObject.Find("Camera");
		CameraBehaviour.Instance = camera.GetComponent<CameraBehaviour>();

		// Adds the behaviour when the camera lacks one, so Instance is set either way.
		if (CameraBehaviour.Instance == null)
		{
			CameraBehaviour.Instance = camera.AddComponent<CameraBehaviour>();
		}
	
		if (lobby != null && fxManager != null)
        {
			fxRoot 					= lobby.transform.FindChild("FX");
			Transform fxPoolRoot 	= lobby.transform.FindChild("FXPool");

            if(fxManager != null)
            {
				// Subscribing before Init means a ready event raised during Init is still caught.
				fxManager.OnReady += OnFxLoadReady;
                fxManager.Init(fxRoot, fxPoolRoot, lobby.transform);
            }
        }
	}

	private void OnFxLoadReady(object sender, System.EventArgs e)
	{
		// Unsubscribing makes later ready events skip a second GUI scene load.
		fxManager.OnReady -= OnFxLoadReady;
		formManager.LoadScene(guiSceneName, GuiSceneType.Lobby);
	}

	public Transform GetFxRoot()
	{
		// Null until OnLobbyReady has looked up the FX child.
		return fxRoot;
	}
}
