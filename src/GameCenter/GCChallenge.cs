namespace GameCenter
{
    /// <summary>
    /// A challenge the player picked, with the score it is about.
    /// </summary>
    public class GCChallenge
    {
        public GCScore Score { get; set; }

        public override string ToString()
        {
            return "GCChallenge, score " + Score;
        }
    }
}
