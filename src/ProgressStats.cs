/// <summary>
/// Progress stat kinds, from MinPlay to Light, ten in all.
/// </summary>
public enum ProgressStats
{
	MinPlay,
	GameProgress,
	Night,
	Craft,
	EnemyKilled,
	Death,
	Nuts,
	Jump,
	Door,
	Light
}
