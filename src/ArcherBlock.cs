/*
 * Ties an archer tower block's ArcherShot to the block's activation, showing the shot's GameObject
 * on Active and hiding it on Deactive after the base TowerBlock handling. Its skill spawns an
 * arrow volley prefab at the block and plays the volley sound.
 */
using UnityEngine;

public class ArcherBlock : TowerBlock {
    public GameObject arrowVolleyPref;

    public ArcherShot archerShot;
    // Use this for initialization
    public override void Start() {
        base.Start();
    }

    // Update is called once per frame
    public virtual void Update() {
        base.Update();
    }

    public override void Active(TowerComponentLevel currentLevel)
    {
        base.Active(currentLevel);
        archerShot.gameObject.SetActive(true);
    }

    public override void Deactive()
    {
        base.Deactive();
        archerShot.gameObject.SetActive(false);
    }

    public override void ActiveSkill()
    {
        base.ActiveSkill();
        GameObject go = (GameObject)GameObject.Instantiate(arrowVolleyPref, transform.position, Quaternion.identity);
        SoundManager.Play3dSound(gameObject,"Sounds/SFX/tower_volley", true, true, 1, false, true, 60, false);
        // The hit sound follows one second later through GameManager's delay helper, and the
        // spawned volley object is destroyed four seconds after it appears.
        GameManager.instance.StartDelay(1f,delegate {
            SoundManager.Play3dSound(gameObject, "Sounds/SFX/tower_volley_hit", true, true, 1, false, true, 60, false);
        });
        GameObject.Destroy(go, 4f);
    }

    public override void InactiveSkill()
    {
        base.InactiveSkill();

    }
}
