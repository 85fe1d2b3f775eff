/*
 * Lists time periods from Hour to Ever, numbered one to six in order.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Assets.Platform.WebApi.DTO
{
	public enum Period
	{
		Hour = 1,
		Day = 2,
		Week = 3,
		Month = 4,
		Year = 5,
		Ever = 6,
	}
}
