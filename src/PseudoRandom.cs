/*
 * Rolls per-id chances that grow after each failure and reset after a success, which makes long
 * losing streaks unlikely.
 */
using UnityEngine;
using System.Collections.Generic;

public class PseudoRandom
{
    public static PseudoRandom instance;

    public Dictionary<string, float> crProbabilities = new Dictionary<string, float>();
    public Dictionary<string, float> startProbabilities = new Dictionary<string, float>();


    public PseudoRandom()
    {
        instance = this;

    }

    public bool GetRandomChange(string id, float actualPercent)
    {

        // If this returns 0.1 every call, one id's chance goes 0.1, 0.2, 0.3 until Random.value
        // falls below it, then drops back to 0.
        float newPercent = ConfigManager.instance.GetStartProcPseudoRandom(actualPercent);

        if (crProbabilities.ContainsKey(id))
            crProbabilities[id] += newPercent;
        else
            crProbabilities.Add(id, newPercent);

        if (Random.value < crProbabilities[id])
        {
            crProbabilities[id] = 0f;
            return true;
        }

        return false;
    }


}
