/*
 * Formats numbers and durations for display. Decimals become comma-grouped digits or short K/M/B
 * forms. Seconds become hours:minutes:seconds, or whole days for long spans. Invariant culture
 * keeps separators the same on every device locale.
 */
using UnityEngine;
using System;

namespace Assets.Platform.Common
{
    public static class TextTools
    {
        public static string LongToStr(this decimal num, bool _isShortForm = false, bool transactionSplit = true)
        {
            string result = "???";

            // Short form applies only from 10,000 in magnitude upward. Smaller values, or calls
            // without short form, use the full formatting in the else branch. The checks below run
            // from largest to smallest, so the first match wins.
            if (_isShortForm && Math.Abs(num) >= 10000)
            {
                if (Math.Abs(num) >= 1000000000)
                {
                    return (num / 1000000000).ToString("0.#B", System.Globalization.CultureInfo.InvariantCulture);
                }
                // Example: 123,456,789 divided by 1,000,000 is 123.456789, which "0.#M" shows as
                // 123.5M. Smaller ranges show more decimals.
                if (Math.Abs(num) >= 100000000)
                {
                    return (num / 1000000).ToString("0.#M", System.Globalization.CultureInfo.InvariantCulture);
                }
                if (Math.Abs(num) >= 10000000)
                {
                    return (num / 1000000).ToString("0.##M", System.Globalization.CultureInfo.InvariantCulture);
                }
                if (Math.Abs(num) >= 1000000)
                {
                    return (num / 1000000).ToString("0.###M", System.Globalization.CultureInfo.InvariantCulture);
                }
                if (Math.Abs(num) >= 100000)
                {
                    // Example: 123,456 divided by 1,000 is 123.456, which is shown as 123.5K.
                    return (num / 1000).ToString("0.#K", System.Globalization.CultureInfo.InvariantCulture);
                }
                if (Math.Abs(num) >= 10000)
                {
                    return (num / 1000).ToString("0.##K", System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            else
            {
                // "#,0" adds comma group separators, so 1234567 becomes 1,234,567. "0" gives plain
                // digits.
                result = num.ToString(transactionSplit ? "#,0" : "0", System.Globalization.CultureInfo.InvariantCulture);
            }

            return result;
        }

        public static string SecondsToTime(float seconds)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }
            // Example: 3725 seconds gives 1 hour and 2 minutes, leaving 5 seconds, shown as
            // 1:02:05.
            float hours = Mathf.Floor(seconds / 3600 ) ;
            float minutes = Mathf.Floor((seconds - hours * 3600) / 60);
            float second = seconds - hours * 3600 - minutes * 60;
            // Beyond 96 hours the output switches to whole days. For example, 100 hours shows as 4
            // Days.
            if (hours > 96)
            {
                return Mathf.Floor(hours / 24) + " Days";
            }
            return string.Format("{0:#0}:{1:00}:{2:00}", hours, minutes, second);
        }
    }
}
