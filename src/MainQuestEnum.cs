/// <summary>
/// Main quest identifiers, TheSentinel and WhereIsTheOthers, with TheSentinel as zero.
/// </summary>
public enum MainQuestEnum {
	TheSentinel,
	WhereIsTheOthers
}
