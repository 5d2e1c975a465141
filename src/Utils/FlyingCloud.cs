using System.Collections;
using Passengers;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// A cloud (flies, toxic) that sits on a passenger and follows it. Fans and blowers push it:
    /// the first push tears it off its host (counted in CloudsBlownAway), it drifts while blown,
    /// settles on the next passenger it touches, and fades away if it stays free too long.
    /// </summary>
    public abstract class FlyingCloud : MonoBehaviour
    {
        [SerializeField] private Stats.StatsManagerSocket statsManagerSocket;
        [SerializeField] private float freeLifetime = 10f;
        [SerializeField] private float speedDamping = 2f;

        private Passenger _host;
        private bool _isBlown;
        private Vector3 _velocity;
        private float _freeSince;

        public abstract void SetFlyingCloud(Passenger passenger);

        public abstract void UnsetFlyingCloud(Passenger passenger);

        /// <summary>
        /// A cloud spawned as a child of a passenger settles on it at once.
        /// </summary>
        protected virtual void Start()
        {
            var parentPassenger = GetComponentInParent<Passenger>();
            if (parentPassenger)
            {
                Attach(parentPassenger);
            }
            else
            {
                _freeSince = Time.time;
            }
        }

        /// <summary>
        /// Called every frame a blower touches the cloud.
        /// </summary>
        public void GetBlownOn(Vector3 direction, float force)
        {
            if (_host)
            {
                UnsetFlyingCloud(_host);
                _host = null;
                transform.SetParent(null);
                _freeSince = Time.time;
                if (statsManagerSocket && statsManagerSocket.Instance != null)
                {
                    statsManagerSocket.Instance.CloudsBlownAway += 1;
                }
            }

            _isBlown = true;
            _velocity = direction.normalized * force;
        }

        /// <summary>
        /// The push fades out over the given time, after which the cloud can settle again.
        /// </summary>
        public IEnumerator StopBeingBlownOn(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            _isBlown = false;
        }

        protected virtual void Update()
        {
            if (_host)
            {
                return;
            }

            transform.position += _velocity * Time.deltaTime;
            if (!_isBlown)
            {
                _velocity = Vector3.Lerp(_velocity, Vector3.zero, speedDamping * Time.deltaTime);
            }

            if (Time.time > _freeSince + freeLifetime)
            {
                Destroy(gameObject);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (_host || _isBlown)
            {
                return;
            }

            var passenger = other.GetComponentInParent<Passenger>();
            if (passenger && passenger.IsInBus && !passenger.IsFliesCloud && !passenger.IsToxicCloud)
            {
                Attach(passenger);
            }
        }

        private void Attach(Passenger passenger)
        {
            _host = passenger;
            _velocity = Vector3.zero;
            if (!transform.IsChildOf(passenger.transform))
            {
                transform.SetParent(passenger.transform);
            }

            SetFlyingCloud(passenger);
        }
    }
}
