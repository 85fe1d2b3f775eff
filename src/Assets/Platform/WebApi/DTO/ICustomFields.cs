/*
 * Gives a DTO a settable dictionary of extra values keyed by string.
 */
using System.Collections.Generic;

namespace Assets.Platform.WebApi.DTO
{
    public interface ICustomFields
    {
        Dictionary<string, object> CustomFields { get; set; }
    }
}
