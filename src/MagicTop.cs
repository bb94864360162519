/*
 * Tower top piece that, besides the base TowerComponent behaviour, shows its crystal and particle
 * objects while active and hides both when deactivated.
 */
using UnityEngine;

public class MagicTop : TowerComponent {

	public GameObject magicParticle;
	public MagicCrystal magicCrystal;


	public override void Start () {
		base.Start();
	}
	
	public virtual void Update () {
		base.Update();
	}

	public override void Active(TowerComponentLevel currentLevel) {
		base.Active(currentLevel);
		magicCrystal.gameObject.SetActive(true);
		magicParticle.gameObject.SetActive(true);
	}

	public override void Deactive() {
		base.Deactive();
		magicCrystal.gameObject.SetActive(false);
		magicParticle.gameObject.SetActive(false);
	}
}
