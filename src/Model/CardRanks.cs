/*
 * Numbers ranks in descending order, King at zero through Ace at twelve, each step down adding
 * one.
 */
namespace Model
{
    public enum CardRanks
    {
		King = 0,
        Queen = 1,
        Jack = 2,
        Ten = 3,
        Nine = 4, 
        Eight = 5,
        Seven = 6,
        Six = 7,
        Five = 8,
        Four = 9,
        Three = 10,
        Two = 11,
		Ace = 12
    }
}
