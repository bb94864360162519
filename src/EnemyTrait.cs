using UnityEngine;

/// <summary>
/// Holds trait flags and values for other scripts to read; it has no behaviour of its own.
/// </summary>
public class EnemyTrait : MonoBehaviour {
    public bool isShielder;
    public int shieldDirection;
    public bool isSecretWeakness;
    public string secretWeaknessName;
    public bool isDeflector;
    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {

    }
}
