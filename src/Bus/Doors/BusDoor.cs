/*
 * Animated bus door that tracks its own open state, drives the animator's IsOpen flag and sounds,
 * and disables its colliders while open. Open and Close check blocking flags (cannot-open, broken,
 * at bus stop, opened by sensor) that are set from outside; Close(true) skips the Close checks.
 * OpenTemporarily runs a coroutine that opens, waits and closes, and Close stops that coroutine.
 * Break forces the door shut, locks it for good and tints its meshes red.
 */
using System.Collections;
using UnityEngine;

namespace Bus.Doors
{
    public class BusDoor : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private Collider[] colliders;
        [SerializeField] private MeshRenderer[] meshRenderer;
        [SerializeField] private bool isRight;
        private bool _cantBeOpened;
        public bool CantBeOpened { get => _cantBeOpened;
            set => _cantBeOpened = value;
        }
        
        [SerializeField] private bool initialIsOpen;
        private bool _isOpen;
        public bool IsOpen => _isOpen;

        private Coroutine _waitUntilCloseCoroutine;
        [SerializeField] private AudioSource openSound;
        [SerializeField] private AudioSource closeSound;
        private bool _isBroken;
        public bool IsBroken => _isBroken;
        private bool _atBusStop;
        public bool AtBusStop { get => _atBusStop; set => _atBusStop = value; }
        private bool _openedBySensor;
        public bool OpenedBySensor { get => _openedBySensor;
            set => _openedBySensor = value; }

        private void Start()
        {
            animator.SetInteger("IsRight", isRight ? 1 : 0);
            
            if (initialIsOpen)
            {
                Open();
            }
            else
            {
                // With _isOpen still false at start, this call returns at its first check, so a
                // door that starts closed plays no animation or close sound.
                Close(false);
            }
        }

        public void Open()
        {
            if (_cantBeOpened)
            {
                return;
            }
            if (_isBroken)
            {
                return;
            }
            if (_isOpen)
            {
                return;
            }
            
            _isOpen = true;

            PlayAnimation();
            openSound.Play();

            // Colliders stay disabled after Close; only EnableColliders switches them back on.
            foreach (var coll in colliders)
            {
                coll.enabled = false;
            }
        }

        public void Close(bool throughRestrictions = false)
        {
            // Unless forced, a door stays open while at a bus stop or held by a sensor.
            if (!throughRestrictions)
            {
                if (!_isOpen)
                {
                    return;
                }
                if (_atBusStop)
                {
                    return;
                }
                if (_openedBySensor)
                {
                    return;
                }
            }
            
            _isOpen = false;

            PlayAnimation();
            closeSound.Play();

            if (_waitUntilCloseCoroutine != null)
            {
                StopCoroutine(_waitUntilCloseCoroutine);
                _waitUntilCloseCoroutine = null;
            }
        }

        public void EnableColliders()
        {
            foreach (var coll in colliders)
            {
                coll.enabled = true;
            }
        }

        public void OpenTemporarily(float time)
        {
            // StartCoroutine runs OpenAndCloseAfterTime up to its first yield at once, so Open has
            // already run when PlayAnimation follows.
            _waitUntilCloseCoroutine = StartCoroutine(OpenAndCloseAfterTime(time));
            PlayAnimation();
        }

        private IEnumerator OpenAndCloseAfterTime(float time)
        {
            if (_cantBeOpened)
            {
                yield break;
            }

            Open();
            
            PlayAnimation();

            yield return new WaitForSeconds(time);

            // Close here is unforced, so the door stays open if a bus stop or sensor flag was set
            // during the wait.
            Close();

            PlayAnimation();
            _waitUntilCloseCoroutine = null;
        }

        private void PlayAnimation()
        {
            animator.SetBool("IsOpen", _isOpen);
        }
        
        public void Break()
        {
            // A forced close shuts the door even at a bus stop or while held by a sensor; setting
            // _cantBeOpened and _isBroken afterwards then blocks every later Open.
            Close(true);
            _isBroken = true;
            _cantBeOpened = true;
            foreach (var mesh in meshRenderer)
            {
                mesh.material.color = Color.red;
            }
        }
    }
}
