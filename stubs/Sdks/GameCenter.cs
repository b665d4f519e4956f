// Stand-in for the Game Center / Play Games types the game's GameCenter layer passes around.
namespace GameCenter
{
    public enum AchievementType
    {
        binary,
        incremental
    }

    public enum GameCenterScreenType
    {
        Achievements
    }

    public enum GameCenterTimeScope
    {
    }

    public class GCPlayer
    {
    }

    public class GCScore
    {
    }

    public class GCAchievement
    {
        public string Id { get; set; }
        public AchievementType Type { get; set; }
        public int CurrentSteps { get; set; }
        public int TotalSteps { get; set; }

        public override string ToString()
        {
            return "GCAchievement " + Id + ", " + Type + ", " + CurrentSteps + "/" + TotalSteps;
        }
    }
}
