/*
 * Message on the desk card stream that pairs a changed runtime card with the kind of update made
 * to it.
 */
using UnityEngine;

namespace Model
{
	public class CardUpdateCommand
	{
		public RuntimeCardInfo runtimeCardInfo;
		public ECardUpdate updateType;
	}
}
