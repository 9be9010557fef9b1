using System;
using UniRx;
using UnityEngine;

/// <summary>
/// 各シーンから派生する基礎クラス
/// </summary>
public abstract class SceneBase: PresenterBase {

    /// <summary>
    /// 読み込み済みか否か
    /// </summary>
    public bool IsLoaded { get; set; }

    /// <summary>
    /// 遷移時に受け渡すパラメータ
    /// </summary>
    public object Argument { get; set; }

    /// <summary>
    /// IsLoaded is also set once the scene's own initialization completes. After that,
    /// NavigateAsync no longer picks this scene.
    /// </summary>
    protected override void OnAwake() {
        InitializeAsObservable().Subscribe(_ => IsLoaded = true);
    }
}
