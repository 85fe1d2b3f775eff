/*
 * Groups a game room's reactive channels: a collection of finished users, string subjects for
 * finish-timer starts, stuck users and winners, and a DateTime finish-time subject.
 */
using System;
using UniRx;

namespace Core
{
    public class GameRoomEvents
    {
        public readonly ReactiveCollection<FinishedUser> finishedUsers = new ReactiveCollection<FinishedUser>();
        public readonly Subject<string> userStartFinishTimerStream = new Subject<string>();
        public readonly Subject<DateTime> finishTimeStream = new Subject<DateTime>();
        public readonly Subject<string> userStuckStream = new Subject<string>();
        public readonly Subject<string> winnerStream = new Subject<string>();
    }
}
