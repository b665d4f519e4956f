namespace Events
{
    /// <summary>
    /// Events sent through EventDispatcher.
    /// </summary>
    public enum EventId
    {
        // Parameters: the login id, the friend list (List<string>).
        GameEnter,
        // Parameter: the RatingType received.
        RatingReceivedFromServer,
        // Parameter: the RatingType of the special event rating received.
        GameEventRatings,
        // Parameter: the TournamentsManager.TournamentsRatingType received.
        TournamentReceivedFromServer,
        // Parameter: the sale's seconds left (int).
        SaleInfoReceived,
        // Parameter: the chosen dragon's id (int), or -1 when the choice was cancelled.
        DragonDefenseChosen
    }
}
