/*
 * Exposes a settable static Default instance and declares no other members.
 */
using UnityEngine;

namespace Core
{
    public class FindGameSettings
    {
        public static FindGameSettings Default { get; set; }

        public FindGameSettings()
        {
        }
    }
}
