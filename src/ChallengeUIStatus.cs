/// <summary>
/// Challenge UI stages: two awake steps, then START.
/// </summary>
public enum ChallengeUIStatus
{
	AWAKE1,
	AWAKE2,
	START,
}
