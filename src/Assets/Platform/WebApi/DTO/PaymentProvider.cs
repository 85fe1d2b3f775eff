/*
 * Lists payment providers numbered one to four; zero names none of them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Assets.Platform.WebApi.DTO
{
	public enum PaymentProvider
	{
		Facebook = 1,
		Itunes = 2,
		Google = 3,
		Internal = 4,
	}
}
