/*
 * Drives building, repair, dragon attack, shielded attack and steal sequences on islands through
 * one static state value that Update advances once per frame. StartBuild and StartRepair queue a
 * timed sequence: dust and builder effects, a hidden build, a rebuild with shine, then a medal
 * flying to the info panel. The attack, shield and steal starters hand off to a dragon effect
 * whose completion event moves the state on. After a build, GoToIsland and CheckDeferredIslandShow
 * decide whether the move to the next island is shown now, postponed until the camera settles on
 * the island, or held for ShowDelayedNewIslandCongratulations. Deadlines are absolute Time.time
 * values in stateWaitTime, shared by whichever sequence is active, so starting a new sequence
 * overwrites the previous one's state and timing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finish (0) is the idle value; the others group into the timed build steps, the move to the next
/// island, and wait/finish pairs for an attack, a steal and a shielded attack.
/// </summary>
enum IslandBuildingState
{
    Finish = 0,
    WaitStart,
    StartBuild,
    ProcessBuild,
    WaitBuildShine,
    WaitFireworks,


    /// <summary>
    /// MoveIsland and WaitMoveIsland have no case in Update, so the switch leaves them unchanged
    /// until HideForms, a start method or a dragon handler assigns another value.
    /// </summary>
    MoveIsland,
    WaitMoveIsland,

    WaitAttackFinish,
    AttackFinish,


    WaitStealFinish,
    StealFinish,

    WaitAttackShieldFinish,
    AttackShieldFinish
};

class IslandBuildingManager : IGameManager
{
    /// <summary>
    /// Delays in seconds added to Time.time: 0.3 before the dust appears, 2 for the hidden build, 1
    /// for the shine.
    /// </summary>
    private const float START_WAIT_TIME = 0.3f;
    private const float BUILD_WAIT_TIME = 2f;
    private const float WAIT_SHINE_TIME = 1f;
    private const float SHIELD_WAIT_TIME = 1.8f;
    /// <summary>
    /// The medal effect's z is set this far from the island root's z rather than using the
    /// building's own z.
    /// </summary>
    private const float SHIFT_Z = 1.5f;


    private IResourceManager resourceManager;
    private IPathBuilder pathBuilder;

    private AppConfig config;
    private FxManager fxManager;
    private BuildingType buildingType = BuildingType.None;

    /// <summary>
    /// Static, so every instance shares one state machine; Update, the start methods and the event
    /// handlers all overwrite this single value.
    /// </summary>
    private static IslandBuildingState State = IslandBuildingState.Finish;
    /// <summary>
    /// Absolute Time.time deadline compared with '&gt;', so any value below the current time, such
    /// as -1, counts as already passed.
    /// </summary>
    private float stateWaitTime;

    private IslandData islandData;

    private BuilderFxBehaviour builderEffect;
    private FxBehaviour buildingEffect;
    private GetMedalFxBehaviour	medalBeh;
    private Vector3 shieldPosition = Vector3.zero;

    private bool isRepair;

    /// <summary>
    /// Id of the island to move to, or -1 when no move is pending; GoToIsland sets -1 when the next
    /// island already has a built or broken building.
    /// </summary>
    private int goToIslandIndex = -1;
    /// <summary>
    /// Recomputed on each CheckDeferredIslandShow call; true holds the move back for
    /// ShowDelayedNewIslandCongratulations.
    /// </summary>
    private bool showDelayedNewIsland;
    /// <summary>
    /// Next island id kept apart from goToIslandIndex, which is reset to -1 elsewhere;
    /// ShowDelayedNewIslandCongratulations copies it back.
    /// </summary>
    private int nextIslandIndex = -1;
    /// <summary>
    /// Set by CompleteBuildInstant and consumed once in WaitBuildShine.
    /// </summary>
    private bool isInstantComplete;
    /// <summary>
    /// When true, the block at the top of Update hides the forms once the camera is settled on the
    /// island and the shop form has stopped animating.
    /// </summary>
    public bool IsDefferedShowNewIsland = false;

	/// <summary>
	/// Incremented by each StartBuild or StartRepair and stamped on the medal effect; starting at
	/// -1 makes the first build 0.
	/// </summary>
	private int buildProcessCounter = -1;
    private bool buildInProgress;
    /// <summary>
    /// Set by HideForms when the move to the next island begins; counts toward IsInProgress.
    /// </summary>
    public bool IsWaitNextIsland = false;
    public bool IsInited = false;
    public bool IsInProgress
    {
        get
        {
            // Busy while a build or repair runs, while IsInited is set, or once HideForms has
            // started a move.
            return this.buildInProgress || this.IsInited || this.IsWaitNextIsland;
        }
    }

    public IslandBuildingManager(IResourceManager resourceManager, IPathBuilder pathBuilder,
        ILogger logger, AppConfig config, FxManager fxManager)
        : base(logger)
    {
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.config = config;
        this.fxManager = fxManager;
    }

    public override void Start()
    {

    }

    public override void Update()
    {
        // Resumes a move postponed in ProcessBuild or WaitBuildShine: HideForms switches the state
        // to WaitFireworks before the switch below runs in this same frame.
        if (this.IsDefferedShowNewIsland && CameraBehaviour.Instance.CurrentPosition == CameraPositions.Island
            && !CameraBehaviour.Instance.IsInAnimation)
        {
            // если форма магазина еще не закрылась, то подождем, пока закроется
            if (FormManager.Instance.IsInAnimation(FormType.ShopForm))
            {
                return;
            }

            this.IsDefferedShowNewIsland = false;
            this.HideForms();
        }

        switch (State)
        {
            case IslandBuildingState.WaitStart:
                if (Time.time > this.stateWaitTime)
                {
                    Island island = IslandCollection.Instance.GetIsland(this.islandData.Id, IslandType.Main);
                    BuildingData data = this.islandData.GetBuilding(this.buildingType);

                    // Only repairs set the building before the old mesh is removed; new builds get
                    // their data set in ProcessBuild.
                    if (this.isRepair) island.SetBuilding(data);

                    island.RemoveIslandMesh(this.buildingType);

                    Vector3 effectPos = island.GetBuildingPos(this.buildingType);
                    // Both effects are parented to the island root so they share the island's
                    // transform.
                    this.buildingEffect = fxManager.CreateEffect("building_dust", effectPos);
                    this.buildingEffect.SetParent(island.GetRoot());

                    this.builderEffect = fxManager.CreateEffect("builder", effectPos) as BuilderFxBehaviour;
                    this.builderEffect.SetParent(island.GetRoot());

                    State = IslandBuildingState.StartBuild;
                }
                break;
            // Lasts a single frame: starts the hide animation and sets the 2 s deadline checked by
            // ProcessBuild.
            case IslandBuildingState.StartBuild:
                Island childIsland = IslandCollection.Instance.GetIsland(this.islandData.Id, IslandType.Main);
                childIsland.BuildingHideAnimation(this.buildingType);
                State = IslandBuildingState.ProcessBuild;
                this.stateWaitTime = Time.time + BUILD_WAIT_TIME;
                break;
            case IslandBuildingState.ProcessBuild:
                if (Time.time > this.stateWaitTime)
                {
                    Island island = IslandCollection.Instance.GetIsland(this.islandData.Id, IslandType.Main);
                    BuildingData data = this.islandData.GetBuilding(this.buildingType);

                    // If the building data is missing, the state stays ProcessBuild and this check
                    // repeats on every later frame.
                    if (data != null)
                    {
                        if (this.builderEffect != null)
                        {
                            this.builderEffect.CompleteBuild();
                        }

                        if (this.buildingEffect != null)
                        {
                            this.buildingEffect.Stop();
                        }

                        Vector3 effectPos = island.GetBuildingPos(this.buildingType);

                        // The shine replaces the stopped dust effect in the same field, so later
                        // Stop calls act on the shine.
                        this.buildingEffect = this.fxManager.CreateEffect("building_shine", effectPos);
                        this.buildingEffect.SetParent(island.GetRoot());

                        island.SetBuilding(data);
                        island.BuildingShowAnimation(this.buildingType);
                        State = IslandBuildingState.WaitBuildShine;
                        this.stateWaitTime = Time.time + WAIT_SHINE_TIME;

                        // Repairs usually end here without a medal, overwriting the WaitBuildShine
                        // assignment above: they either wait in WaitMoveIsland or go to Finish,
                        // and clear both build flags.
                        if (this.isRepair)
                        {
                            this.CheckDeferredIslandShow();

                            if (this.goToIslandIndex != -1 && !this.showDelayedNewIsland)
                            {
                                this.IsDefferedShowNewIsland = true;
                                State = IslandBuildingState.WaitMoveIsland;
                            }
                            else
                            {
                                State = IslandBuildingState.Finish;
                            }

                            this.buildInProgress = false;
                            this.isRepair = false;
                        }
                    }
                }
                break;
            case IslandBuildingState.WaitBuildShine:
                {
                    // Reached after the 1 s shine deadline, or at once from CompleteBuildInstant,
                    // whose -1 deadline has always passed.
                    if (Time.time > this.stateWaitTime)
                    {
                        this.buildInProgress = false;
                        Island island = IslandCollection.Instance.GetIsland(this.islandData.Id, IslandType.Main);
                        BuildingData data = this.islandData.GetBuilding(this.buildingType);
                        if (data != null)
                        {
                            // если нажали на кнопку мгновенного завершения постройки, то нужно принудительно завершить
                            // все эффекты построек, шедро спрятать й показать
                            if (isInstantComplete)
                            {
                                if (this.builderEffect != null)
                                {
                                    this.builderEffect.CompleteBuildInstant();
                                }

                                if (this.buildingEffect != null)
                                {
                                    this.buildingEffect.Stop();
                                }

                                // An instant completion can skip ProcessBuild, so the building is
                                // set and shown here instead.
                                island.SetBuilding(data);
                                island.BuildingShowAnimation(this.buildingType);

                                island.RefreshBuildingDecal(this.islandData.Id, this.buildingType, data.broken);

                                isInstantComplete = false;
                            }

                            Vector3 effectPos = island.GetBuildingPos(this.buildingType);
                            // Only z is replaced; x and y stay at the building so the medal starts
                            // above it.
                            effectPos.z = island.Root.position.z + SHIFT_Z;
                            this.medalBeh = fxManager.CreateEffect("get_medal", effectPos) as GetMedalFxBehaviour;
                            this.medalBeh.SetParent(island.GetRoot());
                            // Tags the medal with the current build number so onMedalMoveFinish
                            // can ignore medals from earlier builds.
                            this.medalBeh.Id = this.buildProcessCounter;

                            // The star's world position is converted into island-root local space,
                            // the same space as the medal's parent.
                            Vector3 starPos = FormManager.Instance.GetFormControlPosition(FormType.InfoPanelForm, "StarImage");
                            starPos = island.GetRoot().InverseTransformPoint(starPos);
                            // The first argument is true when the building's x is positive, e.g. x
                            // = 2.5 gives true, -1 gives false.
                            this.medalBeh.SetDirection(effectPos.x > 0, starPos, island.GetStarHolder().localPosition);
                            this.medalBeh.onBehaviorComplete += onMedalMoveFinish;

                            this.CheckDeferredIslandShow();
                            // With a pending, non-postponed move: if the camera is already at the
                            // island the forms hide now and the state becomes WaitFireworks;
                            // otherwise WaitMoveIsland waits for the block at the top of Update.
                            if (this.goToIslandIndex != -1 && !this.showDelayedNewIsland)
                            {
                                if (CameraBehaviour.Instance.CurrentPosition == CameraPositions.Island)
                                {
                                    HideForms();
                                }
                                else
                                {
                                    IsDefferedShowNewIsland = true;
                                    State = IslandBuildingState.WaitMoveIsland;
                                }
                            }
                            else
                            {
                                // With no move to show, MoveIsland is kept; onMedalMoveFinish does
                                // not set Finish for this state, so the next start method replaces
                                // it.
                                State = IslandBuildingState.MoveIsland;
                            }

                            // isRepair is still set here only when CompleteBuildInstant cut a
                            // repair short before ProcessBuild cleared it; with no pending move
                            // such a repair ends in Finish.
                            if (isRepair)
                            {
                                if (this.goToIslandIndex == -1)
                                {
                                    State = IslandBuildingState.Finish;
                                }
                                this.isRepair = false;
                            }


                        }
                    }
                }
                break;
            case IslandBuildingState.WaitFireworks:
                // Each frame away from the island pushes the deadline 1 s ahead, so the wait
                // restarts once the camera returns.
                if (CameraBehaviour.Instance.CurrentPosition != CameraPositions.Island)
                {
                    this.stateWaitTime = Time.time + 1f;
                    return;
                }

                // Until a pending, non-postponed move exists, the state stays WaitFireworks and
                // this block runs again each frame.
                if (Time.time > this.stateWaitTime)
                {
                    this.CheckDeferredIslandShow();

                    if (this.goToIslandIndex != -1 && !this.showDelayedNewIsland)
                    {
                        // Reports the finished island and its target, then flags one roulette
                        // prompt: like-app if the app is not rated, else the tournament prompt if
                        // not yet engaged.
                        FormManager.Instance.IslandComplete(this.islandData.Id, this.goToIslandIndex);

                        if (!FormManager.Instance.IsRateApp)
                        {
                            FormManager.Instance.ShowLikeAppOnRoulette = true;
                        }
                        else if (!FormManager.Instance.IsEngagedInTournament)
                        {
                            FormManager.Instance.ShowEngageTournamentOnRoulette = true;
                        }

                        State = IslandBuildingState.MoveIsland;
                        // Clearing the index marks the move as handled, so CompleteBuildInstant
                        // works again and later checks see no pending move.
                        this.goToIslandIndex = -1;
                    }
                }
                break;
            // Idle until the dragon's AttackComplete handler sets AttackFinish.
            case IslandBuildingState.WaitAttackFinish:
                break;
            case IslandBuildingState.AttackFinish:
                {
                    Island island = IslandCollection.Instance.GetIsland(this.islandData.Id, IslandType.Attack);
                    // A hit on an intact building marks it broken; a hit on an already broken one
                    // destroys it and sets level 0, so two attacks take a building from built to
                    // gone.
                    if (this.islandData.GetBuilding(this.buildingType).broken)
                    {
                        island.Destroy(this.buildingType);
                        this.islandData.GetBuilding(this.buildingType).level = 0;
                    }
                    else
                    {
                        island.Attack(this.buildingType);
                        this.islandData.GetBuilding(this.buildingType).broken = true;
                    }

                    Vector3 effectPos = island.GetBuildingPos(this.buildingType);
                    this.fxManager.CreateEffect("fountain_gold", effectPos);

                    State = IslandBuildingState.Finish;
                }
                break;
            // Idle until the dragon's StealComplete handler sets StealFinish.
            case IslandBuildingState.WaitStealFinish:
                break;
            case IslandBuildingState.StealFinish:

                // No island changes are made for a steal; the state returns to Finish one frame
                // after the completion event.
                State = IslandBuildingState.Finish;
                break;

            // Idle until the dragon's AttackComplete handler sets AttackShieldFinish.
            case IslandBuildingState.WaitAttackShieldFinish:
                break;
            case IslandBuildingState.AttackShieldFinish:
                // Uses the building position saved when the shielded attack started.
                this.fxManager.CreateEffect("shield_attack_blue", shieldPosition);
                State = IslandBuildingState.Finish;
                break;
        }
    }

    /// <summary>
    /// Reached from Update and from ShowDelayedNewIslandCongratulations; each call ends in
    /// WaitFireworks, which then waits for the camera and the 1 s deadline.
    /// </summary>
    private void HideForms()
    {
        this.IsWaitNextIsland = true;
        // резервный вариант на откючение камней, если эффект зависнет, то отключаем
        this.stateWaitTime = Time.time + 1f;
        State = IslandBuildingState.WaitFireworks;
        FormManager.Instance.HideSceneForms();
        FormManager.Instance.PlayShopAnim(false);
        IslandCollection.Instance.EnableLastLoadedIsland();
    }

    /// <summary>
    /// The first Update after 0.3 s runs WaitStart; any sequence already running is replaced
    /// because State and stateWaitTime are shared.
    /// </summary>
    public void StartBuild(IslandData data, BuildingType buildingType)
    {
        this.buildingType = buildingType;
        this.islandData = data;
        this.buildInProgress = true;
        this.buildProcessCounter++;
        this.stateWaitTime = Time.time + START_WAIT_TIME;
        State = IslandBuildingState.WaitStart;
    }

    /// <summary>
    /// Same set-up as StartBuild plus the repair flag, which sets the building before its mesh is
    /// removed and usually ends the sequence in ProcessBuild.
    /// </summary>
    public void StartRepair(IslandData data, BuildingType buildingType)
    {
        this.buildingType = buildingType;
        this.islandData = data;
        this.buildInProgress = true;
        this.buildProcessCounter++;
        this.stateWaitTime = Time.time + START_WAIT_TIME;
        State = IslandBuildingState.WaitStart;

        this.isRepair = true;
    }

    public void CompleteBuildInstant()
    {
        // Ignored while a move is pending; otherwise jumps to WaitBuildShine with an expired
        // deadline and runs Update at once, finishing effects and launching the medal within this
        // call.
        if (this.goToIslandIndex != -1) return;

        this.isInstantComplete = true;
        this.stateWaitTime = -1;
        State = IslandBuildingState.WaitBuildShine;
        this.Update();
    }

    /// <summary>
    /// Plays the dragon at a building on the attack-type island and waits in WaitAttackFinish;
    /// false marks an unshielded attack, and showResult is forwarded to the effect's ShowResult
    /// event.
    /// </summary>
    public FxBehaviour StartAttack(IslandData data, BuildingType type, Action showResult)
    {
        this.buildingType = type;
        this.islandData = data;

        Island island = IslandCollection.Instance.GetIsland(this.islandData.Id, IslandType.Attack);
        DragonAttackBehaviour dragon = this.fxManager.GetDragonAttackFxBehaviour() as DragonAttackBehaviour;
        dragon.SetAdditionalParams(fxManager, this.buildingType, island.GetBuildingPos(this.buildingType), false);
        dragon.AttackComplete += this.onDragonAttackComplete;
        dragon.ShowResult += showResult;
        dragon.Play();
        State = IslandBuildingState.WaitAttackFinish;

        return dragon;
    }

    private void onDragonAttackComplete(object sender, EventArgs e)
    {
        DragonAttackBehaviour dragon = sender as DragonAttackBehaviour;
        // Unsubscribing before the state change keeps a later completion from the same behaviour
        // from reaching this method again.
        dragon.AttackComplete -= this.onDragonAttackComplete;
        State = IslandBuildingState.AttackFinish;
    }

    /// <summary>
    /// Like StartAttack but with the shield flag true and no return value; the building position is
    /// stored for the effect in AttackShieldFinish.
    /// </summary>
    public void StartAttackShield(IslandData data, BuildingType type, Action showResult)
    {
        this.buildingType = type;
        this.islandData = data;

        Island island = IslandCollection.Instance.GetIsland(this.islandData.Id, IslandType.Attack);
        shieldPosition = island.GetBuildingPos(this.buildingType);
        DragonAttackBehaviour dragon = this.fxManager.GetDragonAttackFxBehaviour() as DragonAttackBehaviour;
        dragon.SetAdditionalParams(fxManager, this.buildingType, island.GetBuildingPos(this.buildingType), true);
        dragon.AttackComplete += this.onDragonAttackShieldComplete;
        dragon.ShowResult += showResult;
        dragon.Play();

        this.stateWaitTime = Time.time + SHIELD_WAIT_TIME;

        State = IslandBuildingState.WaitAttackShieldFinish;
    }

    private void onDragonAttackShieldComplete(object sender, EventArgs e)
    {
        DragonAttackBehaviour dragon = sender as DragonAttackBehaviour;
        dragon.AttackComplete -= this.onDragonAttackShieldComplete;
        State = IslandBuildingState.AttackShieldFinish;
    }

    /// <summary>
    /// Unlike the attack starters it leaves buildingType and islandData untouched; the island comes
    /// from the caller.
    /// </summary>
    public FxBehaviour StartSteal(bool result, SectorType stealType, Island island, Action showAvatarAnim)
    {
        DragonStealFxBehaviour dragon = this.fxManager.GetDragonStealFxBehaviour() as DragonStealFxBehaviour;
        dragon.StealComplete += this.onDragonStealComplete;
        dragon.SetParams(result, stealType, island, this.fxManager);
        dragon.Play();
        dragon.ShowAvatarBigFrame += showAvatarAnim;
        State = IslandBuildingState.WaitStealFinish;

        return dragon;
    }

    private void onDragonStealComplete(object sender, EventArgs e)
    {
        DragonStealFxBehaviour dragon = sender as DragonStealFxBehaviour;
        dragon.StealComplete -= this.onDragonStealComplete;
        State = IslandBuildingState.StealFinish;
    }

    public void GoToIsland(IslandData nextIslandData)
    {
        // Each building on the next island is checked; any with level above 0 or broken cancels
        // the move (index -1), while nextIslandIndex keeps the id.
        this.goToIslandIndex = nextIslandData.Id;
        this.nextIslandIndex = nextIslandData.Id;
        BuildingData[] buildings = nextIslandData.GetAllBuildings();

        // проверим зарвана ли постройка на след острове
        for (int i = 0; i < buildings.Length; i++)
        {
            if (buildings[i].level > 0 || buildings[i].broken)
            {
                this.goToIslandIndex = -1;
            }
        }

        this.CheckDeferredIslandShow();

        // Only positive ids count, so id 0 sends nothing; for id 4 the events carry "Island 4
        // completed" and "Island04".
        if (this.goToIslandIndex > 0)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("Achievement", string.Format("Island {0} completed", this.goToIslandIndex.ToString()));
            MonoSingleton<AnalyticsManager>.instance.SendEventPlaneScape("AchievementReached", parameters);
            MonoSingleton<AnalyticsManager>.instance.SendGoogleEvent("Gameplay", "AchievementReached", "Island" + string.Format("{0:00}", this.goToIslandIndex), 0);

            // Блокируем показ перехода на новый остров, если мы закончили последнюю постройку на текущем
            IslandCollection.Instance.DisableIslandOnLoad(IslandType.Main);
        }
    }

    // Проверка, что мы закончили постройку на предпоследнем острове и потому показывать анимацию перехода нужно отложить
    private void CheckDeferredIslandShow()
    {
        // The move is deferred only when the current island is the one before LastIslandId; when
        // LastIslandId is 10, only island 9 waits for the delayed show.
        if (this.goToIslandIndex > 0 && IslandCollection.Instance.GetCurrentIslandIndex() == IslandCollection.Instance.LastIslandId - 1)
        {
            // Both branches run on every call, so the flag reflects the current island and
            // goToIslandIndex at that moment rather than staying set.
            this.showDelayedNewIsland = true;
        }
        else
        {
            this.showDelayedNewIsland = false;
        }
    }

    // Показываем переход на новый остров, так как мы исследовали кораблик
    public void ShowDelayedNewIslandCongratulations()
    {
        // Needs the flag from CheckDeferredIslandShow and the player still on the island before
        // the last one.
        if (this.showDelayedNewIsland && IslandCollection.Instance.GetCurrentIslandIndex() == IslandCollection.Instance.LastIslandId - 1)
        {
            // Restores the target, makes it current in IslandCollection and FormManager, then
            // starts the move through HideForms.
            this.goToIslandIndex = this.nextIslandIndex;
            IslandCollection.Instance.CurrentIslandId = this.goToIslandIndex;

            FormManager.Instance.SetCurrentIslandData(this.nextIslandIndex);

            this.showDelayedNewIsland = false;

            this.HideForms();
        }
    }

    private void onMedalMoveFinish(object sender, EventArgs e)
    {
        GetMedalFxBehaviour beh = sender as GetMedalFxBehaviour;
        if (beh != null)
        {
            FormManager.Instance.ShowInfoPanelEffect();
            beh.onBehaviorComplete -= this.onMedalMoveFinish;

            // Every medal triggers the info panel effect, but only the newest build's medal may
            // end the state, and not during a move: if build 3's medal lands after build 4
            // started, 3 != 4 and the state is left alone.
            if (beh.Id == this.buildProcessCounter && State != IslandBuildingState.MoveIsland &&
                State != IslandBuildingState.WaitFireworks)
            {
                State = IslandBuildingState.Finish;
            }
        }
    }

    /// <summary>
    /// Runs when the garbage collector finalizes the instance, not from game code, and only logs
    /// that moment.
    /// </summary>
    ~IslandBuildingManager()
    {
        ILogger.Instance.Send("~IslandBuildingManager");
    }
}
