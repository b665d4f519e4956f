using System;
using System.Collections.Generic;

/// <summary>
/// Holds the tutorial's progress. The first-time tutorial is a TutorialState that TutorialForm
/// moves on one member at a time (IncrimentPhase) or makes jump (SetStateTutorial); it is done at
/// TutorialState.Complete. The advanced (in-game) tutorial is a chain of AdvancedTutorialStates
/// steps; LastAdvTutorialState is the step on screen and None when there is none.
/// The server's condition list names the advanced states the player has already been through;
/// a call made with checkMemory is skipped for those and remembered when it goes through.
/// </summary>
internal class TutorialManager
{
    private const int AUTO_SPIN_ROTATIONS = 50;

    /// <summary>
    /// Steps that only show a message. They open a step when none runs, and a tap or a spin
    /// closes them.
    /// </summary>
    private static readonly HashSet<AdvancedTutorialStates> Messages = new HashSet<AdvancedTutorialStates>
    {
        AdvancedTutorialStates.ShieldAttack, AdvancedTutorialStates.ShieldSpins, AdvancedTutorialStates.ShieldGold,
        AdvancedTutorialStates.NotEnoughMoney, AdvancedTutorialStates.DamAttackShowMes, AdvancedTutorialStates.DamSpinShowMes,
        AdvancedTutorialStates.DamGoldShowMes, AdvancedTutorialStates.DestAttackShowMes, AdvancedTutorialStates.DestSpinShowMes,
        AdvancedTutorialStates.DestGoldShowMes, AdvancedTutorialStates.NoAttackBuildShowMes, AdvancedTutorialStates.NoSpinBuildShowMes,
        AdvancedTutorialStates.NoGoldBuildShowMes, AdvancedTutorialStates.EvilDragonEatShieldMes, AdvancedTutorialStates.EvilDragonEatSpinsMes,
        AdvancedTutorialStates.CantBuildIsland, AdvancedTutorialStates.CantBuildSuperIsland, AdvancedTutorialStates.NewIslandSpins,
        AdvancedTutorialStates.PromocodePrize, AdvancedTutorialStates.PromocodeFail, AdvancedTutorialStates.RevengeError,
        AdvancedTutorialStates.ShowTournamentNotReadyMessage, AdvancedTutorialStates.ShowOfferMemberMessage
    };

    /// <summary>
    /// Other steps that open a chain when none runs. Steps of a running chain go through only as
    /// its next member (see CanFollow).
    /// </summary>
    private static readonly HashSet<AdvancedTutorialStates> Starts = new HashSet<AdvancedTutorialStates>
    {
        AdvancedTutorialStates.AfterFirstTutWaitSeconds, AdvancedTutorialStates.DayliBonusShowHand, AdvancedTutorialStates.EggFirstMessage,
        AdvancedTutorialStates.DragonEatingShow, AdvancedTutorialStates.InfoAttackSelect,
        AdvancedTutorialStates.IslandSwitchPreparing, AdvancedTutorialStates.PveEventPrepare, AdvancedTutorialStates.PvpEventWaitingToShow,
        AdvancedTutorialStates.GiftPepareEvent, AdvancedTutorialStates.EggGiftPrepareEvent, AdvancedTutorialStates.RevengeStart,
        AdvancedTutorialStates.FirstSuperIslandEnterToShop
    };

    /// <summary>
    /// Events that show nothing: they are only remembered, so checkMemory and Requires see them.
    /// </summary>
    private static readonly HashSet<AdvancedTutorialStates> Marks = new HashSet<AdvancedTutorialStates>
    {
        AdvancedTutorialStates.AttackFirstSector, AdvancedTutorialStates.GoldFirstSector, AdvancedTutorialStates.SpinFirstSector,
        AdvancedTutorialStates.AttackSuccessEvent, AdvancedTutorialStates.StillFirstGoldSuccessEvent, AdvancedTutorialStates.StillFirstSpinSuccessEvent,
        AdvancedTutorialStates.Egg4Event, AdvancedTutorialStates.SecondEgg, AdvancedTutorialStates.EggGiftSuccessEvent,
        AdvancedTutorialStates.GiftSuccessEvent, AdvancedTutorialStates.DefenceGold2Event, AdvancedTutorialStates.Build44EventSuccess,
        AdvancedTutorialStates.FirstIslandWasBuilded, AdvancedTutorialStates.SecondIslandGeted, AdvancedTutorialStates.SaveSuperIslandAfterEnter,
        AdvancedTutorialStates.SpinWheelBeforeAttack, AdvancedTutorialStates.Spins10ByForm, AdvancedTutorialStates.BuyFirstAbylity,
        AdvancedTutorialStates.DragonButtonShow, AdvancedTutorialStates.LikeGameForm, AdvancedTutorialStates.RateforeGameForm,
        AdvancedTutorialStates.RateforeGameFormNot, AdvancedTutorialStates.UserRatedForTheGame, AdvancedTutorialStates.UserRatedForTheGameNot,
        AdvancedTutorialStates.FirstArenasuccesfull
    };

    /// <summary>
    /// The egg sector calls Egg4Event, ThirdEggStart, SecondEgg and EggFirstMessage in that order;
    /// each needs the one before it remembered, so one egg after another fires the next of them.
    /// </summary>
    private static readonly Dictionary<AdvancedTutorialStates, AdvancedTutorialStates> Requires = new Dictionary<AdvancedTutorialStates, AdvancedTutorialStates>
    {
        { AdvancedTutorialStates.SecondEgg, AdvancedTutorialStates.EggFirstMessage },
        { AdvancedTutorialStates.ThirdEggStart, AdvancedTutorialStates.SecondEgg },
        { AdvancedTutorialStates.Egg4Event, AdvancedTutorialStates.ThirdEggStart }
    };

    private TutorialState state = TutorialState.None;

    private List<int> passed = new List<int>();

    private int rotations;

    public TutorialManager()
    {
        Instance = this;
    }

    public static TutorialManager Instance { get; private set; }

    /// <summary>
    /// Raised after every SetStateTutorial and IncrimentPhase; GetCurrentState gives the state.
    /// </summary>
    public event EventHandler OnChangeState;

    /// <summary>
    /// Raised with TutorialAdvEventArgs for each advanced step that goes through, None included.
    /// </summary>
    public event EventHandler OnAdvancedEventState;

    /// <summary>
    /// Raised by ResetAdvencedStates so the tutorial form ends the step on screen.
    /// </summary>
    public event EventHandler OnResetAdvencedEventState;

    public bool Complete
    {
        get { return state >= TutorialState.Complete; }
    }

    /// <summary>
    /// Set while a tutorial left part-way is being picked up again; TutorialForm clears it.
    /// </summary>
    public bool RestoreInProgress { get; set; }

    public AdvancedTutorialStates LastAdvTutorialState { get; private set; }

    public bool IsAdvTutorialActive
    {
        get { return LastAdvTutorialState != AdvancedTutorialStates.None; }
    }

    /// <summary>
    /// A third egg came while another step ran; TutorialForm starts its hint when the dragon
    /// eating hint hides.
    /// </summary>
    public bool WaitingThirdEgg { get; set; }

    /// <summary>
    /// Text for the step on screen, e.g. the prize of a promo code.
    /// </summary>
    public string CustomStringParam { get; set; }

    /// <summary>
    /// Steps whose hint asks for a swipe, so the camera may move.
    /// </summary>
    public bool CanSwipeInAdvTutorial
    {
        get
        {
            switch (LastAdvTutorialState)
            {
                case AdvancedTutorialStates.AfterFirstTutShowMessage:
                case AdvancedTutorialStates.AttackCantLineHand:
                case AdvancedTutorialStates.GoldCantLineHand:
                case AdvancedTutorialStates.SpinCantLineHand:
                case AdvancedTutorialStates.BuildTutLineHand:
                case AdvancedTutorialStates.DailyBonusHandExit:
                case AdvancedTutorialStates.IslandSwitchLineHandDownUp:
                case AdvancedTutorialStates.IslandSwitchLineHandUpDown:
                    return true;
            }

            return false;
        }
    }

    public bool IsPreparingPve
    {
        get { return LastAdvTutorialState == AdvancedTutorialStates.PveEventPrepare; }
    }

    /// <summary>
    /// The building chains, in which the shop stays usable.
    /// </summary>
    public bool IsBuildTask
    {
        get
        {
            return LastIn(AdvancedTutorialStates.AttackCantLineHand, AdvancedTutorialStates.SpinCantBuyComplete)
                || LastIn(AdvancedTutorialStates.BuildTutorialPrepair, AdvancedTutorialStates.BuildTutorialFinal);
        }
    }

    public bool IsTimeToBuildTutorial
    {
        get { return Complete && !IsAdvTutorialActive && !passed.Contains((int)AdvancedTutorialStates.BuildTutorialPrepair); }
    }

    /// <summary>
    /// False while the defence (PvE) chain shows the map, whose swipes it then ignores.
    /// </summary>
    public bool isCanUseChangeMap
    {
        get { return !LastIn(AdvancedTutorialStates.PveEventBlackBackStart, AdvancedTutorialStates.PveEventEnd); }
    }

    public TutorialState GetCurrentState()
    {
        return state;
    }

    /// <summary>
    /// The server's answer: the advanced states already passed and the first-time tutorial's state.
    /// A state between None and Complete is a tutorial left part-way, so a restore begins.
    /// </summary>
    public void UpdateState(List<int> conditionList, int initState)
    {
        passed = new List<int>(conditionList);
        RestoreInProgress = initState > (int)TutorialState.None && initState < (int)TutorialState.Complete;
        SetStateTutorial((TutorialState)initState);
    }

    public void SetStateTutorial(TutorialState newState)
    {
        state = newState;
        if (OnChangeState != null)
        {
            OnChangeState(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Moves to the next TutorialState. Reaching Complete this way starts the hint that follows
    /// the first tutorial.
    /// </summary>
    public void IncrimentPhase()
    {
        SetStateTutorial(state + 1);
        if (state == TutorialState.Complete)
        {
            CallAdvancedEventState(AdvancedTutorialStates.AfterFirstTutWaitSeconds, true);
        }
    }

    /// <summary>
    /// Puts an advanced step on screen if it may follow the current one (CanFollow). ThirdEggStart
    /// opens the first-ability hint at ThirdEggBreathBtn, or leaves it waiting while a step runs.
    /// </summary>
    public void CallAdvancedEventState(AdvancedTutorialStates advState, bool checkMemory = false)
    {
        AdvancedTutorialStates required;
        if (checkMemory && passed.Contains((int)advState)
            || Requires.TryGetValue(advState, out required) && !passed.Contains((int)required))
        {
            return;
        }

        if (Marks.Contains(advState))
        {
            passed.Add((int)advState);
            return;
        }

        if (advState == AdvancedTutorialStates.ThirdEggStart)
        {
            passed.Add((int)advState);
            WaitingThirdEgg = IsAdvTutorialActive;
            if (WaitingThirdEgg)
            {
                return;
            }

            advState = AdvancedTutorialStates.ThirdEggBreathBtn;
        }
        else if (!CanFollow(advState))
        {
            return;
        }

        if (checkMemory)
        {
            passed.Add((int)advState);
        }

        LastAdvTutorialState = advState;
        if (advState != AdvancedTutorialStates.None && FormManager.Instance != null)
        {
            FormManager.Instance.ShowTutorialForm();
        }

        if (OnAdvancedEventState != null)
        {
            OnAdvancedEventState(this, new TutorialAdvEventArgs { AdvEventState = advState });
        }
    }

    /// <summary>
    /// With no step on screen only a message or a chain's first step goes through. A running step
    /// is followed by None, a hide, or the member declared right after it; the attack-target
    /// steps follow each other in any order, and ThirdEggReset ends the first-ability chain.
    /// </summary>
    private bool CanFollow(AdvancedTutorialStates advState)
    {
        if (!IsAdvTutorialActive)
        {
            return Messages.Contains(advState) || Starts.Contains(advState);
        }

        return advState == AdvancedTutorialStates.None
            || advState == AdvancedTutorialStates.MessageHide
            || advState == AdvancedTutorialStates.HideAttackSpinGoldMessage
            || advState == LastAdvTutorialState + 1
            || LastIn(AdvancedTutorialStates.InfoAttackSelect, AdvancedTutorialStates.InfoAttackHide)
                && advState >= AdvancedTutorialStates.InfoAttackSelect && advState <= AdvancedTutorialStates.InfoAttackHide
            || advState == AdvancedTutorialStates.ThirdEggReset
                && LastIn(AdvancedTutorialStates.ThirdEggBreathBtn, AdvancedTutorialStates.ThirdEggHideThirdMsg);
    }

    /// <summary>
    /// Ends the step on screen: TutorialForm hides it, and LastAdvTutorialState goes back to None.
    /// </summary>
    public void ResetAdvencedStates()
    {
        if (OnResetAdvencedEventState != null)
        {
            OnResetAdvencedEventState(this, EventArgs.Empty);
        }

        LastAdvTutorialState = AdvancedTutorialStates.None;
    }

    /// <summary>
    /// Tells whether a player's action may leave the step on screen. A message, a hint on the
    /// attack or arena screen, the spin hint and a gift waiting for a login end on any action; the
    /// action that a step waits for (advState) moves that step on. Other steps keep the player
    /// where they are.
    /// </summary>
    public bool CanCloseAdvEvent(AdvancedTutorialStates advState)
    {
        if (!IsAdvTutorialActive)
        {
            return true;
        }

        if (advState != AdvancedTutorialStates.None && advState == LastAdvTutorialState)
        {
            CallAdvancedEventState(advState + 1);
            return true;
        }

        if (IsClosable())
        {
            ResetAdvencedStates();
            return true;
        }

        return false;
    }

    private bool IsClosable()
    {
        return Messages.Contains(LastAdvTutorialState)
            || LastAdvTutorialState == AdvancedTutorialStates.ClickOnRotateButton
            || LastAdvTutorialState == AdvancedTutorialStates.GiftPepareEvent
            || LastAdvTutorialState == AdvancedTutorialStates.EggGiftPrepareEvent
            || LastIn(AdvancedTutorialStates.InfoAttackSelect, AdvancedTutorialStates.InfoAttackHide)
            || LastIn(AdvancedTutorialStates.PvpEventWaitingToShow, AdvancedTutorialStates.PvpEventHideMessage);
    }

    /// <summary>
    /// Whether the spin and the lobby buttons work during the step: they close a message, and
    /// abandon the first-ability hint.
    /// </summary>
    public bool CanAdvUseBtn()
    {
        return IsClosable() || LastIn(AdvancedTutorialStates.ThirdEggBreathBtn, AdvancedTutorialStates.ThirdEggReset);
    }

    /// <summary>
    /// The daily bonus steps that wait for a tap on the key or a chest.
    /// </summary>
    public bool CanDailyBonusClick()
    {
        return LastAdvTutorialState == AdvancedTutorialStates.DayliBonusCallToClick
            || LastIn(AdvancedTutorialStates.DayliBonusShowMessage, AdvancedTutorialStates.DailyBonusClickBoxEffect);
    }

    /// <summary>
    /// The lobby button that the step points at: the dragons for the first egg, the map for the
    /// defence.
    /// </summary>
    public bool CanUseInWeb(SceneSelectorForm.SceneSelectorType type)
    {
        switch (type)
        {
            case SceneSelectorForm.SceneSelectorType.Dragon:
                return LastIn(AdvancedTutorialStates.EggFirstMessage, AdvancedTutorialStates.EggSecondMessage);
            case SceneSelectorForm.SceneSelectorType.Map:
                return IsPreparingPve;
        }

        return false;
    }

    /// <summary>
    /// During a step only the building of its chain may be bought; a message lets any through.
    /// </summary>
    public bool CheckBuy(BuildingType bType)
    {
        if (IsClosable() || LastIn(AdvancedTutorialStates.BuildTutorialPrepair, AdvancedTutorialStates.BuildTutorialFinal))
        {
            return true;
        }

        if (LastIn(AdvancedTutorialStates.AttackCantLineHand, AdvancedTutorialStates.AttackCantBuyComplete))
        {
            return bType == BuildingType.Gun;
        }

        if (LastIn(AdvancedTutorialStates.GoldCantLineHand, AdvancedTutorialStates.GoldCantBuyComplete))
        {
            return bType == BuildingType.Bank;
        }

        return LastIn(AdvancedTutorialStates.SpinCantLineHand, AdvancedTutorialStates.SpinCantBuyComplete) && bType == BuildingType.Spin;
    }

    /// <summary>
    /// The first tutorial's purchase is the attack building, where its hand points.
    /// </summary>
    public bool CheckBuildingTypeInTutorial(BuildingType buildingType)
    {
        return buildingType == BuildingType.Gun;
    }

    /// <summary>
    /// The hand points at the dragons button while the third egg's hint runs.
    /// </summary>
    public bool IsEventForThreeEgg()
    {
        return LastIn(AdvancedTutorialStates.ThirdEggHandMove, AdvancedTutorialStates.ThirdEggHandEffect);
    }

    /// <summary>
    /// The shop's head may be tapped in the building chains from the step that shows it on.
    /// </summary>
    public bool CanClickShopAdv()
    {
        return LastIn(AdvancedTutorialStates.AttackCantShowHandShop, AdvancedTutorialStates.AttackCantBuyComplete)
            || LastIn(AdvancedTutorialStates.GoldCantShowHandShop, AdvancedTutorialStates.GoldCantBuyComplete)
            || LastIn(AdvancedTutorialStates.SpinCantShowHandShop, AdvancedTutorialStates.SpinCantBuyComplete)
            || LastIn(AdvancedTutorialStates.BuildTutShowHandShop, AdvancedTutorialStates.BuildTutorialFinal);
    }

    public bool CanShowJoinFb()
    {
        return Complete && !IsAdvTutorialActive;
    }

    public bool CanShowDragonBtn()
    {
        return Complete;
    }

    public bool CanShowMapBtn()
    {
        return Complete;
    }

    public bool CanShowDailyBonusBtn()
    {
        return Complete;
    }

    /// <summary>
    /// Auto-spin is offered once the player has spun 50 times.
    /// </summary>
    public bool Is50Spins()
    {
        return rotations >= AUTO_SPIN_ROTATIONS;
    }

    /// <summary>
    /// Takes the rotation number of a spin; the first 50 are reported as the early-game funnel.
    /// </summary>
    public void SendEventToAnalytics(int count)
    {
        rotations = count;
        if (count <= AUTO_SPIN_ROTATIONS)
        {
            AnalyticsManager.instance.SendFlowEvent("FTUE", "Rotation" + count, null);
        }
    }

    private bool LastIn(AdvancedTutorialStates first, AdvancedTutorialStates last)
    {
        return LastAdvTutorialState >= first && LastAdvTutorialState <= last;
    }
}
