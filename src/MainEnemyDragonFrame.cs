/*
 * Drives a lobby popup about the main enemy dragon, filled from messageBox.args: [0] is a banner
 * key, [1] the button text key, [2] the info text key and [3] a MainEnemyInfoState. Enable sets
 * the texts and starts the banner download with a spinning indicator, and BigImageLoaded swaps the
 * indicator for the button and text once the loader reports back. The button pulses in a loop that
 * restarts itself from OnScaleFinish. Clicking closes the box, may move the player to the
 * collections form, and records in PlayerPrefs which tip was seen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Selects the PlayerPrefs flag that UpdateMainEnemyInfoState writes; None writes no flag.
/// </summary>
enum MainEnemyInfoState{None, EnemyDestroyBuilding, GoodDragonFight, GoodDragonWin}

class MainEnemyDragonFrame : GuiFrame
{
	private UrlImageLoader imageLoader;
	private Image bigImage;
    private Image dragonLoadingImage;
	private MoveControlEffect loadingEffect;
	private ScaleControlEffect scaleEffect;
	private Button collectionsButton;
	private string bigImageURL;
    private int timer;
	private TextMeshProUGUI buttonText;
	private TextMeshProUGUI infoText;
	MessageBox messageBox;
    private IPathBuilder pathBuilder;
    /// <summary>
    /// Holds the state read from args[3] between OnCollectionsClick and UpdateMainEnemyInfoState,
    /// which resets it to None afterwards.
    /// </summary>
    MainEnemyInfoState mainEnemyInfoState = MainEnemyInfoState.None;

	public MainEnemyDragonFrame(FormManager formManager, LocalizationManager localizationManager, IPathBuilder pathBuilder, MessageBox messageBox) : base(formManager, localizationManager) {
		this.messageBox = messageBox;

        this.pathBuilder = pathBuilder;
    }

    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }

    public override string PrefabName { get { return "MainEnemyDragonFrame"; } }

    protected override void InitFormControls() {
        GuiControl bigImageControl = RootControl.Find("bigImage");

        if (bigImageControl == null) {
            return;
        }
			
        imageLoader = bigImageControl.GetComponent<UrlImageLoader>();
        bigImage = bigImageControl.GetComponent<Image>();

        // Paired with the unsubscribe in Dispose so the loader does not call back into a disposed
        // frame.
        imageLoader.OnLoadingComplete += BigImageLoaded;

		loadingEffect = RootControl.Find("LoadingIndicator").GetComponent<MoveControlEffect>();
		collectionsButton = RootControl.Find("btnCollections").GetComponent<Button>();
		buttonText = RootControl.Find("buttonText").GetComponent<TextMeshProUGUI>();
		scaleEffect = collectionsButton.gameObject.GetComponent<ScaleControlEffect>();
		// Subscribing and then calling the handler once starts the loop: each finished sequence
		// starts the next, so the button keeps pulsing. The handler ignores its arguments, so null
		// is passed.
		scaleEffect.OnScaleFinish += OnScaleFinish; 
		OnScaleFinish(null, null);

        collectionsButton.onClick.AddListener( OnCollectionsClick );
        // Kept hidden until the banner finishes loading.
        collectionsButton.gameObject.SetActive(false);

        GuiControl dragonImage = RootControl.Find("dragonImage");
        if(dragonImage != null)
        {
            dragonLoadingImage = dragonImage.GetComponent<Image>();
        }
        GuiControl infoTextControl = RootControl.Find("infoText");
        if(infoTextControl != null)
        {
            infoText = infoTextControl.GetComponent<TextMeshProUGUI>();
        }
	}

	private void OnScaleFinish (object sender, System.EventArgs e) {
		// Five scale targets: normal size, then two pulses to 110% in x and y only, with z left at
		// 1.
		List<Vector3> scaleValues = new List<Vector3>{Vector3.one, new Vector3(1.1f, 1.1f, 1.0f), Vector3.one, new Vector3(1.1f, 1.1f, 1.0f), Vector3.one};
		// One 2.0 s entry and four 0.15 s entries, 2.6 s per cycle, so each cycle is mostly a
		// pause followed by two quick pulses.
		List<float> timeValues = new List<float>{2.0f, 0.15f, 0.15f, 0.15f, 0.15f};

		scaleEffect.Scale(scaleValues, timeValues);
	}

    public override void HideReady() {
		// When both flags are set, the LikeApp message box is queued in the base class's
		// nextMessageBox to follow this one.
		if(formManager.ShowLikeAppOnRoulette && formManager.MainEnemyDragonMBInited)
		{
			nextMessageBox = MessageBoxType.LikeApp;
		}
        base.HideReady();
    }

    public void OnCollectionsClick() {
        formManager.PlaySound("tap");
        formManager.HideMessageBox();
        // args[3] must hold a boxed MainEnemyInfoState or its underlying int, or the cast throws.
        mainEnemyInfoState = (MainEnemyInfoState)messageBox.args[3];
        // Only None and GoodDragonFight lead to the collections form; the other two states just
        // close the box.
        if(mainEnemyInfoState == MainEnemyInfoState.None || mainEnemyInfoState == MainEnemyInfoState.GoodDragonFight)
        {
            formManager.HideSceneForms(FormType.CollectionsForm);
        }

        // Clears the flag that HideReady checks before queueing the LikeApp box.
        formManager.MainEnemyDragonMBInited = false;
        UpdateMainEnemyInfoState();
    }

    private void BigImageLoaded(bool success) {
        // The success flag is ignored, so the indicator is hidden and the button and text are
        // shown even after a failed load.
        loadingEffect.gameObject.SetActive(false);
        if (dragonLoadingImage != null) dragonLoadingImage.gameObject.SetActive(false);

        collectionsButton.gameObject.SetActive(true);
        infoText.gameObject.SetActive(true);
	}

    /// <summary>
    /// Maps the current state to a PlayerPrefs key set to 1, saves, then resets to None. A second
    /// call without a new state saves without writing a flag.
    /// </summary>
    public void UpdateMainEnemyInfoState()
    {
        switch(mainEnemyInfoState)
        {
            case MainEnemyInfoState.EnemyDestroyBuilding: PlayerPrefs.SetInt("SuperGoodDragonInfo1", 1); break;
            case MainEnemyInfoState.GoodDragonFight: PlayerPrefs.SetInt("SuperGoodDragonInfo2", 1); break;
            case MainEnemyInfoState.GoodDragonWin: PlayerPrefs.SetInt("SuperGoodDragonInfo3", 1); break;
        }

        PlayerPrefs.Save();
        mainEnemyInfoState = MainEnemyInfoState.None;
    }

    public override void Enable() {
        base.Enable();
        // Banner and texts are refilled while a load is running, no sprite exists yet or the
        // popup is opened for another tip. Later openings for the same tip keep the banner.
        if (imageLoader.InProgress || bigImage.sprite == null || infoText.text != localizationManager.Translate(messageBox.args[2].ToString())) {

			// An empty path leaves the loader's Url unchanged, so no new download starts.
			bigImageURL = formManager.GetBannerImagePath(messageBox.args[0].ToString());
			buttonText.text = localizationManager.Translate(messageBox.args[1].ToString());
			infoText.text = localizationManager.Translate(messageBox.args[2].ToString());
            // The info text stays hidden until BigImageLoaded shows it together with the button.
            infoText.gameObject.SetActive(false);

            loadingEffect.gameObject.SetActive(true);
			loadingEffect.Rotate(-240);
            
            if (!String.IsNullOrEmpty(bigImageURL)) imageLoader.Url = bigImageURL;
        }
    }

    public override void Dispose() {
        // Removes the handler added in InitFormControls before the base class disposes the form.
        imageLoader.OnLoadingComplete -= BigImageLoaded;
        base.Dispose();
    }

}
