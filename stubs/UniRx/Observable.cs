// Stand-in for UniRx (Reactive Extensions for the game engine): Unit, Tuple, Subject and the
// operators the game's scripts call. The Rx work is handed to System.Reactive, which the scripts
// don't see.
using System;
using System.Collections;
using System.Reactive.Disposables;
using UnityEngine;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    public class Tuple<T1, T2>
    {
        public Tuple(T1 item1, T2 item2) { Item1 = item1; Item2 = item2; }
        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }
    }

    public class Subject<T> : IObservable<T>
    {
        private readonly System.Reactive.Subjects.Subject<T> subject = new System.Reactive.Subjects.Subject<T>();
        public void OnNext(T value) { subject.OnNext(value); }
        public IDisposable Subscribe(IObserver<T> observer) { return subject.Subscribe(observer); }
    }

    public static class Observable
    {
        public static IObservable<T> AsObservable<T>(this IObservable<T> source) { return Rx.AsObservable(source); }
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) { return Rx.Select(source, selector); }
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.Where(source, predicate); }
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) { return Rx.Do(source, onNext); }
        public static IDisposable Subscribe<T>(this IObservable<T> source) { return ObservableExtensions.Subscribe(source); }
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) { return ObservableExtensions.Subscribe(source, onNext); }

        // Cold: the coroutine starts on the hidden dispatcher when subscribed, so it outlives the scene.
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine)
        {
            return Rx.Create<T>(observer => {
                MainThreadDispatcher.Instance.StartCoroutine(coroutine(observer));
                return Disposable.Empty;
            });
        }
    }

    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button)
        {
            return Rx.Create<Unit>(observer => {
                button.onClick.AddListener(() => observer.OnNext(Unit.Default));
                return Disposable.Empty;
            });
        }

        public static IDisposable SubscribeToText<T>(this IObservable<T> source, Text text)
        {
            return source.Subscribe(x => text.text = Convert.ToString(x));
        }
    }

    /// <summary>Hidden object kept across scene loads that runs FromCoroutine's coroutines.</summary>
    internal class MainThreadDispatcher : MonoBehaviour
    {
        private static MainThreadDispatcher instance;

        internal static MainThreadDispatcher Instance {
            get {
                if (instance == null) {
                    var go = new GameObject("MainThreadDispatcher");
                    go.hideFlags = HideFlags.HideAndDontSave;
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<MainThreadDispatcher>();
                }
                return instance;
            }
        }
    }
}

// The scripts only import this namespace; a type must exist for it to be seen.
namespace UniRx.Triggers
{
    internal static class ObservableTriggerExtensions
    {
    }
}
