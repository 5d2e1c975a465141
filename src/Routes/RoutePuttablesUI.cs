/*
 * Shows a route's name and, for each grade from E up to S, the puttable data stored under that
 * grade letter, one PuttableUI widget per grade. The regular, night and template setters differ
 * only in where the data comes from; the night setter still uses the regular route name tag. Each
 * setter rebuilds the widget array, so PuttableUIs is null until one of them has run.
 */
using Hub.Puttables;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace Routes
{
    public class RoutePuttablesUI : MonoBehaviour
    {
        [SerializeField] private Localization.LocalizationManagerSocket localizationManagerSocket;
        [SerializeField] private LocalizeStringEvent routeNameLocalizeEvent;

        [SerializeField] private PuttableUI ePuttableUI;
        [SerializeField] private PuttableUI dPuttableUI;
        [SerializeField] private PuttableUI cPuttableUI;
        [SerializeField] private PuttableUI bPuttableUI;
        [SerializeField] private PuttableUI aPuttableUI;
        [SerializeField] private PuttableUI sPuttableUI;

        /// <summary>
        /// Ordered E, D, C, B, A, S to match the grade keys read below. There is no widget for F.
        /// </summary>
        private PuttableUI[] _puttableUIs;

        public PuttableUI[] PuttableUIs => _puttableUIs;

        [Header("Template Route")]
        
        [SerializeField] private string templateRouteNameTag;

        public void SetRouteData(Route route)
        {
            routeNameLocalizeEvent.StringReference = localizationManagerSocket.Instance.GetRoutesString(route.RouteNameTag);
            _puttableUIs = new [] {ePuttableUI, dPuttableUI, cPuttableUI, bPuttableUI, aPuttableUI, sPuttableUI};
            
            // All six entries are read before any widget is updated. A lookup that throws
            // therefore leaves every widget as it was, although the route name has already been
            // set.
            var ePuttableData = route.NotesPuttableDatas["E"];
            var dPuttableData = route.NotesPuttableDatas["D"];
            var cPuttableData = route.NotesPuttableDatas["C"];
            var bPuttableData = route.NotesPuttableDatas["B"];
            var aPuttableData = route.NotesPuttableDatas["A"];
            var sPuttableData = route.NotesPuttableDatas["S"];
            
            ePuttableUI.SetPuttableData(ePuttableData);
            dPuttableUI.SetPuttableData(dPuttableData);
            cPuttableUI.SetPuttableData(cPuttableData);
            bPuttableUI.SetPuttableData(bPuttableData);
            aPuttableUI.SetPuttableData(aPuttableData);
            sPuttableUI.SetPuttableData(sPuttableData);
        }
        
        /// <summary>
        /// Same flow as SetRouteData but reads NightNotesPuttableDatas. The displayed name still
        /// comes from route.RouteNameTag.
        /// </summary>
        public void SetNightRouteData(Route route)
        {
            routeNameLocalizeEvent.StringReference = localizationManagerSocket.Instance.GetRoutesString(route.RouteNameTag);
            _puttableUIs = new [] {ePuttableUI, dPuttableUI, cPuttableUI, bPuttableUI, aPuttableUI, sPuttableUI};
            
            var ePuttableData = route.NightNotesPuttableDatas["E"];
            var dPuttableData = route.NightNotesPuttableDatas["D"];
            var cPuttableData = route.NightNotesPuttableDatas["C"];
            var bPuttableData = route.NightNotesPuttableDatas["B"];
            var aPuttableData = route.NightNotesPuttableDatas["A"];
            var sPuttableData = route.NightNotesPuttableDatas["S"];
            
            ePuttableUI.SetPuttableData(ePuttableData);
            dPuttableUI.SetPuttableData(dPuttableData);
            cPuttableUI.SetPuttableData(cPuttableData);
            bPuttableUI.SetPuttableData(bPuttableData);
            aPuttableUI.SetPuttableData(aPuttableData);
            sPuttableUI.SetPuttableData(sPuttableData);
        }

        /// <summary>
        /// Uses the serialized template name tag and has each widget fill in its own template data,
        /// so no Route is needed.
        /// </summary>
        public void SetTemplateRouteData()
        {
            routeNameLocalizeEvent.StringReference = localizationManagerSocket.Instance.GetRoutesString(templateRouteNameTag);
            _puttableUIs = new [] {ePuttableUI, dPuttableUI, cPuttableUI, bPuttableUI, aPuttableUI, sPuttableUI};

            ePuttableUI.SetTemplatePuttableData();
            dPuttableUI.SetTemplatePuttableData();
            cPuttableUI.SetTemplatePuttableData();
            bPuttableUI.SetTemplatePuttableData();
            aPuttableUI.SetTemplatePuttableData();
            sPuttableUI.SetTemplatePuttableData();
        }
    }
}
