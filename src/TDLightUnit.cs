/*
 * Forwards knock-back and death to the parent object with SendMessage; on death it also destroys
 * itself.
 */
using System;
using UnityEngine;

public class TDLightUnit : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {
    
    }
    void SetKnockBack()
    {
        transform.parent.gameObject.SendMessage("OnKnockBack");
    }

    void SetDie()
    {
        transform.parent.gameObject.SendMessage("OnDie");
        UnityEngine.Object.Destroy(gameObject);
    }
}
