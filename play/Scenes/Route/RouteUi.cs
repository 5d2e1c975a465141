// Host, route scenes: the HUD and menus — money and goal, passenger counters, routebar, discontent
// bar, assessment bars, dialogue panels, the hand cursor and handing UI, info overlay, pause menu
// (with its options), game-end menu, the loader. Texts that tell the run's state carry names the
// `screen` command shows (Money, MoneyGoal, Green, Red, Phrase, ExpectedChange, NextStop, Grade...).
using Fight;
using Passengers;
using Handing;
using Menus;
using Routes;
using Routes.Assessment;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace Play
{
    public sealed partial class RouteScene
    {
        /// <summary>
        /// The canvas every HUD and menu node below hangs from; it has no parent and is added to
        /// _roots alongside the world's root objects.
        /// </summary>
        private GameObject _canvas;
        private DiscontentBar _discontentBar;
        /// <summary>
        /// Kept as fields so other parts of the scene class can write the run's state into them;
        /// they are created once in BuildUi and stay null until it runs.
        /// </summary>
        private TMP_Text _greenCount, _redCount, _moneyText, _moneyGoalText;
        private GameObject _moneyGoalPanel, _moneyActions;
        /// <summary>
        /// All three bars come from the same helper. The final one ends up on the game-end panel,
        /// the periodic one inside its pop-up label, and the info one in the info overlay.
        /// </summary>
        private AssessmentBar _finalBar, _periodicBar, _infoBar;
        private PauseMenu _pauseMenu;
        private GameEndMenu _gameEndMenu;

        /// <summary>A text whose LocalizeStringEvent writes into it (as the scene's persistent listener does).</summary>
        private static LocalizeStringEvent LocalizedText(string name, GameObject parent)
        {
            return LocalizedTextBinding.Add(Ui.Text(name, parent));
        }

        /// <summary>
        /// Builds a score bar under parent: a 0..1 slider with an empty change callback, a Grade
        /// image for the note, a linear filling curve from (0,0) to (1,1), and a 0.2 s animation.
        /// final marks it as the end-of-run bar, and the node is created inactive when active is
        /// false.
        /// </summary>
        private AssessmentBar AssessmentBar(string name, GameObject parent, bool final, bool active = true)
        {
            var node = Ui.Node(name, parent, active);
            var bar = node.AddComponent<AssessmentBar>();
            var slider = Ui.Slider("Score", node, 0f, 1f, _ => { });
            var grade = Ui.Image("Grade", node);
            Fields.Set(bar, ("assessmentSlider", slider), ("assessmentAnimationDuration", 0.2f), ("isFinalBar", final),
                ("fillingCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f))), ("noteImage", grade));
            // One sprite per grade letter, with the field and the asset both named from the
            // letter: "s" gives the field sNoteSprite and the sprite NoteS.
            foreach (var g in new[] { "e", "d", "c", "b", "a", "s", "f" })
                Fields.Set(bar, (g + "NoteSprite", Assets.Sprite("Note" + g.ToUpperInvariant())));
            return bar;
        }

        /// <summary>
        /// Takes _routeController from BuildBus, so BuildBus runs before this. Nodes are created in
        /// a fixed order because later steps look up or reparent nodes made earlier.
        /// </summary>
        private void BuildUi()
        {
            _canvas = Ui.Node("Canvas", null);
            _roots.Add(_canvas);
            var hud = Ui.Node("Hud", _canvas);
            _moneyText = Ui.Text("Money", hud);
            _moneyGoalPanel = Ui.Node("MoneyGoalPanel", hud);
            _moneyGoalText = Ui.Text("MoneyGoal", _moneyGoalPanel);
            _moneyActions = Ui.Node("MoneyActions", hud);
            _greenCount = Ui.Text("Green", hud);
            _redCount = Ui.Text("Red", hud);
            Ui.Image("Crosshair", hud);

            // The full routebar has the last and next stop texts, while the short one only has its
            // own slider. Both get the same alert settings: target scale 1.3 and tick 0.5 s.
            var routebar = Ui.Node("Routebar", hud).AddComponent<Routebar>();
            Fields.Set(routebar, ("routeSlider", Ui.Slider("RouteProgress", routebar.gameObject, 0f, 1f, _ => { })),
                ("lastStopTMP", Ui.Text("LastStop", routebar.gameObject)), ("nextStopTMP", Ui.Text("NextStop", routebar.gameObject)),
                ("alertTargetScale", 1.3f), ("alertTickDuration", 0.5f), ("isShort", false));
            var shortRoutebar = Ui.Node("ShortRoutebar", hud).AddComponent<Routebar>();
            Fields.Set(shortRoutebar, ("routeSlider", Ui.Slider("ShortRouteProgress", shortRoutebar.gameObject, 0f, 1f, _ => { })), ("isShort", true),
                ("alertTargetScale", 1.3f), ("alertTickDuration", 0.5f));
            // The route controller here and the state controller below get the same two routebar
            // instances.
            Fields.Set(_routeController, ("routebar", routebar), ("shortRoutebar", shortRoutebar));

            _discontentBar = Ui.Node("DiscontentBar", hud).AddComponent<DiscontentBar>();
            // Two face sprites are paired in order with thresholds 0 and 0.5 on the 0..1 slider.
            // The dinosaur threshold is on only for prehistoric routes, which is the same test
            // BuildBus uses for hasDinosaur.
            Fields.Set(_discontentBar, ("discontentSlider", Ui.Slider("Discontent", _discontentBar.gameObject, 0f, 1f, _ => { })),
                ("facesSprites", new[] { Assets.Sprite("FaceCalm"), Assets.Sprite("FaceAngry") }), ("facesThresholds", new[] { 0f, 0.5f }),
                ("discontentAnimationDuration", 0.2f), ("thresholdsAnimationDuration", 0.2f), ("hasDinosaurThreshold", Route.RouteType == RouteType.Prehistoric));
            Fields.Set(_stateController, ("routebar", routebar), ("shortRoutebar", shortRoutebar), ("discontentBar", _discontentBar));

            // Made on the canvas now and moved onto the game-end panel further down, once that
            // panel exists.
            _finalBar = AssessmentBar("FinalAssessment", _canvas, true);
            // The score bar that pops up after each stop (shown, then hidden again, by the assessment manager).
            var periodicLabel = Ui.Node("PeriodicAssessmentLabel", hud, false);
            // The label starts inactive, so the bar inside it stays hidden until the label is
            // shown.
            _periodicBar = AssessmentBar("PeriodicAssessment", periodicLabel, false);
            // The label gets its own Animator here, and the disappear clip is fetched with a
            // callback that sets its length to 0.3 s.
            Fields.Set(_assessment, ("periodicShowAssessmentLabel", periodicLabel), ("periodicShowAssessmentAnimator", periodicLabel.AddComponent<Animator>()),
                ("periodicShowAssessmentDisappearAnimation", Assets.Get<AnimationClip>("PeriodicAssessmentDisappear", c => c.length = 0.3f)));

            // First-time intros (each window waits for Proceed).
            var intros = Ui.Node("Intros", _canvas);
            // Builds one intro panel and its windows for owner. Prefix "night" with 2 windows
            // gives node NightIntro in field nightTutorialPanel, plus nodes Window1 and Window2 in
            // nightTutorialFirstWindow and nightTutorialSecondWindow. The ordinal array has three
            // entries, so windows above 3 would throw IndexOutOfRangeException.
            void Intro(Component owner, string prefix, int windows)
            {
                var panel = Ui.Node(char.ToUpperInvariant(prefix[0]) + prefix.Substring(1) + "Intro", intros, false);
                Fields.Set(owner, (prefix + "TutorialPanel", panel));
                for (int i = 0; i < windows; i++)
                {
                    var window = Ui.Node("Window" + (i + 1), panel, false);
                    // Each window carries one text, such as "night intro, page 2".
                    Ui.Text("Text", window, prefix + " intro, page " + (i + 1));
                    Fields.Set(owner, (prefix + "Tutorial" + new[] { "First", "Second", "Third" }[i] + "Window", window));
                }
            }
            // The money component gets the money-goal intro. The assessment component gets one
            // intro per route kind: three windows for prehistoric and underwater, two for the
            // rest.
            Intro(_money, "moneyGoal", 1);
            foreach (var (prefix, windows) in new[] { ("night", 2), ("countryside", 2), ("beach", 2), ("prehistoric", 3), ("underwater", 3), ("space", 2) })
                Intro(_assessment, prefix, windows);
            // Dialogue: the passenger's line (default or aggressive panel), the date, the change owed.
            var dialogueUi = Ui.Node("Dialogue", _canvas);
            // Phrase starts inactive and holds both speech panels, so deactivating it hides
            // whichever panel is in use.
            var phrase = Ui.Node("Phrase", dialogueUi, false);
            var panelDefault = Ui.Image("PhraseDefault", phrase);
            var panelAggressive = Ui.Image("PhraseAggressive", phrase);
            // Starts inactive and is shared: the dialogue, the shop and the hand cursor all
            // receive it. The passes, magnifying glass and expected-change box are built under it.
            var handingUi = Ui.Node("Handing", _canvas, false);
            var expected = Ui.Node("ExpectedChange", handingUi, false);
            // Each phrase panel gets its own Line text with a LocalizeStringEvent. The
            // expected-change node and its Owed text are passed as separate fields.
            Fields.Set(_dialogue, ("phrasePanelDefault", panelDefault), ("phrasePanelAggressive", panelAggressive),
                ("localizeEventDefault", LocalizedText("Line", panelDefault.gameObject)), ("localizeEventAggressive", LocalizedText("Line", panelAggressive.gameObject)),
                ("skipFightPriceTMP", Ui.Text("SkipFightPrice", dialogueUi)), ("controlsUI", Ui.Node("DialogueControls", dialogueUi, false)),
                ("currentDateTMP", Ui.Text("CurrentDate", dialogueUi)), ("expectedChangeTMP", Ui.Text("Owed", expected)), ("expectedChangeObject", expected),
                ("handingUI", handingUi));
            Fields.Set(_shop, ("handingUI", handingUi), ("controlsUI", Ui.Node("ShopControls", _canvas, false)));
            // The fighting UI and fight controls start inactive, and the cue prefab comes from
            // FightCuePrefab.
            Fields.Set(_fight, ("fightingUI", Ui.Node("Fighting", _canvas, false)), ("controlsUI", Ui.Node("FightControls", _canvas, false)),
                ("fightActionUIPrefab", FightCuePrefab()));

            // The hand cursor.
            var handGo = Ui.Node("Hand", handingUi);
            // The controller sits on its own world root, so it is listed in _roots. It starts
            // disabled with its image hidden, while its hand node lives under the inactive handing
            // UI.
            _hand = Root("HandControl").AddComponent<HandController>();
            _hand.enabled = false;
            var handImage = Ui.Image("HandImage", handGo);
            handImage.enabled = false;
            // Mouse delta drives the hand. The scale limits are 0.5..1.5 on both axes with 0.5
            // offsets, and the rotation factor is 50.
            Fields.Set(_hand, ("dialogueController", _dialogue), ("shopController", _shop), ("mouseAxisInteractAction", Inputs.Ref("HandMove", "<Mouse>/delta")),
                ("handSensitivity", 1f), ("handOpen", Assets.Sprite("HandOpen")), ("handClosed", Assets.Sprite("HandClosed")), ("handObject", handGo),
                ("handImage", handImage), ("handScaleXOffset", 0.5f), ("handScaleYOffset", 0.5f), ("scaleXLowerLimit", 0.5f), ("scaleXUpperLimit", 1.5f),
                ("scaleYLowerLimit", 0.5f), ("scaleYUpperLimit", 1.5f), ("rotationFactor", 50f), ("billsObj", Ui.Node("HandBills", handGo, false)),
                ("billsValueTMP", Ui.Text("HandBillsValue", handGo)), ("ticketsObj", Ui.Node("HandTicket", handGo, false)),
                ("interactionMainControl", Inputs.Ref("Interact")));
            // One pass layout per kind, each an inactive node with Name, Dob, Expires and Photo.
            // The kind "" gives node TravelPass and fields travelPassObj, travelPassNameTMP and so
            // on; "Space" gives TravelPassSpace and travelPassSpaceObj.
            foreach (var kind in new[] { "", "Extended", "Space", "Prehistoric" })
            {
                var pass = Ui.Node("TravelPass" + kind, handingUi, false);
                Fields.Set(_hand, ("travelPass" + kind + "Obj", pass), ("travelPass" + kind + "NameTMP", Ui.Text("Name", pass)),
                    ("travelPass" + kind + "DobTMP", Ui.Text("Dob", pass)), ("travelPass" + kind + "ExpTMP", Ui.Text("Expires", pass)),
                    ("travelPass" + kind + "PhotoImage", Ui.Image("Photo", pass)));
            }
            // Finds by name the pass nodes the loop above made, so it must follow that loop with
            // matching names: Transform.Find returns null for a wrong name, and .gameObject would
            // then throw. MagnifyingGlass is created in this same call and looked up right after.
            Fields.Set(_hand, ("travelPassExtendedSexLocalizeEvent", LocalizedText("Sex", handingUi.transform.Find("TravelPassExtended").gameObject)),
                ("travelPassExtendedAgeGroupLocalizeEvent", LocalizedText("AgeGroup", handingUi.transform.Find("TravelPassExtended").gameObject)),
                ("travelPassSpacePassengerTypeLocalizeEvent", LocalizedText("Species", handingUi.transform.Find("TravelPassSpace").gameObject)),
                ("magnifyingGlassObj", Ui.Node("MagnifyingGlass", handingUi, false)));
            // The magnifying glass and a shown pass wait at the left of the screen (pixels on the overlay canvas); over fake cash the glass shows a mark on the bill.
            var glass = handingUi.transform.Find("MagnifyingGlass").gameObject;
            var glassIdle = Ui.Node("GlassIdle", handingUi);
            // The glass and its idle marker both start at (200, 400), and the pass idle marker
            // sits 300 pixels higher.
            glass.transform.localPosition = glassIdle.transform.localPosition = new Vector3(200f, 400f, 0f);
            var passIdle = Ui.Node("TravelPassIdle", handingUi);
            passIdle.transform.localPosition = new Vector3(200f, 700f, 0f);
            var billToCheck = Ui.Node("BillToCheck", glass);
            // BillToCheck is a child of the glass, so it and the FakeBillMark under it, which
            // starts inactive, move with the glass.
            Fields.Set(_hand, ("billToCheckRectTransform", billToCheck.transform), ("fakeBillIconRectTransform", Ui.Node("FakeBillMark", billToCheck, false).transform));
            // The two in-hand markers are children of the hand node, so their positions follow the
            // hand, while the idle markers stay where they were set above.
            Fields.Set(_dialogue, ("handController", _hand), ("handObj", handGo),
                ("travelPassIdleLocation", passIdle.transform), ("travelPassHandLocation", Ui.Node("TravelPassInHand", handGo).transform),
                ("magnifyingGlassIdleLocation", glassIdle.transform), ("magnifyingGlassHandLocation", Ui.Node("GlassInHand", handGo).transform));
            Fields.Set(_shop, ("handController", _hand));

            // Info overlay (held key): score bar, counters, tickets left, rules.
            var infoOverlay = Ui.Node("InfoOverlay", _canvas).AddComponent<InfoOverlay>();
            // The panel starts inactive, and the tab key binding is passed as
            // toggleInfoOverlayAction.
            var infoPanel = Ui.Node("InfoPanel", infoOverlay.gameObject, false);
            _infoBar = AssessmentBar("InfoAssessment", infoPanel, false);
            Fields.Set(infoOverlay, ("infoOverlayPanel", infoPanel), ("toggleInfoOverlayAction", Inputs.Ref("InfoOverlay", "<Keyboard>/tab")),
                ("suddenRuleUIPrefab", EngineHost.NewPrefab("SuddenRuleUI")), ("suddenRulesTransform", Ui.Node("Rules", infoPanel).transform),
                ("ticketsAmountTMP", Ui.Text("Tickets", infoPanel)));
            // Each counter gets a text in the info panel, with its field named using an
            // infoOverlay prefix: FightsWon becomes infoOverlayFightsWonTMP.
            foreach (var counter in new[] { "LegalPassengersServed", "ScammersKickedOut", "RulebreakersKickedOut", "RulebreakersNoticed", "FightsWon", "InspectorAttacksAvoided", "MoneyGoal" })
            {
                string field = char.ToLowerInvariant(counter[0]) + counter.Substring(1);
                Fields.Set(_assessment, ("infoOverlay" + counter + "TMP", Ui.Text(counter, infoPanel)));
            }

            // Pause menu (its options panel is the title screen's, kept closed here).
            var pauseGo = Ui.Node("PauseMenu", _canvas);
            _pauseMenu = pauseGo.AddComponent<PauseMenu>();
            var pausePanel = Ui.Node("PausePanel", pauseGo, false);
            var optionsPanel = Ui.Node("OptionsPanel", pausePanel, false);
            // The options menu component sits on the pause node, and its panel starts inactive
            // inside the inactive pause panel.
            var options = Placeholders.Fill(Common.Options(pauseGo.AddComponent<OptionsMenu>(), optionsPanel), optionsPanel);
            // The loader is registered in _roots, and the pause menu and the game-end menu both
            // receive this same instance.
            var loader = Common.Loader(_canvas, hud);
            _roots.Add(loader.gameObject);
            // Kept in a variable because it becomes the pause menu's firstItem.
            var resume = Ui.Button("Resume", pausePanel, () => _pauseMenu.ResumeGame());
            Ui.Button("Restart", pausePanel, _pauseMenu.TryRestart);
            Ui.Button("ToHub", pausePanel, _pauseMenu.TryHub);
            Ui.Button("ToMainMenu", pausePanel, _pauseMenu.TryMainMenu);
            // Each confirmation modal starts inactive under the pause panel. Only its Yes button
            // calls Restart, Hub or MainMenu; the panel buttons above call the Try variants.
            var restartModal = Ui.Node("RestartModal", pausePanel, false);
            Ui.Button("RestartYes", restartModal, _pauseMenu.Restart);
            var hubModal = Ui.Node("HubModal", pausePanel, false);
            Ui.Button("HubYes", hubModal, _pauseMenu.Hub);
            var menuModal = Ui.Node("MainMenuModal", pausePanel, false);
            Ui.Button("MainMenuYes", menuModal, _pauseMenu.MainMenu);
            // Leaderboards and tutorial windows are empty and isHub is false. The menu also gets
            // the mixer and the dialogue, fight and shop controllers.
            Fields.Set(_pauseMenu, ("pausePanel", pausePanel), ("firstItem", resume.gameObject), ("optionsMenu", options), ("asyncLoader", loader),
                ("audioMixer", Assets.Get<AudioMixer>("Mixer")), ("pauseAction", Inputs.Ref("Pause", "<Keyboard>/escape")), ("isHub", false),
                ("mainMenuModalWindow", menuModal), ("hubModalWindow", hubModal), ("restartModalWindow", restartModal),
                ("dialogueController", _dialogue), ("fightController", _fight), ("shopController", _shop),
                ("leaderboards", new GameObject[0]), ("tutorialWindows", new System.Collections.Generic.List<GameObject>()));
            // Two-way link: the dialogue controller gets the pause menu that was just given the
            // dialogue controller.
            Fields.Set(_dialogue, ("pauseMenu", _pauseMenu));

            // Game end: won/lost panel with its buttons; the final assessment bar sits on it.
            var endGo = Ui.Node("GameEnd", _canvas);
            _gameEndMenu = endGo.AddComponent<GameEndMenu>();
            var endPanel = Ui.Node("GameEndPanel", endGo, false);
            // With worldPositionStays false, the bar keeps its local layout rather than its world
            // position.
            _finalBar.transform.SetParent(endPanel.transform, false);
            var endRestart = Ui.Button("EndRestart", endPanel, _gameEndMenu.Restart);
            Ui.Button("EndHub", endPanel, _gameEndMenu.Hub);
            Ui.Button("EndMainMenu", endPanel, _gameEndMenu.MainMenu);
            // Three end panels, all inactive at first. The game-end panel holds the result image,
            // background and buttons, while the tutorial and endless panels are empty nodes. Both
            // won/lost and day/night sprites are passed in.
            Fields.Set(_gameEndMenu, ("gameEndPanel", endPanel), ("tutorialEndPanel", Ui.Node("TutorialEndPanel", endGo, false)),
                ("endlessEndPanel", Ui.Node("EndlessEndPanel", endGo, false)), ("firstItem", endRestart.gameObject), ("pauseMenu", _pauseMenu),
                ("indicatorImage", Ui.Image("Result", endPanel)), ("background", Ui.Image("Background", endPanel)),
                ("wonIndicator", Assets.Sprite("Won")), ("lostIndicator", Assets.Sprite("Lost")), ("dayBackground", Assets.Sprite("DayBackground")),
                ("nightBackground", Assets.Sprite("NightBackground")), ("asyncLoader", loader));
            // Route info text on the end panel, with the completed and failed keys taken from the
            // InGame table.
            Fields.Set(_gameEnd, ("routeInfoLocalizeEvent", LocalizedText("RouteInfo", endPanel)),
                ("routeCompletedKey", new UnityEngine.Localization.LocalizedString("InGame", "routeCompletedKey")),
                ("routeFailedKey", new UnityEngine.Localization.LocalizedString("InGame", "routeFailedKey")));
            // The same seven counters as the info overlay, placed on the end panel, with fields
            // named without the prefix: FightsWon becomes fightsWonTMP.
            foreach (var counter in new[] { "LegalPassengersServed", "ScammersKickedOut", "RulebreakersKickedOut", "RulebreakersNoticed", "FightsWon", "InspectorAttacksAvoided", "MoneyGoal" })
                Fields.Set(_assessment, (char.ToLowerInvariant(counter[0]) + counter.Substring(1) + "TMP", Ui.Text(counter, endPanel)));
        }

        /// <summary>
        /// Assets.Get receives a builder for the FightCue prefab: a RectTransform is added before
        /// FightActionUI, then RouteSupport.Fill completes it.
        /// </summary>
        private static GameObject FightCuePrefab() => Assets.Get<GameObject>("FightCue", null, () =>
        {
            var cue = EngineHost.NewPrefab("FightCue");
            cue.AddComponent<RectTransform>();
            cue.AddComponent<FightActionUI>();
            RouteSupport.Fill(cue);
            return cue;
        });
    }
}
