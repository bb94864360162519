using System.Reflection;
using UnityEngine;
using static GameTest;

/// <summary>
/// The scene and prefab parts that moving and fighting read: the character with its controller and
/// hit box, the room the enemies spawn in, the effect prefabs, the slash, enemy and coin prefabs.
/// </summary>
static class CombatParts
{
	/// <summary>
	/// The player's character as the scene holds it (EquipmentTests.CharacterRig) with its controller
	/// and hit box, under the UI scene, shown as the night's start shows it.
	/// </summary>
	public static Character Character()
	{
		GameManager gm = GameManager.instance;
		gm.uiRoot = UIScene.Build().GetComponentInParent<UIRoot>();
		gm.blopShadowPref = StandIn.NewPrefab("BlopShadow");
		gm.blopShadowPref.AddComponent<SpriteRenderer>();
		TutorialManager.instance = gm.gameObject.AddComponent<TutorialManager>();
		AchievementManager.instance = gm.gameObject.AddComponent<AchievementManager>();
		GameObject go = EquipmentTests.CharacterRig();
		go.AddComponent<CharController>();
		go.GetComponent<LifeUnit>().materialType = MATERIAL_TYPE.flesh;
		GameObject hitBox = Add<HitBox>(go, "HitBox").gameObject;
		hitBox.AddComponent<BoxCollider2D>();
		hitBox.AddComponent<TweenScale>(); // a crouch shrinks it
		StandIn.Frame();
		go.SetActive(true);
		StandIn.Frame();
		return go.GetComponent<Character>();
	}

	/// <summary>Physics finds no floor here: the landing that Character.CheckGrounded sees refills the jumps.</summary>
	public static void Land(Character ch)
	{
		typeof(Character).GetField("jumpCountCurrent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ch, ch.JumpCountMax);
	}

	/// <summary>Physics finds nothing here: the enemy's see-range query (EnemyThinking.FindTarget) finding the character.</summary>
	public static void Sees(EnemyThinking enemy, Character ch)
	{
		typeof(EnemyThinking).GetMethod("OnFoundTarget", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(enemy, new object[] { ch.gameObject });
	}

	/// <summary>
	/// The room the fight happens in (its own Start, the room's build, is not on these jobs), the
	/// effect prefabs a hit and a death instantiate, and the damage numbers' prefab.
	/// </summary>
	public static Room Room(string name)
	{
		GameObject go = new GameObject("Room");
		Room room = go.AddComponent<Room>();
		room.enabled = false;
		room.roomData = new RoomData(name);
		room.enemiesGroup = Child(go, "Enemies").transform;
		room.coinsGroup = Child(go, "Coins").transform;
		global::Room.instance = room;
		GameObject prefabs = new GameObject("Prefabs");
		Prefabs p = prefabs.AddComponent<Prefabs>();
		p.particle_Enemy_Die = Particle("EnemyDie");
		p.particle_Impact_Flesh = Particle("ImpactFlesh");
		GameManager gm = GameManager.instance;
		gm.damageUpPref = StandIn.NewPrefab("DamageUp");
		gm.damageUpPref.AddComponent<TweenPosition>();
		Add<UILabel>(gm.damageUpPref, "Label");
		gm.roomGUI = new GameObject("RoomGUI").transform;
		return room;
	}

	static GameObject Particle(string name)
	{
		GameObject g = StandIn.NewPrefab(name);
		g.AddComponent<ParticleSystem>();
		return g;
	}

	/// <summary>
	/// An enemy prefab Enemies/&lt;name&gt; (art: a blank placeholder) with the scripts it carries: its
	/// body box, the model's animator, a flesh hit box and the main attack's trigger.
	/// </summary>
	public static GameObject Enemy(string name)
	{
		GameObject g = Resources.Load<GameObject>("Enemies/" + name);
		g.AddComponent<BoxCollider2D>();
		g.AddComponent<Rigidbody2D>();
		LifeUnit life = g.AddComponent<LifeUnit>();
		life.teamId = 1;
		life.materialType = MATERIAL_TYPE.flesh;
		g.AddComponent<EnemyMovement>();
		g.AddComponent<EnemyAttacking>();
		g.AddComponent<EnemyThinking>();
		g.AddComponent<EnemyInstance>();
		Add<Animator>(g, "Animation");
		Add<HitBox>(g, "HitBox").gameObject.AddComponent<BoxCollider2D>();
		DamageTrigger attack = Add<DamageTrigger>(g, "AttackTrigger");
		attack.teamId = 1;
		attack.gameObject.AddComponent<BoxCollider2D>();
		return g;
	}

	/// <summary>The slash prefab Prefabs/Slash/&lt;name&gt;: its particles and its damage trigger's box.</summary>
	public static void Slash(string name)
	{
		GameObject g = Resources.Load<GameObject>("Prefabs/Slash/" + name);
		g.AddComponent<ParticleSystem>();
		g.AddComponent<AttackSlash>();
		Add<DamageTrigger>(g, "DamageTrigger").gameObject.AddComponent<BoxCollider2D>();
	}

	/// <summary>A coin prefab Prefabs/Misc/Coin&lt;value&gt;.</summary>
	public static void Coin(int value)
	{
		GameObject g = Resources.Load<GameObject>("Prefabs/Misc/Coin" + value);
		g.AddComponent<Rigidbody2D>();
		g.AddComponent<BoxCollider2D>();
		g.AddComponent<Coin>().value = value;
	}
}
