// Stand-in for UniRx's ReactiveProperty family (UniRx.ReactiveProperty<T>, its typed forms,
// ReadOnlyReactiveProperty and ToReactiveProperty/ToReadOnlyReactiveProperty): a value that
// sends its current value to each new subscriber and then every change.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
    }

    public interface IReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        new T Value { get; set; }
    }

    [Serializable]
    public class ReactiveProperty<T> : IReactiveProperty<T>, IDisposable
    {
        readonly System.Reactive.Subjects.Subject<T> changes = new System.Reactive.Subjects.Subject<T>();
        readonly IDisposable sourceSubscription;
        /// <summary>
        /// Without [SerializeField], Unity does not serialize this private field, so inspector
        /// values of the typed properties are lost. UniRx serializes the value.
        /// </summary>
        T value;
        bool hasValue;
        bool completed;
        Exception error;

        public ReactiveProperty() : this(default(T))
        {
        }

        public ReactiveProperty(T value)
        {
            this.value = value;
            hasValue = true;
        }

        // Takes its value from the source; has no value until the source sends one.
        internal ReactiveProperty(IObservable<T> source, bool distinct)
        {
            sourceSubscription = source.Subscribe(
                v =>
                {
                    if (distinct)
                    {
                        Value = v;
                    }
                    else
                    {
                        SetValueAndForceNotify(v);
                    }
                },
                e =>
                {
                    error = e;
                    changes.OnError(e);
                },
                () =>
                {
                    completed = true;
                    changes.OnCompleted();
                });
        }

        public T Value
        {
            get { return value; }
            set
            {
                if (hasValue && EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }
                SetValueAndForceNotify(value);
            }
        }

        public void SetValueAndForceNotify(T value)
        {
            this.value = value;
            hasValue = true;
            changes.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (hasValue)
            {
                observer.OnNext(value);
            }
            if (error != null)
            {
                observer.OnError(error);
                return System.Reactive.Disposables.Disposable.Empty;
            }
            if (completed)
            {
                observer.OnCompleted();
                return System.Reactive.Disposables.Disposable.Empty;
            }
            return changes.Subscribe(observer);
        }

        public void Dispose()
        {
            sourceSubscription?.Dispose();
            if (!completed && error == null)
            {
                completed = true;
                changes.OnCompleted();
            }
        }

        public override string ToString()
        {
            return value == null ? "(null)" : value.ToString();
        }
    }

    public class ReadOnlyReactiveProperty<T> : IReadOnlyReactiveProperty<T>, IDisposable
    {
        readonly ReactiveProperty<T> inner;

        internal ReadOnlyReactiveProperty(IObservable<T> source)
        {
            inner = new ReactiveProperty<T>(source, true);
        }

        public T Value => inner.Value;
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
        public void Dispose() => inner.Dispose();
        public override string ToString() => inner.ToString();
    }

    [Serializable]
    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
        public BoolReactiveProperty() { }
        public BoolReactiveProperty(bool initialValue) : base(initialValue) { }
    }

    [Serializable]
    public class IntReactiveProperty : ReactiveProperty<int>
    {
        public IntReactiveProperty() { }
        public IntReactiveProperty(int initialValue) : base(initialValue) { }
    }

    [Serializable]
    public class FloatReactiveProperty : ReactiveProperty<float>
    {
        public FloatReactiveProperty() { }
        public FloatReactiveProperty(float initialValue) : base(initialValue) { }
    }

    [Serializable]
    public class StringReactiveProperty : ReactiveProperty<string>
    {
        public StringReactiveProperty() { }
        public StringReactiveProperty(string initialValue) : base(initialValue) { }
    }

    [Serializable]
    public class ColorReactiveProperty : ReactiveProperty<Color>
    {
        /// <summary>
        /// Unlike UniRx, there is no constructor that takes a starting Color, so the value always
        /// begins as default(Color).
        /// </summary>
        public ColorReactiveProperty() { }
    }

    public static partial class Observable
    {
        // Subscribes to the source at once; the property keeps the latest value.
        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source)
        {
            return new ReactiveProperty<T>(source, true);
        }

        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source)
        {
            return new ReadOnlyReactiveProperty<T>(source);
        }
    }
}
