/*
 * Runs the lobby screen that shows a player's dragons in ten slots around a central slot, and
 * handles opening eggs, feeding a duplicate dragon to its existing one, and viewing a dragon's
 * abilities. DragonsManager events and the form lifecycle both end by assigning the Data property,
 * whose setter rebuilds every slot frame from the current FormState. Animations hand control from
 * one step to the next through MoveEffect and ScaleEffect finish events, coroutines started on
 * RootControl, and the per-frame OnUpdate handler that drives the eating sequence through
 * DragonEatState. The shared flags isInAnimation and isNewDragon, together with the chosen state,
 * decide which clicks are accepted and which buttons are shown. Slot indexes double as dragon
 * element values, so slot N always holds the dragon whose Element casts to N.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using Analytics = MonoSingleton<AnalyticsManager>;
using TMPro;

/// <summary>
/// Dragons form
/// </summary>
internal class DragonsFrame : GuiFrame
{
    /// <summary>
    /// All three values are in seconds: how long the eat step lasts, how long a move between a slot
    /// and the centre takes, and how long to wait before moving toward the centre and again before
    /// returning.
    /// </summary>
    private const float EAT_ANIMATION_TIME = 1f;
    private const float MOVE_ANIMATION_TIME = 0.5f;
    private const float WAIT_START_EAT = 1f;

    /// <summary>
    /// Effect spawned by CreateEggEffect; OnHideStart stops it if the form closes during the egg
    /// animation.
    /// </summary>
    private EggFxBehaviour eggOpenFx;
    private FxBehaviour eatCloudFxBehaviour;
    private FxBehaviour shineFxBehaviour;

    /// <summary>
    /// The ten slot frames, indexed by slot position. The same list shows dragons in the normal
    /// view and ability slots in the Abilities view.
    /// </summary>
    private List<DragonItemFrame> dragonFramesList;

    /// <summary>
    /// Frame for the dragon or egg in the central slot. It is disabled while a fly copy moves to or
    /// from the centre.
    /// </summary>
    private DragonItemCentralFrame dragonCentralFrame;
    private GuiControl centralDragonRoot;

    #region dragon info
    private GuiControl flyDragonHolder;
    
    private GuiControl NewEggRoot;

    private Button buyEggButton;
    private Button openAllEggsButton;

    private TextMeshProUGUI NameText;
    private TextMeshProUGUI AbilityTitle;
    private TextMeshProUGUI AbilityDescription;
    private TextMeshProUGUI AbilityTotalValue;
    private TextMeshProUGUI EggCounter;

    private GuiControl DragonInfoText;
    private TextMeshProUGUI LevelText;
    private TextMeshProUGUI LevelInfoText;
    private TextMeshProUGUI ElementInfoText;
    private TextMeshProUGUI AttackInfoText;
    private TextMeshProUGUI DefenceInfoText;

    private Image ElementImage;
    private Image EggImage;

    #endregion

    /// <summary>
    /// A spare frame animated between a slot and the centre. The real frames at either end are
    /// disabled while it moves, and it is disabled again when the move ends.
    /// </summary>
    private DragonItemFrame flyDragonFrame;
    /// <summary>
    /// The slot frame of the dragon that is eating the new egg. It is kept so the nest return can
    /// re-enable it and play its upgrade animation.
    /// </summary>
    private DragonItemFrame currentDragonFrame;

    /// <summary>
    /// Scale effect on the egg root. It runs the pop-in, the repeated breathing, and the shrink
    /// when one egg or all eggs are opened.
    /// </summary>
    private ScaleControlEffect eggScaleEffect;
    private ScaleControlEffect buyButtonScaleEffect;

    /// <summary>
    /// Three 0.5 s steps that go with dragonEatScaleList. The fly frame scales 1 → 1.2 → 1 over 1.5
    /// s during each eating move.
    /// </summary>
    private readonly List<float> dragonEatTimeList = new List<float>
    {
        0.5f, 0.5f, 0.5f
    };
    private readonly List<Vector3> dragonEatScaleList = new List<Vector3>
    {
        Vector3.one,
        new Vector3(1.2f, 1.2f, 1f),
        Vector3.one
    };
    /// <summary>
    /// Local positions of the ten slots arranged in a ring around the centre. The index is the slot
    /// position, and also the element value of the dragon kept there.
    /// </summary>
    private readonly List<Vector2> framePositions = new List<Vector2>(10)
    {
        new Vector2(-3f, 491f),
        new Vector2(281f, 382f),
        new Vector2(392f, 105f),
        new Vector2(392f, -180f),
        new Vector2(281f, -456f),
        new Vector2(-3f, -567f),
        new Vector2(-287f, -456f),
        new Vector2(-401f, -179f),
        new Vector2(-401f, 105f),
        new Vector2(-286f, 383f)
    };
    /// <summary>
    /// Screen position the fly frame leaves from. The nest-return move flies back to it.
    /// </summary>
    private Vector3 startPos = Vector3.zero;
    private Color defaultButtonColor = Color.blue;
    private MessageBox messageBox;

    private string eatText;
    private string cancelText;
    private string abilitiesText;
    private string notEnoughLevel;

    /// <summary>
    /// Set when a feeding sequence is queued. OnUpdate starts the move to the centre only once this
    /// is true, and clears it as the move begins.
    /// </summary>
    private bool isDragonToEat;
    /// <summary>
    /// Click gate for the whole form. Item clicks, egg clicks and ability clicks are ignored while
    /// it is true.
    /// </summary>
    private bool isInAnimation;
    /// <summary>
    /// True once FillNewDragonFrame found a free slot for the hatched dragon.
    /// OnEggAnimationFinished keeps isInAnimation set until the dragon has been placed.
    /// </summary>
    private bool isNewDragon;
    /// <summary>
    /// Set in OnHideStart so that an eating sequence started during closing doesn't trigger its
    /// tutorial step.
    /// </summary>
    private bool isClosing;
    /// <summary>
    /// True when the form opened with an egg already waiting. It holds back the buy button and
    /// keeps the click gate closed until the hatch or feed has finished.
    /// </summary>
    private bool didWinNewEgg;

    /// <summary>
    /// Time.time after which OnUpdate moves on to the next eating step; -1 means no wait is set.
    /// </summary>
    private float waitTime = -1f;
    /// <summary>
    /// Slot chosen for the hatched dragon; -1 until the player taps its plus slot.
    /// </summary>
    private int newDragonPosition = -1;
    /// <summary>
    /// Element of the dragon whose Abilities view should be restored on the next Enable; -1 means
    /// none. It is set before leaving for the abilities message box.
    /// </summary>
    private int savedDragon = -1;
    private bool isOpenAllEggs;

    private AppConfig config;
    private FxManager fxManager;
    private IPathBuilder pathBuilder;

    #region fake percentage
    /// <summary>
    /// Ten texts written into the percent_0…percent_9 labels when the player holds no bonus eggs.
    /// Entry i goes to label i.
    /// </summary>
    private readonly string[] FAKE_PERCENTS = new string[10]
    {
        "15%", "14%", "13%", "12%", "11%", "10%", "9%", "7%", "5%", "4%"
    };
    private TextMeshProUGUI[] fakePercents = new TextMeshProUGUI[10];
    private GuiControl FakePercentage;
    #endregion

    public DragonsFrame(FormManager formManager, LocalizationManager localizationManager, AppConfig config, FxManager fxManager, MessageBox messageBox, IPathBuilder pathBuilder)
        : base(formManager, localizationManager)
    {
        this.config = config;
        this.fxManager = fxManager;
        this.messageBox = messageBox;
        this.pathBuilder = pathBuilder;
    }

    /// <summary>
    /// Banner loader; it may be absent if the prefab has no bannerImage object, but Enable uses it
    /// without a check.
    /// </summary>
    private UrlImageLoader imageLoader;
    /// <summary>
    /// Set when leaving through an empty ability slot. OnHideStart then records Default as the
    /// previous state, so HideReady does not reopen the Dragons message box.
    /// </summary>
    private bool ignoreAbilitiesBackButton;

    /// <summary>
    /// Looks up controls by name in the prefab, builds the ten slot frames at framePositions and
    /// the central and fly frames, then subscribes to manager events, the per-frame update and the
    /// alleggsinfo transport callback. Order matters: NewEggRoot and eggScaleEffect must exist
    /// before the state setter runs, because setting Default calls ShowOwnedEggs.
    /// </summary>
    protected override void InitFormControls()
    {
        centralDragonRoot = RootControl.Find("SelectedDragonRoot");
        dragonCentralFrame = new DragonItemCentralFrame(formManager, localizationManager);
        dragonCentralFrame.SetItemFrame(centralDragonRoot.transform);
        dragonCentralFrame.Enable();
        dragonCentralFrame.OnItemClick += OnCentralItemClick;

        var slider = RootControl.Find("Radius");
        float sliderStartY = slider.transform.localPosition.y;

        //--Abilities
        {
            var element = RootControl.Find("AbilityTitle");
            AbilityTitle = element.GetComponent<TextMeshProUGUI>();
            element = RootControl.Find("AbilityDescription");
            AbilityDescription = element.GetComponent<TextMeshProUGUI>();
            element = RootControl.Find("AbilityTotalValue");
            AbilityTotalValue = element.GetComponent<TextMeshProUGUI>();
        }
       
        // new dragon konopka
        {
            // The buy button is optional in the prefab; when present it starts hidden and is shown
            // later with a scale animation by BuyEggButtonShowAnimation.
            var element = RootControl.Find("BuyDragonButton");

            if (element != null)
            {
                buyEggButton = element.GetComponent<Button>();
                buyEggButton.onClick.AddListener(BuyEggButtonClick);
                buyEggButton.gameObject.SetActive(false);

                buyButtonScaleEffect = element.GetComponent<ScaleControlEffect>();
            }

            // Unlike the buy button, NewEggsRoot and its EggCounter and egg children are required;
            // a missing one throws here.
            NewEggRoot = RootControl.Find("NewEggsRoot");

            element = NewEggRoot.Find("EggCounter");
            EggCounter = element.GetComponent<TextMeshProUGUI>();

            element = NewEggRoot.Find("egg");
            var button = element.gameObject.GetComponent<Button>();
            button.onClick.AddListener(OnNewEggClick);
            EggImage = element.gameObject.GetComponent<Image>();

            GuiControl buttonAll = RootControl.Find("openAllEggsButton");
            if (buttonAll != null)
            {
                openAllEggsButton = buttonAll.GetComponent<Button>();
                openAllEggsButton.onClick.AddListener(OnOpenAllEggsClick);
            }

            GuiControl bannerImageControl = RootControl.Find("bannerImage");
            if (bannerImageControl != null)
            {
                imageLoader = bannerImageControl.GetComponent<UrlImageLoader>();
                imageLoader.OnLoadingComplete += OnImageLoadingComplete;
            }
        }
        // rest
        {
            // Each of the ten slots gets a new GameObject under the central slot's parent, placed
            // at framePositions[i] with unit scale, and its own frame whose clicks go to
            // OnItemClick.
            dragonFramesList = new List<DragonItemFrame>();
            DragonItemFrame frame;

            var parent = centralDragonRoot.transform.parent;
            for (int i = 0; i < 10; i++)
            {
                var frameObj = new GameObject("RootForDragon" + i);
                frameObj.transform.parent = parent;
                frameObj.transform.localScale = Vector3.one;
                frameObj.transform.localPosition = framePositions[i];

                frame = new DragonItemCentralFrame(formManager, localizationManager);
                frame.SetItemFrame(frameObj.transform);
                frame.Enable();
                frame.OnItemClick += OnItemClick;

                dragonFramesList.Add(frame);
            }

            // Translated strings are read once here; notEnoughLevel is later used as a format
            // string with the unlock level as argument {0}.
            eatText = localizationManager.Translate("eat");
            cancelText = localizationManager.Translate("cancel");
            abilitiesText = localizationManager.Translate("abilities");
            notEnoughLevel = localizationManager.Translate("not_enough_level_for_ability");

            // Each detail text is optional; SetDragonInfo skips any label that was not found, and
            // the whole block starts hidden.
            DragonInfoText = RootControl.Find("DragonInfoText");
            if (DragonInfoText != null)
            {
                GuiControl textElement = DragonInfoText.Find("LevelText");
                if (textElement != null)
                {
                    LevelText = textElement.GetComponent<TextMeshProUGUI>();
                }

                textElement = DragonInfoText.Find("LevelInfoText");
                if (textElement)
                {
                    LevelInfoText = textElement.GetComponent<TextMeshProUGUI>();
                }

                textElement = DragonInfoText.Find("ElementInfoText");
                if (textElement)
                {
                    ElementInfoText = textElement.GetComponent<TextMeshProUGUI>();
                }

                textElement = DragonInfoText.Find("AttackInfoText");
                if (textElement)
                {
                    AttackInfoText = textElement.GetComponent<TextMeshProUGUI>();
                }

                textElement = DragonInfoText.Find("DefenceInfoText");
                if (textElement)
                {
                    DefenceInfoText = textElement.GetComponent<TextMeshProUGUI>();
                }

                GuiControl imageElement = RootControl.Find("ElementImage");
                if (imageElement != null)
                {
                    ElementImage = imageElement.GetComponent<Image>();
                }

                DragonInfoText.gameObject.SetActive(false);
            }
        }
        // Labels are looked up as percent_0 to percent_9; a missing label leaves its entry null,
        // and SetFakePercentVisible skips null entries.
        FakePercentage = RootControl.Find("FakePercentage");
        for (int i = 0; i < 10; ++i)
        {
            fakePercents[i] =  FakePercentage.FindComponent<TextMeshProUGUI>("percent_" + i);
        }

        // setters
        AbilityTitle.gameObject.SetActive(false);
        AbilityDescription.gameObject.SetActive(false);
        AbilityTotalValue.gameObject.SetActive(false);

        // The breathing and open animations all run through this component on the egg root, which
        // starts hidden until ShowOwnedEggs decides eggs exist.
        eggScaleEffect = NewEggRoot.gameObject.GetComponent<ScaleControlEffect>();
        NewEggRoot.gameObject.SetActive(false);

        // subscribe to events //
        Subscribe();

        // set all views and etc //
        CurrentFormState = currentFormState;

        // flying dragon
        flyDragonHolder = RootControl.Find("FlyDragonHolder");

        // Enable then Disable sets the fly frame up and leaves it hidden until an animation places
        // it.
        flyDragonFrame = new DragonItemCentralFrame(formManager, localizationManager);
        flyDragonFrame.SetItemFrame(flyDragonHolder.transform);
        flyDragonFrame.Enable();
        flyDragonFrame.Disable();

        // The handler does nothing while dragonEatState is None, so it can stay subscribed outside
        // feeding sequences.
        RootGuiControl.OnUpdate += OnUpdate;

        // The server reply to the alleggsinfo command sent by OnOpenAllEggsClick arrives in
        // OnAllEggsInfo.
        ClientTransportManager.Instance.Transport.AddCallback("alleggsinfo", OnAllEggsInfo);
    }

    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }

    public override string PrefabName
    {
        get
        {
            return "DragonsFrame";
        }
    }

    /// <summary>
    /// Drives the timed part of feeding. In MoveToEat, once waitTime has passed, it starts the
    /// flight to the centre. In Eat, once the second wait has passed, it switches to MoveToNest and
    /// sends the dragon back. The move-finish handlers set the other states.
    /// </summary>
    private void OnUpdate(object sender, EventArgs e)
    {
        switch (dragonEatState)
        {
            case DragonEatState.MoveToEat:
            {
                if (Time.time > waitTime)
                {
                    if (isDragonToEat)
                    {
                        MoveDragonEatAnother();
                        // Resetting to -1 keeps a stale deadline from applying to a later step;
                        // DragonMoveFinish sets a fresh one.
                        waitTime = -1f;
                    }
                }
                break;
            }
            case DragonEatState.Eat:
            {
                if (Time.time > waitTime)
                {
                    dragonEatState = DragonEatState.MoveToNest;
                    MoveDragonToNest();
                }
                break;
            }
        }
    }

    #region Form states

    /// <summary>
    /// Default is the ring of dragons, NewDragon places or feeds a hatched egg, and Abilities shows
    /// the central dragon's ability slots in the ring. EatMode and Selection change only how slots
    /// are built and never run extra code.
    /// </summary>
    private enum FormState
    {
        Default,
        EatMode,
        Selection,
        NewDragon,
        Abilities
    }
    private DragonEatState dragonEatState = DragonEatState.None;
    private enum DragonEatState
    {
        None = 0,
        MoveToEat,
        Eat,
        MoveToNest
    }

    /// <summary>
    /// Writing this field directly skips OnFormStateChange; Enable does this to restore the
    /// Abilities view without its show animations running twice.
    /// </summary>
    private FormState currentFormState = FormState.Default;
    /// <summary>
    /// State recorded at hide time; HideReady reopens the Dragons message box only when it was
    /// Abilities.
    /// </summary>
    private FormState prevFormState = FormState.Default;

    private FormState CurrentFormState
    {
        get { return currentFormState; }
        set
        {
            currentFormState = value;
            OnFormStateChange(value);
        }
    }
    #endregion

    private DragonsFrameData data;

    /// <summary>
    /// Assigning rebuilds the whole view from the data. It always refreshes the central frame, then
    /// fills the ring either with ability slots in Abilities state or with dragon slots otherwise.
    /// Callers reassign the same object after mutating it to redraw. Null is stored but leaves
    /// every frame unchanged.
    /// </summary>
    public DragonsFrameData Data
    {
        get { return data; }
        set
        {
            data = value;
            if (data == null)
                return;

            // A fresh item with no dragon and position -1 stands for the central slot; AddDragon
            // then puts the current central dragon or egg into it.
            DragonsFrameItemData centralDragon = new DragonsFrameItemData((Dragon.DragonData)null, -1);
            centralDragon.AddDragon(data.CentralDragonData);
            // These states always show the centre. The frame is green in EatMode and NewDragon,
            // plain in Abilities. In Default or Selection the centre is hidden when empty or
            // holding an egg; otherwise its active state is left unchanged.
            if (CurrentFormState == FormState.EatMode || CurrentFormState == FormState.NewDragon || CurrentFormState == FormState.Abilities)
            {
                centralDragonRoot.gameObject.SetActive(true);
                centralDragon.FrameState = (CurrentFormState != FormState.Abilities ? DragonItemFrameState.GreenFrame : DragonItemFrameState.DefaultFrame);
            }
            else
            {
                if (data.CentralDragonData == null || data.IsEgg)
                {
                    centralDragonRoot.gameObject.SetActive(false);
                }
            }
            dragonCentralFrame.Data = centralDragon;

            if (CurrentFormState == FormState.Abilities)
            {
                FillAbilitiesFrame(centralDragon.Dragon);
                SetDragonInfo(centralDragon.Dragon);
            }
            else
            {
                // DragonsDictionary is keyed by slot index. A missing key becomes an empty-icon
                // placeholder, hidden in EatMode and visible otherwise. With 3 dragons in slots 0,
                // 4 and 7, the other seven slots get placeholders.
                if (data.DragonsDictionary != null)
                {
                    DragonsFrameItemData item = null;
                    for (var i = 0; i < dragonFramesList.Count; i++)
                    {
                        if (data.DragonsDictionary.TryGetValue(i, out item) == false)
                        {
                            item = new DragonsFrameItemData((Dragon.DragonData)null, i);
                            item.IconState = DragonItemIconState.EmptyIcon;
                            item.VisibilityState = (CurrentFormState == FormState.EatMode ? DragonItemVisibleState.Hidden : DragonItemVisibleState.Default);
                        }

                        dragonFramesList[i].Data = item;
                        // Called for each slot after its data is set.
                        dragonFramesList[i].AbilityAvailable();
                    }

                    if (DragonInfoText != null)
                    {
                        DragonInfoText.gameObject.SetActive(false);
                    }

                    // Only after every slot has fresh data can FillNewDragonFrame find the free
                    // slot or the same-element dragon for the hatched egg.
                    if (CurrentFormState == FormState.NewDragon)
                    {
                        FillNewDragonFrame();
                    }
                }
                else
                {
                    ILogger.Instance.Send("DragonsFrameData :: DragonsDictionary is null!, state = " + CurrentFormState, ErrorLevel.warning);
                }
            }
            
        }
    }

    /// <summary>
    /// Fills whichever detail labels exist from the dragon's stats and then shows the block; it
    /// returns at once when the block was not found. The level line is formatted against a fixed
    /// maximum of 10, so a level 4 dragon fills level_info with 4 and 10.
    /// </summary>
    private void SetDragonInfo(Dragon.DragonData dragon)
    {
        if (DragonInfoText != null)
        {
            // level
            {
                if (LevelText != null)
                {
                    LevelText.text = dragon.Level.ToString();
                }

                if (LevelInfoText != null)
                {
                    LevelInfoText.text = string.Format(localizationManager.Translate("level_info"), dragon.Level, 10);
                }
            }
            // element    
            {
                if (ElementInfoText != null)
                {
                    // Element names come from keys built from the enum's numeric value, such as
                    // element_3 for an element whose value is 3.
                    ElementInfoText.text = localizationManager.Translate(string.Format("element_{0}", (int) dragon.Element));
                }
            }
            // attack
            {
                if (AttackInfoText != null)
                {
                    AttackInfoText.text = string.Format(localizationManager.Translate("attack_info"), dragon.Attack, dragon.MaxAttack);
                }
            }
            // defence 
            {
                if (DefenceInfoText != null)
                {
                    DefenceInfoText.text = string.Format(localizationManager.Translate("defence_info"), dragon.Defence, dragon.MaxDefence);
                }
            }
            // image
            {
                if (ElementImage != null)
                {
                    ElementImage.sprite = formManager.GetElementSprite(dragon.Element);
                    ElementImage.material = null;
                }
            }

            DragonInfoText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Lays out the ring as ability slots in four bands. Learnt abilities come first, then plus
    /// slots up to MaxAbilitiesCount, then locked slots up to requiredLevels[9], and any remaining
    /// slots are hidden. For example, with 2 abilities, a maximum of 4 and requiredLevels[9] = 7,
    /// slots 0–1 show abilities, 2–3 plus icons, 4–6 locks and 7–9 are hidden.
    /// </summary>
    private void FillAbilitiesFrame(Dragon.DragonData dragon)
    {
        var abilities = dragon.Abilities;
        if (abilities == null)
        {
            abilities = new List<Dragon.Ability>();
        }

        DragonsFrameItemData item = null;

        // full abilities
        for (var i = 0; i < abilities.Count; i++)
        {
            // The display data for an ability is looked up by type in the form data's
            // AbilitiesList; an unmatched type yields null.
            Dragon.AbilityData abilitydata = data.AbilitiesList.Find(a => a.AbilityType == abilities[i]);
            item = new DragonsFrameItemData(abilitydata, i);

            dragonFramesList[i].Data = item;
        }

        // empty abilities
        for (var i = abilities.Count; i < dragon.MaxAbilitiesCount; i++)
        {
            // A null ability here is what OnItemClick later treats as an empty ability slot,
            // routing the tap to OnEmptyAbilityClick.
            item = new DragonsFrameItemData((Dragon.AbilityData)null, i);
            item.IconState = DragonItemIconState.PlusIcon;

            dragonFramesList[i].Data = item;
        }

        // locked abilities
        var curLevel = dragon.Level;
        // One list per element, indexed by level minus one, holding how many ability slots that
        // level grants; entry 9 is the count at the top level 10.
        var requiredLevels = DragonsManager.Instance.RequiredLevelsForAbility[(int)dragon.Element];
        for (var i = dragon.MaxAbilitiesCount; i < requiredLevels[9]; i++)
        {
            item = new DragonsFrameItemData((Dragon.AbilityData)null, i);
            item.IconState = DragonItemIconState.LockIcon;
            item.VisibilityState = DragonItemVisibleState.SemiTransparent;
            // Slot i is ability number i + 1, so the lock shows the first level at which the count
            // reaches that number.
            item.AbilityUnlockLevel = GetUnlockLevelForAbility(requiredLevels, i + 1, curLevel);

            dragonFramesList[i].Data = item;
        }

        // hidden abilities
        for (var i = requiredLevels[9]; i < dragonFramesList.Count; i++)
        {
            item = new DragonsFrameItemData((Dragon.AbilityData)null, i);
            item.VisibilityState = DragonItemVisibleState.Hidden;

            dragonFramesList[i].Data = item;
        }
    }

    /// <summary>
    /// Marks the ring for a hatched egg of a given element. If slot (int)element is empty it gets a
    /// plus icon for the player to tap, and the other empty slots are dimmed. If that slot already
    /// holds a dragon, a copy flies out of it for the feeding sequence and the other occupied slots
    /// are dimmed.
    /// </summary>
    private void FillNewDragonFrame()
    {
        // new dragon
        Dragon.Element dragonType = data.CentralDragonData.Element;
        // Empty slots are enabled so they can be tapped; only the one matching the element reacts
        // in OnItemClick.
        foreach (DragonItemFrame itemFrame in dragonFramesList)
        {
            if (itemFrame.Data.Dragon == null)
            {
                //new dragon frame
                if (itemFrame.Data.Position == (int)dragonType)
                {
                    isNewDragon = true;
                    itemFrame.SetVisibilityState(DragonItemVisibleState.Default);
                    itemFrame.SetIconState(DragonItemIconState.PlusIcon);
                }
                else
                {
                    itemFrame.SetVisibilityState(DragonItemVisibleState.SemiTransparent);
                }
                itemFrame.Enable();
            }
            else
            {
                // eat frame
                if (itemFrame.Data.Position == ((int)dragonType))
                {
                    // Yellow on the owner and red on the centre mark the dragon that will eat and
                    // the egg being eaten.
                    itemFrame.SetFrameState(DragonItemFrameState.SelectedYellowFrame);
                    dragonCentralFrame.SetFrameState(DragonItemFrameState.SelectedRedFrame);

                    flyDragonFrame.Data = itemFrame.Data;
                    flyDragonFrame.SetFrameState(itemFrame.Data.FrameState);
                    // The flight starts from the slot's own ring position and returns there in
                    // MoveDragonToNest.
                    startPos = framePositions[(int) dragonType];
                    flyDragonFrame.Enable();
                    flyDragonFrame.SetScreenPosition(startPos);

                    currentDragonFrame = itemFrame;
                    // The slot frame is hidden while its copy is flying and is re-enabled by
                    // DragonMoveToNestFinish.
                    currentDragonFrame.Disable();

                    // The coroutine arms MoveToEat in OnUpdate. Setting isDragonToEat lets
                    // OnUpdate start the flight once the 1 s wait ends.
                    RootControl.StartCoroutine(ShowNewDragonEat());
                    isInAnimation = true;
                    isDragonToEat = true;

                    if (isClosing == false)
                    {
                        formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.DragonEatingShow, true);
                    }
                }
                else
                {
                    itemFrame.SetVisibilityState(DragonItemVisibleState.SemiTransparent);
                }
            }
        }
    }

    /// <summary>
    /// Returns to Default, which shows owned eggs through the state setter. It also resets every
    /// slot's data to a plain, visible frame and hides the ability texts. Only the data objects
    /// change here; callers reassign Data afterwards so the frames redraw.
    /// </summary>
    private void ResetFrame()
    {
        CurrentFormState = FormState.Default;
        foreach (DragonItemFrame frame in dragonFramesList)
        {
            frame.Data.FrameState = DragonItemFrameState.DefaultFrame;
            frame.Data.VisibilityState = DragonItemVisibleState.Default;
        }

        AbilityTitle.gameObject.SetActive(false);
        AbilityTotalValue.gameObject.SetActive(false);
        AbilityDescription.gameObject.SetActive(false);
    }

    /// <summary>
    /// Tears down any running animation when the form finishes hiding. It unhooks every fly-frame
    /// finish handler so that no stale callback fires after a reopen, stops the upgrade animation,
    /// re-enables the central and current frames, and disables all ring frames.
    /// </summary>
    private void Reset()
    {
        if (flyDragonFrame != null)
        {
            flyDragonFrame.ScaleEffect.Reset();
            flyDragonFrame.MoveEffect.Reset();

            flyDragonFrame.MoveEffect.OnMoveFinish -= DragonMoveToNestFinish;
            flyDragonFrame.MoveEffect.OnMoveFinish -= DragonMoveFinish;
            flyDragonFrame.MoveEffect.OnMoveFinish -= DragonMoveToCenterFinish;
            flyDragonFrame.ScaleEffect.OnScaleFinish -= DragonScaleFinish;

            isInAnimation = false;
            flyDragonFrame.Disable();
        }
        
        if (currentDragonFrame != null)
        {
            currentDragonFrame.OnUpgardeAnimationEnd -= OnUpgardeAnimationEnd;
            currentDragonFrame.StopUpgradeAnimation();
            currentDragonFrame.Enable();
        }
        if (dragonCentralFrame != null)
        {
            dragonCentralFrame.Enable();
        }
        foreach (DragonItemFrame item in dragonFramesList)
        {
            item.Disable();
        }
        if (shineFxBehaviour != null)
        {
            shineFxBehaviour.Stop();
        }

        // Resetting the eat state makes OnUpdate idle until the next feeding sequence arms it.
        dragonEatState = DragonEatState.None;
    }

    #region NewDragon

    /// <summary>
    /// Starts the hatch sequence. The click gate is closed, the egg effect plays and, after 1.6 s,
    /// the egg moves to the centre in NewDragon state. The coroutine starts only while the root
    /// object is active, so a hidden form gets the effect but not the state change.
    /// </summary>
    private void PlayEggFx()
    {
        isInAnimation = true;
        formManager.PlaySound("egg_full");
        CreateEggEffect();
        if (RootControl.gameObject.activeSelf)
        {
            RootControl.StartCoroutine(ShowEggDragonDelayed());
        }
    }

    private void CreateEggEffect()
    {
        // The effect is spawned half a world unit below the central slot.
        Vector3 pos = Utils.GetGuiWorldPosition(centralDragonRoot.transform, config) + Vector3.down * 0.5f;

        // Bonus egg indexes 9 and 8 are checked in that order, so with counts at both, the index-9
        // effect wins. A non-empty bonus list is expected to hold at least ten entries.
        if (formManager.BonusEggs.Count > 0)
        {
            if (formManager.BonusEggs[9] > 0)
            {
                eggOpenFx = formManager.CreateEffect("roulette_egg_black", pos) as EggFxBehaviour;
            }
            else if (formManager.BonusEggs[8] > 0)
            {
                eggOpenFx = formManager.CreateEffect("roulette_egg_violet", pos) as EggFxBehaviour;
            }
            else
            {
                eggOpenFx = formManager.CreateEffect("roulette_egg", pos) as EggFxBehaviour;
            }
        }
        else
        {
            eggOpenFx = formManager.CreateEffect("roulette_egg", pos) as EggFxBehaviour;
        }
        // OnEggAnimationFinished unhooks itself, so each created effect calls it at most once.
        eggOpenFx.OnAnimationFinished += OnEggAnimationFinished;
    }

    /// <summary>
    /// Waits for part of the egg effect before changing the model. MoveEggToCenter, then the
    /// NewDragon state, then reassigning Data makes the setter call FillNewDragonFrame.
    /// </summary>
    private IEnumerator ShowEggDragonDelayed()
    {
        yield return new WaitForSeconds(1.6f);
        data.MoveEggToCenter();
        CurrentFormState = FormState.NewDragon;
        Data = data;
    }

    /// <summary>
    /// Runs when the egg effect ends. The gate is released only when no free slot was waiting for a
    /// new dragon, so either the player places the dragon or the feeding sequence finishes first.
    /// </summary>
    private void OnEggAnimationFinished()
    {
        if (eggOpenFx.OnAnimationFinished != null)
        {
            eggOpenFx.OnAnimationFinished -= OnEggAnimationFinished;
        }
        isInAnimation = !isNewDragon;

        if (CurrentFormState != FormState.NewDragon)
        {
            return;
        }

        RootControl.StopCoroutine("ShowEggDragonDelayed");
    }

    #endregion
    
    #region FreeEggs

    /// <summary>
    /// Shows the egg pile only in Default state and only when the player holds eggs and the root is
    /// not already visible. The root pops from scale 0 to 1 in 0.3 s, and each scale finish
    /// restarts the breathing loop. The percentage labels are refreshed before the egg check, so
    /// they appear even with no eggs.
    /// </summary>
    private void ShowOwnedEggs()
    {
        if (currentFormState != FormState.Default)
        {
            return;
        }

        SetFakePercentVisible(true);

        if (!HaveDragonEggs())
        {
            return;
        }

        if (NewEggRoot.gameObject.activeSelf)
        {
            return;
        }

        NewEggRoot.gameObject.SetActive(true);

        // Starting from zero scale makes the 0.3 s scale below act as a pop-in.
        NewEggRoot.transform.localScale = Vector3.zero;
        SetCenterEgg();

        eggScaleEffect.PlayBreathingAnimation();
        // Each finished scale restarts breathing, which keeps the egg pulsing until
        // EndEggBreathingAnimation unhooks this handler.
        eggScaleEffect.OnScaleFinish += EggBreathingScaleEffectFinish;

        var scale1 = new List<Vector3>
        {
            Vector3.one
        };
        var time = new List<float> 
        {
            0.3f
        };
        eggScaleEffect.Scale(scale1, time);
    }

    private void EggBreathingScaleEffectFinish(object sender, EventArgs e)
    {
        eggScaleEffect.PlayBreathingAnimation();
    }

    /// <summary>
    /// Unhooks the breathing loop before resetting the effect; otherwise the reset's finish could
    /// restart breathing. Scale is forced to 1 so that later animations start from full size.
    /// </summary>
    private void EndEggBreathingAnimation()
    {
        eggScaleEffect.OnScaleFinish -= EggBreathingScaleEffectFinish;
        eggScaleEffect.Reset();
        NewEggRoot.Transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Taps on the egg are ignored during animations. Breathing is stopped, the root is scaled to 1
    /// over 0.3 s and hidden when that finishes, and the egginfo command is sent to the server.
    /// </summary>
    private void OnNewEggClick()
    {
        if (isInAnimation)
            return;

        isInAnimation = true;
        EndEggBreathingAnimation();

        var scale = new List<Vector3>
        {
            Vector3.one
        };
        var time = new List<float> 
        {
            0.3f
        };
        ScaleControlEffect efect = NewEggRoot.gameObject.GetComponent<ScaleControlEffect>();
        efect.Scale(scale, time);
        efect.OnScaleFinish += OnEggScaled;

        ClientTransportManager.SendCommand("egginfo");
    }

    /// <summary>
    /// Detaches itself through the sender, so it runs once per egg tap.
    /// </summary>
    private void OnEggScaled(object sender, EventArgs e)
    {
        NewEggRoot.gameObject.SetActive(false);
        var effect = sender as ScaleControlEffect;
        effect.OnScaleFinish -= OnEggScaled;
    }

    /// <summary>
    /// Sends alleggsinfo and plays a pop to 1.3 in 0.3 s, then a shrink to zero in 0.2 s. The
    /// breathing handler is swapped for AllEggsOpenScaleFinish so the egg does not restart
    /// breathing after shrinking. isOpenAllEggs tells OnGameData to refresh the buy button and
    /// counter.
    /// </summary>
    private void OnOpenAllEggsClick()
    {
        ClientTransportManager.SendCommand("alleggsinfo");
        openAllEggsButton.gameObject.SetActive(false);
        eggScaleEffect.OnScaleFinish -= EggBreathingScaleEffectFinish;
        eggScaleEffect.OnScaleFinish += AllEggsOpenScaleFinish;

        var scale = new List<Vector3>
        {
            new Vector3(1.3f, 1.3f, 1f),
            Vector3.zero
        };
        var time = new List<float> 
        {
            0.3f,
            0.2f
        };
        eggScaleEffect.Scale(scale, time);

        isOpenAllEggs = true;
    }

    /// <summary>
    /// Handles the reply to alleggsinfo. The body's dragonstype array lists element values, and
    /// every occupied slot whose dragon's element is in that list plays a level-up animation,
    /// staggered 0.25 s apart. Replies that are null or have empty JSON are ignored.
    /// </summary>
    private void OnAllEggsInfo(Command cmd)
    {
        if (cmd != null)
        {
            if (! string.IsNullOrEmpty(cmd.Json))
            {
                List<Dragon.Element> dragonTypes = new List<Dragon.Element>();
                var body = cmd.Body as Hashtable;

                var dragonstype = body.TryGet<ArrayList>("dragonstype", null);
                if (dragonstype != null)
                {
                    for (int i = 0; i < dragonstype.Count; i++)
                    {
                        // Each entry goes through Int16 before being cast to the element enum.
                        Dragon.Element dragonType = (Dragon.Element) Convert.ToInt16(dragonstype[i]);
                        dragonTypes.Add(dragonType);
                    }
                }

                // The offset grows before use, so the first matching slot starts at 0.25 s, the
                // second at 0.5 s, and so on.
                float offset = 0f;
                
                for (int i = 0; i < dragonFramesList.Count; i++)
                {
                    if (dragonFramesList[i] != null && dragonFramesList[i].Data != null && dragonFramesList[i].Data.Dragon != null)
                    {
                        if (dragonTypes.Contains(dragonFramesList[i].Data.Dragon.Element))
                        {
                            offset += 0.25f;
                            ShowDragonLevelUpAnimation(dragonFramesList[i], offset);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays only on slots showing a dragon icon. The max-level variant is chosen when the dragon
    /// is at level 10 with attack and defence both at their maximums; level 10 with lower attack
    /// still plays the normal one.
    /// </summary>
    private void ShowDragonLevelUpAnimation(DragonItemFrame frame, float offset)
    {
        if (frame.Data != null && frame.Data.IconState == DragonItemIconState.DragonIcon)
        {
            var isMaxLevel = false;
            if (frame.Data.Dragon.Level == 10 && frame.Data.Dragon.Attack == frame.Data.Dragon.MaxAttack && frame.Data.Dragon.Defence == frame.Data.Dragon.MaxDefence)
            {
                isMaxLevel = true;
            }
            frame.PlayLevelUpAnimation(offset, isMaxLevel);
        }
    }

    /// <summary>
    /// Hides the egg root once the shrink to zero finishes, and unhooks itself so later scales on
    /// the same effect don't hide it.
    /// </summary>
    private void AllEggsOpenScaleFinish(object sender, EventArgs e)
    {
        eggScaleEffect.OnScaleFinish -= AllEggsOpenScaleFinish;
        NewEggRoot.gameObject.SetActive(false);
    }

    private void StopLevelUpAnimations()
    {
        for (int i = 0; i < dragonFramesList.Count; i++)
        {
            if (dragonFramesList[i].Data != null && dragonFramesList[i].Data.IconState == DragonItemIconState.DragonIcon)
            {
                dragonFramesList[i].StopLevelUpAnimation();
            }
        }
    }

    #endregion

    /// <summary>
    /// Picks the egg shown and its count. Bonus index 9 is checked before index 8, and the plain
    /// egg count is used when neither is set. For instance, 3 plain eggs and no bonus show "x3" and
    /// the open-all button. The open-all button appears only for more than one plain egg, and never
    /// for bonus eggs.
    /// </summary>
    private void SetCenterEgg()
    {
        if (formManager.BonusEggs.Count > 0)
        {
            if (formManager.BonusEggs[9] > 0)
            {
                EggImage.sprite = formManager.GetItemSprite("roulette_egg_black");
                EggCounter.text = "x" + formManager.BonusEggs[9];
                openAllEggsButton.gameObject.SetActive(false);
            }
            else if (formManager.BonusEggs[8] > 0)
            {
                EggImage.sprite = formManager.GetItemSprite("roulette_egg_violet");
                EggCounter.text = "x" + formManager.BonusEggs[8];
                openAllEggsButton.gameObject.SetActive(false);
            }
            else
            {
                EggImage.sprite = formManager.GetItemSprite("roulette_egg");
                EggCounter.text = "x" + formManager.Eggs;
                openAllEggsButton.gameObject.SetActive(formManager.Eggs > 1);
           }
           formManager.CorrectAlphaMaterial(EggImage);
        }   
        else
        {
            EggImage.sprite = formManager.GetItemSprite("roulette_egg");
            EggCounter.text = "x" + formManager.Eggs;
            formManager.CorrectAlphaMaterial(EggImage);
            openAllEggsButton.gameObject.SetActive(formManager.Eggs > 1);
        }
    }
    #region Moving functions

    /// <summary>
    /// Starts the flight from the slot to the centre. The move takes 0.5 s while the scale pulse
    /// runs 1 → 1.2 → 1 over 1.5 s. Clearing isDragonToEat keeps OnUpdate from starting a second
    /// flight.
    /// </summary>
    private void MoveDragonEatAnother()
    {
        RootGuiControl.OnUpdate += OnUpdate;
        flyDragonFrame.MoveEffect.OnMoveFinish += DragonMoveFinish;
        flyDragonFrame.MoveEffect.Move(dragonCentralFrame.GetScreenPosition(), MOVE_ANIMATION_TIME);
        flyDragonFrame.ScaleEffect.Scale(dragonEatScaleList, dragonEatTimeList);
        flyDragonFrame.ScaleEffect.OnScaleFinish += DragonScaleFinish;

        isInAnimation = true;
        isDragonToEat = false;
    }

    /// <summary>
    /// Resets the scale effect after the pulse so that the next pulse starts clean; it unhooks
    /// itself first.
    /// </summary>
    private void DragonScaleFinish(object sender, EventArgs e)
    {
        flyDragonFrame.ScaleEffect.OnScaleFinish -= DragonScaleFinish;
        flyDragonFrame.ScaleEffect.Reset();
    }

    /// <summary>
    /// Arrival at the centre. Plays the eat sound, hides the central egg, spawns the eat cloud 0.2
    /// up and 3 forward of the egg root's world position, and arms the 1 s wait that OnUpdate uses
    /// before the return.
    /// </summary>
    private void DragonMoveFinish(object sender, EventArgs e)
    {
        if (formManager != null)
        {
            formManager.PlaySound("egg_consume");
        }

        dragonEatState = DragonEatState.Eat;
        
        flyDragonFrame.MoveEffect.OnMoveFinish -= DragonMoveFinish;
        dragonCentralFrame.Disable();

        Vector3 pos = Utils.GetGuiWorldPosition(NewEggRoot.transform, config);
        pos = pos + new Vector3(0f, 0.2f, 3f);
        eatCloudFxBehaviour = fxManager.CreateEffect("eat_dragon", pos);
        waitTime = Time.time + WAIT_START_EAT;
    }

    /// <summary>
    /// Flies the copy back to startPos with the same timing and pulse. DragonMoveToNestFinish runs
    /// when it lands.
    /// </summary>
    private void MoveDragonToNest()
    {
        dragonEatState = DragonEatState.MoveToNest;

        flyDragonFrame.MoveEffect.OnMoveFinish += DragonMoveToNestFinish;
        flyDragonFrame.MoveEffect.Move(startPos, MOVE_ANIMATION_TIME);
        flyDragonFrame.ScaleEffect.Scale(dragonEatScaleList, dragonEatTimeList);
        flyDragonFrame.ScaleEffect.OnScaleFinish += DragonScaleFinish;
    }

    /// <summary>
    /// Ends the feeding sequence. OnUpdate is removed, and the eat state is cleared so that no
    /// further steps fire. The real slot frame reappears and plays its upgrade with the dragon's
    /// UpgradeBonus along with a level-up animation, and the copy is hidden. The upgrade end then
    /// releases the click gate.
    /// </summary>
    private void DragonMoveToNestFinish(object sender, EventArgs e)
    {
        RootGuiControl.OnUpdate -= OnUpdate;

        dragonEatState = DragonEatState.None;

        flyDragonFrame.MoveEffect.OnMoveFinish -= DragonMoveToNestFinish;
        // Tells the move effect not to apply its position again once the copy is disabled.
        flyDragonFrame.MoveEffect.IgnoreSetPosition = true;

        currentDragonFrame.Enable();
        currentDragonFrame.PlayUpgradeAnimation(currentDragonFrame.Data.Dragon.UpgradeBonus);
        flyDragonFrame.Disable();

        currentDragonFrame.OnUpgardeAnimationEnd += OnUpgardeAnimationEnd;

        formManager.PlaySound("dragon_new_level");
        ShowDragonLevelUpAnimation(currentDragonFrame, 0f);
    }

    /// <summary>
    /// Last step of feeding. The slot redraws from its data, the centre is re-enabled and clicks
    /// are allowed again. The message box is hidden when its first argument reads as true, and the
    /// buy button may appear if no eggs remain.
    /// </summary>
    private void OnUpgardeAnimationEnd()
    {
        currentDragonFrame.OnUpgardeAnimationEnd -= OnUpgardeAnimationEnd;
        currentDragonFrame.OnDataChanged();
        dragonCentralFrame.Enable();
        isInAnimation = false;

        if (messageBox.args != null && Convert.ToBoolean(messageBox.args.First()))
        {
           formManager.HideMessageBox();
        }

        didWinNewEgg = false;

        ShowBuyDragonButton();
    }

    /// <summary>
    /// Flies the hatched dragon from the centre to the tapped slot using a copy of the central
    /// frame's data, then hands off to NewDragonEndMoveToPosition.
    /// </summary>
    private void AddNewDragon(Vector3 position)
    {
        isInAnimation = true;
        flyDragonFrame.Data = dragonCentralFrame.Data;
        flyDragonFrame.SetFrameState(dragonCentralFrame.Data.FrameState);
        flyDragonFrame.Enable();
        flyDragonFrame.SetScreenPosition(dragonCentralFrame.GetScreenPosition());
        dragonCentralFrame.Disable();

        flyDragonFrame.MoveEffect.OnMoveFinish += NewDragonEndMoveToPosition;
        flyDragonFrame.MoveEffect.Move(position, MOVE_ANIMATION_TIME);
        formManager.PlaySound("dragon_new");
    }

    /// <summary>
    /// Lands the hatched dragon. The model moves the central dragon into newDragonPosition, the
    /// view resets to Default and redraws, and the flags that held the click gate closed during the
    /// hatch are cleared. The returned item supplies the element for the inventory event.
    /// </summary>
    private void NewDragonEndMoveToPosition(object sender, EventArgs e)
    {
        flyDragonFrame.MoveEffect.OnMoveFinish -= NewDragonEndMoveToPosition;
        flyDragonFrame.MoveEffect.IgnoreSetPosition = true;
        flyDragonFrame.Disable();

        DragonsFrameItemData item = MoveDragonFromCenterTo(newDragonPosition);

        Analytics.instance.SendInventory("Dragons form", "Increase", "Dragon", "Dragon_" + item.Dragon.Element.ToString(), 1, true, false);

        ResetFrame();
        Data = data;
        dragonCentralFrame.Enable();

        isInAnimation = false;
        isNewDragon = false;
        didWinNewEgg = false;

        ShowBuyDragonButton();
    }

    /// <summary>
    /// The buy button appears only when no plain or bonus eggs remain and the form didn't open with
    /// a won egg.
    /// </summary>
    private void ShowBuyDragonButton()
    {
        if (!HaveDragonEggs())
        {
            if (!didWinNewEgg)
            {
                BuyEggButtonShowAnimation();
            }
        }
    }

    /// <summary>
    /// Coroutine for the feeding sequence. It sends upgrade analytics, arms MoveToEat with a 1 s
    /// wait for OnUpdate, then waits 1.5 s, the sum of the pre-move wait and the 0.5 s move, before
    /// eating the egg in the model and redrawing.
    /// </summary>
    private IEnumerator ShowNewDragonEat()
    {
        // The existing dragon's level is read from the slot whose index equals the central egg's
        // element, before EatEgg changes it.
        var level = data.DragonsDictionary[(int) data.CentralDragonData.Element].Dragon.Level;
        bool canUpgrade = level < 10;
        Analytics.instance.SendInventory("Dragons form", "Upgrade", "Dragon", "Dragon_" + data.CentralDragonData.Element.ToString(), 1, canUpgrade, true);
        // The source label is FortuneWheel when the form opened with a won egg, and DragonsBtn
        // otherwise.
        Analytics.instance.SendMiniGameEvent("DragonsUpgrade", canUpgrade, "Level", canUpgrade ? 1 : 0, didWinNewEgg ? "FortuneWheel" : "DragonsBtn");

        // Level 9 is one below the cap of 10 checked above, so only this feed sends the
        // DragonSticker events.
        if (canUpgrade && level == 9)
        {
            var eventAttrs = new Dictionary<string, string>();
            eventAttrs["Type"] = data.CentralDragonData.Element.ToString();
            Analytics.instance.SendEventPlaneScape("DragonSticker", eventAttrs);
            Analytics.instance.SendGoogleEvent("Gameplay", "DragonSticker", data.CentralDragonData.Element.ToString(), 0L);
        }

        dragonEatState = DragonEatState.MoveToEat;
        waitTime = Time.time + WAIT_START_EAT;
        isInAnimation = true;
        yield return new WaitForSeconds(1.5f);

        data.EatEgg();
        ResetFrame();
        Data = data;
    }
    #endregion

    #region FrameState
    /// <summary>
    /// Side effects of entering each state. Default shows owned eggs, NewDragon hides the egg pile,
    /// and Abilities plays the ability slot show animation and hides the egg pile, the open-all and
    /// buy buttons and the percentage labels.
    /// </summary>
    private void OnFormStateChange(FormState value)
    {
        switch (value)
        {
            case FormState.Default:
            {
                ShowOwnedEggs();
                break;
            }
            case FormState.EatMode:
            {
                break;
            }
            case FormState.NewDragon:
            {
                NewEggRoot.gameObject.SetActive(false);
                break;
            }
            case FormState.Selection:
            {
                break;
            }
            case FormState.Abilities:
            {
                ShowAbilityFrames();

                NewEggRoot.gameObject.SetActive(false);
                openAllEggsButton.gameObject.SetActive(false);
                buyEggButton.gameObject.SetActive(false);
                SetFakePercentVisible(false);
                break;
            }
        }
    }
    #endregion

    /// <summary>
    /// Sets the button and its label to full alpha when enabled and 0.3 when disabled, and toggles
    /// the button component to match.
    /// </summary>
    private void EnableButton(Button button, TextMeshProUGUI text, bool toEnable)
    {
        SetFrameAlpha(toEnable ? 1f : 0.3f, button, text);
        button.enabled = toEnable;
    }

    private void SetFrameAlpha(float alpha, Button button, TextMeshProUGUI text)
    {
        var color = button.image.color;
        color.a = alpha;
        button.image.color = color;

        color = text.color;
        color.a = alpha;
        text.color = color;
    }

    /// <summary>
    /// Runs the action after sec seconds through a coroutine on the root; a null action starts
    /// nothing.
    /// </summary>
    private void DelaedLaunch(float sec, Action action)
    {
        if (action != null)
        {
            RootControl.StartCoroutine(DelaedLaunchCoroutine(sec, action));
        }
    }

    #region Event functions
    private IEnumerator DelaedLaunchCoroutine(float sec, Action action)
    {
        yield return new WaitForSeconds(sec);
        action.Invoke();
    }

    /// <summary>
    /// Routes slot taps by state while the click gate is open. In NewDragon only the slot matching
    /// the central element reacts. In Abilities a tap either opens an empty slot's info or
    /// highlights and describes a learnt ability. Otherwise a tap on an occupied slot opens that
    /// dragon's Abilities view.
    /// </summary>
    private void OnItemClick(DragonItemFrame clickedItemFrame)
    {
        if (isInAnimation)
        {
            return;
        }
        if (clickedItemFrame.Data.Dragon != null)
        {
            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.ThirdEggHideSecond);       
        }

        switch (CurrentFormState)
        {
            case FormState.NewDragon:
            {
                // A free matching slot takes the hatched dragon; an occupied one already marked
                // yellow has its dragon data removed; anything else returns before the message box
                // logic below.
                if (clickedItemFrame.Data.Position == (int)data.CentralDragonData.Element)
                {
                    if (clickedItemFrame.Data.Dragon == null)
                    {
                        formManager.PlaySound("tap");
                        
                        newDragonPosition = clickedItemFrame.Data.Position;
                        clickedItemFrame.ScaleEffect.DefaultScaleAnim();
                        AddNewDragon(clickedItemFrame.GetScreenPosition());

                        if (TutorialManager.Instance.LastAdvTutorialState == AdvancedTutorialStates.EggSecondMessage)
                        {
                            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.HideFirstEggTutorialMessage);
                        }
                    }
                    else if (clickedItemFrame.Data.FrameState == DragonItemFrameState.SelectedYellowFrame)
                    {
                        clickedItemFrame.Data.RemoveDragonData();
                    }
                    else
                    {
                        return;
                    }

                    // The message box counts as yes when it has no arguments or its first argument
                    // reads true; failing that, yes is set when no eggs remain. If the form opened
                    // with a won egg and the answer is yes, the box is hidden after 1 s.
                    var yes = messageBox.args == null || Convert.ToBoolean(messageBox.args.First());
                    if (!yes)
                    {
                        yes = !HaveDragonEggs();
                    }
                    if (didWinNewEgg && yes)
                    {
                        isInAnimation = true;
                        DelaedLaunch(WAIT_START_EAT, () =>
                                                     {
                                                         formManager.HideMessageBox();
                                                     });
                    }
                }
                break;
            }
            case FormState.EatMode:
            {
                break;
            }
            case FormState.Abilities:
            {
                formManager.PlaySound("tap");

                clickedItemFrame.ScaleEffect.DefaultScaleAnim();

                if (clickedItemFrame.Data.Ability == null)
                {
                    OnEmptyAbilityClick(clickedItemFrame.Data);
                }
                else
                {
                    // The returned state is not applied; the call only updates the frame
                    // highlight.
                    FormState toState = OnHighlightClickedItem(clickedItemFrame);
                    OnAbilityClick(clickedItemFrame.Data.Ability, true);
                }
                
                break;
            }
            default:
            {
                // In Default and Selection, taps on empty slots are ignored.
                if (clickedItemFrame.Data.Dragon == null)
                {
                    return;
                }

                formManager.PlaySound("tap");

                ShowAbilityForm(clickedItemFrame);
                break;
            }
        }
    }

    /// <summary>
    /// Closes the message box and opens the spin-gold shop on its egg tab.
    /// </summary>
    private void BuyEggButtonClick()
    {
        if (formManager != null)
        {
            formManager.HideMessageBox();
            formManager.SetSpinGoldShopType(ShopType.Egg);
            formManager.ShowSpinGoldShop();
        }
    }

    /// <summary>
    /// Shown from scale zero so that the delayed show animation can grow it in.
    /// </summary>
    private void BuyEggButtonShowAnimation()
    {
        buyEggButton.gameObject.SetActive(true);
        buyEggButton.transform.localScale = Vector3.zero;
        buyButtonScaleEffect.PlayButtonDelayedScaleShowAnimation();
    }

    /// <summary>
    /// Enters Abilities for the tapped dragon. The state is set first so the Data reassignment
    /// inside MoveDragonToCenterFrom fills ability slots. A copy then flies from the slot to the
    /// centre, and startPos records the slot.
    /// </summary>
    private void ShowAbilityForm(DragonItemFrame clickedItemFrame)
    {
        CurrentFormState = FormState.Abilities;
        flyDragonFrame.Data = clickedItemFrame.Data;
        flyDragonFrame.SetFrameState(clickedItemFrame.Data.FrameState);
        startPos = clickedItemFrame.GetScreenPosition();
        flyDragonFrame.Enable();
        flyDragonFrame.SetScreenPosition(clickedItemFrame.GetScreenPosition());
        MoveDragonToCenterFrom(clickedItemFrame.Data.Position);
    }

    /// <summary>
    /// Taps on the central dragon do something only in Abilities state. The dragon goes back to its
    /// slot, the view returns to Default, and the egg and buy UI reappear. Taps are ignored while
    /// animating or at the ThirdEggThirdMsg tutorial step.
    /// </summary>
    private void OnCentralItemClick(DragonItemFrame clickedItemFrame)
    {
        if (TutorialManager.Instance.LastAdvTutorialState == AdvancedTutorialStates.ThirdEggThirdMsg)
        {
            return;
        }

        if (isInAnimation)
        {
            return;
        }

        FormState fromState = CurrentFormState;
        switch (fromState)
        {
            case FormState.Abilities:
            {
                // Must run before the state changes. It re-enables the ring and moves the central
                // dragon back to slot (int)Element, redrawing from Data.
                DiscardCentralDragon();
                CurrentFormState = FormState.Default;

                AbilityTitle.gameObject.SetActive(false);
                AbilityDescription.gameObject.SetActive(false);
                AbilityTotalValue.gameObject.SetActive(false);

                Data = data;

                ShowBuyDragonButton();
                SetFakePercentVisible(true);
                break;
            }
        }
    }

    /// <summary>
    /// Clears the highlight on every other visible slot, skipping dimmed and hidden ones, then
    /// toggles the tapped slot between yellow and plain. It returns Default when the highlight was
    /// removed and Selection when it was added.
    /// </summary>
    private FormState OnHighlightClickedItem(DragonItemFrame clickedDragonFrame)
    {
        foreach (DragonItemFrame frame in dragonFramesList)
        {
            if (frame.Data.Position == clickedDragonFrame.Data.Position)
            {
                continue;
            }

            if (frame.Data.VisibilityState == DragonItemVisibleState.SemiTransparent || frame.Data.VisibilityState == DragonItemVisibleState.Hidden)
            {
                continue;
            }

            frame.SetFrameState(DragonItemFrameState.DefaultFrame);
        }

        DragonItemFrameState current = clickedDragonFrame.Data.FrameState;
        switch (current)
        {
            case DragonItemFrameState.SelectedYellowFrame:
            {
                clickedDragonFrame.SetFrameState(DragonItemFrameState.DefaultFrame);
                return FormState.Default;
            }
            default:
            {
                clickedDragonFrame.SetFrameState(DragonItemFrameState.SelectedYellowFrame);
                return FormState.Selection;
            }
        }
    }

    /// <summary>
    /// Shows or hides the ability texts in place of the dragon details. The total line puts the
    /// translated total word before the bonus: a bonus of 15 gives "&lt;total&gt; 15%".
    /// </summary>
    private void OnAbilityClick(Dragon.AbilityData ability, bool isSelected)
    {
        if (isInAnimation)
            return;

        // set visibility
        AbilityTitle.gameObject.SetActive(isSelected);
        AbilityDescription.gameObject.SetActive(isSelected);
        AbilityTotalValue.gameObject.SetActive(isSelected);
        DragonInfoText.gameObject.SetActive(!isSelected);

        // set values
        if (isSelected)
        {
            AbilityTitle.text = localizationManager.Translate("ability_" + ability.AbilityType);
            AbilityDescription.text = localizationManager.Translate("ability_description_" + ability.AbilityType);
            var total = localizationManager.Translate("total");
            AbilityTotalValue.text = string.Format("{1} {0}%", DragonsManager.Instance.AbilityBonus(ability.AbilityType), total);
        }
    }

    /// <summary>
    /// Handles taps on slots without an ability. A plus slot leaves for the abilities message box
    /// and records the dragon's element in savedDragon so the next Enable restores this view. A
    /// locked slot shows the level that unlocks it. Hidden slots and taps during animation are
    /// ignored.
    /// </summary>
    private void OnEmptyAbilityClick(DragonsFrameItemData clickedFrameData)
    {
        if (isInAnimation || clickedFrameData.VisibilityState == DragonItemVisibleState.Hidden)
        {
            return;
        }

        if (clickedFrameData.IconState == DragonItemIconState.PlusIcon)
        {
            ignoreAbilitiesBackButton = true;
            formManager.CallTutorialAdvancedEventState(AdvancedTutorialStates.ThirdEggHideThirdMsg);
            
            formManager.HideMessageBox();
            // Setting nextMessageBox and ignoreAbilitiesBackButton together makes the hide open
            // the Abilities box instead of the Dragons box.
            nextMessageBox = MessageBoxType.Abilities;
            savedDragon = (int) dragonCentralFrame.Data.Dragon.Element;
        }
        else
        {
            AbilityTitle.gameObject.SetActive(false);
            AbilityDescription.gameObject.SetActive(false);
            AbilityTotalValue.gameObject.SetActive(false);
            DragonInfoText.gameObject.SetActive(false);

            int currentLevel = data.CentralDragonData.Level;
            int dragonType = (int)data.CentralDragonData.Element;
            var requiredLevels = DragonsManager.Instance.RequiredLevelsForAbility[dragonType];
            var abilityPosition = clickedFrameData.Position;
            // Slot positions are zero-based and ability numbers one-based, hence the + 1.
            int unlockLevel = GetUnlockLevelForAbility(requiredLevels, abilityPosition + 1, currentLevel);
            if (unlockLevel >= 0)
            {
                AbilityTotalValue.text = string.Format(notEnoughLevel, unlockLevel);
            }
            // The label is shown only when the formatted text is non-empty.
            AbilityTotalValue.gameObject.SetActive(AbilityTotalValue.text.Length > 0);
        }
    }

    /// <summary>
    /// Looks for the first level, from the current one up to 10, whose entry in levelsList grants
    /// at least abilityNumber slots. Entry i belongs to level i + 1. For example, with entries
    /// [1,1,2,2,3,3,4,5,6,7], ability 4 at level 3 scans from index 3, finds 4 at index 6 and
    /// returns 7. When no entry qualifies, -1 + 1 returns 0.
    /// </summary>
    private int GetUnlockLevelForAbility(List<int> levelsList, int abilityNumber, int level)
    {
        int unlockLevel = -1;
        for (int i = level; i < 10; i++)
        {
            if (levelsList[i] >= abilityNumber)
            {
                unlockLevel = i;
                break;
            }
        }
        return unlockLevel + 1;
    }
    #endregion

    #region Logic

    /// <summary>
    /// Re-enables every slot with a plain, visible frame and plays the staggered show, then returns
    /// the central dragon to slot (int)Element.
    /// </summary>
    private void DiscardCentralDragon()
    {
        foreach (DragonItemFrame frame in dragonFramesList)
        {
            frame.SetFrameState(DragonItemFrameState.DefaultFrame);
            frame.SetVisibilityState(DragonItemVisibleState.Default);
            frame.Disable();
        }

        ShowDragonFrames();

        MoveDragonFromCenterTo((int)data.CentralDragonData.Element);
    }

    /// <summary>
    /// Starts the copy's flight to the centre, disables the central frame until the copy lands, and
    /// moves the dragon to the centre in the model. Data is redrawn right away, so in Abilities
    /// state the ring fills with ability slots while the copy is still moving.
    /// </summary>
    private void MoveDragonToCenterFrom(int position)
    {
        flyDragonFrame.MoveEffect.Move(dragonCentralFrame.GetScreenPosition(), MOVE_ANIMATION_TIME);
        flyDragonFrame.MoveEffect.OnMoveFinish += DragonMoveToCenterFinish;
        dragonCentralFrame.Disable();

        // The model change happens before the animation ends, so the data is consistent even if
        // the form hides mid-flight.
        data.MoveDragonToCenterFrom(position);
        Data = data;
        isInAnimation = true;
    }

    private void DragonMoveToCenterFinish(object sender, EventArgs e)
    {
        flyDragonFrame.MoveEffect.OnMoveFinish -= DragonMoveToCenterFinish;
        // Shows the real central frame and hides the copy, then reopens the click gate.
        flyDragonFrame.MoveEffect.IgnoreSetPosition = true;
        dragonCentralFrame.Enable();
        flyDragonFrame.Disable();

        isInAnimation = false;
    }

    /// <summary>
    /// Moves the central dragon into the given slot in the model; negative positions only reset and
    /// redraw and return null. Callers get the moved item, or null.
    /// </summary>
    private DragonsFrameItemData MoveDragonFromCenterTo(int position)
    {
        DragonsFrameItemData item = null;
        if (position >= 0)
        {
            item = data.MoveDragonFromCenterTo(position);
        }
        ResetFrame();
        Data = data;
        return item;
    }

    private void SaveCentralDragon()
    {
        DragonsManager.Instance.SaveCentralDragon();
    }

    /// <summary>
    /// Rebuilds a slot-keyed dictionary of bare dragon data from the form data and hands it to
    /// DragonsManager to save.
    /// </summary>
    private void SaveDragonsData()
    {
        Dictionary<int, Dragon.DragonData> dic = new Dictionary<int, Dragon.DragonData>();
        foreach(int key in Data.DragonsDictionary.Keys)
            dic.Add(key, Data.DragonsDictionary[key].Dragon);

        DragonsManager.Instance.SaveDragonsData(dic);
    }

    #endregion

    #region Event subscribe

    /// <summary>
    /// Subscribed once at init; the handlers assume data exists after the first OnDragonsData.
    /// </summary>
    private void Subscribe()
    {
        DragonsManager.Instance.OnDragonsData += OnDragonsDataNotify;
        DragonsManager.Instance.OnEgg += OnEggNotify;
        DragonsManager.Instance.OnDragonLearntAbility += OnDragonLearntAbility;
    }

    /// <summary>
    /// A null dragon list from the manager clears Data, which leaves the frames as they were;
    /// otherwise a new form data object is built and drawn.
    /// </summary>
    private void OnDragonsDataNotify(Dictionary<int, Dragon.DragonData> dragonList, Dragon.DragonData egg)
    {
        if (dragonList != null)
        {
            Data = new DragonsFrameData(dragonList, egg);
        }
        else
        {
            Data = null;
        }
    }

    /// <summary>
    /// Handles an egg from the manager. The buy button is hidden, the egg is stored in the model,
    /// and the hatch starts unless the roulette form is still animating.
    /// </summary>
    private void OnEggNotify(Dragon.DragonData egg)
    {
        buyEggButton.gameObject.SetActive(false);
        data.OnEgg(egg);

        if (formManager.IsRouletFormInAnimation() == false)
        {
            PlayEggFx();
        }
    }

    /// <summary>
    /// Adds a newly learnt ability to the dragon with the matching Id across all slots and sends
    /// inventory and event analytics. Negative ability values, a null data object and unknown
    /// dragon Ids change nothing.
    /// </summary>
    private void OnDragonLearntAbility(int ability, int dragonId)
    {
        if (ability < 0)
        {
            return;
        }

        if (data != null)
        {
            DragonsFrameItemData foundItem = new List<DragonsFrameItemData>(data.DragonsDictionary.Values).Find(d => d.Dragon != null && d.Dragon.Id == dragonId);
            Dragon.DragonData dragon = foundItem != null ? foundItem.Dragon : null;
            if ((object) dragon != null)
            {
                dragon.AddAbility((Dragon.Ability) ability);
                Analytics.instance.SendInventory("Abilities form", "Increase", "DragonAbilities", "Ability_" + dragon.Element.ToString() + "_" + ((Dragon.Ability)ability).ToString(), 1, true, false);

                var abilityInfo = new Hashtable();
                abilityInfo.Add("Dragon", dragon.Element.ToString());
                abilityInfo.Add("Ability", ((Dragon.Ability)ability).ToString());
                Analytics.instance.SendEventD2D("DragonAbilities", abilityInfo);
            }
        }
    }

    /// <summary>
    /// Reacts only after an open-all request, showing the buy button if no eggs remain, clearing
    /// the counter and dropping the flag.
    /// </summary>
    public override void OnGameData(Hashtable data)
    {
        if (isOpenAllEggs)
        {
            ShowBuyDragonButton();
            EggCounter.text = string.Empty;
            isOpenAllEggs = false;
        }
    }
    #endregion

    #region Show/Hide animation

    /// <summary>
    /// Enables all ten slots with show animations starting 0.1 s apart, so the last starts at 0.9
    /// s.
    /// </summary>
    private void ShowDragonFrames()
    {
        float delay = 0f;
        for (int i = 0; i < dragonFramesList.Count; i++)
        {
            dragonFramesList[i].PlayButtonShowAnim(delay);
            dragonFramesList[i].Enable();
            delay += 0.1f;
        }
    }

    /// <summary>
    /// Like ShowDragonFrames, but locked slots that are not semi-transparent stay disabled, and the
    /// delay grows only for slots actually shown.
    /// </summary>
    private void ShowAbilityFrames()
    {
        float delay = 0f;
        for (int i = 0; i < dragonFramesList.Count; i++)
        {
            if (dragonFramesList[i].Data.IconState == DragonItemIconState.LockIcon && dragonFramesList[i].Data.VisibilityState != DragonItemVisibleState.SemiTransparent)
            {
                dragonFramesList[i].Disable();
            }
            else
            {
                dragonFramesList[i].SetVisibilityState(dragonFramesList[i].Data.VisibilityState);
                dragonFramesList[i].PlayButtonShowAnim(delay);
                dragonFramesList[i].Enable();
                delay += 0.1f;
            }
        }
    }

    private void HideAbilityFrames()
    {
        for (int i = 0; i < dragonFramesList.Count; i++)
        {
            dragonFramesList[i].Disable();
        }
    }
    #endregion

    #region Banner and eggs

    /// <summary>
    /// After a successful load with no sprite, and while the form is open, the banner URL is
    /// requested again; a failed load hides the banner image.
    /// </summary>
    private void OnImageLoadingComplete(bool success)
    {
        if (success)
        {
            if (IsOpen && imageLoader.Image.sprite == null)
            {
                imageLoader.Url = formManager.GetBannerImagePath("dragons_frame");
            }
        }
        else
        {
            imageLoader.Image.enabled = false;
        }
    }

    /// <summary>
    /// True when any plain egg or any bonus egg count is above zero; with an empty bonus list, only
    /// the plain count matters.
    /// </summary>
    private bool HaveDragonEggs()
    {
        bool hasBonusEggs = false;
        for (int i = 0; i < formManager.BonusEggs.Count; i++)
        {
            if (formManager.BonusEggs[i] > 0)
            {
                hasBonusEggs = true;
                break;
            }
        }
        return formManager.Eggs > 0 || hasBonusEggs;
    }

    /// <summary>
    /// The labels are shown only for two of the network types in the config; any other network
    /// hides them regardless of value. With bonus eggs at index 9 or 8, that label shows 100% and
    /// the others are cleared. With no bonus eggs, the fixed texts are shown. A non-empty bonus
    /// list without either index leaves the texts unchanged.
    /// </summary>
    private void SetFakePercentVisible(bool value)
    {
        value = value && (config.NetworkType == SocialNetworks.Mixi || config.NetworkType == SocialNetworks.Mobage);
        if (value)
        {
            if (formManager.BonusEggs.Count > 0)
            {
                int fullIndex = -1;
                if (formManager.BonusEggs[9] > 0)
                {
                    fullIndex = 9;
                }
                else if (formManager.BonusEggs[8] > 0)
                {
                    fullIndex = 8;
                }

                if (fullIndex >= 0)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        if (fakePercents[i] != null)
                        {
                            fakePercents[i].text = i == fullIndex ? "100%" : string.Empty;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < 10; i++)
                {
                    if (fakePercents[i] != null)
                    {
                        fakePercents[i].text = FAKE_PERCENTS[i];
                    }
                }
            }
        }

        if (FakePercentage != null)
        {
            FakePercentage.gameObject.SetActive(value);
        }
    }

    #endregion

    #region Form lifecycle

    /// <summary>
    /// Prepares the form on open. It closes the click gate, reloads the banner if needed, redraws
    /// from the manager's dragons and egg, and starts the hatch when an egg is waiting. It also
    /// restores a saved Abilities view, plays the slot show when not in Abilities, and queues the
    /// egg-prize box when the message box's second argument reads true. ShowReady later reopens the
    /// gate.
    /// </summary>
    public override void Enable()
    {
        base.Enable();

        if (imageLoader.InProgress || imageLoader.Image.sprite == null)
        {
            imageLoader.Url = formManager.GetBannerImagePath("dragons_frame");
        }

        isClosing = false;
        isInAnimation = true;

        OnDragonsDataNotify(DragonsManager.Instance.DragonsDictionary, DragonsManager.Instance.DragonEgg);

        if (data != null && data.IsEgg)
        {
            didWinNewEgg = true;
            PlayEggFx();
        }

        if (savedDragon != -1)
        {
            // Written to the field, not the property, so the Abilities show runs only once, from
            // ShowReady's OnFormStateChange.
            currentFormState = FormState.Abilities;
            // savedDragon holds an element, which is also the slot index of that dragon.
            data.CentralDragonData = dragonFramesList[savedDragon].Data.Dragon;
            Data = data;
            savedDragon = -1;
        }

        if (CurrentFormState != FormState.Abilities)
        {
            ShowDragonFrames();
        }

        bool showEggPrize = messageBox.args != null && messageBox.args.Length > 1 && Convert.ToBoolean(messageBox.args[1]);
        if (showEggPrize)
        {
            nextMessageBox = MessageBoxType.EggPrize;
        }

        // Percentages stay hidden during the show and are turned on by ShowOwnedEggs in ShowReady.
        SetFakePercentVisible(false);
        SetCenterEgg();
    }

    /// <summary>
    /// On close, resets to Default, saves the slot dictionary and asks the manager for fresh server
    /// data. All three steps are skipped while data is null.
    /// </summary>
    public override void Disable()
    {
        base.Disable();

        if (data != null)
        {
            ResetFrame();
            SaveDragonsData();
            DragonsManager.Instance.RequestDragonsServerData();
        }
    }

    /// <summary>
    /// Records the state to return to and stops the egg effect and level-up animations. It also
    /// resets the advanced tutorial if it is in one of the three egg message steps. isClosing
    /// suppresses the feeding tutorial step for the rest of the close.
    /// </summary>
    public override void OnHideStart()
    {
        if (ignoreAbilitiesBackButton)
        {
            prevFormState = FormState.Default;
        }
        else
        {
            prevFormState = currentFormState;
        }
        ignoreAbilitiesBackButton = false;

        if (currentFormState == FormState.Abilities)
        {
            HideAbilityFrames();
        }

        isClosing = true;
        didWinNewEgg = false;

        if (eggOpenFx != null)
        {
            eggOpenFx.Stop();
        }

        StopLevelUpAnimations();

        var tutorialState = TutorialManager.Instance.LastAdvTutorialState;
        if (tutorialState == AdvancedTutorialStates.EggSecondMessage || tutorialState == AdvancedTutorialStates.EggHideFirstMessage || tutorialState == AdvancedTutorialStates.EggFirstMessage)
        {
            TutorialManager.Instance.ResetAdvencedStates();
        }

        base.OnHideStart();
    }

    /// <summary>
    /// Runs after the hide animation. Reset tears down animations, breathing stops, and the egg and
    /// buy UI are hidden. If the form was closed from the Abilities view, the Dragons message box
    /// opens.
    /// </summary>
    public override void HideReady()
    {
        Reset();
        EndEggBreathingAnimation();
        NewEggRoot.gameObject.SetActive(false);
        buyEggButton.gameObject.SetActive(false);

        base.HideReady();

        if (prevFormState == FormState.Abilities)
        {
            formManager.OpenMessageBox(MessageBoxType.Dragons);
        }
        prevFormState = FormState.Default;
    }

    /// <summary>
    /// Runs after the show animation. It re-applies the current state and shows owned eggs when no
    /// egg is hatching. The click gate reopens unless a won egg is still being handled, and the buy
    /// button appears only when no eggs remain, nothing was won, the Abilities view is not open and
    /// no advanced tutorial is active.
    /// </summary>
    public override void ShowReady()
    {
        base.ShowReady();

        OnFormStateChange(currentFormState);

        if (data != null && !data.IsEgg)
        {
            ShowOwnedEggs();
        }

        if (!didWinNewEgg)
        {
            isInAnimation = false;
        }

        if (!HaveDragonEggs() && !didWinNewEgg && currentFormState != FormState.Abilities && !TutorialManager.Instance.IsAdvTutorialActive)
        {
            BuyEggButtonShowAnimation();
        }
        else
        {
            buyEggButton.gameObject.SetActive(false);
        }
    }

    #endregion
}
