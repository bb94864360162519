using UnityEngine;

/// <summary>
/// Carries team, damage and hit values for whatever it touches. With a positive liveTime, it
/// switches its collider and itself off after that many seconds.
/// </summary>
public class DamageTrigger : MonoBehaviour
{
	public DamageType damageType = DamageType.Environment;

	public LifeUnit unit;
	public int teamId;
	public float damage;
	public int critD;
	public int critC;
	public int knockB;
	public float liveTime;
	public bool isDestroyOnColliss;

	float time;

	void Start()
	{
		time = liveTime;
		// Hazards get a smaller box: the long side loses 0.6 and the short side scales to 80%, so
		// (4, 1) becomes (3.4, 0.8).
		if (name.Contains ("Hazard"))
		{
			BoxCollider2D box = (BoxCollider2D)GetComponent<Collider2D>();
			if(box.size.x > box.size.y)
			{
				box.size = new Vector2(box.size.x - 0.6f, box.size.y * 0.8f);
			}
			else
			{
				box.size = new Vector2(box.size.x * 0.8f, box.size.y - 0.6f);
			}
		}
	}

	void OnEnable()
	{
		time = liveTime;
	}

	void OnDisable()
	{
		
	}

	void Update()
	{
		if (liveTime > 0)
		{
			time -= Time.deltaTime;
			if(time <= 0)
			{
				GetComponent<Collider2D>().enabled = false;
				this.enabled = false;
			}
		}
	}
}
