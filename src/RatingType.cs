/// <summary>
/// Rating lists. SpecialEventRatingForm indexes its ribbon names by the value: Total, then Friends.
/// </summary>
public enum RatingType
{
    Total = 0,
    Friends = 1
}
