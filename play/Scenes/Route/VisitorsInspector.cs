// Host, route scenes: the visitors' HUD — the inspector's alert, the chase panel with his health
// bar (InspectorChase > InspectorHealth > Value: 0..1), and the shopkeeper's alert and stay timer
// (ShopkeeperTime: seconds left). The inspector's clips (get hit, stand up) and the shopkeeper's
// last a moment; the inspector's hit reactions need no event.
using UnityEngine;

namespace Play
{
    public sealed partial class RouteScene
    {
        partial void BuildInspector()
        {
            var hud = _canvas.transform.Find("Hud").gameObject;
            var chase = Ui.Node("InspectorChase", hud, false);
            var health = Ui.Image("InspectorHealth", chase);
            Fields.Set(health.gameObject.AddComponent<ScreenReadout>(), ("text", Ui.Text("Value", health.gameObject)), ("image", health),
                ("kind", ScreenReadout.Kind.Fill));
            var inspectorAlert = Ui.Image("InspectorAlert", hud);
            inspectorAlert.gameObject.SetActive(false);
            Fields.Set(_controllers, ("followPlayerUI", chase), ("healthFillImage", health), ("alertImage", inspectorAlert));

            var shopTime = Ui.Node("ShopkeeperTimeUI", hud, false);
            var shopAlert = Ui.Image("ShopkeeperAlert", hud);
            shopAlert.gameObject.SetActive(false);
            Fields.Set(_shopkeepers, ("shopkeeperTimeUI", shopTime), ("shopkeeperTimeTMP", Ui.Text("ShopkeeperTime", shopTime)), ("alertImage", shopAlert));
        }
    }
}
