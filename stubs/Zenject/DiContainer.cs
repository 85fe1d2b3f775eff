// Stand-in for Zenject's DiContainer (namespace Zenject): bindings by contract type, AsSingle
// (one instance per concrete type per container, shared by every binding of that type),
// FromInstance, constructor injection, [Inject] fields/properties/methods, parent lookup,
// and InstantiatePrefab that injects the clone before it awakes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    /// <summary>
    /// Imitates Zenject's container: each container keeps its own bindings per contract, Resolve
    /// falls back through the parents, and objects are built by constructor and then filled through
    /// their [Inject] members.
    /// </summary>
    public class DiContainer
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        readonly DiContainer parent;
        readonly Dictionary<Type, List<Binding>> bindings = new Dictionary<Type, List<Binding>>();
        readonly Dictionary<Type, object> singletons = new Dictionary<Type, object>();
        readonly HashSet<Type> constructing = new HashSet<Type>();

        public DiContainer(DiContainer parent)
        {
            this.parent = parent;
        }

        public BindingBuilder<TContract> Bind<TContract>()
        {
            var binding = new Binding(this, typeof(TContract));
            if (!bindings.TryGetValue(typeof(TContract), out var list)) bindings[typeof(TContract)] = list = new List<Binding>();
            list.Add(binding);
            return new BindingBuilder<TContract>(binding);
        }

        public TContract Resolve<TContract>() => (TContract)Resolve(typeof(TContract));

        internal object Resolve(Type contract)
        {
            if (TryResolve(contract, out object result)) return result;
            // A missing binding throws InvalidOperationException in this stub, where Zenject
            // throws ZenjectException.
            throw new InvalidOperationException("Zenject: no binding for " + contract.FullName);
        }

        bool TryResolve(Type contract, out object result)
        {
            for (DiContainer c = this; c != null; c = c.parent)
            {
                if (!c.bindings.TryGetValue(contract, out var list) || list.Count == 0) continue;
                // Two or more bindings for one contract throw InvalidOperationException here,
                // where Zenject throws ZenjectException.
                if (list.Count > 1) throw new InvalidOperationException("Zenject: multiple bindings for " + contract.FullName);
                result = list[0].GetInstance();
                return true;
            }
            result = null;
            return false;
        }

        // Every instance bound locally to the contract, in binding order.
        internal List<TContract> ResolveAllLocal<TContract>()
        {
            if (!bindings.TryGetValue(typeof(TContract), out var list)) return new List<TContract>();
            return list.Select(b => (TContract)b.GetInstance()).ToList();
        }

        internal object GetSingle(Type concrete)
        {
            if (singletons.TryGetValue(concrete, out object instance)) return instance;
            return Create(concrete, o => singletons[concrete] = o);
        }

        // Constructs the object, registers it (so circular field injection finds it), then injects.
        internal object Create(Type concrete, Action<object> onConstructed)
        {
            if (typeof(Component).IsAssignableFrom(concrete))
                throw new InvalidOperationException("Zenject: cannot construct component " + concrete.FullName);
            if (!constructing.Add(concrete))
                throw new InvalidOperationException("Zenject: circular constructor dependency on " + concrete.FullName);
            object instance;
            try
            {
                var ctors = concrete.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                ConstructorInfo ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute), false))
                    ?? ctors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
                instance = ctor == null ? Activator.CreateInstance(concrete) : ctor.Invoke(ResolveArgs(ctor.GetParameters()));
            }
            finally
            {
                constructing.Remove(concrete);
            }
            onConstructed?.Invoke(instance);
            Inject(instance);
            return instance;
        }

        object[] ResolveArgs(ParameterInfo[] parameters)
        {
            var args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                ParameterInfo p = parameters[i];
                if (TryResolve(p.ParameterType, out object value)) args[i] = value;
                else if (p.HasDefaultValue) args[i] = p.DefaultValue;
                else throw new InvalidOperationException("Zenject: no binding for " + p.ParameterType.FullName + " (parameter " + p.Name + " of " + p.Member.DeclaringType.FullName + ")");
            }
            return args;
        }

        // Fills [Inject] fields and properties, base classes first, then calls [Inject] methods.
        public void Inject(object injectable)
        {
            var chain = new List<Type>();
            for (Type t = injectable.GetType(); t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(Members))
                    if (f.IsDefined(typeof(InjectAttribute), false)) f.SetValue(injectable, Resolve(f.FieldType));
                foreach (PropertyInfo p in t.GetProperties(Members))
                    if (p.IsDefined(typeof(InjectAttribute), false)) p.SetValue(injectable, Resolve(p.PropertyType));
            }
            foreach (Type t in chain)
                foreach (MethodInfo m in t.GetMethods(Members))
                    if (m.IsDefined(typeof(InjectAttribute), false)) m.Invoke(injectable, ResolveArgs(m.GetParameters()));
        }

        public GameObject InstantiatePrefab(GameObject prefab) => InstantiatePrefab(prefab, null);

        // The clone is made inactive, injected, then activated, so its Awake sees its injections.
        public GameObject InstantiatePrefab(GameObject prefab, Transform parentTransform)
        {
            bool wasActive = prefab.activeSelf;
            if (wasActive) prefab.SetActive(false);
            GameObject clone;
            try
            {
                clone = parentTransform == null ? UnityEngine.Object.Instantiate(prefab) : UnityEngine.Object.Instantiate(prefab, parentTransform);
            }
            finally
            {
                if (wasActive) prefab.SetActive(true);
            }
            InjectGameObject(clone);
            if (wasActive) clone.SetActive(true);
            return clone;
        }

        internal void InjectGameObject(GameObject root)
        {
            foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true)) Inject(behaviour);
        }
    }

    internal class Binding
    {
        readonly DiContainer owner;
        internal Type Concrete;
        internal object Instance;
        internal bool HasInstance, Single;

        internal Binding(DiContainer owner, Type contract)
        {
            this.owner = owner;
            Concrete = contract;
        }

        internal object GetInstance()
        {
            if (HasInstance) return Instance;
            return Single ? owner.GetSingle(Concrete) : owner.Create(Concrete, null);
        }
    }

    public class BindingBuilder<TContract>
    {
        readonly Binding binding;

        internal BindingBuilder(Binding binding)
        {
            this.binding = binding;
        }

        public BindingBuilder<TContract> To<TConcrete>() where TConcrete : TContract
        {
            binding.Concrete = typeof(TConcrete);
            return this;
        }

        public BindingBuilder<TContract> FromInstance(TContract instance)
        {
            binding.Instance = instance;
            binding.HasInstance = true;
            return this;
        }

        public void AsSingle()
        {
            binding.Single = true;
        }
    }
}
