/*
 * Passes achievement step increments, by id, straight on to the achievements service.
 */
using Services;

public class Achievements
{
    public void IncrementAchievement(string id, int steps)
    {
        AchievementsService.IncrementAchievement(id, steps);
    }
}
