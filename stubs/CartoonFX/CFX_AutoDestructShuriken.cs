// Stands in for Cartoon FX's CFX_AutoDestructShuriken (removes a finished particle effect); particles do not play here.
using UnityEngine;

public class CFX_AutoDestructShuriken : MonoBehaviour { }
