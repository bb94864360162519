/*
 * Holds an NPC's quest StatusIcon and timing and state fields.
 */
using UnityEngine;

public class NPCStatus : MonoBehaviour {
   
	public StatusIcon questIcon;

    public float delayTime;
    bool inProgress;

    bool isCharEnter;
    void Start() {
    }

    void Update() {
   }
}
