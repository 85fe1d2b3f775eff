/*
 * Holds the latest hint, joker and magnet booster states. Each setter stores the value first and
 * then raises a ModelBase property-change notification, with the property name taken from a
 * lambda, so listeners already see the new value when they are notified.
 */
using System.Linq.Expressions;
using UnityEngine;

namespace Model
{
	public class BoostersUsageModel : ModelBase
	{
		private HintBoosterInfo lastHint;
		private JokerBoosterUsageInfo joker;
		private MagnetBoosterUsageInfo magnet;

		public HintBoosterInfo LastHint
		{
			get { return lastHint; }
			set
			{
				lastHint = value;
				OnPropertyChanged(ReflectionHelper.GetPropertyName(() => LastHint));
			}
		}

		public JokerBoosterUsageInfo JokerUsageInfo
		{
			get { return joker; }
			set
			{
				joker = value;
				OnPropertyChanged(ReflectionHelper.GetPropertyName(() => JokerUsageInfo));
			}
		}

		public MagnetBoosterUsageInfo MagnetUsageInfo
		{
			get { return magnet; }
			set
			{
				magnet = value;
				OnPropertyChanged(ReflectionHelper.GetPropertyName(() => MagnetUsageInfo));
			}
		}
	}
}
