/*
 * Shows the lobby collection screen with two tabs: the player's own dragons, one frame per
 * Dragon.Element, and a paged grid of enemy dragons. Init builds the frames and subscribes to
 * DragonsManager, whose data events refill the grids. Each refill compares its count with the
 * count PlayerPrefs held at the last Show and pushes the difference as the Collections
 * notification. Show resets to the dragons tab and saves the current counts as the new baseline.
 * Switching tabs plays a Collapse animation with input turned off, and UpdateTransition shows the
 * new tab once the clip has finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

internal class CollectionsForm : GuiForm
{
	/// <summary>
	/// Page size of the enemy grid.
	/// </summary>
	private const int DRAGONS_IN_PAGE = 10;

	/// <summary>
	/// Enemy pages run from 0 to 4, so the clamp and arrow checks use TOTAL_ENEMY_PAGES - 1 as the
	/// last page.
	/// </summary>
	private const int TOTAL_ENEMY_PAGES = 5;

	/// <summary>
	/// Caps how many Dragon.Element values FillMyDragonsGrid turns into frames; any later enum
	/// values are skipped.
	/// </summary>
	private const int MY_DRAGONS_COUNT = 10;

	/// <summary>
	/// The selected tab. ToggleScreen changes it before the transition, so ShowCurrentTab, which
	/// runs when the animation ends, shows the new tab.
	/// </summary>
	private CollectionsForm.CollectionType currentCollection;

	/// <summary>
	/// Tab root objects found in InitControls. ShowCurrentTab indexes both keys, so both entries
	/// must exist before it runs.
	/// </summary>
	private Dictionary<CollectionsForm.CollectionType, GameObject> tabs = new Dictionary<CollectionsForm.CollectionType, GameObject>(2);

	private List<CollectionDragonFrame> myDragonsFrames;

	/// <summary>
	/// Reusable enemy frames. FillEnemyGrid fills the first ones for the current page and disables
	/// the rest.
	/// </summary>
	private List<CollectionDragonFrame> enemyFrames;

	private GridLayoutGroup myDragonsGrid;

	private GridLayoutGroup enemyGrid;

	private Toggle dragonsToggle;

	private Toggle enemiesToggle;

	private Button closeButton;

	private Button leftEnemyButton;

	private Button rightEnemyButton;

	/// <summary>
	/// Stays null when the prefab has no bannerImage child, and SetBannerImage then does nothing.
	/// </summary>
	private UrlImageLoader imageLoader;

	/// <summary>
	/// A one-shot request set by SetMainEnemyInfoState. The next Show consumes it and resets it to
	/// None.
	/// </summary>
	private MainEnemyInfoState mainEnemyInfoState = MainEnemyInfoState.None;

	/// <summary>
	/// Zero-based enemy page, kept within 0 to TOTAL_ENEMY_PAGES - 1 by EnemyListPage. Show does
	/// not reset it.
	/// </summary>
	private int enemyPage;

	/// <summary>
	/// Own dragons gained since the baseline stored at the last Show. The badge shows this plus
	/// newEnemyDragons.
	/// </summary>
	private int myNewDragons;

	private int newEnemyDragons;

	/// <summary>
	/// Counts from the latest grid fills. Show writes them to PlayerPrefs as the baseline that
	/// later fills subtract.
	/// </summary>
	private int myDragonsCount;

	private int enemyDragonsCount;

	private IPathBuilder pathBuilder;

	public CollectionsForm(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder) : base(formManager, localizationManager)
	{
		this.pathBuilder = pathBuilder;
	}

	public override GuiSceneType Scene
	{
		get
		{
			return GuiSceneType.Lobby;
		}
	}

	public override FormType Type
	{
		get
		{
			return FormType.CollectionsForm;
		}
	}

	public override string PrefabName
	{
		get
		{
			return "CollectionsForm";
		}
	}

	/// <summary>
	/// The frame lists must exist before InitControls adds to them. The subscriptions made here are
	/// removed in Dispose.
	/// </summary>
	public override void Init(GameObject sceneRoot)
	{
		base.Init(sceneRoot);
		this.myDragonsFrames = new List<CollectionDragonFrame>(10);
		this.enemyFrames = new List<CollectionDragonFrame>(10);
		this.currentCollection = CollectionsForm.CollectionType.Dragons;
		this.InitControls();
		DragonsManager.Instance.OnDragonsData += new Action<Dictionary<int, Dragon.DragonData>, Dragon.DragonData>(this.OnDragonsData);
		DragonsManager.Instance.OnEvilDragonsData += new Action<List<Dragon.EvilDragonInfo>>(this.OnEvilDragonsData);
	}

	public override void Show()
	{
		base.Show();
		// currentCollection is set before the toggles. Changing dragonsToggle.isOn fires its
		// listener, which then finds the tab already selected, so ToggleScreen returns without
		// animating.
		this.currentCollection = CollectionsForm.CollectionType.Dragons;
		this.dragonsToggle.isOn = true;
		this.enemiesToggle.isOn = false;
		this.ShowCurrentTab();
		// The counts shown now become the baseline, so later fills report only dragons gained
		// after this visit. Zeroing the new counts clears the badge.
		PlayerPrefs.SetInt("MyDragonsInCollection", this.myDragonsCount);
		PlayerPrefs.SetInt("EnemyDragonsInCollection", this.enemyDragonsCount);
		this.newEnemyDragons = 0;
		this.myNewDragons = 0;
		this.SetNewsNotification();
		// Runs after the default tab is set, so a pending GoodDragonFight request can still switch
		// to the enemies tab.
		this.UpdateMainEnemyInfoState();
	}

	public override void Dispose()
	{
		// Removing with a fresh delegate works because delegates compare equal by target and
		// method.
		DragonsManager.Instance.OnDragonsData -= new Action<Dictionary<int, Dragon.DragonData>, Dragon.DragonData>(this.OnDragonsData);
		DragonsManager.Instance.OnEvilDragonsData -= new Action<List<Dragon.EvilDragonInfo>>(this.OnEvilDragonsData);
		base.Dispose();
	}

	private void InitControls()
	{
		GameObject value = this.RootControl.Find("DragonsTab").gameObject;
		this.tabs.Add(CollectionsForm.CollectionType.Dragons, value);
		value = this.RootControl.Find("EnemiesTab").gameObject;
		this.tabs.Add(CollectionsForm.CollectionType.Enemies, value);
		this.myDragonsGrid = this.RootControl.Find("MyDragonsGrid").GetComponent<GridLayoutGroup>();
		this.enemyGrid = this.RootControl.Find("EnemiesGrid").GetComponent<GridLayoutGroup>();
		this.dragonsToggle = this.RootControl.Find("DragonsToggle").GetComponent<Toggle>();
		this.enemiesToggle = this.RootControl.Find("EnemiesToggle").GetComponent<Toggle>();
		// Only the dragons toggle has a listener. Its off state selects Enemies and its on state
		// selects Dragons.
		this.dragonsToggle.onValueChanged.AddListener(delegate(bool isOn)
		{
			this.ToggleScreen((!isOn) ? CollectionsForm.CollectionType.Enemies : CollectionsForm.CollectionType.Dragons);
			this.formManager.PlaySound("tap");
		});
		this.closeButton = this.RootControl.Find("CloseButton").GetComponent<Button>();
		this.leftEnemyButton = this.RootControl.Find("LeftArrow").GetComponent<Button>();
		this.rightEnemyButton = this.RootControl.Find("RightArrow").GetComponent<Button>();
		this.closeButton.onClick.AddListener(delegate
		{
			this.CloseButtonClick();
		});
		this.leftEnemyButton.onClick.AddListener(delegate
		{
			this.formManager.PlaySound("tap");
			this.EnemyListPage(true);
		});
		this.rightEnemyButton.onClick.AddListener(delegate
		{
			this.formManager.PlaySound("tap");
			this.EnemyListPage(false);
		});
		// Page 0 has no previous page, so the left arrow starts hidden. EnemyListPage shows it
		// once the page is above 0.
		this.leftEnemyButton.gameObject.SetActive(false);
		GuiControl guiControl = this.RootControl.Find("bannerImage");
		if (guiControl != null)
		{
			this.imageLoader = guiControl.GetComponent<UrlImageLoader>();
			this.imageLoader.OnLoadingComplete += new UrlImageLoader.CompleteCallback(this.OnImageLoadingComplete);
		}
		for (int i = 0; i < 10; i++)
		{
			CollectionDragonFrame collectionDragonFrame = new CollectionDragonFrame(this.formManager, this.localizationManager);
			collectionDragonFrame.SetItemFrame(this.myDragonsGrid.transform);
			this.myDragonsFrames.Add(collectionDragonFrame);
			CollectionDragonFrame enemyDragonFrame = new CollectionDragonFrame(this.formManager, this.localizationManager);
			enemyDragonFrame.SetItemFrame(this.enemyGrid.transform);
			this.enemyFrames.Add(enemyDragonFrame);
		}
	}

	/// <summary>
	/// On success the banner URL is set again, but only while the form is open and no sprite has
	/// arrived. On failure the banner image is hidden.
	/// </summary>
	private void OnImageLoadingComplete(bool success)
	{
		if (success)
		{
			if (this.IsOpen && this.imageLoader.Image.sprite == null)
			{
				this.SetBannerImage();
			}
		}
		else
		{
			this.imageLoader.Image.enabled = false;
		}
	}

	private void EnemyListPage(bool left)
	{
		// The step is clamped, so right on page 4 stays at 4 and left on page 0 stays at 0. Each
		// arrow is then hidden at its end.
		this.enemyPage = Mathf.Clamp(this.enemyPage + ((!left) ? 1 : -1), 0, TOTAL_ENEMY_PAGES - 1);
		this.FillEnemyGrid();
		this.rightEnemyButton.gameObject.SetActive(this.enemyPage < TOTAL_ENEMY_PAGES - 1);
		this.leftEnemyButton.gameObject.SetActive(this.enemyPage > 0);
	}

	private void CloseButtonClick()
	{
		this.formManager.PlaySound("tap");
		this.formManager.ShowSceneForms(this.Type);
	}

	/// <summary>
	/// Returns early for the tab already selected. The toggle listener and a direct call can both
	/// ask for the same tab.
	/// </summary>
	private void ToggleScreen(CollectionsForm.CollectionType newType)
	{
		if (this.currentCollection == newType)
		{
			return;
		}
		this.currentCollection = newType;
		if (this.formAnimator != null)
		{
			this.formAnimator.ResetTrigger("Show");
			this.formAnimator.ResetTrigger("Hide");
			// Show and Hide are reset so that only Collapse drives the animator. Input stays off
			// while UpdateTransition polls each frame.
			this.formAnimator.SetTrigger("Collapse");
			this.IsAnimationTriggered = true;
			FormManager.GetEventSystem().enabled = false;
			this.RootGuiControl.OnUpdate += new EventHandler(this.UpdateTransition);
		}
	}

	private void UpdateTransition(object sender, EventArgs e)
	{
		// Waits until IsAnimationTriggered is false and the current state on layer 0 has a
		// normalizedTime of at least 1, meaning it has played through once.
		if (!this.IsAnimationTriggered && this.formAnimator != null && this.formAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
		{
			// Unsubscribing first makes the switch run only once. Re-enabling the event system
			// here restores the input that ToggleScreen turned off.
			this.RootGuiControl.OnUpdate -= new EventHandler(this.UpdateTransition);
			this.ShowCurrentTab();
			FormManager.GetEventSystem().enabled = true;
		}
	}

	private void ShowCurrentTab()
	{
		// Afterwards exactly one tab is active, and the banner is switched to match it.
		this.tabs[CollectionsForm.CollectionType.Dragons].SetActive(this.currentCollection == CollectionsForm.CollectionType.Dragons);
		this.tabs[CollectionsForm.CollectionType.Enemies].SetActive(this.currentCollection == CollectionsForm.CollectionType.Enemies);
		this.SetBannerImage();
	}

	private void SetBannerImage()
	{
		if (this.imageLoader != null)
		{
			string key = (this.currentCollection != CollectionsForm.CollectionType.Dragons) ? "collection_enemy" : "collection_dragon";
			this.imageLoader.Url = this.formManager.GetBannerImagePath(key);
		}
	}

	private void FillMyDragonsGrid(Dictionary<int, Dragon.DragonData> dragons)
	{
		this.myDragonsCount = 0;
		// Walks Dragon.Element in declaration order, one frame per element, and stops at
		// MY_DRAGONS_COUNT.
		Array values = Enum.GetValues(typeof(Dragon.Element));
		int frameIndex = 0;
		foreach (object obj in values)
		{
			Dragon.Element element = (Dragon.Element)obj;
			if (frameIndex == MY_DRAGONS_COUNT)
			{
				break;
			}
			CollectionDragonFrame collectionDragonFrame;
			if (this.myDragonsFrames.Count == frameIndex)
			{
				collectionDragonFrame = new CollectionDragonFrame(this.formManager, this.localizationManager);
				collectionDragonFrame.SetItemFrame(this.myDragonsGrid.transform);
				this.myDragonsFrames.Add(collectionDragonFrame);
			}
			else
			{
				collectionDragonFrame = this.myDragonsFrames[frameIndex];
			}
			// Every frame gets its element. Visible marks whether that element's dragon is
			// collected, and only visible frames are counted.
			collectionDragonFrame.SetData(element, 5, true, false);
			bool visible = this.DragonInCollection(dragons, element);
			collectionDragonFrame.Visible = visible;
			collectionDragonFrame.Enable();
			if (visible)
			{
				this.myDragonsCount++;
			}
			frameIndex++;
		}
		// New dragons are the count minus the stored baseline; for example, 5 now and 3 stored
		// gives 2. With no stored key, nothing is reported as new.
		if (PlayerPrefs.HasKey("MyDragonsInCollection"))
		{
			this.myNewDragons = this.myDragonsCount - PlayerPrefs.GetInt("MyDragonsInCollection", 0);
		}
		else
		{
			this.myNewDragons = 0;
		}
		this.SetNewsNotification();
	}

	private void SetNewsNotification()
	{
		this.formManager.SetNotification(SettingsMenuEnum.Collections, this.myNewDragons + this.newEnemyDragons);
	}

	private bool DragonInCollection(Dictionary<int, Dragon.DragonData> dragons, Dragon.Element element)
	{
		Dragon.DragonData dragonData;
		// The dragons argument only has to be non-null. The lookup uses
		// DragonsManager.DragonsDictionary, keyed by the element's integer value, and a dragon
		// counts only at Level exactly 10.
		return dragons != null && DragonsManager.Instance.DragonsDictionary.TryGetValue((int)element, out dragonData) && dragonData.Level == 10;
	}

	private void FillEnemyGrid()
	{
		List<Dragon.EvilDragonInfo> evilDragonsList = DragonsManager.Instance.EvilDragonsList;
		this.enemyDragonsCount = 0;
		int entryIndex = 0;
		int filledCount = 0;
		// entryIndex counts every list entry and filledCount counts the frames filled; entries whose
		// entryIndex / DRAGONS_IN_PAGE equals the page fill frames, so page 2 shows entries 20 to 29.
		for (int i = 0; i < evilDragonsList.Count; i++)
		{
			// Active entries are counted across the whole list, not just the page shown, so the
			// new-enemy count does not depend on paging.
			if (evilDragonsList[i].Active)
			{
				this.enemyDragonsCount++;
			}
			if (entryIndex / DRAGONS_IN_PAGE != this.enemyPage)
			{
				entryIndex++;
			}
			else
			{
				if (this.enemyFrames.Count == filledCount)
				{
					this.enemyFrames.Add(new CollectionDragonFrame(this.formManager, this.localizationManager));
					this.enemyFrames[filledCount].SetItemFrame(this.enemyGrid.transform);
				}
				Dragon.EvilDragonInfo evilDragonInfo = evilDragonsList[i];
				this.enemyFrames[filledCount].SetData(evilDragonInfo.Element, evilDragonInfo.View, evilDragonInfo.Active, true);
				this.enemyFrames[filledCount].Enable();
				entryIndex++;
				filledCount++;
			}
		}
		// Frames past the last filled one are disabled. For example, 25 entries on page 2 fill
		// frames 0 to 4 and disable frames 5 to 9.
		for (int j = filledCount; j < this.enemyFrames.Count; j++)
		{
			this.enemyFrames[j].Disable();
		}
		// Uses the same baseline rule as the own dragons: the active count minus the count saved
		// at the last Show, or 0 when nothing was saved.
		if (PlayerPrefs.HasKey("EnemyDragonsInCollection"))
		{
			this.newEnemyDragons = this.enemyDragonsCount - PlayerPrefs.GetInt("EnemyDragonsInCollection", 0);
		}
		else
		{
			this.newEnemyDragons = 0;
		}
		this.SetNewsNotification();
	}

	private void OnDragonsData(Dictionary<int, Dragon.DragonData> dragons, Dragon.DragonData data)
	{
		this.FillMyDragonsGrid(dragons);
	}

	private void OnEvilDragonsData(List<Dragon.EvilDragonInfo> data)
	{
		// The list argument is not used; FillEnemyGrid reads DragonsManager.EvilDragonsList
		// directly.
		this.FillEnemyGrid();
	}

	/// <summary>
	/// Only stores the state; it takes effect in UpdateMainEnemyInfoState during the next Show.
	/// </summary>
	public void SetMainEnemyInfoState(MainEnemyInfoState mainEnemyState)
	{
		this.mainEnemyInfoState = mainEnemyState;
	}

	private void UpdateMainEnemyInfoState()
	{
		if (this.mainEnemyInfoState != MainEnemyInfoState.None)
		{
			// Only GoodDragonFight changes the tab, and any other non-None state is simply
			// cleared. Turning dragonsToggle off fires its listener, which already switches to
			// Enemies, so the direct ToggleScreen call returns early.
			if (this.mainEnemyInfoState == MainEnemyInfoState.GoodDragonFight)
			{
				this.dragonsToggle.isOn = false;
				this.enemiesToggle.isOn = true;
				this.ToggleScreen(CollectionsForm.CollectionType.Enemies);
			}
			this.mainEnemyInfoState = MainEnemyInfoState.None;
		}
	}

	public override bool OnExitButton()
	{
		bool result = false;
		// While an animation runs, the exit button is not handled and false is returned. Otherwise
		// it closes the form the same way the close button does.
		if (!this.IsInAnimation)
		{
			this.CloseButtonClick();
			result = true;
		}
		return result;
	}

	public enum CollectionType
	{
		Dragons,
		Enemies
	}
}
