/*
 * Form holding avatar and label references; both overrides only forward to the base
 * implementations.
 */
using UnityEngine;

public class FormNPCSShop : FormBase {

	public UISprite avatar;
	public UILabel labelName;
	public UILabel labelDesc;

	public UILabel labelTalk;
	public UILabel labelLeave;

	public override void firstTimeInit()
	{
		base.firstTimeInit();
	}

	protected override void Start()
	{
		base.Start();
	}
}
