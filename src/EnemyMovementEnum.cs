/// <summary>
/// Enemy movement styles, with Any as the zero value.
/// </summary>
public enum EnemyMovementEnum {
	Any,
	Camper,
	Pacer,
	Jump_Teleporter,
	Flyer,
	Waver
}
