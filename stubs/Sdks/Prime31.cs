// Stand-in for Prime31's Game Center plugin: the score type the game's events carry.
namespace Prime31
{
    public class GameCenterScore
    {
    }
}
