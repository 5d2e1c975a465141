/*
 * Base for items a passenger carries besides their main item. It tracks two flags: whether the
 * item is in the middle of an effect (_isActivated) and whether it can still act at all
 * (_canBeUsed). Assigning Holder hooks the holder's knock-out. That handler first raises
 * OnHolderKnockedOut and then calls FullyDeactivate, so subclasses get one last reaction.
 * FullyDeactivate leaves _canBeUsed false, after which the subclass Activate and Update overrides
 * return early.
 */
using System;
using UnityEngine;

namespace Passengers.AdditionalItems
{
    public abstract class PassengerAdditionalItem : MonoBehaviour
    {
        protected bool _isActivated;

        protected bool _canBeUsed = true;

        public bool CanBeUsed => _canBeUsed;

        protected bool _cantBeRandomlyDeactivated;

        public bool CantBeRandomlyDeactivated
        {
            set => _cantBeRandomlyDeactivated = value;
        }

        protected bool _cantBeRandomlyActivated;

        public bool CantBeRandomlyActivated
        {
            set => _cantBeRandomlyActivated = value;
        }

        protected Passenger _holder;

        public Passenger Holder
        {
            // Subclass Start methods read _holder, so it must be assigned before Start runs, as
            // the factories do right after Instantiate. Each assignment adds another knock-out
            // handler.
            set
            {
                _holder = value;
                _holder.OnKnockedOut += _ =>
                {
                    OnHolderKnockedOut?.Invoke();
                    FullyDeactivate();
                };
            }
        }

        /// <summary>
        /// Raised on the holder's knock-out just before the item is fully deactivated, so a
        /// knock-out effect subscribed later still runs while the item can be used.
        /// </summary>
        protected event Action OnHolderKnockedOut;

        [SerializeField] protected Material defaultMat;
        public Material DefaultMat => defaultMat;


        [SerializeField] protected Material translucentMat;
        public Material TranslucentMat => translucentMat;


        [SerializeField] protected bool deactivatedInInteraction;

        public bool DeactivatedInInteraction => deactivatedInInteraction;

        public virtual void ApplyInitialEffect()
        {
        }

        public virtual void Activate()
        {
            _isActivated = true;
        }

        public virtual void Deactivate(bool fully = false)
        {
            _isActivated = false;
        }

        public virtual void FullyDeactivate()
        {
            // Makes the call idempotent: a second knock-out or call finds _canBeUsed false and
            // does nothing.
            if (!CanBeUsed)
            {
                return;
            }

            Deactivate(fully: true);
            _canBeUsed = false;
        }

        public virtual void Update()
        {
        }
    }
}
