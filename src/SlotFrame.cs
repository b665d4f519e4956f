/*
 * Shows the five purchasable levels of one island building as a row of child SlotItemFrame
 * controls. InitFormControls caches one icon per building type and creates the five child frames
 * under ItemsGrid. SetData then shows only the icon for the current type and computes one shared
 * scale from the top-level sprite. It fills each child with its level and price and collects
 * whether any level can be bought. A click on any child is raised again as OnItemSlotFrameClick,
 * carrying this frame's building type.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;


internal class SlotFrame : GuiFrame
{
	/// <summary>
	/// The number of child frames, and also the level passed when fetching the largest building
	/// sprite used for scaling.
	/// </summary>
	private const int BUILDINGS_COUNT = 5;
	private const int MAX_BUILDING_HEIGHT = 190;
	private const int MAX_BUILDING_WIDTH = 190;

	private GuiControl ItemsGrid;
	private BuildingData data;
	private ILogger logger;
	private SlotItemFrame[] frames = new SlotItemFrame[BUILDINGS_COUNT];
	private Dictionary<BuildingType, Image> IconImages = new Dictionary<BuildingType, Image>();
	private IslandBuildingManager islandBuildingManager;
	private BuildingType buildingType = BuildingType.None;

	private int currentIslandId = -1;

	public SlotFrame(FormManager formManager, LocalizationManager localizationManager, IslandBuildingManager islandBuildingManager, ILogger logger)
		: base(formManager, localizationManager)
	{
		this.islandBuildingManager = islandBuildingManager;
		this.logger = logger;
	}

	public event OnSlotItemFrameClickHandler OnItemSlotFrameClick;
	public delegate void OnSlotItemFrameClickHandler(BuildingType type);

	public bool IsBuyingAvailable { get; private set; }

	public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
	public override string PrefabName { get { return "SlotFrame"; } }

	protected override void InitFormControls()
	{
		var image = RootControl.Find("Icon_kingdom");
		if (image != null)
		{
			IconImages[BuildingType.Kingdom] = image.GetComponent<Image>();
		}

		image = RootControl.Find("Icon_bank");
		if (image != null)
		{
			IconImages[BuildingType.Bank] = image.GetComponent<Image>();
		}
		image = RootControl.Find("Icon_gun");
		if (image != null)
		{
			IconImages[BuildingType.Gun] = image.GetComponent<Image>();
		}
		image = RootControl.Find("Icon_spin");
		if (image != null)
		{
			IconImages[BuildingType.Spin] = image.GetComponent<Image>();
		}
		image = RootControl.Find("Icon_zappelin");
		if (image != null)
		{
			IconImages[BuildingType.Zappelin] = image.GetComponent<Image>();
		}

		ItemsGrid = RootControl.Find("ItemsGrid");

		// Only empty slots get a new frame, so running this setup a second time does not add
		// duplicate frames or duplicate click handlers.
		for (int i = 0; i < BUILDINGS_COUNT; i++)
		{
			if (frames[i] == null)
			{
				var frame = new SlotItemFrame(formManager, islandBuildingManager, logger);
				frame.SetItemFrame(ItemsGrid.Transform);
				frames[i] = frame;
				frames[i].OnSlotItemFrameClick += OnSlotItemClick;
			}
		}
	}

	public void SetData(int currentIslandId, BuildingData data)
	{
		this.currentIslandId = currentIslandId;
		this.data = data;
		IsBuyingAvailable = false;

		foreach(var type in IconImages.Keys)
		{
			IconImages[type].enabled = (type == data.type);
		}
		// The top-level sprite is shrunk to fit a 190×190 box, and that one factor is passed to
		// every level. For example, a 380×190 sprite gives hScale 1 and wScale 0.5, so the scale
		// is 0.5. Sprites within the box keep a scale of 1.
		float scale = 1f;
		Sprite sprite = formManager.GetIslandBuildingSprite(currentIslandId, data.type, BUILDINGS_COUNT);
		if (sprite != null)
		{
			var hScale = 1f;
			var wScale = 1f;
			if (sprite.rect.height > MAX_BUILDING_HEIGHT)
				hScale = MAX_BUILDING_HEIGHT / sprite.rect.height;
			if (sprite.rect.width > MAX_BUILDING_WIDTH)
				wScale = MAX_BUILDING_WIDTH / sprite.rect.width;
			scale = Math.Min(hScale, wScale);
		}
		for(int i = 0; i < frames.Length; i++)
		{
			// Frame i shows level i + 1 at prices[i]. A non-null prices array therefore needs at
			// least five entries, and a null one makes every price 0.
			var price = data.prices != null ? data.prices[i] : 0;
			frames[i].SetData(currentIslandId, (int)data.type, data.level, i + 1, price, data.broken, data.repairCoef, scale);
			// OR-accumulated, so the frame reports true when at least one level is buyable.
			IsBuyingAvailable = frames[i].IsBuyingAvailable || IsBuyingAvailable;
			buildingType = data.type;
			frames[i].Enable();
		}
	}

	public void ResetData(int currentIslandId, BuildingData data)
	{
		for (int i = 0; i < frames.Length; i++)
		{
			frames[i].ResetData();
		}
	}

	/// <summary>
	/// The sender from the child is ignored. Listeners receive the building type from the last
	/// SetData call.
	/// </summary>
	private void OnSlotItemClick(object sender, EventArgs e)
	{
		if (OnItemSlotFrameClick != null)
		{
			OnItemSlotFrameClick(buildingType);
		}
	}
}
