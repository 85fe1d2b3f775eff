using System.Collections.Generic;

namespace Assets.Platform.WebApi.DTO.MiniGames
{
    /// <summary>
    /// Key - id of game from bonus_games collection
    /// </summary>
    public class BonusGamesProgress
    {
        /// <summary>
        /// Starts empty so a newly built object can be read and filled without a null check.
        /// </summary>
        public BonusGamesProgress()
        {
            Progresses = new Dictionary<string, BonusGameProgress>();
        }

        public Dictionary<string, BonusGameProgress> Progresses { get; set; }
    }

    // проблема этого решения, что неверный запрос с сервера может закрашить прогресс,
    // что вызовет некорректное поведение игры
    public class BonusGameProgress
    {
        /// <summary>
        /// One field per bonus game. Any game missing from the received data leaves its field null.
        /// </summary>
        public CatchTheLightProgressData CatchTheLight;
        public PickABoxProgressData PickABox;
        public SpinWheelProgressData SpinWheel;
        public SlotMachineProgressData SlotMachine;
        public DantesSpinWheelProgressData DantesSpinWheel;
    }

    public class CatchTheLightProgressData : IBonusGameProgress
    {
        /// <summary>
        /// Количество оставшихся раундов
        /// </summary>
        public int RoundsLeft { get; set; }

        /// <summary>
        /// Текущий взятый для игры тикет
        /// </summary>
        public string TicketId { get; set; }

        /// <summary>
        /// Индекс текущего значения приза
        /// </summary>
        public int CurrPrizeIndex { get; set; }
    }

    public class PickABoxProgressData : IBonusGameProgress
    {
        /// <summary>
        /// Number of rounds still to play.
        /// </summary>
        public int RoundsLeft { get; set; }

        /// <summary>
        /// Текущий взятый для игры тикет
        /// </summary>
        public string TicketId { get; set; }

        /// <summary>
        /// Ранее полученные призы
        /// Хэш от айди линий, за раз - один айди (Long)
        /// </summary>
        public long[] LinesHistory { get; set; }

        /// <summary>
        /// Выборы игроков
        /// 1/-1/0 - удача/неудача/нет выбора
        /// </summary>
        public long[] ChoiceHistory { get; set; }
    }

    public class SpinWheelProgressData : IBonusGameProgress
    {
        /// <summary>
        /// Количество оставшихся раундов
        /// </summary>
        public int RoundsLeft { get; set; }

        /// <summary>
        /// Ticket currently taken for this game.
        /// </summary>
        public string TicketId { get; set; }

        /// <summary>
        /// Выигранные монеты
        /// </summary>
        public long CoinsWon { get; set; }
    }

    public class SlotMachineProgressData : IBonusGameProgress
    {
        public int RoundsLeft { get; set; }
        public string TicketId { get; set; }
        public long CoinsWon { get; set; }
    }

    public class DantesSpinWheelProgressData : IBonusGameProgress
    {
        public int RoundsLeft { get; set; }
        public string TicketId { get; set; }
        public long CoinsWon { get; set; }
    }

    public static class BonusGameProgressExtension
    {
        /// <summary>
        /// Maps a bonus game id to its progress field. Ids must match exactly, including case. An
        /// unknown id returns null, and so does a known id whose field is unset, so callers must
        /// check for null.
        /// </summary>
        public static IBonusGameProgress GetGameProgress(this BonusGameProgress @this, string bonusGameId)
        {
            IBonusGameProgress gameProgress = null;

            switch (bonusGameId)
            {
                case "catch_the_light":
                    gameProgress = @this.CatchTheLight;
                    break;
                case "pick_a_box":
                    gameProgress = @this.PickABox;
                    break;
                case "spin_wheel":
                    gameProgress = @this.SpinWheel;
                    break;
                case "slot_machine":
                    gameProgress = @this.SlotMachine;
                    break;
                case "dantes_spin_wheel":
                    gameProgress = @this.DantesSpinWheel;
                    break;
            }

            return gameProgress;
        }
    }
}
