/*
 * Drives TutorialManager through a FormManager built around it, checking how a server state
 * restores the first tutorial and how the advanced steps are shown, skipped, closed and
 * remembered. Each test starts from TestSetup.Reset, since the managers keep static instances and
 * event subscriptions that would otherwise carry over from earlier tests. The forms object is
 * where the game's screens call in, so the tests make those same calls and read the tutorial's
 * state back from both objects.
 */
using System.Collections.Generic;
using Xunit;

public class TutorialManagerTests
{
    public TutorialManagerTests()
    {
        TestSetup.Reset();
    }

    private static FormManager Forms(TutorialManager tutorial)
    {
        // Only the tutorial manager is passed in and every other dependency is null, so these
        // tests touch only the tutorial paths of FormManager.
        return new FormManager(null, null, null, null, null, null, null, null, tutorial, null, null, null);
    }

    [Fact]
    public void TheServerStateRestoresTheFirstTutorialAndItsLastPhaseCompletesIt()
    {
        var tutorial = new TutorialManager();
        var forms = Forms(tutorial);
        var states = new List<TutorialState>();
        tutorial.OnChangeState += (s, e) => states.Add(tutorial.GetCurrentState());

        // An empty condition list with a mid-tutorial state puts the manager into restore mode,
        // and the tutorial still counts as unfinished.
        tutorial.UpdateState(new List<int>(), (int)TutorialState.PrepareToFormNameRestore);
        Assert.True(tutorial.RestoreInProgress);
        Assert.False(forms.isTutorialComplete);

        tutorial.SetStateTutorial(TutorialState.PreCompletePrepare);
        // From PreCompletePrepare one more phase reaches Complete, which raises a third state
        // change and marks the forms' tutorial as complete.
        tutorial.IncrimentPhase();

        Assert.Equal(new[] { TutorialState.PrepareToFormNameRestore, TutorialState.PreCompletePrepare, TutorialState.Complete }, states);
        Assert.True(forms.isTutorialComplete);
        // Completing starts the hint that follows the first tutorial.
        Assert.Equal(AdvancedTutorialStates.AfterFirstTutWaitSeconds, tutorial.LastAdvTutorialState);
    }

    [Fact]
    public void AdvancedStepsSkipTheServersConditionsAndATapClosesAMessage()
    {
        var tutorial = new TutorialManager();
        var forms = Forms(tutorial);
        var shown = new List<AdvancedTutorialStates>();
        tutorial.OnAdvancedEventState += (s, e) => shown.Add(((TutorialAdvEventArgs)e).AdvEventState);
        // ShieldAttack arrives in the server's list of conditions, yet the call for it below
        // raises no event, and ShieldGold is the first step to be shown.
        tutorial.UpdateState(new List<int> { (int)AdvancedTutorialStates.ShieldAttack }, (int)TutorialState.Complete);

        forms.CallTutorialAdvancedEventState(AdvancedTutorialStates.ShieldAttack, true);
        forms.CallTutorialAdvancedEventState(AdvancedTutorialStates.ShieldGold, true);
        // A running step takes only its next member or a hide, so this message is not shown.
        forms.CallTutorialAdvancedEventState(AdvancedTutorialStates.ShieldSpins, true);
        Assert.Equal(new[] { AdvancedTutorialStates.ShieldGold }, shown);
        Assert.True(forms.isAdvTutorialActive);

        // The tap is allowed while a message is up, and allowing it also ends the active step.
        Assert.True(forms.CanCloseAdvEvent());
        Assert.False(forms.isAdvTutorialActive);

        // Remembered once shown.
        forms.CallTutorialAdvancedEventState(AdvancedTutorialStates.ShieldGold, true);
        Assert.False(forms.isAdvTutorialActive);
    }

    [Fact]
    public void EachEggSectorFiresTheNextEggEvent()
    {
        var tutorial = new TutorialManager();
        var forms = Forms(tutorial);
        // The first tutorial is complete and the server lists no advanced steps, so every egg step
        // is still open.
        tutorial.UpdateState(new List<int>(), (int)TutorialState.Complete);

        // The calls RouletteForm makes for an egg sector, in its order.
        System.Action egg = () =>
        {
            forms.CallTutorialAdvancedEventState(AdvancedTutorialStates.Egg4Event, true);
            forms.CallTutorialAdvancedEventState(AdvancedTutorialStates.ThirdEggStart, true);
            forms.CallTutorialAdvancedEventState(AdvancedTutorialStates.SecondEgg, true);
            forms.CallTutorialAdvancedEventState(AdvancedTutorialStates.EggFirstMessage, true);
        };

        egg();
        Assert.Equal(AdvancedTutorialStates.EggFirstMessage, tutorial.LastAdvTutorialState);
        // The recorded advanced states are cleared between sectors, the way a new egg sector would
        // begin.
        forms.ResetAdvencedStates();

        egg();
        // On the second sector none of the four calls leaves a step active.
        Assert.False(forms.isAdvTutorialActive);

        egg();
        // The third sector moves on to its button step, and while that step runs the button may be
        // used.
        Assert.Equal(AdvancedTutorialStates.ThirdEggBreathBtn, tutorial.LastAdvTutorialState);
        Assert.True(forms.CanAdvUseBtn);
    }
}
