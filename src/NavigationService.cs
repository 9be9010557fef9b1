/*
 * Loads a scene asynchronously as a UniRx observable that emits once and then completes. After the
 * load, it finds the one SceneBase not yet marked loaded, marks it loaded and gives it the
 * caller's argument.
 */
using System.Collections;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using Object = UnityEngine.Object;

/// <summary>
/// 画面遷移関連の共通処理
/// </summary>
public static class NavigationService {

    /// <summary>
    /// 非同期により指定したシーンに遷移する
    /// </summary>
    public static IObservable<Unit> NavigateAsync(string sceneName, object argument, LoadSceneMode mode = LoadSceneMode.Single) {
        // Single throws when zero or more than one SceneBase still has IsLoaded false, such as
        // when two scenes load at once.
        return Observable.FromCoroutine<Unit>(observer => waitAsyncOperation(SceneManager.LoadSceneAsync(sceneName, mode), observer))
                         .Do(_ => {
                                 // 新たにロードされたシーンのSceneBaseを見つける
                                 var scenePresenters = Object.FindObjectsOfType<SceneBase>();
                                 var newScenePresenter = scenePresenters.Single(x => x.IsLoaded == false);
                                 // 新たにロードされたシーンは引数付きで初期化が走る
                                 newScenePresenter.IsLoaded = true;
                                 // The argument is set in Do, before subscribers receive the
                                 // emitted value.
                                 newScenePresenter.Argument = argument;
                             });
    }

    /// <summary>
    /// シーンの読み込みを待つ
    /// </summary>
    static IEnumerator waitAsyncOperation(AsyncOperation operation, IObserver<Unit> observer) {
        // An operation that is already done emits at once, without waiting a frame.
        if (!operation.isDone) {
            yield return operation; // allow thread breaks
        }
        observer.OnNext(Unit.Default); // finish
        observer.OnCompleted();
    }
}
