/*
 * Purchase exchange with the server. The request sends a receipt, a SKU id, a payment provider and
 * extra data. The result reports success and a payment id.
 */
using System.Collections.Generic;

namespace Assets.Platform.WebApi.DTO
{
    public class PurchaseRequest
    {
        public string Receipt { get; set; }

        public string SkuId { get; set; }

        public PaymentProvider Provider { get; set; }

        public Dictionary<string, object> Data { get; set; }
    }

    public class PurchaseResult
    {
        public bool Success { get; set; }

        public string PaymentId { get; set; }
    }
}
