using System.Collections;

namespace GameCenter
{
    /// <summary>
    /// Turns the server's "achievementsStatistics" into achievement reports for PlayContext.
    /// </summary>
    internal static class GCAchievmentsManager
    {
        /// <summary>
        /// data["achievements"] lists {id, current, total}. A total of 1 or less is a binary
        /// achievement, reported once current reaches 1; a larger total is incremental and sends
        /// its steps.
        /// </summary>
        public static void ParseAchievementsData(Hashtable data)
        {
            ArrayList achievements = data["achievements"] as ArrayList;
            if (achievements == null)
            {
                return;
            }

            foreach (object item in achievements)
            {
                Hashtable entry = item as Hashtable;
                if (entry == null)
                {
                    continue;
                }

                GCAchievement achievement = new GCAchievement();
                achievement.Id = entry.TryGet("id", string.Empty);
                achievement.CurrentSteps = entry.TryGet("current", 0);
                achievement.TotalSteps = entry.TryGet("total", 0);
                achievement.Type = achievement.TotalSteps > 1 ? AchievementType.incremental : AchievementType.binary;

                if (achievement.Type == AchievementType.binary && achievement.CurrentSteps < 1)
                {
                    continue;
                }

                PlayContext.instance.ReportAchievement(achievement);
            }
        }
    }
}
