/*
 * Event arguments that carry one AdvancedTutorialStates value to handlers.
 */
using System;

class TutorialAdvEventArgs : EventArgs
{
    public AdvancedTutorialStates AdvEventState { get; set; }
}
