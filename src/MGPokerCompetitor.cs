/*
 * Base for either side, holding its hand of cards and side type.
 */
using System.Collections.Generic;

public class MGPokerCompetitor
{
    public enum CompetitorType { Player, Opponent }
    public List<MGPokerCard> cards;
    public CompetitorType competitorType;
}
