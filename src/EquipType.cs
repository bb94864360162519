/// <summary>
/// Equipment slot kinds from weapon through backpack, ten in all.
/// </summary>
public enum EquipType {
	weapon,
	gloves,
	armor,
	helmet,
	necklace,
	offhand,
	cloak,
	boots,
	tool,
	backpack
}
