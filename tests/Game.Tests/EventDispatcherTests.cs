/*
 * Checks EventDispatcher's static subscriptions. Handlers of an event run in the order they
 * subscribed, and each gets the value passed to Send. Unsubscribe stops a handler even when
 * another handler calls it during the same Send. Each test removes every handler it added, because
 * the subscriptions outlive the test.
 */
using System.Collections.Generic;
using Events;
using Xunit;

public class EventDispatcherTests
{
    [Fact]
    public void HandlersRunInSubscriptionOrderWithTheSentParameters()
    {
        var seen = new List<string>();
        System.Action<EventInfo> first = e => seen.Add("first " + e.GetParameter(0));
        System.Action<EventInfo> second = e => seen.Add("second " + e.GetParameter(0));
        EventDispatcher.Subscribe(EventId.SaleInfoReceived, first, SubscribePriority.Normal);
        EventDispatcher.Subscribe(EventId.SaleInfoReceived, second);

        EventDispatcher.Send(EventId.SaleInfoReceived, 42);
        EventDispatcher.Unsubscribe(EventId.SaleInfoReceived, first);
        EventDispatcher.Send(EventId.SaleInfoReceived, 7);
        EventDispatcher.Unsubscribe(EventId.SaleInfoReceived, second);

        // 42 reaches both handlers; once first is removed, 7 reaches only second.
        Assert.Equal(new[] { "first 42", "second 42", "second 7" }, seen);
    }

    [Fact]
    public void AHandlerRemovedDuringSendDoesNotRun()
    {
        var seen = new List<string>();
        System.Action<EventInfo> later = e => seen.Add("later");
        // Declared before it is assigned so the lambda can refer to itself when it unsubscribes.
        System.Action<EventInfo> remover = null;
        remover = e =>
        {
            seen.Add("remover");
            EventDispatcher.Unsubscribe(EventId.GameEventRatings, later);
            EventDispatcher.Unsubscribe(EventId.GameEventRatings, remover);
        };
        EventDispatcher.Subscribe(EventId.GameEventRatings, remover);
        EventDispatcher.Subscribe(EventId.GameEventRatings, later);

        EventDispatcher.Send(EventId.GameEventRatings, 0);
        EventDispatcher.Send(EventId.GameEventRatings, 0);

        // later subscribed after remover, so it is removed before its turn in the first Send, and
        // the second Send finds no handlers left.
        Assert.Equal(new[] { "remover" }, seen);
    }
}
