/*
 * Drives one on-screen fight prompt: it shows a punch or block sprite, mirrors it for the left
 * side, and tracks whether a button collider overlaps it. Entering the trigger marks it active,
 * raises OnTriggerEnter and records the overlapping object; leaving plays Disappear and clears the
 * flag. SetPressed reads that recorded object, so it needs an earlier enter.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Fight
{
    public class FightActionUI : MonoBehaviour
    {
        [SerializeField] private RectTransform rectTransform;
        public RectTransform RectTransform => rectTransform;
    
        /// <summary>
        /// Set this before SetPunchSprite or SetBlockSprite; both read it to mirror, and blocks
        /// also use it to pick the sprite.
        /// </summary>
        private bool _isLeft;

        public bool IsLeft
        {
            get => _isLeft;
            set => _isLeft = value;
        }
    
    
        [SerializeField] private Image actionSprite;
        [SerializeField] private Sprite punchSprite;
        [SerializeField] private Sprite blockSpriteLeft;
        [SerializeField] private Sprite blockSpriteRight;
        private FightActionType _actionType;
        public FightActionType ActionType
        {
            get => _actionType;
            set => _actionType = value;
        }

        [SerializeField] private Animator animator;
        public event Action OnTriggerEnter;
        private bool _isActive;
        public bool IsActive => _isActive;

        private GameObject _buttonObject;
    
        [SerializeField] private float maxDistanceToButton;
        [SerializeField] private float minDistanceToButton;
        [SerializeField] private float idealHitMinAccuracy;
        [SerializeField] private GameObject idealHitCircle;
    
    

        public void SetPunchSprite()
        {
            actionSprite.sprite = punchSprite;
            actionSprite.SetNativeSize();
            // Negates the current x scale rather than setting it, so each call on a left prompt
            // flips it again.
            if (_isLeft) transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    
        public void SetBlockSprite()
        {
            if (_isLeft)
            {
                actionSprite.sprite = blockSpriteLeft;
            }
            else
            {
                actionSprite.sprite = blockSpriteRight;
            }
        
            actionSprite.SetNativeSize();
            if (_isLeft) transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    
        public void OnTriggerEnter2D(Collider2D collision)
        {
            _isActive = true;
            // Listeners run before _buttonObject is updated, so during the event it still holds
            // the previously recorded object, or null on the first entry.
            OnTriggerEnter?.Invoke();
            _buttonObject = collision.gameObject;
        }
    
        public void OnTriggerExit2D(Collider2D collision)
        {
            animator.SetTrigger("Disappear");
            _isActive = false;
        }

        public (float accuracy, bool isIdealHit) SetPressed()
        {
            animator.SetTrigger("Pressed");
            // InverseLerp clamps to 0..1, so a distance at or below minDistanceToButton scores 1
            // and one at or above the max scores 0; e.g. min 10, max 50 and distance 20 give 1 -
            // 0.25 = 0.75.
            var accuracy = 1 - Mathf.InverseLerp(minDistanceToButton, maxDistanceToButton, Vector2.Distance(_buttonObject.transform.position, transform.position));
            var isIdealHit = accuracy >= idealHitMinAccuracy;
            if (isIdealHit)
            {
                idealHitCircle.SetActive(true);
            }
            return (accuracy, isIdealHit);
        }

        public void SetMissed()
        {
            animator.SetTrigger("Missed");
        }
    
        public void Destroy()
        {
            // With one argument this resolves to the inherited static Destroy and removes the
            // whole GameObject.
            Destroy(gameObject);
        }
    }
}
