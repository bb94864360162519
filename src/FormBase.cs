/*
 * Form that registers itself with GUIManager while enabled and unregisters when disabled. Its
 * panel property fetches or adds a UIPanel on first access.
 */
using UnityEngine;

public class FormBase : GUIObject {

	public bool isSelectable = false;
	
	private UIPanel _panel;
	public UIPanel panel {
		get {
			if(_panel == null){
				_panel = gameObject.GetOrAddComponent<UIPanel>();
			}
			return _panel;
		}
		set {
			_panel = value;
		}
	}

	protected override void OnEnable(){
		base.OnEnable ();
		GUIManager.instance.addForm (this);
	}

	protected override void OnDisable(){
		base.OnDisable ();
		GUIManager.instance.removeForm (this);
	}
}
