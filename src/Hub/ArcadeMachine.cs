/*
 * Runs a small vertical-scrolling arcade game drawn inside a UI canvas, in which a trolleybus
 * steered by an input action collects passengers and dodges cars. Interact resets the difficulty
 * values and hands this object to the hub manager. ActivateInteraction then sets _inInteraction,
 * and the game waits on a start panel for a key press. Update runs the start and restart delay,
 * spawns passengers and cars at shrinking intervals, adds idle score and speeds up the road;
 * FixedUpdate moves the road, objects and trolleybus and tests rectangle overlaps. A car hitting
 * the trolleybus, or leaving mid-run, calls GameOver, which raises the high score that LoadData
 * and SaveData exchange with GameData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bus.Radio;
using Cinemachine;
using DataPersistance;
using Menus;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using Utils;

namespace Hub
{
    /// <summary>
    /// The three socket fields reach shared managers through their Instance property.
    /// </summary>
    public class ArcadeMachine : InteractableHubObject, IDataPersistance
    {
        [SerializeField] private HubManagerSocket hubManagerSocket;
        [SerializeField] private Localization.LocalizationManagerSocket localizationManagerSocket;
        [SerializeField] private DataPersistanceManagerSocket dataPersistanceManagerSocket;
        /// <summary>
        /// Gates all of Update and everything in FixedUpdate after the road scroll; set only by
        /// ActivateInteraction and cleared by DeactivateInteraction.
        /// </summary>
        private bool _inInteraction;
        private GameObject _interactor;
        [SerializeField] private AudioSource interactSound;
        [SerializeField] private AudioSource stopInteractSound;
        
        [Header("Trolleybus")]
        [SerializeField] private RectTransform trolleybusMoveRectTransform;
        /// <summary>
        /// Recorded in Start and restored by ResetGame, so each round starts the trolleybus at the
        /// same spot.
        /// </summary>
        private Vector3 _initialTrolleybusPosition;
        
        [Header("UI")]
        [SerializeField] private RectTransform canvasRectTransform;
        [SerializeField] private RectTransform objectsParentRectTransform;
        [SerializeField] private TMP_Text scoreTMP;
        /// <summary>
        /// Score of the current run; reset to zero by Start and ResetGame.
        /// </summary>
        private int _score;
        /// <summary>
        /// Best score, loaded from GameData and raised by GameOver when a run beats it.
        /// </summary>
        private int _highscore;

        [Header("Score")]
        [SerializeField] private int idleScoreAmount;
        [SerializeField] private float idleScoreInterval;
        /// <summary>
        /// Counts up in Update; each time it reaches idleScoreInterval it resets to zero and
        /// idleScoreAmount is added.
        /// </summary>
        private float _idleScoreTimer;
        [SerializeField] private int passengerCollectScoreAmount;

        [Header("Road")]
        [SerializeField] private float initialRoadMoveSpeed;
        /// <summary>
        /// Current scroll speed in canvas units per second, shared by road, passengers and cars.
        /// Example: initial 100, increment 10, max 300 reaches the cap after 20 seconds of play.
        /// </summary>
        private float _roadMoveSpeed;
        [SerializeField] private float maxRoadMoveSpeed;
        [SerializeField] private float roadMoveSpeedIncrement;
        [SerializeField] private GameObject roadObj;
        private RectTransform _roadRectTransform;
        /// <summary>
        /// MoveRoad snaps the road back here once its y falls to the negative of this value.
        /// </summary>
        private Vector2 _initialRoadPosition;

        [Header("Movement")]
        [SerializeField] private float moveTrolleybusSpeed;
        [SerializeField] private GameObject trolleybusObj;
        private RectTransform _trolleybusRectTransform;
        [SerializeField] private InputActionReference moveTrolleybusAction;

        /// <summary>
        /// Live passenger rects; an entry is destroyed and removed when it scrolls off, is
        /// collected, is hit by a car, or the game resets.
        /// </summary>
        private List<RectTransform> _passengersRectTransforms = new();
        [Header("Passengers")]
        [SerializeField] private GameObject passengerPrefab;
        [SerializeField] private Transform[] passengerSpawnLocations;
        [SerializeField] private float initialPassengerSpawnInterval;
        [SerializeField] private float passengerSpawnIntervalDecrement;
        [SerializeField] private float minPassengerSpawnInterval;
        /// <summary>
        /// Shrinks by passengerSpawnIntervalDecrement on each spawn, but never below
        /// minPassengerSpawnInterval.
        /// </summary>
        private float _passengerSpawnInterval;
        private float _passengerSpawnTimer;
        
        private List<RectTransform> _carsRectTransforms = new();
        [Header("Cars")]
        [SerializeField] private GameObject carPrefab;
        /// <summary>
        /// Bounds of a random extra speed added to the road speed, re-rolled for each car on every
        /// physics step.
        /// </summary>
        [SerializeField] private float carMinSpeedIncrease;
        [SerializeField] private float carMaxSpeedIncrease;
        [SerializeField] private Transform[] carSpawnLocations;
        [SerializeField] private float initialCarSpawnInterval;
        [SerializeField] private float carSpawnIntervalDecrement;
        [SerializeField] private float minCarSpawnInterval;
        private float _carSpawnInterval;
        private float _carSpawnTimer;
        
        private bool _gameStarted;
        private bool _gameOver;
        /// <summary>
        /// Becomes true once _canStartGameTimer reaches 0.25 seconds, so a key press at the moment
        /// a run ends or the machine opens is not taken as a start.
        /// </summary>
        private bool _canStartGame;
        private float _canStartGameTimer;
        [Header("UI")]
        [SerializeField] private GameObject startGamePanel;
        [SerializeField] private GameObject gameOverPanel;
        [SerializeField] private TMP_Text gameOverScoreTMP;
        [SerializeField] private TMP_Text gameOverHighscoreTMP;
        [SerializeField] private TMP_Text startGameHighscoreTMP;
        
        [Header("Sound")]
        [SerializeField] private AudioSource startGameSound;
        [SerializeField] private AudioSource gameOverSound;
        [SerializeField] private AudioSource collectPassengerSound;
        [SerializeField] private AudioSource trolleybusHitByCarSound;
        [SerializeField] private AudioSource passengerHitByCarSound;
        [SerializeField] private AudioSource music;
        
        [Header("Input")]
        [SerializeField] private InputActionReference cancelInteractionAction;
        
        [SerializeField] private Radio radio;

        // Start is called before the first frame update
        private void Start()
        {
            _gameStarted = false;
            _gameOver = false;
            _score = 0;
            // AddToScore(0) only refreshes scoreTMP with the zeroed score.
            AddToScore(0);
            _idleScoreTimer = 0f;
            _passengerSpawnTimer = 0f;
            _carSpawnTimer = 0f;
            _trolleybusRectTransform = trolleybusObj.GetComponent<RectTransform>();
            _roadRectTransform = roadObj.GetComponent<RectTransform>();
            // Initial anchored positions are cached once here; MoveRoad and ResetGame depend on
            // them.
            _initialRoadPosition = _roadRectTransform.anchoredPosition;
            _initialTrolleybusPosition = _trolleybusRectTransform.anchoredPosition;
            _roadMoveSpeed = initialRoadMoveSpeed;
            _passengerSpawnInterval = initialPassengerSpawnInterval;
            _carSpawnInterval = initialCarSpawnInterval;
            // Re-formats the score texts whenever the locale changes; removed again in OnDestroy.
            localizationManagerSocket.Instance.OnLocaleChanged += ScoresPutNumbers;
            ScoresPutNumbers();
        }

        private void FixedUpdate()
        {
            // Pause and game over freeze everything. The road still scrolls outside an interaction
            // and before a game starts; objects and the trolleybus move only during a started
            // game.
            if (PauseMenu.IsPaused)
                return;
            
            if (_gameOver)
                return;
            
            MoveRoad();

            if (!_inInteraction)
                return;
            
            if (!_gameStarted)
                return;
            
            // Objects move before the collision checks, so overlaps are tested at their new
            // positions; the trolleybus moves last and is tested at that position on the next
            // step.
            MovePassengers();
            MoveCars();
            CheckForPassengerCollision();
            CheckForCarsCollision();
            MoveTrolleybus();
        }

        // Update is called once per frame
        void Update()
        {
            if (!_inInteraction)
                return;
            
            if (PauseMenu.IsPaused)
                return;
            
            // After a loss, any key restarts once the 0.25 second delay has passed. ResetGame goes
            // back to the start panel rather than into play, so a second key press is needed to
            // play.
            if (_gameOver)
            {
                _canStartGameTimer += Time.deltaTime;

                if (_canStartGameTimer >= 0.25f)
                    _canStartGame = true;

                // Skipping the press when cancelInteractionAction fired keeps the key that leaves
                // the machine from also restarting or starting a game.
                if (_canStartGame && Input.anyKeyDown && !cancelInteractionAction.action.triggered)
                {
                    _gameOver = false;
                    ResetGame();
                }
                
                return;
            }

            if (!_gameStarted)
            {
                _canStartGameTimer += Time.deltaTime;
                if (_canStartGameTimer >= 0.25f)
                    _canStartGame = true;

                if (_canStartGame && Input.anyKeyDown && !cancelInteractionAction.action.triggered)
                {
                    _gameStarted = true;
                    startGamePanel.SetActive(false);
                    startGameSound.Play();
                    music.Play();
                    // The radio is optional; when set, its music is paused while the arcade music
                    // plays and resumed in DeactivateInteraction.
                    if (radio != null)
                    {
                        radio.StopMusicTemp();
                    }
                }
                
                return;
            }

            _passengerSpawnTimer += Time.deltaTime;

            // The timer is set to zero rather than reduced by the interval, so any overshoot
            // within the frame is dropped.
            if (_passengerSpawnTimer >= _passengerSpawnInterval)
            {
                _passengerSpawnTimer = 0f;
                // Integer Random.Range excludes its upper bound, so every spawn location can be
                // picked; the array must not be empty.
                GameObject newPassenger = Instantiate(passengerPrefab, passengerSpawnLocations[UnityEngine.Random.Range(0, passengerSpawnLocations.Length)].position, Quaternion.identity);
                // Spawned at a world position, then reparented under the objects parent with local
                // rotation and scale reset so it sits flat in the canvas.
                newPassenger.transform.SetParent(objectsParentRectTransform);
                newPassenger.transform.localEulerAngles = Vector3.zero;
                newPassenger.transform.localScale = Vector3.one;
                _passengersRectTransforms.Add(newPassenger.GetComponent<RectTransform>());
                // Example: interval 2, decrement 0.1, minimum 0.5 reaches the minimum after 15
                // spawns.
                _passengerSpawnInterval = Mathf.Max(_passengerSpawnInterval - passengerSpawnIntervalDecrement, minPassengerSpawnInterval);
            }
            
            _carSpawnTimer += Time.deltaTime;

            if (_carSpawnTimer >= _carSpawnInterval)
            {
                _carSpawnTimer = 0f;
                GameObject newCar = Instantiate(carPrefab, carSpawnLocations[UnityEngine.Random.Range(0, carSpawnLocations.Length)].position, Quaternion.identity);
                newCar.transform.SetParent(objectsParentRectTransform);
                newCar.transform.localEulerAngles = Vector3.zero;
                newCar.transform.localScale = Vector3.one;
                _carsRectTransforms.Add(newCar.GetComponent<RectTransform>());
                _carSpawnInterval = Mathf.Max(_carSpawnInterval - carSpawnIntervalDecrement, minCarSpawnInterval);
            }
            
            _idleScoreTimer += Time.deltaTime;

            if (_idleScoreTimer >= idleScoreInterval)
            {
                _idleScoreTimer = 0f;
                AddToScore(idleScoreAmount);
            }
            
            // Grows by roadMoveSpeedIncrement per second of play, capped at maxRoadMoveSpeed.
            _roadMoveSpeed = Mathf.Min(_roadMoveSpeed + (roadMoveSpeedIncrement * Time.deltaTime), maxRoadMoveSpeed);
        }

        public override void Interact(GameObject interactor)
        {
            _canStartGame = false;
            _canStartGameTimer = 0f;
            _interactor = interactor;
            // Difficulty restarts from its initial values on every new interaction.
            _roadMoveSpeed = initialRoadMoveSpeed;
            _passengerSpawnInterval = initialPassengerSpawnInterval;
            _carSpawnInterval = initialCarSpawnInterval;
            hubManagerSocket.Instance.ActivateHubObjectState(this);
        }

        public override void ActivateInteraction(GameObject interactor)
        {
            // Priority 1 here and 0 on deactivation switch between this machine's camera and the
            // others.
            interactVirtualCamera.Priority = 1;
            _interactor = interactor;
            _inInteraction = true;
            interactSound.Play();
        }

        public override void DeactivateInteraction()
        {
            interactVirtualCamera.Priority = 0;
            _inInteraction = false;
            _interactor = null;
            if (radio != null)
            {
                radio.PlayMusicTemp();
            }

            stopInteractSound.Play();
            // Leaving during a run counts as a loss, so the high score is still updated.
            if (!_gameOver && _gameStarted)
            {
                GameOver();
            }
        }

        private void MoveRoad()
        {
            _roadRectTransform.anchoredPosition -= new Vector2(0f, _roadMoveSpeed * Time.fixedDeltaTime);

            // Example: initial y of 200 means the road slides down until y is at most -200, then
            // snaps back to 200.
            if (_roadRectTransform.anchoredPosition.y <= -_initialRoadPosition.y)
            {
                _roadRectTransform.anchoredPosition = _initialRoadPosition;
            }
        }

        private void MovePassengers()
        {
            for (int i = 0; i < _passengersRectTransforms.Count; i++)
            {
                var pass = _passengersRectTransforms[i];
                pass.anchoredPosition -= new Vector2(0f, _roadMoveSpeed * Time.fixedDeltaTime);

                // Removed once its y plus its height is at or below minus the canvas height; with
                // a 1080 canvas and 100 tall passenger that is y ≤ -1180. i-- keeps the next item
                // from being skipped after RemoveAt.
                if (pass.anchoredPosition.y + pass.sizeDelta.y <= -canvasRectTransform.sizeDelta.y)
                {
                    _passengersRectTransforms.RemoveAt(i);
                    Destroy(pass.gameObject);
                    i--;
                }
            }
        }
        
        private void MoveCars()
        {
            for (int i = 0; i < _carsRectTransforms.Count; i++)
            {
                var car = _carsRectTransforms[i];
                // Cars move at road speed plus the random extra, so they scroll at a different
                // rate than passengers.
                car.anchoredPosition -= new Vector2(0f, (_roadMoveSpeed + UnityEngine.Random.Range(carMinSpeedIncrease, carMaxSpeedIncrease)) * Time.fixedDeltaTime);

                if (car.anchoredPosition.y + car.sizeDelta.y <= -canvasRectTransform.sizeDelta.y)
                {
                    _carsRectTransforms.RemoveAt(i);
                    Destroy(car.gameObject);
                    i--;
                }
            }
        }

        private void CheckForPassengerCollision()
        {
            for (int i = 0; i < _passengersRectTransforms.Count; i++)
            {
                var pass = _passengersRectTransforms[i];
                if (StaticUtils.RectsIntersect(_trolleybusRectTransform, pass))
                {
                    // Collecting destroys the passenger, adds passengerCollectScoreAmount and
                    // plays a sound.
                    _passengersRectTransforms.RemoveAt(i);
                    Destroy(pass.gameObject);
                    i--;
                    AddToScore(passengerCollectScoreAmount);
                    collectPassengerSound.Play();
                }
            }
        }
        
        private void CheckForCarsCollision()
        {
            for (int i = 0; i < _carsRectTransforms.Count; i++)
            {
                var carRectTransform = _carsRectTransforms[i];
                if (StaticUtils.RectsIntersect(_trolleybusRectTransform, carRectTransform))
                {
                    _carsRectTransforms.RemoveAt(i);
                    Destroy(carRectTransform.gameObject);
                    i--;
                    trolleybusHitByCarSound.Play();
                    GameOver();
                }
                
                // Passengers touching any car are destroyed with no score; the sound plays once
                // per passenger.
                var passengersIntersectedWithCar = _passengersRectTransforms.FindAll(p => StaticUtils.RectsIntersect(p, carRectTransform));

                if (passengersIntersectedWithCar.Count > 0)
                {
                    foreach (var p in passengersIntersectedWithCar)
                    {
                        _passengersRectTransforms.Remove(p);
                        Destroy(p.gameObject);
                        passengerHitByCarSound.Play();
                    }
                }
            }
        }

        private void MoveTrolleybus()
        {
            Vector2 inputMovement = moveTrolleybusAction.action.ReadValue<Vector2>();
            // Input is scaled by moveTrolleybusSpeed and the fixed step, then passed with the
            // trolleybus and its movement area to StaticUtils.ClampToRect before being applied.
            Vector3 targetPosition = StaticUtils.ClampToRect(trolleybusObj.transform.localPosition + new Vector3(inputMovement.x, inputMovement.y, 0f) * moveTrolleybusSpeed * Time.fixedDeltaTime, _trolleybusRectTransform, trolleybusMoveRectTransform);
            trolleybusObj.transform.localPosition = targetPosition;
        }

        private void AddToScore(int amount)
        {
            _score += amount;
            scoreTMP.text = _score.ToString();
        }

        private void ScoresPutNumbers()
        {
            // The texts themselves serve as format strings: {0} is filled with score or high score
            // now, and again 0.5 seconds later by ScoresPutNumbersWithDelay.
            StartCoroutine(ScoresPutNumbersWithDelay());
            gameOverScoreTMP.text = string.Format(gameOverScoreTMP.text, _score);
            gameOverHighscoreTMP.text = string.Format(gameOverHighscoreTMP.text, _highscore);
            startGameHighscoreTMP.text = string.Format(startGameHighscoreTMP.text, _highscore);
        }
        
        private IEnumerator ScoresPutNumbersWithDelay()
        {
            yield return new WaitForSeconds(0.5f);
            gameOverScoreTMP.text = string.Format(gameOverScoreTMP.text, _score);
            gameOverHighscoreTMP.text = string.Format(gameOverHighscoreTMP.text, _highscore);
            startGameHighscoreTMP.text = string.Format(startGameHighscoreTMP.text, _highscore);
        }

        /// <summary>
        /// Puts the machine back into the waiting-for-start state with initial difficulty, zero
        /// score and original positions.
        /// </summary>
        private void ResetGame()
        {
            _gameStarted = false;
            _gameOver = false;
            _canStartGame = false;
            _canStartGameTimer = 0f;
            
            startGamePanel.SetActive(true);
            gameOverPanel.SetActive(false);
            
            _roadMoveSpeed = initialRoadMoveSpeed;
            _passengerSpawnInterval = initialPassengerSpawnInterval;
            _carSpawnInterval = initialCarSpawnInterval;
            
            _score = 0;
            AddToScore(0);
            _idleScoreTimer = 0f;
            _passengerSpawnTimer = 0f;
            _carSpawnTimer = 0f;
            
            _trolleybusRectTransform.anchoredPosition = _initialTrolleybusPosition;
            _roadRectTransform.anchoredPosition = _initialRoadPosition;
            
            // Every spawned object is destroyed before the lists are cleared, so no object is left
            // on screen.
            foreach (var pass in _passengersRectTransforms)
            {
                Destroy(pass.gameObject);
            }
            
            _passengersRectTransforms.Clear();
            
            foreach (var car in _carsRectTransforms)
            {
                Destroy(car.gameObject);
            }
            
            _carsRectTransforms.Clear();
            
            ScoresPutNumbers();
        }

        private void GameOver()
        {
            // The high score is raised here, on every loss or exit mid-run, before the texts are
            // refreshed.
            if (_score > _highscore)
            {
                _highscore = _score;
            }

            // A run of 10000 points or more unlocks an achievement through SteamManager.
            if (_score >= 10000)
            {
                SteamManager.Instance.UnlockAchievement("ACH_ARCADE_10000_POINTS");
            }
            
            // Restarts the 0.25 second delay that Update waits for before accepting a restart key.
            _canStartGame = false;
            _canStartGameTimer = 0f;
            
            gameOverPanel.SetActive(true);
            ScoresPutNumbers();
            _gameOver = true;
            gameOverSound.Play();
            music.Stop();
        }

        public void LoadData(GameData data)
        {
            // Only the high score is loaded; the current score is not saved between sessions.
            _highscore = data.Arcade8bitHighscore;
        }

        public void SaveData(ref GameData data)
        {
            // Saves the best of the in-memory high score and the current run only when it beats the
            // stored best, so a weaker later run never lowers it.
            int best = Mathf.Max(_score, _highscore);
            if (best > data.Arcade8bitHighscore)
            {
                data.Arcade8bitHighscore = best;
            }
        }

        private void OnDestroy()
        {
            // Removes the handler added in Start so the localization manager keeps no reference to
            // this object.
            localizationManagerSocket.Instance.OnLocaleChanged -= ScoresPutNumbers;
        }
    }
}
