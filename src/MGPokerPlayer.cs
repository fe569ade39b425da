/// <summary>
/// Player side; adds nothing to MGPokerCompetitor's cards and type.
/// </summary>
public class MGPokerPlayer : MGPokerCompetitor
{
    
}
