/*
 * Holds a sprite's tiling, flip, renderer, collider and position settings as inspector fields,
 * with no behaviour of its own.
 */
using UnityEngine;

public class SpriteTiling : MonoBehaviour {
    public Vector2 tileSize = new Vector2(1,1);
    public float cellSize = 1;
    public bool lockPosition = false;
    public bool hasRenderer;
    public bool flipHorizontal;
    public bool flipVertical;
    public bool hasCollider;
    public Vector3 localPosition;

}
