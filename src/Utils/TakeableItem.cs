using System;
using System.Collections;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Base of every item the hand can take (payment items, POS, tickets, shop goods, pickups).
    /// Subclasses decide when the item counts as taken and call OnTaken; hiding and rendering are
    /// scale animations that also switch the renderer and outline.
    /// </summary>
    public abstract class TakeableItem : MonoBehaviour
    {
        [SerializeField] protected Outline outline;
        [SerializeField] protected Renderer itemRenderer;
        [SerializeField] private float hideDuration = .15f;
        [SerializeField] private float renderDuration = .15f;

        public event EventHandler<EventArgs> ItemTaken;

        private Vector3 _initialScale;
        private bool _initialScaleSet;
        private Coroutine _scaleCoroutine;

        protected virtual void Start()
        {
            RememberInitialScale();
        }

        protected void OnTaken(EventArgs e = null)
        {
            ItemTaken?.Invoke(this, e ?? EventArgs.Empty);
        }

        /// <summary>
        /// The scale the item returns to when rendered again.
        /// </summary>
        public void SetInitialScale(Vector3 scale)
        {
            _initialScale = scale;
            _initialScaleSet = true;
        }

        /// <summary>
        /// Shrinks the item, then turns its renderer off and calls the callback. With
        /// renderPriceLabel the item vanishes at once, so a fresh shop item can pop in with its
        /// price label right after.
        /// </summary>
        public virtual void HideItem(Action callback = null, bool renderPriceLabel = false)
        {
            RememberInitialScale();
            StopScaling();
            if (outline)
            {
                outline.enabled = false;
            }

            if (renderPriceLabel || !isActiveAndEnabled)
            {
                transform.localScale = Vector3.zero;
                SetRendered(false);
                callback?.Invoke();
                return;
            }

            _scaleCoroutine = StartCoroutine(ScaleTo(Vector3.zero, hideDuration, () =>
            {
                SetRendered(false);
                callback?.Invoke();
            }));
        }

        /// <summary>
        /// Turns the renderer on and grows the item back to its initial scale, then calls
        /// scaleAction.
        /// </summary>
        public virtual void RenderItem(Action scaleAction = null)
        {
            RememberInitialScale();
            StopScaling();
            SetRendered(true);
            if (!isActiveAndEnabled)
            {
                transform.localScale = _initialScale;
                scaleAction?.Invoke();
                return;
            }

            _scaleCoroutine = StartCoroutine(ScaleTo(_initialScale, renderDuration, scaleAction));
        }

        private IEnumerator ScaleTo(Vector3 target, float duration, Action done)
        {
            yield return StaticUtils.ChangeScale(transform, target, duration);
            _scaleCoroutine = null;
            done?.Invoke();
        }

        private void StopScaling()
        {
            if (_scaleCoroutine != null)
            {
                StopCoroutine(_scaleCoroutine);
                _scaleCoroutine = null;
            }
        }

        private void SetRendered(bool rendered)
        {
            if (itemRenderer)
            {
                itemRenderer.enabled = rendered;
            }
        }

        // Subclasses may hide Start without calling the base, so the scale is also taken lazily.
        private void RememberInitialScale()
        {
            if (_initialScaleSet)
            {
                return;
            }

            _initialScale = transform.localScale;
            _initialScaleSet = true;
        }
    }
}
