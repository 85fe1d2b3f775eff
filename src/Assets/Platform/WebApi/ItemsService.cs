/*
 * Requests the full item list with auth and hands it to the callback as item view models.
 */
using Assets.Platform.WebApi.Core;
using Assets.Platform.WebApi.DTO;
using System.Collections.Generic;

namespace Assets.Platform.WebApi
{
    public class ItemsService: ServerWebApi
    {
        public void GetAll(System.Action<List<ItemViewModel>> callback)
        {
            RequestAuth("items/GetAll", callBack: callback);
        }
    }
}
