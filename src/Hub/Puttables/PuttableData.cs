/*
 * Holds the editor-authored settings for one kind of puttable as an asset: an id, the prefab to
 * place, name and description tags, an icon, and placement and unlock flags, all read-only at
 * runtime.
 */
using UnityEngine;
namespace Hub.Puttables
{
    [CreateAssetMenu(fileName = "PuttableData", menuName = "Scriptable Objects/Puttable Data")]
    public class PuttableData : ScriptableObject
    {
        [SerializeField]
        string id;

        public string Id => id;

        [SerializeField]
        GameObject puttablePrefab;

        /// <summary>
        /// GetComponent runs on every read, so the result is not cached; it is null when the prefab
        /// has no PuttableItem.
        /// </summary>
        public PuttableItem Puttable => puttablePrefab.GetComponent<PuttableItem>();

        [SerializeField]
        string puttableNameTag;

        public string PuttableNameTag => puttableNameTag;

        [SerializeField]
        string puttableDescriptionTag;

        public string PuttableDescriptionTag => puttableDescriptionTag;

        [SerializeField]
        Sprite puttableIcon;

        public Sprite PuttableIcon => puttableIcon;

        [SerializeField]
        bool isOnFloor;

        public bool IsOnFloor => isOnFloor;

        [SerializeField]
        bool ignoreCornersWhenPutting;

        public bool IgnoreCornersWhenPutting => ignoreCornersWhenPutting;

        [SerializeField]
        bool isUpgrade;

        public bool IsUpgrade => isUpgrade;

        [SerializeField]
        bool isNight;

        public bool IsNight => isNight;

        [SerializeField]
        bool initiallyUnlocked;

        public bool InitiallyUnlocked => initiallyUnlocked;

        [SerializeField]
        bool isTemplate;

        public bool IsTemplate => isTemplate;

        /// <summary>
        /// Run from the inspector's context menu; each run overwrites id with a new random GUID
        /// string, so anything that already stored the old id would stop matching.
        /// </summary>
        [ContextMenu("Generate guid for id")]
        void GenerateGuid()
        {
            id = System.Guid.NewGuid().ToString();
        }
    }
}
