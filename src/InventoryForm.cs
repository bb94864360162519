/// <summary>
/// Two inventory forms, UPGRADES and EQUIPMENTS, with UPGRADES as the zero value.
/// </summary>
public enum InventoryForm {
	UPGRADES,
	EQUIPMENTS
}
