/*
 * Lists two currency kinds, Usd and Items, numbered one and two.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Assets.Platform.WebApi.DTO
{
	public enum SkuCurrency
	{
		Usd = 1,
		Items = 2,
	}
}
