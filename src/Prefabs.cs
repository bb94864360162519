/*
 * Holds prefab references assigned in the editor, such as impact, muzzle, death, teleport and
 * blink particles, pickup notifications and a GUI input. Other code reaches these prefabs through
 * the static instance.
 */
using UnityEngine;

public class Prefabs : MonoBehaviour {
	public static Prefabs instance;

	//particle
	public GameObject particle_Impact_Cotton;
	public GameObject particle_Impact_Electric;
	public GameObject particle_Impact_Flesh;
	public GameObject particle_Impact_Metal;
	public GameObject particle_Impact_Plastic;
	public GameObject particle_Impact_Shadow;
	public GameObject particle_Impact_Wood;

	//bullet particle
	public GameObject[] particle_TankBullet_Impact;


	//enemy dead particles
	public GameObject particle_RifleBullet_Impact;
	public GameObject particle_RifleBullet_Muzzle;
	public GameObject particle_Tumble_Impact;
	public GameObject particle_Enemy_Die;
	public GameObject particle_Shield_Block;

	//mage enemy
	public GameObject particle_Enemy_Teleport;
	public GameObject particle_Enemy_Teleport_to;

	//item uses
	public GameObject particle_Blink_in;
	public GameObject particle_Blink_out;


	//Pickup_Notification
	public GameObject pickUpNotification;
	public GameObject itemDrop_Material;

	//gui
	public GameObject gui_FloatInput;

	void Awake(){
		// A later Awake on another copy replaces this reference.
		instance = this;
	}
}
