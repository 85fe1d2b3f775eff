/*
 * A store: its type, id, name, title and type name, plus the products it lists. StoreTypeId is
 * marked obsolete, next to the StoreType string.
 */
using System;
using Assets.Platform.WebApi.DTO;

namespace Assets.Platform.WebApi.DTO
{
	public class Store
	{
		public Store()
		{
		}

		[Obsolete]
		public string StoreTypeId { get; set; }
		public string StoreType { get; set; }
		public string Id { get; set; }
		public string Name { get; set; }
		public string Title { get; set; }
		public string StoreTypeName { get; set; }
		public Product[] Products { get; set; }
	}
}
