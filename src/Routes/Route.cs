/*
 * A Unity asset that holds one bus route's settings: day and night scene ids, localisation tags,
 * sprites, passenger data, bus stop names, positions and audio, gravity and travel-pass flags, a
 * money goal, day and night PuttableData for the note keys E, D, C, B, A and S, achievement ids,
 * and 25 weighted random bags. Almost every member passes a serialized field straight through. The
 * note collections are rebuilt on each read, and the GetRandom methods draw from the bags.
 * InitializePremadeEntries and ClearWeightedBags each forward one call to all 25 bags, and the
 * class does not enforce any order between them and the draws.
 */
using System.Collections.Generic;
using Passengers;
using UnityEngine;
using Hub.Puttables;
using Pickupables;
using Utils;

namespace Routes
{
    /// <summary>
    /// The attribute adds a Create menu entry so route assets can be made in the editor. All values
    /// are filled in there and read at runtime through the properties below.
    /// </summary>
    [CreateAssetMenu(fileName = "Route", menuName = "Scriptable Objects/Route")]
    public class Route : ScriptableObject
    {
        [SerializeField] private RouteType routeType;
        [SerializeField] private int sceneId;
        [SerializeField] private int nightSceneId;
        [SerializeField] private string routeNameTag;
        [SerializeField] private Sprite routeSprite;
        [SerializeField] private string routeDescriptionTag;
        [SerializeField] private string routeFeaturesTag;
        /// <summary>
        /// Stored only as a single char and exposed unchanged by NoteToUnlockNightRoute. Nothing in
        /// this class compares it with the note keys used by NotesPuttableDatas.
        /// </summary>
        [SerializeField] private char noteToUnlockNightRoute;
        [SerializeField] private string nightRouteFeaturesTag;
        [SerializeField] private bool nightRouteUnlocked;
        [SerializeField] private Sprite[] passengersImages;
        [SerializeField] private Sprite[] additionalItemsImages;
        [SerializeField] private AdditionalItemFactorySprite[] additionalItemsFactoriesSprites;
        /// <summary>
        /// Exposed as the same array reference through PassengerTypes, so a caller that edits its
        /// elements changes the data held by this asset.
        /// </summary>
        [SerializeField] private PassengerData[] passengerTypes;
        [SerializeField] private Sprite[] passengerAvatars;
        /// <summary>
        /// Unlike most fields, this one and suddenRulesFrequency have public setters. Runtime code
        /// can therefore overwrite the value held by this asset.
        /// </summary>
        [SerializeField] private int routeMoneyGoal;
        [SerializeField] private bool isTravelPassExtended;
        [SerializeField] private bool isTravelPassSpace;
        [SerializeField] private bool isTravelPassPrehistoric;
        [SerializeField] private bool isGravityModified;
        /// <summary>
        /// Only a stored value. Whether it applies is left to callers, which are expected to check
        /// IsGravityModified.
        /// </summary>
        [SerializeField] private float modifiedGravity;
        [SerializeField] private bool spawnByAgeGroup;
        /// <summary>
        /// These three arrays are exposed separately, and nothing here checks that their lengths
        /// match. Routebar reads only BusStopsPercentages: element 0 becomes its progress offset
        /// and each later element becomes a stop icon position.
        /// </summary>
        [SerializeField] private string[] busStopsNames;
        [SerializeField] private float[] busStopsPercentages;
        [SerializeField] private AudioClip[] busStopsAudios;
        [SerializeField] private int suddenRulesFrequency;
        /// <summary>
        /// Day PuttableData, one per note key from E up to S. The dictionary and list properties
        /// below return these six fields in this order.
        /// </summary>
        [SerializeField] private PuttableData ePuttableData;
        [SerializeField] private PuttableData dPuttableData;
        [SerializeField] private PuttableData cPuttableData;
        [SerializeField] private PuttableData bPuttableData;
        [SerializeField] private PuttableData aPuttableData;
        [SerializeField] private PuttableData sPuttableData;

        /// <summary>
        /// The night counterparts of the six fields above. They are returned in the same E-to-S
        /// order by the night properties.
        /// </summary>
        [SerializeField] private PuttableData eNightPuttableData;
        [SerializeField] private PuttableData dNightPuttableData;
        [SerializeField] private PuttableData cNightPuttableData;
        [SerializeField] private PuttableData bNightPuttableData;
        [SerializeField] private PuttableData aNightPuttableData;
        [SerializeField] private PuttableData sNightPuttableData;
        /// <summary>
        /// Payment-type bags for the wait, avoid and immediate cases. Each one is drawn from only
        /// by its matching GetRandom method.
        /// </summary>
        [SerializeField] private WeightedRandomBag<PaymentTypes> paymentTypeWaitWeights;
        [SerializeField] private WeightedRandomBag<PaymentTypes> paymentTypeAvoidWeights;
        [SerializeField] private WeightedRandomBag<PaymentTypes> paymentTypeImmediateWeights;
        /// <summary>
        /// Eleven additional-item bags: six grouped by age and sex, and five by kind of passenger.
        /// Each one has exactly one GetRandom method below.
        /// </summary>
        [SerializeField] private WeightedRandomBag<AdditionalItem> additionalItemsMenWeights;
        [SerializeField] private WeightedRandomBag<AdditionalItem> additionalItemsWomenWeights;
        [SerializeField] private WeightedRandomBag<AdditionalItem> additionalItemsBoysWeights;
        [SerializeField] private WeightedRandomBag<AdditionalItem> additionalItemsGirlsWeights;
        [SerializeField] private WeightedRandomBag<AdditionalItem> additionalItemsOldMenWeights;
        [SerializeField] private WeightedRandomBag<AdditionalItem> additionalItemsOldWomenWeights;
        [SerializeField] private WeightedRandomBag<AdditionalItem> additionalItemsHumansWeights;
        [SerializeField] private WeightedRandomBag<AdditionalItem> additionalItemsAliensWeights;
        [SerializeField] private WeightedRandomBag<AdditionalItem> additionalItemsRobotsWeights;
        [SerializeField] private WeightedRandomBag<AdditionalItem> additionalItemsFishmenWeights;
        [SerializeField] private WeightedRandomBag<AdditionalItem> additionalItemsCrustaceansWeights;
        /// <summary>
        /// Eleven valuable-item prefab bags, split into the same groups as the additional-item
        /// bags. The misspelt "possibe" prefix is part of the serialized field names.
        /// </summary>
        [SerializeField] private WeightedRandomBag<ValuablePickupableItem> possibeValuablePickupableMenItemsPrefabs;
        [SerializeField] private WeightedRandomBag<ValuablePickupableItem> possibeValuablePickupableWomenItemsPrefabs;
        [SerializeField] private WeightedRandomBag<ValuablePickupableItem> possibeValuablePickupableBoysItemsPrefabs;
        [SerializeField] private WeightedRandomBag<ValuablePickupableItem> possibeValuablePickupableGirlsItemsPrefabs;
        [SerializeField] private WeightedRandomBag<ValuablePickupableItem> possibeValuablePickupableOldMenItemsPrefabs;
        [SerializeField] private WeightedRandomBag<ValuablePickupableItem> possibeValuablePickupableOldWomenItemsPrefabs;
        [SerializeField] private WeightedRandomBag<ValuablePickupableItem> possibleValuablePickupableHumansItemsPrefabs;
        [SerializeField] private WeightedRandomBag<ValuablePickupableItem> possibleValuablePickupableAliensItemsPrefabs;
        [SerializeField] private WeightedRandomBag<ValuablePickupableItem> possibleValuablePickupableRobotsItemsPrefabs;
        [SerializeField] private WeightedRandomBag<ValuablePickupableItem> possibleValuablePickupableFishmenItemsPrefabs;
        [SerializeField] private WeightedRandomBag<ValuablePickupableItem> possibleValuablePickupableCrustaceansItemsPrefabs;
        /// <summary>
        /// Achievement ids for finishing the route, finishing it at night, and the same two with an
        /// S. They are exposed unchanged; the last two properties spell the suffix "Id".
        /// </summary>
        [SerializeField] private string completeAchievementID;
        [SerializeField] private string completeNightAchievementID;
        [SerializeField] private string completeWithSAchievementID;
        [SerializeField] private string completeWithSNightAchievementID;
    
        public RouteType RouteType => routeType;
        public int SceneId => sceneId;
        public int NightSceneId => nightSceneId;
        public string RouteNameTag => routeNameTag;
        public Sprite RouteSprite => routeSprite;
        public string RouteDescriptionTag => routeDescriptionTag;
        public string RouteFeaturesTag => routeFeaturesTag;
        public char NoteToUnlockNightRoute => noteToUnlockNightRoute;
        public string NightRouteFeaturesTag => nightRouteFeaturesTag;
        public bool NightRouteUnlocked => nightRouteUnlocked;
        public Sprite[] PassengersImages => passengersImages;
        public Sprite[] AdditionalItemsImages => additionalItemsImages;
        public AdditionalItemFactorySprite[] AdditionalItemsFactoriesSprites => additionalItemsFactoriesSprites;
        public PassengerData[] PassengerTypes => passengerTypes;
        public Sprite[] PassengerAvatars => passengerAvatars;
        /// <summary>
        /// The setter writes straight into the serialized field of this asset, which every holder
        /// of the asset shares.
        /// </summary>
        public int RouteMoneyGoal { get => routeMoneyGoal; set => routeMoneyGoal = value; }
        public bool IsTravelPassExtended => isTravelPassExtended;
        public bool IsTravelPassSpace => isTravelPassSpace;
        public bool IsTravelPassPrehistoric => isTravelPassPrehistoric;
        public bool IsGravityModified => isGravityModified;
        public float ModifiedGravity => modifiedGravity;
        public bool SpawnByAgeGroup => spawnByAgeGroup;
        public string[] BusStopsNames => busStopsNames;
        public float[] BusStopsPercentages => busStopsPercentages;
        public AudioClip[] BusStopsAudios => busStopsAudios;
        public int SuddenRulesFrequency { get => suddenRulesFrequency; set => suddenRulesFrequency = value;}

        /// <summary>
        /// Builds a new dictionary on every read, so changes to the returned dictionary never reach
        /// this asset. Each key is a distinct literal, so Add never throws, and the result always
        /// has exactly six entries. A value is null when its field was left unassigned.
        /// </summary>
        public Dictionary<string, PuttableData> NotesPuttableDatas
        {
            get
            {
                Dictionary<string, PuttableData> dict = new Dictionary<string, PuttableData>();

                dict.Add("E", ePuttableData);
                dict.Add("D", dPuttableData);
                dict.Add("C", cPuttableData);
                dict.Add("B", bPuttableData);
                dict.Add("A", aPuttableData);
                dict.Add("S", sPuttableData);

                return dict;
            }
        }
        
        /// <summary>
        /// Same shape as NotesPuttableDatas but filled from the night fields. It also allocates a
        /// new dictionary on every read.
        /// </summary>
        public Dictionary<string, PuttableData> NightNotesPuttableDatas
        {
            get
            {
                Dictionary<string, PuttableData> dict = new Dictionary<string, PuttableData>();

                dict.Add("E", eNightPuttableData);
                dict.Add("D", dNightPuttableData);
                dict.Add("C", cNightPuttableData);
                dict.Add("B", bNightPuttableData);
                dict.Add("A", aNightPuttableData);
                dict.Add("S", sNightPuttableData);

                return dict;
            }
        }
        /// <summary>
        /// Returns a new six-element list in the fixed order E, D, C, B, A, S. For example, index 0
        /// holds ePuttableData and index 5 holds sPuttableData.
        /// </summary>
        public List<PuttableData> PuttableDatas
        {
            get
            {
                List<PuttableData> list = new List<PuttableData>();

                list.Add(ePuttableData);
                list.Add(dPuttableData);
                list.Add(cPuttableData);
                list.Add(bPuttableData);
                list.Add(aPuttableData);
                list.Add(sPuttableData);

                return list;
            }
        }
        
        /// <summary>
        /// The night version of PuttableDatas, with the same E-to-S index order and a new list on
        /// each read.
        /// </summary>
        public List<PuttableData> NightPuttableDatas
        {
            get
            {
                List<PuttableData> list = new List<PuttableData>();

                list.Add(eNightPuttableData);
                list.Add(dNightPuttableData);
                list.Add(cNightPuttableData);
                list.Add(bNightPuttableData);
                list.Add(aNightPuttableData);
                list.Add(sNightPuttableData);

                return list;
            }
        }

        public string CompleteAchievementID => completeAchievementID;
        public string CompleteNightAchievementID => completeNightAchievementID;
        public string CompleteWithSAchievementId => completeWithSAchievementID;
        public string CompleteWithSNightAchievementId => completeWithSNightAchievementID;

        /// <summary>
        /// Each GetRandom method hands the draw to its own WeightedRandomBag. How weights are
        /// applied, and what happens on an empty bag, is decided by WeightedRandomBag.GetRandom.
        /// </summary>
        public PaymentTypes GetRandomWaitPaymentType() => paymentTypeWaitWeights.GetRandom();
        public PaymentTypes GetRandomAvoidPaymentType() => paymentTypeAvoidWeights.GetRandom();
        public PaymentTypes GetRandomImmediatePaymentType() => paymentTypeImmediateWeights.GetRandom();
    
        /// <summary>
        /// One method per passenger group. Choosing which group applies to a passenger is left to
        /// the caller.
        /// </summary>
        public AdditionalItem GetRandomMenAdditionalItem() => additionalItemsMenWeights.GetRandom();
        public AdditionalItem GetRandomWomenAdditionalItem() => additionalItemsWomenWeights.GetRandom();
        public AdditionalItem GetRandomBoysAdditionalItem() => additionalItemsBoysWeights.GetRandom();
        public AdditionalItem GetRandomGirlsAdditionalItem() => additionalItemsGirlsWeights.GetRandom();
        public AdditionalItem GetRandomOldMenAdditionalItem() => additionalItemsOldMenWeights.GetRandom();
        public AdditionalItem GetRandomOldWomenAdditionalItem() => additionalItemsOldWomenWeights.GetRandom();
        public AdditionalItem GetRandomHumansAdditionalItem() => additionalItemsHumansWeights.GetRandom();
        public AdditionalItem GetRandomAliensAdditionalItem() => additionalItemsAliensWeights.GetRandom();
        public AdditionalItem GetRandomRobotsAdditionalItem() => additionalItemsRobotsWeights.GetRandom();
        public AdditionalItem GetRandomFishmenAdditionalItem() => additionalItemsFishmenWeights.GetRandom();
        public AdditionalItem GetRandomCrustaceansAdditionalItem() => additionalItemsCrustaceansWeights.GetRandom();
    
        /// <summary>
        /// Returns a prefab reference chosen from the group's bag. Creating an instance of it is
        /// the caller's job.
        /// </summary>
        public ValuablePickupableItem GetRandomValuablePickupableMenItemPrefab() => possibeValuablePickupableMenItemsPrefabs.GetRandom();
        public ValuablePickupableItem GetRandomValuablePickupableWomenItemPrefab() => possibeValuablePickupableWomenItemsPrefabs.GetRandom();
        public ValuablePickupableItem GetRandomValuablePickupableBoysItemPrefab() => possibeValuablePickupableBoysItemsPrefabs.GetRandom();
        public ValuablePickupableItem GetRandomValuablePickupableGirlsItemPrefab() => possibeValuablePickupableGirlsItemsPrefabs.GetRandom();
        public ValuablePickupableItem GetRandomValuablePickupableOldMenItemPrefab() => possibeValuablePickupableOldMenItemsPrefabs.GetRandom();
        public ValuablePickupableItem GetRandomValuablePickupableOldWomenItemPrefab() => possibeValuablePickupableOldWomenItemsPrefabs.GetRandom();
        public ValuablePickupableItem GetRandomValuablePickupableHumansItemPrefab() => possibleValuablePickupableHumansItemsPrefabs.GetRandom();
        public ValuablePickupableItem GetRandomValuablePickupableAliensItemPrefab() => possibleValuablePickupableAliensItemsPrefabs.GetRandom();
        public ValuablePickupableItem GetRandomValuablePickupableRobotsItemPrefab() => possibleValuablePickupableRobotsItemsPrefabs.GetRandom();
        public ValuablePickupableItem GetRandomValuablePickupableFishmenItemPrefab() => possibleValuablePickupableFishmenItemsPrefabs.GetRandom();
        public ValuablePickupableItem GetRandomValuablePickupableCrustaceansItemPrefab() =>possibleValuablePickupableCrustaceansItemsPrefabs.GetRandom();
    
        /// <summary>
        /// Calls InitializePremadeEntries on all 25 bags: 3 payment, 11 additional-item and 11
        /// valuable-item. A bag added to the fields above must also be added here, or it will never
        /// be initialised.
        /// </summary>
        public void InitializePremadeEntries()
        {
            paymentTypeWaitWeights.InitializePremadeEntries();
            paymentTypeAvoidWeights.InitializePremadeEntries();
            paymentTypeImmediateWeights.InitializePremadeEntries();
            
            additionalItemsMenWeights.InitializePremadeEntries();
            additionalItemsWomenWeights.InitializePremadeEntries();
            additionalItemsBoysWeights.InitializePremadeEntries();
            additionalItemsGirlsWeights.InitializePremadeEntries();
            additionalItemsOldMenWeights.InitializePremadeEntries();
            additionalItemsOldWomenWeights.InitializePremadeEntries();
            additionalItemsHumansWeights.InitializePremadeEntries();
            additionalItemsAliensWeights.InitializePremadeEntries();
            additionalItemsRobotsWeights.InitializePremadeEntries();
            additionalItemsFishmenWeights.InitializePremadeEntries();
            additionalItemsCrustaceansWeights.InitializePremadeEntries();
            
            possibeValuablePickupableMenItemsPrefabs.InitializePremadeEntries();
            possibeValuablePickupableWomenItemsPrefabs.InitializePremadeEntries();
            possibeValuablePickupableBoysItemsPrefabs.InitializePremadeEntries();
            possibeValuablePickupableGirlsItemsPrefabs.InitializePremadeEntries();
            possibeValuablePickupableOldMenItemsPrefabs.InitializePremadeEntries();
            possibeValuablePickupableOldWomenItemsPrefabs.InitializePremadeEntries();
            possibleValuablePickupableHumansItemsPrefabs.InitializePremadeEntries();
            possibleValuablePickupableAliensItemsPrefabs.InitializePremadeEntries();
            possibleValuablePickupableRobotsItemsPrefabs.InitializePremadeEntries();
            possibleValuablePickupableFishmenItemsPrefabs.InitializePremadeEntries();
            possibleValuablePickupableCrustaceansItemsPrefabs.InitializePremadeEntries();
        }

        /// <summary>
        /// Calls ClearBag on the same 25 bags in the same order as InitializePremadeEntries, so the
        /// two methods must be kept in step when bags are added or removed.
        /// </summary>
        public void ClearWeightedBags()
        {
            paymentTypeWaitWeights.ClearBag();
            paymentTypeAvoidWeights.ClearBag();
            paymentTypeImmediateWeights.ClearBag();
            
            additionalItemsMenWeights.ClearBag();
            additionalItemsWomenWeights.ClearBag();
            additionalItemsBoysWeights.ClearBag();
            additionalItemsGirlsWeights.ClearBag();
            additionalItemsOldMenWeights.ClearBag();
            additionalItemsOldWomenWeights.ClearBag();
            additionalItemsHumansWeights.ClearBag();
            additionalItemsAliensWeights.ClearBag();
            additionalItemsRobotsWeights.ClearBag();
            additionalItemsFishmenWeights.ClearBag();
            additionalItemsCrustaceansWeights.ClearBag();

            possibeValuablePickupableMenItemsPrefabs.ClearBag();
            possibeValuablePickupableWomenItemsPrefabs.ClearBag();
            possibeValuablePickupableBoysItemsPrefabs.ClearBag();
            possibeValuablePickupableGirlsItemsPrefabs.ClearBag();
            possibeValuablePickupableOldMenItemsPrefabs.ClearBag();
            possibeValuablePickupableOldWomenItemsPrefabs.ClearBag();
            possibleValuablePickupableHumansItemsPrefabs.ClearBag();
            possibleValuablePickupableAliensItemsPrefabs.ClearBag();
            possibleValuablePickupableRobotsItemsPrefabs.ClearBag();
            possibleValuablePickupableFishmenItemsPrefabs.ClearBag();
            possibleValuablePickupableCrustaceansItemsPrefabs.ClearBag();
        }
    }
}
