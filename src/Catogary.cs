/// <summary>
/// Question category as the server sends it in "cat" (numbers as in NewbieMissionCore's built-in tutorial mission).
/// </summary>
public enum Catogary
{
	Sports = 1,
	Entertain = 2,
	ACG = 3,
	LifeStyle = 4,
	Science = 5,
	History = 6,
	EventQ = 7,
	Wave_1 = 8
}
