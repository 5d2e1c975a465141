using UnityEngine;
using Utils;

namespace Passengers
{
    /// <summary>
    /// One passenger type of a route: its prefab, identity, fight numbers and how it pays. Empty
    /// FullName or DateOfBirth means the manager generates them; PaymentType None means the route
    /// rolls one. PayingMethod and DesireToSit are rolled from the weighted bags when Unset.
    /// </summary>
    [CreateAssetMenu(menuName = "Scriptable Objects/Passenger Data")]
    public class PassengerData : ScriptableObject
    {
        [SerializeField] private GameObject passengerPrefab;
        [SerializeField] private string fullName;
        /// <summary>
        /// "dd.MM.yyyy", or only a year when dobOnlyYear is set.
        /// </summary>
        [SerializeField] private string dateOfBirth;
        [SerializeField] private bool dobOnlyYear;
        [SerializeField] private Sprite avatarPhoto;
        [SerializeField] private AgeGroups ageGroup;
        [SerializeField] private Sex sex;
        [SerializeField] private PassengerTypes passengerType;
        [SerializeField] private PayingMethods payingMethod;
        [SerializeField] private WeightedRandomBag<PayingMethods> payingMethodWeights = new WeightedRandomBag<PayingMethods>();
        [SerializeField] private DesireToSit desireToSit;
        [SerializeField] private WeightedRandomBag<DesireToSit> desireToSitWeights = new WeightedRandomBag<DesireToSit>();
        [SerializeField] private PaymentTypes paymentType = PaymentTypes.None;
        [SerializeField] private int maxHealth = 3;
        [SerializeField] private float aggressivenessThreshold = 1f;
        [SerializeField] private bool shouldBeOneInBus;

        public GameObject PassengerPrefab => passengerPrefab;
        public string FullName => fullName ?? string.Empty;
        public string DateOfBirth => dateOfBirth ?? string.Empty;
        public bool DobOnlyYear => dobOnlyYear;
        public Sprite AvatarPhoto => avatarPhoto;
        public AgeGroups AgeGroup => ageGroup;
        public Sex Sex => sex;
        public PassengerTypes PassengerType => passengerType;
        public PayingMethods PayingMethod => payingMethod;
        public DesireToSit DesireToSit => desireToSit;
        public PaymentTypes PaymentType => paymentType;
        public int MaxHealth => maxHealth;
        public float AggressivenessThreshold => aggressivenessThreshold;
        public bool ShouldBeOneInBus => shouldBeOneInBus;

        public PayingMethods GetRandomPayingMethod() => payingMethodWeights.GetRandom();

        public DesireToSit GetRandomDesireToSit() => desireToSitWeights.GetRandom();

        /// <summary>
        /// Same contract as Route: fill the bags before any GetRandom call, clear them first so
        /// the shared asset does not stack entries between runs.
        /// </summary>
        public void InitializePremadeEntries()
        {
            payingMethodWeights.InitializePremadeEntries();
            desireToSitWeights.InitializePremadeEntries();
        }

        public void ClearWeightedBags()
        {
            payingMethodWeights.ClearBag();
            desireToSitWeights.ClearBag();
        }
    }
}
