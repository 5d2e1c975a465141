/*
 * Contract for scoring a route: current and maximum scores kept apart from the money goal, a
 * rule-violator penalty, assessment at game end, overlay bar and stats updates, and a percentage
 * and char note once assessed.
 */
using System.Collections;

namespace Routes.Assessment
{
    public interface IAssessmentManager
    {
        bool IsEndless { get; }
        bool IsNight { get; }
        void IncreaseMaxScoreWithoutMoneyGoal(float score);
        void IncreaseCurrentScoreWithoutMoneyGoal(float score);
        void DeductRuleViolatorsPenalty();
        void InitializeAssessment(bool isGameWon, bool artificialMaxScore = false);
        IEnumerator ShowPeriodicAssessmentBarAfterTime(float time);
        void UpdateInfoOverlayAssessmentBar();
        void UpdateInfoOverlayStats();
        float ScorePercentage { get; }
        char Note { get; }
        bool IsAssessed { get; }
        void SetMaxScore();
        bool RouteTutorialWindowActive { get; }
    }
}
