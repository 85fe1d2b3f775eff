/*
 * Message on the desk tableau stream that pairs a changed runtime tableau with its update kind.
 * OpponentDeskModel filters on both fields.
 */
using UnityEngine;

namespace Model
{
	public class TableuUpdateCommand
	{
		public RuntimeTableauInfo runtimeTableauInfo;
		public ETableauUpdate updateType;
	}
}
