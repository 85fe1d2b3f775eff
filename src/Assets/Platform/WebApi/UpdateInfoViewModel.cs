/*
 * Plain data holder for an update prompt: the minimum version, whether the update is mandatory,
 * the dialog texts, a cooldown period and an update link. It has no behavior.
 */
namespace Assets.Platform.WebApi
{
    using System;
    using Newtonsoft.Json;
    using UniRx;

    public class UpdateInfoViewModel
    {
        public string MinVersion { get; set; }

        public bool Mandatory { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string UpdateBottonText { get; set; }

        public string CloseButtonText { get; set; }

        public TimeSpan CooldownPeriod { get; set; }

        public string UpdateUrl { get; set; }
    }
}
