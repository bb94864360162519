/// <summary>
/// Material kinds, from none to wood, with none as the zero value.
/// </summary>
public enum MATERIAL_TYPE {
	none,
	cotton,
	electric,
	flesh,
	metal,
	plastic,
	shadow,
	wood
}
