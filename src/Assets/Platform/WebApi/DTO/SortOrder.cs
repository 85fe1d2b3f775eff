/*
 * Lists sort directions with values one and two; zero is not a member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Assets.Platform.WebApi.DTO
{
	public enum SortOrder
	{
		Ascending = 1,
		Descending = 2,
	}
}
