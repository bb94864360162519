/*
 * Spawns short-lived explosion effects at random points inside this object's BoxCollider2D, in
 * repeating bursts that begin when the component starts. Start launches PlayParticle. PlayParticle
 * waits for the delay, spawns the given number of explosions through GetRandomPos and
 * InitParticleExplosion, and then starts itself again, so the bursts continue for as long as the
 * coroutine runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayExplosionRenderer : MonoBehaviour
{
    public GameObject explodePref;
    public GameObject explodeBigPref;
    public int explosionCount = 1;
    public float delay = 0.3f;

    BoxCollider2D box;
    void Start()
    {
        box = GetComponent<BoxCollider2D>();
        StartCoroutine(PlayParticle(explosionCount, delay, box));
    }

    void Update()
    {
        
    }

    IEnumerator PlayParticle(int count, float delay, BoxCollider2D box)
    {
        yield return new WaitForSeconds(delay);
        for (int i = 0; i < count; i++)
        {
            Vector3 pos = GetRandomPos(box);
            InitParticleExplosion(pos);
        }
        // Each round starts a fresh coroutine and waits on it, so the loop never ends on its own.
        yield return StartCoroutine(PlayParticle(count, delay, box));
    }

    Vector3 GetRandomPos(BoxCollider2D box)
    {
        float rot = box.transform.rotation.eulerAngles.z * Mathf.Deg2Rad;

        float w = box.size.x;
        float h = box.size.y;
        // Random.Range(-w, w) / 2 spans -w/2 to w/2; for example, a width of 4 gives -2 to 2
        // around the collider offset.
        float ox = box.offset.x + Random.Range(-w, w) / 2;
        float oy = box.offset.y + Random.Range(-h, h) / 2;

        float x = ox * Mathf.Cos(rot) + oy * Mathf.Sin(rot);
        float y = oy * Mathf.Cos(rot) + ox * Mathf.Sin(rot);
        return new Vector3(x, y, 0);
    }

    void InitParticleExplosion(Vector3 pos)
    {
        GameObject p = explodePref;
        // The integer overload excludes 2, so s is 0 or 1, giving a 50% chance of the big prefab
        // when one is set.
        int s = UnityEngine.Random.Range(0, 2);
        if (explodeBigPref != null && s == 1)
        {
            
            p = explodeBigPref;
        }
        GameObject go = (GameObject)Instantiate(p);
        go.transform.parent = transform;
        go.transform.localPosition = pos;
        SoundManager.Play3dSound(go, SoundManager.instance.EXPLOSION_SOUNDS, true, true, 1, false, true, 70, false);
        // Each effect is removed after one second.
        Destroy(go, 1);
    }
}
