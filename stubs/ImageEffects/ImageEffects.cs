// Stands in for the camera image effects (Standard Assets style, some customised): they hold their fields, nothing is drawn.
using UnityEngine;

public class MotionBlur : MonoBehaviour { }

public class DepthOfFieldScatter : MonoBehaviour { public float aperture; }

public class GrayscaleEffect : MonoBehaviour { public Texture textureMask; }

public class NoiseEffect : MonoBehaviour { public Color color; }

public class TintColorEffect : MonoBehaviour { public float color = 1f; }
