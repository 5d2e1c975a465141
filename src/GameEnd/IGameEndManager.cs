/*
 * Contract for ending a game, the tutorial or an endless run.
 */
namespace GameEnd
{
    public interface IGameEndManager
    {
        void EndGame(bool isWon, bool artificialMaxScore = false);
        void EndTutorial();
        void EndEndless();
    }
}
