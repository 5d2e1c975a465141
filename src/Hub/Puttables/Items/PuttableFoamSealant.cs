/*
 * Repairs broken windows within a fixed radius, one at a time. It aims its foam particles at the
 * window, waits repairTime, then repairs it. The _repairingWindow flag ties Update and the repair
 * coroutine together so that only one repair runs at once.
 */
namespace Hub.Puttables.Items
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Bus.Windows;

    public class PuttableFoamSealant : MonoBehaviour
    {
        [SerializeField] private float radius;
        [SerializeField] private float repairTime;
        [SerializeField] private ParticleSystem foamParticles;
        [SerializeField] private AudioSource repairSound;
    
        private List<BreakableWindow> _breakableWindowsNearby = new ();
        private bool _repairingWindow;

        private void Start()
        {
            // The set of nearby windows is fixed at Start. Windows created later or moved into
            // range are never considered.
            _breakableWindowsNearby = new List<BreakableWindow>(FindObjectsOfType<BreakableWindow>());

            // Windows farther than radius from the sealant's own position are dropped from the
            // list.
            _breakableWindowsNearby.RemoveAll(bw => bw == null || Vector3.Distance(transform.position, bw.transform.position) > radius);
        }

        private void Update()
        {
            if (_breakableWindowsNearby.Count == 0)
            {
                return;
            }

            // This blocks a new repair until the running coroutine clears the flag.
            if (_repairingWindow)
            {
                return;
            }
        
            // Find returns the first broken window in list order. That order comes from
            // FindObjectsOfType.
            BreakableWindow closestBrokenWindow = _breakableWindowsNearby.Find(bw => bw.IsBroken);
        
            if (closestBrokenWindow != null)
            {
                _repairingWindow = true;
                StartCoroutine(RepairWindow(closestBrokenWindow));
            }
        }

        private IEnumerator RepairWindow(BreakableWindow window) 
        {
            // The direction is taken from the particles' own position, so the spray points
            // straight at the window even when the emitter is offset from the sealant.
            Vector3 direction = (window.transform.position - foamParticles.transform.position).normalized;
            foamParticles.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
        
            foamParticles.Play();
            repairSound.Play();
            
            yield return new WaitForSeconds(repairTime);
            window.RepairWindow();
        
            // The flag is cleared only after the window is repaired, so the next Update can start
            // on another broken window.
            _repairingWindow = false;
            foamParticles.Stop();
          
        }
        
        /// <summary>
        /// Draws the search radius in the editor so the range can be checked against the window
        /// placements.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, radius);
        }
    }
}
