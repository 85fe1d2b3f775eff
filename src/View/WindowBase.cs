/*
 * Adds per-window orientation flags: landscape is on by default and portrait is off.
 */
using UnityEngine;

namespace View
{
	public abstract class WindowBase : ViewBase
	{
		public bool SupportPortrait;
		public bool SupportLandscape = true;
	}
}
