// Host, route scenes: the fight's screen — two cue lanes (left and right punch) that slide right
// into a hit zone (2D triggers), the fist hands with their clips (a punch's events: the attack
// approaches, lands, resets and ends), the opponent's health bar, the player's health and the
// combo counter. The fight level (damage, health, combo and ideal-hit multipliers) is the
// starting level of the fight upgrade.
// `screen` shows the cues as LeftLane/RightLane > FightCue(Clone) > ActionSprite <Punch|BlockLeft|
// BlockRight> and X (its place: the hit zone is -70..70, an ideal hit within 20 of 0; cues start at -240).
// This part also calls the other visitor parts (Visitors*.cs) in the order they need.
using Fight;
using Handing.Shop.SellableItems.FightUpgrade;
using UnityEngine;

namespace Play
{
    public sealed partial class RouteScene
    {
        public const float FightLaneLength = 240f, FightZoneWidth = 120f;

        partial void BuildFightsAndVisitors()
        {
            BuildShop();
            BuildFight();
            BuildKick();
            BuildInspector();
            BuildConsumables();
        }

        partial void BuildKick();
        partial void BuildShop();
        partial void BuildInspector();
        partial void BuildConsumables();

        /// <summary>The fight levels of the fight upgrade (level 1 is where a run starts).</summary>
        public static FightLevelStrategy[] FightLevels() => new[]
        {
            Assets.Get<FightLevelStrategy>("FightLevel1", s => Fields.Set(s, ("price", 0), ("levelNumber", 1), ("minChargedDamage", 1f),
                ("maxChargedDamage", 2f), ("maxHealth", 3), ("comboMultiplier", 1.25f), ("idealHitMultiplier", 1.5f))),
            Assets.Get<FightLevelStrategy>("FightLevel2", s => Fields.Set(s, ("price", 20), ("levelNumber", 2), ("minChargedDamage", 2f),
                ("maxChargedDamage", 3f), ("maxHealth", 4), ("comboMultiplier", 1.25f), ("idealHitMultiplier", 1.5f))),
            Assets.Get<FightLevelStrategy>("FightLevel3", s => Fields.Set(s, ("price", 40), ("levelNumber", 3), ("minChargedDamage", 3f),
                ("maxChargedDamage", 4f), ("maxHealth", 5), ("comboMultiplier", 1.3f), ("idealHitMultiplier", 1.5f))),
        };

        private void BuildFight()
        {
            var fighting = (GameObject)Fields.Get(_fight, "fightingUI");
            var levels = FightLevels();
            // Riders take a few punches (health 10) before they go down.
            foreach (var type in Route.PassengerTypes) Fields.Set(type, ("maxHealth", 10));
            var upgrade = Assets.Get<SellableFightUpgradeFactory>("SellableFightUpgradeFactory");
            Fields.Set(upgrade, ("fightLevelStrategies", levels));

            // The lanes: cues start at the lane's spawn point and slide right through the hit zone.
            Transform Lane(string name, float y)
            {
                var lane = Ui.Node(name, fighting);
                lane.transform.localPosition = new Vector3(0f, y, 0f);
                var spawn = Ui.Node(name + "Spawn", lane);
                spawn.transform.localPosition = new Vector3(-FightLaneLength, 0f, 0f);
                var zone = Ui.Node("HitZone", lane);
                var zoneCollider = zone.AddComponent<BoxCollider2D>();
                zoneCollider.size = new Vector2(FightZoneWidth, 40f);
                zoneCollider.isTrigger = true;
                zone.AddComponent<Rigidbody2D>();
                return spawn.transform;
            }
            var left = Lane("LeftLane", 60f);
            var right = Lane("RightLane", -60f);

            // The hands: each action's clip is entered by its trigger; a punch lands mid-clip.
            var handsGo = Ui.Node("FightHands", fighting);
            var animator = handsGo.AddComponent<Animator>();
            animator.RegisterState("Idle", 1f);
            animator.runtimeAnimatorController.defaultState = "Idle";
            foreach (FightActionType type in System.Enum.GetValues(typeof(FightActionType)))
            {
                string name = type.ToString();
                if (type == FightActionType.Default)
                {
                    animator.RegisterTransition(name, "Idle", 1f);
                    continue;
                }
                bool punch = type is FightActionType.PunchLeft or FightActionType.PunchRight;
                float length = type == FightActionType.Block ? 0.6f : punch ? 0.4f : 0.3f;
                animator.RegisterTransition(name, name, length, "Idle");
                if (punch)
                {
                    int isLeft = type == FightActionType.PunchLeft ? 1 : 0;
                    animator.RegisterEvent(name, 0.1f, "OnAttackApproaching", isLeft);
                    animator.RegisterEvent(name, 0.2f, "OnImpact", isLeft);
                }
                animator.RegisterEvent(name, length - 0.05f, "ResetIsSuccessful");
                animator.RegisterEvent(name, length, "OnActionEnd");
            }
            var actions = new System.Collections.Generic.List<FightAction>();
            foreach (FightActionType type in System.Enum.GetValues(typeof(FightActionType)))
                actions.Add(new FightAction
                {
                    fightActionType = type, animatorAppearTrigger = type.ToString(),
                    leftSprite = Assets.Sprite("Fist" + type + "Left"), rightSprite = Assets.Sprite("Fist" + type + "Right"),
                });
            var damaged = Ui.Image("Damaged", fighting);
            damaged.color = new Color(1f, 0f, 0f, 0f);
            var hands = handsGo.AddComponent<FightAnimations>();
            Fields.Set(hands, ("animator", animator), ("punchTime", 0.2f), ("handLeft", Ui.Image("HandLeft", handsGo)), ("handRight", Ui.Image("HandRight", handsGo)),
                ("fightActions", actions.ToArray()), ("swayAmount", 5f), ("defaultSwaySmoothTime", 0.3f), ("updateSwayPosDistance", 1f),
                ("defaultFlashColor", Color.white), ("chargeMaterial", Assets.Material("FistFlash")), ("blockedFlashSpeed", 4f),
                ("blockedAnimationDuration", 0.3f), ("blockedSwaySmoothTime", 0.1f), ("damagedImage", damaged), ("damagedOpacity", 0.5f),
                ("damagedToTargetDuration", 0.1f), ("damagedToOriginalDuration", 0.3f), ("damagedFlashSpeed", 4f), ("damagedFlashColor", Color.red),
                ("damagedAnimationDuration", 0.3f), ("damagedSwaySmoothTime", 0.1f));

            // The opponent's bar, the player's health and the combo.
            var bar = Ui.Node("OpponentHealth", fighting);
            var fill = Ui.Image("Fill", bar);
            var healthbar = bar.AddComponent<Healthbar>();
            Fields.Set(healthbar, ("nameTMP", Ui.Text("Name", bar)), ("fillImage", fill));
            Fields.Set(bar.AddComponent<ScreenReadout>(), ("text", Ui.Text("Value", fill.gameObject)), ("image", fill), ("kind", ScreenReadout.Kind.Fill));
            var healthLabel = Ui.Node("HealthLabel", fighting);
            var combo = Ui.Text("Combo", fighting);
            combo.gameObject.AddComponent<Animator>();
            combo.gameObject.SetActive(false);
            Fields.Set(_fight, ("animationsController", hands), ("fightLevelStrategy", levels[0]), ("sellableFightUpgradeFactory", upgrade),
                ("opponentHealthbar", healthbar), ("healthTMP", Ui.Text("Health", healthLabel)), ("healthLabel", healthLabel), ("comboTMP", combo),
                ("damagedImage", damaged), ("stunnedAnimationDuration", 1f), ("stunnedMinOpacity", 0f), ("stunnedMaxOpacity", 0.5f),
                ("stunnedImageTickDuration", 0.5f), ("leftFightActionUILocation", left), ("rightFightActionUILocation", right), ("pauseMenu", _pauseMenu));

            // The cue: a 2D body that turns hittable inside the zone; its clips end by destroying it.
            var cue = (GameObject)Fields.Get(_fight, "fightActionUIPrefab");
            if (cue.GetComponent<BoxCollider2D>() == null)
            {
                cue.AddComponent<BoxCollider2D>().size = new Vector2(20f, 20f);
                var cueAnimator = cue.AddComponent<Animator>();
                cueAnimator.RegisterState("Moving", 1f);
                cueAnimator.runtimeAnimatorController.defaultState = "Moving";
                foreach (var end in new[] { "Pressed", "Missed", "Disappear" })
                {
                    cueAnimator.RegisterTransition(end, end, 0.2f);
                    cueAnimator.RegisterEvent(end, 0.2f, "Destroy");
                }
                foreach (var part in new[] { "RectTransform", "Animator", "IdealHitCircle" }) cue.transform.Find(part)?.gameObject.SetActive(false);
                Fields.Set(cue.AddComponent<ScreenReadout>(), ("text", Ui.Text("X", cue)), ("kind", ScreenReadout.Kind.CueX));
                Fields.Set(cue.GetComponent<FightActionUI>(), ("rectTransform", cue.GetComponent<RectTransform>()),
                    ("punchSprite", Assets.Sprite("Punch")), ("blockSpriteLeft", Assets.Sprite("BlockLeft")), ("blockSpriteRight", Assets.Sprite("BlockRight")),
                    ("animator", cueAnimator), ("maxDistanceToButton", FightZoneWidth / 2f), ("minDistanceToButton", 10f),
                    ("idealHitMinAccuracy", 0.8f));
            }
        }
    }

    /// <summary>
    /// What the player reads off a bar, a sliding cue or a counter, written into a text so `screen`
    /// shows it: a cue's place on its lane (x; the hit zone is around 0), an image's fill (0..1), or
    /// the goods on the shopkeeper's counter with their prices.
    /// </summary>
    public class ScreenReadout : MonoBehaviour
    {
        public enum Kind { CueX, Fill, Counter }

        [SerializeField] private TMPro.TMP_Text text;
        [SerializeField] private UnityEngine.UI.Image image;
        [SerializeField] private Kind kind;

        private void LateUpdate()
        {
            if (kind == Kind.Counter)
            {
                var shopkeeper = FindObjectOfType<Shopkeepers.ShopkeeperManager>()?.ShopkeeperInBus;
                text.text = shopkeeper == null ? "" : string.Join(", ", System.Linq.Enumerable.Select(
                    System.Linq.Enumerable.Where(shopkeeper.SellableItems, i => i != null && !i.IsSold), i => i.name.Replace("(Clone)", "") + " " + i.Price));
                return;
            }
            text.text = kind == Kind.CueX
                ? Mathf.RoundToInt(((RectTransform)transform).anchoredPosition.x - RouteScene.FightLaneLength).ToString()
                : image.fillAmount.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
