using System.Collections.Generic;
using UnityEngine;

namespace Hub.Puttables.Items
{
    /// <summary>
    /// Pulls registered rigidbodies toward this object every physics step with a force of constant size,
    /// whatever the distance.
    /// </summary>
    public class PuttableValuablesMagnet : MonoBehaviour
    {
        [SerializeField] private float magnetForce;
        private List<Rigidbody> _valuablesRigidbodies = new List<Rigidbody>();

        private void FixedUpdate()
        {
            AttractValuables();
        }
        public void AddValuable(Rigidbody rb)
        {
            // Duplicates are not checked, so a body added twice is pulled twice as hard.
            _valuablesRigidbodies.Add(rb);
        }

        public void RemoveValuable(Rigidbody rb)
        {
            _valuablesRigidbodies.Remove(rb);
        }

        private void AttractValuables()
        {
            foreach (var rb in _valuablesRigidbodies)
            {
                // Entries for destroyed bodies stay in the list and are skipped here.
                if (rb == null) continue;
                Vector3 direction = transform.position - rb.position;
                rb.AddForce(direction.normalized * magnetForce);
            }
        }
    }
}
