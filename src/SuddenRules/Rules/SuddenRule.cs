/*
 * Abstract base for every sudden rule asset. It holds the inspector-set display data and defines
 * the calls a rule must answer: apply itself, count and fine violators, test a passenger, and give
 * a number that TryGetNumberString wraps in custom text.
 */
using Passengers;
using UnityEngine;

namespace SuddenRules.Rules
{
    public abstract class SuddenRule : ScriptableObject
    {
        [SerializeField] protected SuddenRulesManagerSocket suddenRulesManagerSocket;
        [SerializeField] protected string nameKey;
        [SerializeField] protected string descriptionKey;
        [SerializeField] protected Sprite ruleIcon;
        /// <summary>
        /// Private, with a read-only getter, so subclasses cannot change it in code. Only the
        /// asset's serialized value sets it.
        /// </summary>
        [SerializeField] private bool isBanningRule = false;
        [SerializeField] protected Vector3 numberFractionPosition;
        [SerializeField] protected string numberCustomBeginning;
        [SerializeField] protected string numberCustomEnd;

        public string NameKey => nameKey;
        public string DescriptionKey => descriptionKey;
        public Sprite RuleIcon => ruleIcon;

        public bool IsBanningRule => isBanningRule;

        public Vector3 NumberFractionPosition => numberFractionPosition;

        public abstract void FillSceneFields();
        public abstract void Apply();
        public abstract int GetRuleViolatorsAmount();
        public abstract int GetFineForRuleViolators();
        public abstract bool IsPassengerRuleViolator(Passenger passenger);
        public abstract string TryGetNumber();
        /// <summary>
        /// With a beginning of "+" and an end of "%", a rule number of "20" becomes "+20%". A null
        /// beginning or end adds nothing, because string concatenation treats null as empty.
        /// </summary>
        public string TryGetNumberString() 
        {
            return numberCustomBeginning + TryGetNumber() + numberCustomEnd;
        }
    }
}
