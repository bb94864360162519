/*
 * Fixed boss turret that fires on a random timer. It shows its preparation effects, plays a laser
 * sound, and one second later spawns one beam per spawn point. It flashes for half a second when
 * hit. On death it swaps its live sprites for wrecked ones and destroys the beams it created.
 */
using UnityEngine;
using System.Collections;

public class LazerBeamShooter : DamageScaler
{
    public GameObject[] beamPrefs;
    public Transform[] spawnPos;
    public GameObject[] prepareAnims;
    public float[] spawnTime;
    public float attackTime;
    private float knockingBackTime = 0f;
    public Renderer[] renderers;
    public float damage;
    private GameObject[] bullets;
    protected Color defaultColor = Color.white;

    public GameObject[] liveSprites;
    public GameObject[] diedSprites;
    private string[] destroySounds = {
        "Sounds/SFX/fortress_part_destroy_01",
        "Sounds/SFX/fortress_part_destroy_02",
        "Sounds/SFX/fortress_part_destroy_03",
    };

	// Use this for initialization
	void Start ()
    {
        // spawnTime holds the minimum and maximum seconds between shots. bullets has one slot per
        // spawn point so SetDie can find each beam.
        attackTime = Random.Range(spawnTime[0], spawnTime[1]);
        bullets = new GameObject[spawnPos.Length];
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (attackTime > 0f)
        {
            attackTime -= Time.deltaTime;
            if (attackTime <= 0f)
            {
                PrepareShoot();
                // The next interval is chosen as soon as a shot starts, so the one-second delay in
                // Shoot overlaps the next countdown.
                attackTime = Random.Range(spawnTime[0], spawnTime[1]);
            }
        }

        // Runs every frame; once knockingBackTime is at or below zero, it keeps writing the
        // default colour.
        UpdateKnockBack();
    }

    public void SetKnockBack(Vector3 position)
    {
        knockingBackTime = 0.5f;
    }

    private void UpdateKnockBack()
    {
        knockingBackTime -= Time.deltaTime;
        if (knockingBackTime > 0f)
        {
            // Alternates every 0.2 s: 0.45 s left gives floor(2.25)=2, which is red, and 0.25 s
            // gives 1, the default colour.
            Color c = Mathf.FloorToInt(knockingBackTime / 0.2f) % 2 == 1 ? defaultColor : Color.red;
            foreach (Renderer renderer in renderers)
            {
                if (renderer == null)
                    continue;
                renderer.material.color = c;
            }
        }
        else
        {
            foreach (Renderer renderer in renderers)
            {
                if (renderer == null)
                    continue;
                renderer.material.color = defaultColor;
            }
        }
    }

    private void PrepareShoot()
    {
        foreach (GameObject prepareObj in prepareAnims)
        {
            prepareObj.SetActive(true);
        }
        // Shoot is a coroutine, so its one-second wait does not hold up Update.
        StartCoroutine(Shoot());
    }

    private IEnumerator Shoot()
    {
        SoundManager.Play3dSound(gameObject, "Sounds/SFX/fortress_laser", true, true, 1f, false, true, 50f, false);
        yield return new WaitForSeconds(1f);

        // close preparing
        foreach (GameObject prepareObj in prepareAnims)
        {
            prepareObj.SetActive(false);
        }

        int i = 0;
        foreach (Transform spawnPos in this.spawnPos)
        {
            // beamPrefs is indexed in step with spawnPos, so it needs at least as many entries.
            // Each beam starts at 0.1 vertical scale for its TweenScale to grow to full size. A
            // new shot overwrites the previous beam references in bullets.
            GameObject obj = Instantiate(beamPrefs[i]);
            obj.transform.parent = GameManager.instance.bulletsGroup;
            obj.transform.position = spawnPos.position;
            TweenScale tw = obj.GetComponent<TweenScale>();
            tw.from = new Vector3(1f, 0.1f, 1f);
            tw.to = new Vector3(1f, 1f, 1f);
            obj.transform.localScale = tw.from;
            obj.GetComponent<DamageTrigger>().damage = this.damage;
            bullets[i] = obj;
            i++;
        }
    }

    public void SetDie()
    {
        // The sound plays on the shared sfx group object because this object is destroyed next.
        SoundManager.Play3dSound(SoundManager.instance.sfxGroup.gameObject, destroySounds, false, true, 1f, false, true, -1f, false);

        // Destroy is deferred to the end of the frame, so the sprite swap and beam removal below
        // still run.
        Destroy(gameObject);
        foreach (GameObject go in liveSprites)
        {
            go.SetActive(false);
        }
        foreach (GameObject go in diedSprites)
        {
            go.SetActive(true);
        }
        foreach (GameObject bullet in bullets)
        {
            if (bullet != null)
                Destroy(bullet);
        }
    }
}
