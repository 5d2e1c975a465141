/*
 * Runs endless mode. It builds a loop of track chunks at fixed locations, spawns and removes
 * chunks by index on request, times the run and counts survived stops. Slots at every quarter of
 * the location list get a random corner chunk. The other slots get a random straight chunk whose
 * route type differs from the previous straight, and its bus stop gets a passenger count from a
 * table indexed by how many straights came before. The assessed run is written once to the
 * last-run and best-run save records. It registers in a socket in Awake and shows a tutorial until
 * that has been completed once.
 */
using System.Collections;
using System.Linq;
using Bus.Stops;
using DataPersistance;
using Menus;
using Passengers;
using Routes.Assessment;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Endless
{
    public class EndlessManager : MonoBehaviour, IEndlessManager, IDataPersistance
    {
        [SerializeField] private EndlessManagerSocket endlessManagerSocket;
        [SerializeField] private AssessmentManagerSocket assessmentManagerSocket;

        [SerializeField] private Transform[] chunkLocations;
        /// <summary>
        /// Route type of the last straight chunk spawned, or null before the first one; it keeps
        /// two straights of the same type from following each other.
        /// </summary>
        private RouteType? _prevStraightChunkRouteType;
        [SerializeField] private GameObject[] straightChunksPrefabs;
        [SerializeField] private GameObject[] cornerChunksPrefabs;
        private GameObject[] _chunks;
        [SerializeField] private IndecesRotationsY[] indecesRotationsY;
        /// <summary>
        /// Locations per side of the loop, chunkLocations.Length / 4; indices that are multiples of
        /// it get corner chunks, so 16 locations gives 4, and 0, 4, 8 and 12 are corners.
        /// </summary>
        private int _cornerDivisor;

        [SerializeField] private int busStopsPerSide;
        [SerializeField] private ChunkIndexPassengersAmount[] chunkIndexPassengersAmounts;
        [SerializeField] private int initialChunks;
        /// <summary>
        /// Counts straight chunks spawned so far; it numbers the bus stops and picks the
        /// passenger-table row.
        /// </summary>
        private int _straightChunkCounter;

        [SerializeField] private float straightChunkDistance;
        [SerializeField] private float cornerChunkDistance;

        private int _stopsSurvived;
        private float _timeSpent;
        private int _highscoreStopsSurvived;
        private float _highscoreScorePercentage;
        private bool _runSaved;

        [SerializeField] private TMPro.TMP_Text stopsSurvivedTMP;
        [SerializeField] private TMPro.TMP_Text highscoreStopsSurvivedTMP;
        [SerializeField] private TMPro.TMP_Text timeSpentTMP;

        [SerializeField] private GameObject endlessTutorialPanel;
        [SerializeField] private GameObject endlessTutorialFirstWindow;
        [SerializeField] private PauseMenu pauseMenu;
        [SerializeField] private InputActionReference proceedAction;

        /// <summary>
        /// Rebuilt on every access from the chunks now present, in slot order, skipping emptied
        /// slots and chunks without a stop.
        /// </summary>
        public System.Collections.Generic.List<BusStop> BusStops => _chunks
            .Where(chunk => chunk != null && chunk.GetComponent<EndlessChunk>().BusStop != null)
            .Select(chunk => chunk.GetComponent<EndlessChunk>().BusStop).ToList();

        public int BusStopsPerSide => busStopsPerSide;

        public float StraightChunkDistance => straightChunkDistance;
        public float CornerChunkDistance => cornerChunkDistance;

        public int StopsSurvived => _stopsSurvived;
        public float TimeSpent => _timeSpent;
        public int HighscoreStopsSurvived => _highscoreStopsSurvived;

        private void Awake()
        {
            endlessManagerSocket.Instance = this;
        }

        private void Start()
        {
            _stopsSurvived = 0;
            _timeSpent = 0f;
            _chunks = new GameObject[chunkLocations.Length];
            _cornerDivisor = chunkLocations.Length / 4;

            SpawnInitialChunks();

            // PlayerPrefs returns 0 for a key that was never set, so the tutorial shows until
            // ShowEndlessTutorial stores 1.
            if (PlayerPrefs.GetInt("showedEndlessTutorial") == 0)
            {
                StartCoroutine(ShowEndlessTutorial());
            }
        }

        private void Update()
        {
            // The run clock stops once the run is assessed.
            if(assessmentManagerSocket.Instance.IsAssessed) return;

            _timeSpent += Time.deltaTime;
            // Both checks run every frame past their threshold, so past 3600 s both achievements
            // are requested each frame.
            if (_timeSpent >= 3600f)
            {
                SteamManager.Instance.UnlockAchievement("ACH_ENDLESS_60_MINUTES");
            }

            if (_timeSpent >= 1800f)
            {
                SteamManager.Instance.UnlockAchievement("ACH_ENDLESS_30_MINUTES");
            }
        }

        private void SpawnInitialChunks()
        {
            // The initial chunks fill locations 0 to initialChunks - 1, each turned by the
            // matching entry in indecesRotationsY.
            for (var i = 0; i < initialChunks; i++)
            {
                SpawnChunk(i, chunkLocations[i].position,
                    Quaternion.Euler(0f, indecesRotationsY[i].rotationY, 0f), chunkLocations[i]);
            }
        }

        /// <summary>
        /// Spawns in the order given, so straight-chunk numbering and route-type alternation follow
        /// that order too.
        /// </summary>
        public void SpawnChunksByIndeces(int[] indeces)
        {
            foreach (var index in indeces)
            {
                var chunkLocation = chunkLocations[index];

                SpawnChunk(index, chunkLocation.position,
                    Quaternion.Euler(0f, indecesRotationsY[index].rotationY, 0f),
                    chunkLocation);
            }
        }

        private void SpawnChunk(int index, Vector3 position,
            Quaternion rotation, Transform parent)
        {
            GameObject prefab;

            if (index % _cornerDivisor == 0)
            {
                prefab = cornerChunksPrefabs[Random.Range(0, cornerChunksPrefabs.Length)];
            }
            else
            {
                var validChunks = new System.Collections.Generic.List<GameObject>(straightChunksPrefabs);
                if (_prevStraightChunkRouteType.HasValue)
                {
                    // Keeps only prefabs whose route type differs from the previous straight.
                    validChunks = straightChunksPrefabs.Where(scp =>
                        scp.GetComponent<EndlessChunk>().RouteType != _prevStraightChunkRouteType).ToList();
                }

                prefab = validChunks[Random.Range(0, validChunks.Count)];
            }

            var chunkGo = Instantiate(prefab, position, rotation, parent);
            _chunks[index] = chunkGo;
            var endlessChunk = chunkGo.GetComponent<EndlessChunk>();

            // If it's a straight chunk
            if (!endlessChunk.IsCorner)
            {
                // The counter is clamped to the table's last row, so every later stop gets that
                // amount; with 3 rows, the fifth straight (counter 4) uses row 2.
                var passengersIndex = Mathf.Clamp(_straightChunkCounter, 0, chunkIndexPassengersAmounts.Length - 1);
                var passengersAmount = chunkIndexPassengersAmounts[passengersIndex].passengersAmount;
                endlessChunk.BusStop.SetPassengersAmounts(passengersAmount, passengersAmount);
                endlessChunk.BusStop.Index = _straightChunkCounter;
                _straightChunkCounter++;
                _prevStraightChunkRouteType = endlessChunk.RouteType;
            }
        }

        public void RemoveChunksByIndeces(int[] indeces)
        {
            foreach (var index in indeces)
            {
                var chunkToRemove = _chunks[index];
                if (chunkToRemove != null)
                {
                    // The object is destroyed 5 seconds later, but the slot is freed at once, so a
                    // new chunk can take this index right away.
                    Destroy(chunkToRemove, 5f);
                    _chunks[index] = null;
                }
            }
        }

        public void SetStopsSurvived(int stopsSurvived)
        {
            _stopsSurvived = stopsSurvived;
            // Only an exact count of 30 or 60 requests an achievement, so callers that skip over
            // those values never trigger it.
            if (stopsSurvived == 30)
            {
                SteamManager.Instance.UnlockAchievement("ACH_ENDLESS_30_STOPS");
            }
            else if (stopsSurvived == 60)
            {
                SteamManager.Instance.UnlockAchievement("ACH_ENDLESS_60_STOPS");
            }
        }

        public void InitializeEndScreenStats()
        {
            stopsSurvivedTMP.text = _stopsSurvived.ToString();
            // Shows the current run when it equals or beats the loaded best, otherwise the loaded
            // best.
            highscoreStopsSurvivedTMP.text = _stopsSurvived >= _highscoreStopsSurvived
                ? _stopsSurvived.ToString()
                : _highscoreStopsSurvived.ToString();

            // Seconds are truncated before formatting, so 3725.8 s shows as 1:02:05.
            var timeSpent = System.TimeSpan.FromSeconds((int)_timeSpent);
            timeSpentTMP.text =
                $"{timeSpent.Hours:D1}:{timeSpent.Minutes:D2}:{timeSpent.Seconds:D2}";
        }

        /// <summary>
        /// Keeps only the best run's stops and score; these drive the end screen and the record
        /// check in SaveData.
        /// </summary>
        public void LoadData(GameData data)
        {
            _highscoreStopsSurvived = data.HighscoreEndlessData.StopsAmount;
            _highscoreScorePercentage = data.HighscoreEndlessData.Score;
        }

        public void SaveData(ref GameData data)
        {
            // Nothing is saved before assessment, so a run left early leaves last and best data
            // untouched. The run is saved once, when assessed, as the end panel shows it: the bus
            // drives on after the end, so the stops and the score would drift in later saves.
            if(!assessmentManagerSocket.Instance.IsAssessed || _runSaved) return;
            _runSaved = true;

            data.LastEndlessData.Note = assessmentManagerSocket.Instance.Note;
            data.LastEndlessData.Score = assessmentManagerSocket.Instance.ScorePercentage;
            data.LastEndlessData.StopsAmount = _stopsSurvived;
            data.LastEndlessData.TimeSpent = _timeSpent;

            // More stops win, and equal stops win only with a higher score percentage; against a
            // best of 20 stops at 80, a run of 20 at 85 replaces it, while 19 at 99 does not.
            if (_stopsSurvived > _highscoreStopsSurvived ||
                _stopsSurvived == _highscoreStopsSurvived &&
                assessmentManagerSocket.Instance.ScorePercentage > _highscoreScorePercentage)
            {
                data.HighscoreEndlessData.Note = assessmentManagerSocket.Instance.Note;
                data.HighscoreEndlessData.Score = assessmentManagerSocket.Instance.ScorePercentage;
                data.HighscoreEndlessData.StopsAmount = _stopsSurvived;
                data.HighscoreEndlessData.TimeSpent = _timeSpent;
            }
        }

        /// <summary>
        /// Pauses the game under the tutorial and ignores input for one real-time second,
        /// unaffected by time scale. It then waits for the proceed action before resuming and
        /// storing the flag.
        /// </summary>
        private IEnumerator ShowEndlessTutorial()
        {
            endlessTutorialPanel.SetActive(true);
            endlessTutorialFirstWindow.SetActive(true);
            pauseMenu.PauseGame(false);

            yield return new WaitForSecondsRealtime(1f);
            yield return new WaitUntil(() => proceedAction.action.WasPerformedThisFrame());

            pauseMenu.ResumeGame();

            endlessTutorialPanel.SetActive(false);
            endlessTutorialFirstWindow.SetActive(false);
            PlayerPrefs.SetInt("showedEndlessTutorial", 1);
        }
    }
}
