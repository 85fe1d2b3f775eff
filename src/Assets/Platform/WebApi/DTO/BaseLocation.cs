/*
 * Location DTO with ordering, unlock level, threshold and free-form CustomFields. Values in
 * CustomFields are plain objects, read through the GetValue extension.
 */
using System.Collections.Generic;

namespace Assets.Platform.WebApi.DTO
{
    public class BaseLocation : ICustomFields
    {
        public BaseLocation()
        {
        }

        public string Id { get; set; }
        public string AppId { get; set; }
        public string Name { get; set; }
        public string ImageId { get; set; }
        public bool Enabled { get; set; }
        public int Position { get; set; }
        public int UnlockingLevel { get; set; }
        public Dictionary<string, object> CustomFields { get; set; }

        public float ClosedThreshold { get; set; }
    }
}
