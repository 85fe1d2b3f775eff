/*
 * Lists item kinds numbered from one, so zero matches no member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Assets.Platform.WebApi.DTO
{
	public enum ItemType
	{
		Simple = 1,
		Complex = 2,
	}
}
