/*
 * Quest step data: action type, count, target name and completion callback.
 */
using System;
using UnityEngine;

public class QuestAction
{
	public QuestActionEnum actionType;
	public int count;
	public string targetName;

	public Action OnComplete;
}
