/*
 * Score values keyed "scores" with these defaults: 20 for PutToFoundationFirst, 10 for
 * PutToFoundationSecond, and 5 each for TurnOverOnTableau and MoveFromStokToTableau.
 * PutAllCardsOnTableauFirst is never set here and stays 0.
 */
using Assets.Platform.WebApi.DTO;

namespace Assets.Scripts.WebApi
{
    public class ScoresFeature : BaseFeature
    {
        public int PutToFoundationFirst { get; set; }

        public int PutToFoundationSecond { get; set; }

        public int TurnOverOnTableau { get; set; }

        public int MoveFromStokToTableau { get; set; }

        public int PutAllCardsOnTableauFirst { get; set; }

        public ScoresFeature() : base("scores")
        {
            PutToFoundationFirst = 20;
            PutToFoundationSecond = 10;
            TurnOverOnTableau = 5;
            MoveFromStokToTableau = 5;
        }
    }
}
