/// <summary>
/// Opponent side; adds nothing to MGPokerCompetitor's cards and type.
/// </summary>
public class MGPokerOpponent : MGPokerCompetitor
{
    
}
