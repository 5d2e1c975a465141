/*
 * Rule that weakens gravity across the whole physics system by a random fraction. It changes the
 * global Physics.gravity directly, and its displayed number is that fraction as a whole
 * percentage.
 */
using Passengers;
using UnityEngine;

namespace SuddenRules.Rules
{
    [CreateAssetMenuAttribute(menuName = "Scriptable Objects/Sudden Rules/Rule Weaker Gravity", order = 0)]
    public class RuleWeakerGravity : SuddenRule
    {
        [SerializeField] private float minPercentageChange;
        [SerializeField] private float maxPercentageChange;
        private float _newPercentage;

        public override void Apply()
        {
            _newPercentage = Random.Range(minPercentageChange, maxPercentageChange); 

            // Each component moves by its own absolute size times the fraction. With (0, -9.81, 0)
            // and 0.2, y becomes -7.848, and zero components stay zero. Gravity is global, so a
            // second Apply works on the already changed value.
            Physics.gravity += new Vector3(Mathf.Abs(Physics.gravity.x) * _newPercentage,
                Mathf.Abs(Physics.gravity.y) * _newPercentage, Mathf.Abs(Physics.gravity.z) * _newPercentage);
        }

        public override void FillSceneFields()
        {
        }

        public override int GetRuleViolatorsAmount()
        {
            return 0;
        }

        public override int GetFineForRuleViolators()
        {
            return 0;
        }

        public override string TryGetNumber()
        {
            // 0.2 shows as "20". Math.Round sends midpoint values to the even number, so 12.5
            // becomes 12.
            return System.Math.Round(_newPercentage * 100.0f).ToString();
        }

        public override bool IsPassengerRuleViolator(Passenger passenger)
        {
            return false;
        }
    }

}
