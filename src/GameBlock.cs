/*
 * Holds block data: the rooms allowed to use it, side and feature flags, size, difficulty and
 * hazard levels. It runs in edit mode, but Start and Update do nothing.
 */
using UnityEngine;
using System.Collections.Generic;
[ExecuteInEditMode]
public class GameBlock :MonoBehaviour {
	public float priorityValue;
	public bool[] allowedRooms=new bool[ConfigManager.roomNames.Length];
	public bool door=false;
	public bool bottom=true;
	public bool top=true;
	public bool all=true;
	public bool left=true;
	public bool right=true;
	public bool center=true;
	public bool ladder=false;
	public bool connector=false;
	public bool ground=false;
	public float cellSize=1;
	public int difficulty;
	public Vector2 blockSize;
	public bool hasRenderer=false;
	public Dictionary<string,int> hazardLevels=new Dictionary<string, int>();
	// Use this for initialization
	void Start () {
	}
	// Update is called once per frame
	void Update () {
	}
}
