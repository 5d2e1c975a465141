// Stand-in for the third-party 3D outline component (global namespace, not UnityEngine.UI.Outline):
// scripts only switch it on and off (`enabled`); nothing is drawn.
using UnityEngine;

public class Outline : MonoBehaviour { }
