/*
 * Spins the wheel about its local x axis at rotationSpeed degrees per second, but only while the
 * linked bus is not stopped.
 */
using UnityEngine;

namespace Bus.Wheels
{
    public class BusWheel : MonoBehaviour
    {
        [SerializeField] private BusUnit regularController;
        [SerializeField] private float rotationSpeed;

        void Update()
        {
            if (regularController.IsStopped)
                return;
            
            transform.Rotate(new Vector3(rotationSpeed, 0, 0) * Time.deltaTime);
        }
    }
}
