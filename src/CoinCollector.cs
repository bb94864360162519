/*
 * Collects Coin objects this character's trigger touches, adding their value to a running total
 * that DropCoins later spills back into the world.
 */
using UnityEngine;

public class CoinCollector : MonoBehaviour
{

    public int totalCoin;
    Animator animator;

    // Use this for initialization
    void Start()
    {
        animator = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {

    }

	void OnTriggerEnter2D(Collider2D collider){
        // No coins are taken while this object's own collider is disabled.
        if (!GetComponent<Collider2D>().enabled)
        {
            return;
        }
		Coin coin = collider.GetComponent<Coin>();
		if (coin != null) {
			totalCoin += coin.value;
			// Removing the coin's body and collider first stops it being counted again during its
			// 0.3 s rise-and-fade before destruction.
			Destroy (coin.GetComponent<Rigidbody2D>());
			Destroy (coin.GetComponent<Collider2D>());
            float TIME=.3f;
            TweenPosition.Begin(coin.gameObject, TIME, coin.transform.localPosition + Vector3.up * 1.5f);
            TweenAlphaUnitySprite.Begin(coin.gameObject.GetComponentInChildren<SpriteRenderer>().gameObject, TIME, 0);
            Destroy(coin.gameObject, TIME);
			animator.SetTrigger("collect");
            string ss = "Sounds/SFX/monster_spook_atk_0";
            SoundManager.Play3dSound(this.gameObject, ss, false, true, 1f, false, true, -1, false);
		}
	}

	public void DropCoins(){
		// Drops the whole total without clearing it, so a second call drops the same amount again.
		GameManager.instance.dropCoin(transform.position, totalCoin, 0, true);
	}
}
