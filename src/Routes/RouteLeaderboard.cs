/*
 * Fills two scrollable leaderboard lists for a route, a regular one and a night one, from Steam
 * leaderboard data reached through SteamManager. Start asks SteamManager to find both boards and
 * starts one coroutine per board. Each coroutine waits until its board is registered and
 * initialized, requests scores, waits for the download, then creates one row per entry under that
 * board's parent. Both coroutines share longestEntryCount, so the scroll content is sized for the
 * longer list. Enabling and disabling the component raises OnActivate and OnDeactivate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Routes
{
    public class RouteLeaderboard : MonoBehaviour
    {
        [SerializeField] private Route route;

        [SerializeField] private string regularLeaderboardName;
        [SerializeField] private string nightLeaderboardName;

        [SerializeField] private GameObject regularLeaderboard;
        [SerializeField] private GameObject nightLeaderboard;

        [SerializeField] private SelectableScrollbar scrollbar;
        [SerializeField] private GameObject scrollableContent;

        [SerializeField] private GameObject rowObjectPrefab;

        /// <summary>
        /// Largest entry count seen so far across both boards. It only grows, so whichever list
        /// finishes second cannot shrink the content below the first.
        /// </summary>
        private int longestEntryCount;

        [SerializeField] private Sprite fNoteSprite;
        [SerializeField] private Sprite eNoteSprite;
        [SerializeField] private Sprite dNoteSprite;
        [SerializeField] private Sprite cNoteSprite;
        [SerializeField] private Sprite bNoteSprite;
        [SerializeField] private Sprite aNoteSprite;
        [SerializeField] private Sprite sNoteSprite;

        public SelectableScrollbar Scrollbar => scrollbar;

        public event Action OnActivate;
        public event Action OnDeactivate;

        private void OnEnable()
        {
            OnActivate?.Invoke();
        }

        private void Start()
        {
            SteamManager.Instance.FindLeaderboard(regularLeaderboardName);
            StartCoroutine(WaitUntilDownloadedScoresAndPopulate(regularLeaderboardName, false));

            SteamManager.Instance.FindLeaderboard(nightLeaderboardName);
            StartCoroutine(WaitUntilDownloadedScoresAndPopulate(nightLeaderboardName, true));
        }

        private IEnumerator WaitUntilDownloadedScoresAndPopulate(string leaderboardName, bool isNight)
        {
            // ContainsKey is checked first so the indexer is never read before the board is
            // registered. WaitUntil re-evaluates the lambda every frame until both conditions
            // hold.
            yield return new WaitUntil(() => SteamManager.Leaderboards.ContainsKey(leaderboardName) &&
                                             SteamManager.Leaderboards[leaderboardName].IsInitialized);

            SteamManager.Instance.DownloadScores(leaderboardName, 1);

            // Rows are built only after EntriesDownloaded turns true, which can only follow the
            // DownloadScores request above.
            yield return new WaitUntil(() => SteamManager.Leaderboards[leaderboardName].EntriesDownloaded);

            PopulateLeaderboard(leaderboardName, isNight);
        }

        private void PopulateLeaderboard(string leaderboardName, bool isNight)
        {
            var entries = SteamManager.Instance.GetLeaderboardEntries(leaderboardName);

            foreach (var entry in entries)
            {
                var rowObject = Instantiate(rowObjectPrefab, isNight ? nightLeaderboard.transform : regularLeaderboard.transform);

                var rank = entry.Rank;
                var userName = entry.UserName;
                var score = entry.Score;
                // The first character of the entry's Details picks the grade sprite. Any character
                // outside the seven grade letters leaves the note with a null sprite.
                Sprite noteSprite = entry.Details[0] switch
                {
                    'F' => fNoteSprite,
                    'E' => eNoteSprite,
                    'D' => dNoteSprite,
                    'C' => cNoteSprite,
                    'B' => bNoteSprite,
                    'A' => aNoteSprite,
                    'S' => sNoteSprite,
                    _ => null
                };

                var rowObjectComponent = rowObject.GetComponent<RouteLeaderboardRowObject>();
                rowObjectComponent.InitializeRowObject(rank, userName, score, noteSprite);

                // The branches are exclusive and checked in order. Rank 1 always gets the best
                // style, even when it is the player's own rank; the player's rank comes next. Of
                // the remaining rows, only even ranks are restyled, so odd ranks keep the prefab's
                // default look. Example: a player at rank 4 gets the player style, not the even
                // style.
                if (rank == 1)
                {
                    rowObjectComponent.SetBestRow();
                }
                else if (rank == SteamManager.Instance.GetUserRank(leaderboardName))
                {
                    rowObjectComponent.SetPlayerRow();
                }
                else if (rank % 2 == 0)
                {
                    rowObjectComponent.SetEvenRow();
                }
            }

            // Content height is the longer list's row count times prefab row height, e.g. 12 entries of 40 units
            // give 480, so the scrollbar range matches the rows.
            var rowHeight = rowObjectPrefab.GetComponent<RectTransform>().rect.height;
            longestEntryCount = Mathf.Max(longestEntryCount, entries.Count);
            var contentHeight = longestEntryCount * rowHeight;
            scrollableContent.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, contentHeight);
        }

        private void OnDisable()
        {
            OnDeactivate?.Invoke();
        }
    }
}
