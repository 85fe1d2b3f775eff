/*
 * An AI strategy that ignores the board: Init stores nothing, and every GetMove call returns a
 * fresh AiMove with the Tutorial_Idle result, so it never proposes a card move.
 */
using System.Collections.Generic;
using Assets.Scripts.WebApi.Models;
using Controller;
using Core;
using Model;
using UniRx;

namespace Core
{
    public class AiStrategyTutorial : AiStrategy
    {
        public AiStrategyTutorial(AiRuleItem rule, IServerMultiplayerBridge user) : base(rule, user)
        {
        }

        public override void Init(Dictionary<int, RuntimeTableauInfo> tableaus, Dictionary<int, RuntimeCardInfo> cards, ReactiveCollection<CardsActionResult> gameHistory = null)
        {
        }

        public override AiMove GetMove()
        {
            return new AiMove(AiMove.Result.Tutorial_Idle);
        }
    }
}
