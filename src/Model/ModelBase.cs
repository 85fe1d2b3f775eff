/*
 * Base for models that let listeners subscribe by property name and fire them through
 * OnPropertyChanged, with empty init and destroy hooks for subclasses.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    public abstract class ModelBase
    {
        /// <summary>
        /// Each name maps to one multicast delegate; added callbacks are combined, so registering
        /// the same callback twice makes it run twice.
        /// </summary>
        private readonly Dictionary<string, Action<ModelChangedEventArgs>> callbacks =
            new Dictionary<string, Action<ModelChangedEventArgs>>();

        protected ModelBase()
        {
        }

        /// <summary>
        /// propertyId defaults to -1 when the caller has no id to pass.
        /// </summary>
        protected void OnPropertyChanged(string propertyName, int propertyId = -1)
        {
            Action<ModelChangedEventArgs> action;

            // A name whose callbacks were all removed keeps its key with a null delegate, which
            // this null check skips.
            if (callbacks.TryGetValue(propertyName, out action) && action != null)
            {
                action(new ModelChangedEventArgs(propertyName, propertyId));
            }
        }

        public void AddUpdateCallback(string propertyName, Action<ModelChangedEventArgs> callback)
        {
            if (callbacks.ContainsKey(propertyName))
            {
                callbacks[propertyName] += callback;
            }
            else
            {
                callbacks.Add(propertyName, callback);
            }
        }

        public void RemoveUpdateCallback(string propertyName, Action<ModelChangedEventArgs> callback)
        {
            if (callbacks.ContainsKey(propertyName))
            {
                callbacks[propertyName] -= callback;
            }
        }

        public virtual void OnInit()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }

    public class ModelChangedEventArgs
    {
        public string propertyName;
        public int propertyId;

        public ModelChangedEventArgs(string propertyName, int propertyId)
        {
            this.propertyName = propertyName;
            this.propertyId = propertyId;
        }
    }
}
