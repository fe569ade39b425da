/// <summary>
/// Value bundle of six integer stats, which the constructor sets together in police, mafia, gang,
/// people, money, stamina order.
/// </summary>
public struct Stats
{
	public int police;

	public int mafia;

	public int gang;

	public int people;

	public int money;

	public int stamina;

	public Stats(int po, int ma, int g, int pe, int mo, int s)
	{
		this.police = po;
		this.mafia = ma;
		this.gang = g;
		this.people = pe;
		this.money = mo;
		this.stamina = s;
	}
}
