// Stand-in for UniRx's ReactiveProperty: a value that emits itself on subscribe, then each change.
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace UniRx
{
    public class ReactiveProperty<T> : IObservable<T>
    {
        private readonly BehaviorSubject<T> subject = new BehaviorSubject<T>(default(T));

        public T Value {
            get { return subject.Value; }
            set {
                if (!EqualityComparer<T>.Default.Equals(subject.Value, value)) subject.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer) { return subject.Subscribe(observer); }

        /// <summary>
        /// A null value gives an empty string here, where UniRx gives "(null)".
        /// </summary>
        public override string ToString() { return Convert.ToString(Value); }
    }

    [Serializable]
    public class IntReactiveProperty : ReactiveProperty<int>
    {
    }
}
