/*
 * Adds model binding to mediators. BindModel uses reflection to find non-public instance fields
 * and properties of a ModelBase type on the concrete mediator, then assigns the model to each one
 * whose declared type equals the model's runtime type. The params overload binds several models,
 * skipping nulls, then calls ModelsBindComplete once.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Model;
using UnityEngine;
using View;

namespace Mediator
{
    public class RuntimeMediator<TView> : MediatorBase<TView> where TView : ViewBase
    {
        /// <summary>
        /// Static, so built once per closed RuntimeMediator&lt;TView&gt; type from the concrete
        /// type of the first instance that binds.
        /// </summary>
        private static List<PropertyInfo> modelProperties;
        private static List<FieldInfo> modelFields;

        public RuntimeMediator(TView view) : base(view)
        {
        }

        public virtual void BindModel<TModel>(TModel model) where TModel : ModelBase
        {
            if (modelFields == null)
            {
                modelFields = new List<FieldInfo>();
                foreach (var fieldInfo in GetType().GetFields(BindingFlags.NonPublic |
                                                              BindingFlags.Instance))
                {
                    if (typeof(ModelBase).IsAssignableFrom(fieldInfo.FieldType))
                    {
                        modelFields.Add(fieldInfo);
                    }
                }
            }

            if (modelProperties == null)
            {
                modelProperties = new List<PropertyInfo>();
                foreach (var propertyInfo in GetType().GetProperties(BindingFlags.NonPublic |
                                                                     BindingFlags.Instance))
                {
                    if (typeof(ModelBase).IsAssignableFrom(propertyInfo.PropertyType))
                    {
                        modelProperties.Add(propertyInfo);
                    }
                }
            }


            foreach (var propertyInfo in modelProperties)
            {
                // Exact type equality: a member declared as ModelBase or as a base model type is
                // not filled, e.g. a ResourcesModel fills only members typed ResourcesModel.
                if (model.GetType() == propertyInfo.PropertyType)
                {
                    propertyInfo.SetValue(this, model, null);
                }
            }

            foreach (var fieldInfo in modelFields)
            {
                if (model.GetType() == fieldInfo.FieldType)
                {
                    fieldInfo.SetValue(this, model);
                }
            }
        }

        public void BindModel(params object[] models)
        {
            // Cast<ModelBase> passes nulls through, and those are skipped, but it throws for an
            // argument that is not a ModelBase.
            foreach (var model in models.Cast<ModelBase>())
            {
                if (model != null)
                {
                    // This calls the virtual generic overload, so subclass overrides that keep
                    // their own model references run too.
                    BindModel(model);
                }
            }

            ModelsBindComplete();
        }

        public override Vector3 GetVfxPoint()
        {
            return View.GetCenterWorldPos();
        }

        public Vector2 GetViewSize()
        {
            return View.GetSize();
        }

        protected virtual void ModelsBindComplete()
        {
            
        }
    }
}
