// Stands in for the UnityEngine attributes the game's scripts carry (editor hints: no effect here).
using System;

namespace UnityEngine
{
	public class HideInInspector : Attribute { }

	public class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public RequireComponent(Type requiredComponent) { }
	}

	public class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max) { }
	}

	public class ContextMenu : Attribute
	{
		public ContextMenu(string itemName) { }
	}

	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}
}
