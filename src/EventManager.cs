/*
 * Declares one delegate type and one matching public field per game event, such as an enemy
 * spawning or dying, a rift sealed, a light turned on, a door opened or a night passed. Other code
 * adds handlers to a field with += and raises that event by invoking the field.
 */
using UnityEngine;

public class EventManager {
	/// <summary>
	/// Shared static reference, not assigned anywhere in this class.
	/// </summary>
	public static EventManager instance;
	public delegate void OnEnemySpawns(string enemyName);
	public delegate void OnEnemyDies(LifeUnit lifeUnit);
	public delegate void OnWallRiftSealed(WallRift wallRift);
	public delegate void OnLightTurnedOn(LightObject lightObj);
	public delegate void OnBreakableItemBroken(BrokenItem brokenItem);
	public delegate void OnRatHoleActivated (RatHole ratHole);
	public delegate void OnDoorOpened(RoomPortal roomPortal);
	public delegate void OnPlayerDies();
	public delegate void OnNightPassed();
	public delegate void OnRaidDefended();

	/// <summary>
	/// Each field starts null with no handlers, so invoking one directly without a null check
	/// throws.
	/// </summary>
	public OnEnemySpawns onEnemySpawns;
	public OnEnemyDies onEnemyDies;
	public OnWallRiftSealed onWallRiftSealed;
	public OnLightTurnedOn onLightTurnedOn;
	public OnBreakableItemBroken onBreakableItemBroken;
	public OnRatHoleActivated onRatHoleActivated;
	public OnDoorOpened onDoorOpened;
	public OnPlayerDies onPlayerDies;
	public OnNightPassed onNightPassed;
	public OnRaidDefended onRaidDefended;
}
