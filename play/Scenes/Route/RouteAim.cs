// Host, route scenes: the `aim` command. With the hand cursor out (handing), the hand is put on
// the object's screen point, again after the camera settles (the bag view may cut in); otherwise
// the player turns (body yaw, camera pitch) to look at it. Then frames run until the game's own
// hover and raycast code has seen it.
using System.Collections.Generic;
using System.Linq;
using Passengers;
using UnityEngine;

namespace Play
{
    public sealed partial class RouteScene
    {
        /// <summary>The riders in the bus in boarding order (what `aim passenger:N` counts).</summary>
        public static List<Passenger> Riders() => Object.FindObjectsOfType<Passenger>().Where(p => p.IsInBus).OrderBy(p => p.GetInstanceID()).ToList();

        private GameObject Find(string target)
        {
            var riders = Riders();
            if (target == "passenger")
                return riders.OrderBy(p => Vector3.Distance(p.transform.position, _player.transform.position)).FirstOrDefault()?.gameObject;
            if (target.StartsWith("passenger:") && int.TryParse(target.Substring(10), out int n))
                return n >= 0 && n < riders.Count ? riders[n].gameObject : null;
            var named = EngineHost.SceneObjects().Where(o => o.name == target || o.name == target + "(Clone)").ToList();
            var active = _dialogue != null && _dialogue.enabled ? _dialogue.ActivePassenger : null;
            return named.FirstOrDefault(o => active != null && o.transform.IsChildOf(active.transform))
                   ?? named.OrderBy(o => Vector3.Distance(o.transform.position, _player.transform.position)).FirstOrDefault();
        }

        private static Vector3 Centre(GameObject go)
        {
            var collider = go.GetComponent<Collider>();
            return collider != null ? collider.bounds.center : go.transform.position;
        }

        private string AimAt(string target)
        {
            var go = Find(target);
            if (go == null) return "nothing called " + target;
            if (_hand != null && _hand.enabled)
            {
                // The bag view cuts in with the hand low on the screen and goes with it high: first get the view the target is seen in.
                bool inBag = go.transform.IsChildOf(_bag.transform);
                Fields.Set(_hand, ("_position", new Vector2(Screen.width / 2f, inBag ? 2f : Screen.height - 2f)));
                EngineHost.Step(2);
                Vector2 point = default;
                for (int i = 0; i < 3; i++)
                {
                    // Things on the overlay canvas (the idle magnifying glass) sit at their screen pixel.
                    point = go.transform.IsChildOf(_canvas.transform) ? (Vector2)go.transform.position : RouteSupport.ScreenPoint(Camera.main, Centre(go));
                    Fields.Set(_hand, ("_position", point));
                    EngineHost.Step();
                }
                return "hand on " + go.name + " at " + Mathf.RoundToInt(point.x) + "," + Mathf.RoundToInt(point.y);
            }
            // A person (or something they hold): step up to them first, as the player would walk over.
            var person = go.GetComponentInParent<NPCs.InteractableNPC>();
            if (person != null)
            {
                var away = _player.transform.position - person.transform.position;
                away.y = 0f;
                if (away.sqrMagnitude < 0.0001f) away = Vector3.forward;
                float height = _camera.transform.position.y - _player.transform.position.y;
                Vector3 best = _player.transform.position;
                for (int turn = 0; turn < 8; turn++)
                {
                    // The first spot (going round from the player's side) with nobody else in the line of sight.
                    var spot = person.transform.position + Quaternion.Euler(0f, 45f * ((turn + 1) / 2) * (turn % 2 == 0 ? 1 : -1), 0f) * away.normalized * 1.1f;
                    spot.y = _player.transform.position.y;
                    var eyeAt = spot + Vector3.up * height;
                    var hits = Physics.RaycastAll(eyeAt, Centre(person.gameObject) - eyeAt, 3f, 1 << GameLayers.Interactable);
                    var first = hits.OrderBy(h => h.distance).FirstOrDefault();
                    if (turn == 0) best = spot;
                    if (first.collider != null && first.collider.transform.IsChildOf(person.transform)) { best = spot; break; }
                }
                _player.transform.position = best;
                go = person.gameObject;
            }
            // Turns the body and pitches the view (the camera follows its virtual camera after the frame),
            // again while a person walks, until the game's interaction raycast has them.
            var view = ((Component)Fields.Get(_cameraController, "regularVirtualCamera")).transform;
            var to = Vector3.zero;
            for (int i = 0; i < 10; i++)
            {
                to = Centre(go) - view.position;
                var flat = new Vector3(to.x, 0f, to.z);
                if (flat.sqrMagnitude > 0.0001f) _player.transform.rotation = Quaternion.LookRotation(flat, Vector3.up);
                float pitch = -(float)System.Math.Atan2(to.y, flat.magnitude) * Mathf.Rad2Deg;
                Fields.Set(_cameraController, ("_cameraPitch", pitch));
                EngineHost.Step(2);
                if (person == null || Fields.Get(_raycast, "_interactableObject") as Object == person) break;
            }
            return "looking at " + go.name + " (" + to.magnitude.ToString("0.0") + " m)";
        }
    }
}
