/*
 * Shows an online leaderboard as scrollable rows on an in-world screen in the hub. Start asks
 * SteamManager to find the board named by leaderboardName. A coroutine then polls until the board
 * is registered and initialized, requests its scores, polls again until they are downloaded, and
 * builds one prefab row per entry. Interaction follows the shared hub pattern: Interact only hands
 * this object to the hub manager through hubManagerSocket. ActivateInteraction and
 * DeactivateInteraction switch the close-up camera's priority, the scroll handler and the matching
 * sound on or off together.
 */
using System.Collections;
using System.Collections.Generic;
using Endless;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Hub{
    public class EndlessTV : InteractableHubObject{
        [SerializeField] private HubManagerSocket hubManagerSocket;
        /// <summary>
        /// Enabled only between ActivateInteraction and DeactivateInteraction, so the list scrolls
        /// only while the player is engaged with the screen.
        /// </summary>
        [SerializeField] private WorldCanvasScrollHandler scrollHandler;
        private bool _inInteraction;
        private GameObject _interactor;
        [SerializeField] private GameObject screen;
        [SerializeField] private GameObject demoLockedSection;
        [SerializeField] private AudioSource interactSound;
        [SerializeField] private AudioSource stopInteractSound;
        
        /// <summary>
        /// Parent of every generated row; PopulateLeaderboard also resizes its RectTransform to fit
        /// the rows.
        /// </summary>
        [SerializeField] private GameObject scrollableContent;
        
        [SerializeField] private GameObject rowObjectPrefab;
        /// <summary>
        /// One sprite per grade letter; PopulateLeaderboard picks among them using the character
        /// stored in each entry's Details[1].
        /// </summary>
        [SerializeField] private Sprite fNoteSprite;
        [SerializeField] private Sprite eNoteSprite;
        [SerializeField] private Sprite dNoteSprite;
        [SerializeField] private Sprite cNoteSprite;
        [SerializeField] private Sprite bNoteSprite;
        [SerializeField] private Sprite aNoteSprite;
        [SerializeField] private Sprite sNoteSprite;
        
        /// <summary>
        /// Key into SteamManager.Leaderboards and the name passed to every SteamManager call here,
        /// so it must match the board's registered name.
        /// </summary>
        [SerializeField] private string leaderboardName;

        // Start is called before the first frame update
        void Start(){
            // Find leaderboard
            SteamManager.Instance.FindLeaderboard(leaderboardName);
            
            // Running the lookup as a coroutine lets Start return at once while the download
            // happens over later frames.
            StartCoroutine(WaitUntilDownloadedScoresAndPopulate());
        }

        IEnumerator WaitUntilDownloadedScoresAndPopulate(){
            // WaitUntil re-checks the lambda each frame; the && short-circuit means the indexer is
            // never evaluated before ContainsKey has found the key.
            yield return new WaitUntil(
                () => SteamManager.Leaderboards.ContainsKey(leaderboardName) &&
                      SteamManager.Leaderboards[leaderboardName].IsInitialized);
            
            // Download scores
            SteamManager.Instance.DownloadScores(leaderboardName, 3);
            // This wait indexes the dictionary directly, relying on the previous wait having
            // already proved the key exists.
            yield return new WaitUntil(
                () => SteamManager.Leaderboards[leaderboardName].EntriesDownloaded);
            
            // Populate leaderboards
            PopulateLeaderboard();
        }

        /// <summary>
        /// Stores the interactor and lets the hub manager switch state with this object as the
        /// active one; no visual change happens here.
        /// </summary>
        public override void Interact(GameObject interactor){
            _interactor = interactor;
            hubManagerSocket.Instance.ActivateHubObjectState(this);
        }

        public override void ActivateInteraction(GameObject interactor){
            // Raising this virtual camera's priority from 0 to 1 lets Cinemachine prefer it over
            // cameras left at lower priority; DeactivateInteraction sets it back to 0.
            interactVirtualCamera.Priority = 1;
            _interactor = interactor;
            _inInteraction = true;
            scrollHandler.enabled = true;
            interactSound.Play();
        }

        public override void DeactivateInteraction(){
            interactVirtualCamera.Priority = 0;
            _inInteraction = false;
            _interactor = null;
            scrollHandler.enabled = false;
            stopInteractSound.Play();
        }

        /// <summary>
        /// Turns each downloaded entry into a row, in the order GetLeaderboardEntries returns them.
        /// Details[0] is shown as routes finished, and Details[1] is read as a character code that
        /// selects the grade sprite.
        /// </summary>
        private void PopulateLeaderboard(){
            var entries = SteamManager.Instance.GetLeaderboardEntries(leaderboardName);

            foreach (var entry in entries){
                var rowObject = Instantiate(rowObjectPrefab, scrollableContent.transform);
                var rank = entry.Rank;
                var userName = entry.UserName;
                var score = entry.Score;
                var routesFinished = entry.Details[0];
                // The integer is reinterpreted as a UTF-16 character, e.g. 65 becomes 'A' and
                // selects aNoteSprite.
                var maxNote = (char)entry.Details[1];

                // Select note sprite
                Sprite noteSprite;
                switch (maxNote){
                    case 'F':
                        noteSprite = fNoteSprite;
                        break;
                    case 'E':
                        noteSprite = eNoteSprite;
                        break;
                    case 'D':
                        noteSprite = dNoteSprite;
                        break;
                    case 'C':
                        noteSprite = cNoteSprite;
                        break;
                    case 'B':
                        noteSprite = bNoteSprite;
                        break;
                    case 'A':
                        noteSprite = aNoteSprite;
                        break;
                    case 'S':
                        noteSprite = sNoteSprite;
                        break;
                    // Any other code leaves the row without a sprite; InitializeRowObject receives
                    // null.
                    default:
                        noteSprite = null;
                        break;
                }
                
                var rowObjectScript = rowObject.GetComponent<EndlessRowObject>();
                
                // Set row values
                rowObjectScript.InitializeRowObject(rank, userName, score, routesFinished, noteSprite);
                
                // Add colors for special rows
                // Best row
                if (rank == 1){
                    // Rank 1 gets the best-row style, and continue skips the later checks, so a
                    // player ranked first shows as the best row rather than the player row.
                    rowObjectScript.SetBestRow();
                    continue;
                }
                // Player row
                if (rank == SteamManager.Instance.GetUserRank(leaderboardName)){
                    // Rows matching the current user's rank get the player style, and continue
                    // keeps them from also getting the even-row style.
                    rowObjectScript.SetPlayerRow();
                    continue;
                }
                // Even row
                if (rank % 2 == 0){
                    // Only remaining even ranks are tinted, giving alternating rows, e.g. rank 4
                    // is tinted while rank 3 keeps the prefab's default look.
                    rowObjectScript.SetEvenRow();
                }
            }
            
            // Set scrollable object size for proper scrolling
            var rowHeight = rowObjectPrefab.GetComponent<RectTransform>().rect.height;
            // The content height is the entry count times the prefab row height, e.g. 3 entries
            // with 40-unit rows give 120. This assumes every row is as tall as the prefab.
            var totalHeight = entries.Count * rowHeight;
            scrollableContent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, totalHeight);
        }
    }
}
