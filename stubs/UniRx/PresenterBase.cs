// Stand-in for UniRx's PresenterBase: a tree of presenters initialized together, parent first.
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public interface IPresenter
    {
        IPresenter Parent { get; }
        void ClaimTree(IPresenter parent, List<IPresenter> tree);
        void RunBeforeInitialize();
        void RunInitialize();
    }

    public abstract class PresenterBase : MonoBehaviour, IPresenter
    {
        protected static readonly IPresenter[] EmptyChildren = new IPresenter[0];

        private readonly AsyncSubject<Unit> initialized = new AsyncSubject<Unit>();

        protected abstract IPresenter[] Children { get; }
        protected abstract void BeforeInitialize();
        protected abstract void Initialize();
        protected virtual void OnAwake() { }

        public IPresenter Parent { get; private set; }

        public IObservable<Unit> InitializeAsObservable() { return Rx.AsObservable(initialized); }

        private void Awake()
        {
            OnAwake();
        }

        // A presenter no parent claimed initializes its whole tree: BeforeInitialize on all, then
        // Initialize on all, parent before child. (A parent is created, so it starts, before its children.)
        private void Start()
        {
            if (Parent != null) return;
            var tree = new List<IPresenter>();
            ((IPresenter)this).ClaimTree(null, tree);
            tree.ForEach(p => p.RunBeforeInitialize());
            tree.ForEach(p => p.RunInitialize());
        }

        void IPresenter.ClaimTree(IPresenter parent, List<IPresenter> tree)
        {
            Parent = parent;
            tree.Add(this);
            foreach (var child in Children) child.ClaimTree(this, tree);
        }

        void IPresenter.RunBeforeInitialize() { BeforeInitialize(); }

        void IPresenter.RunInitialize()
        {
            Initialize();
            initialized.OnNext(Unit.Default);
            initialized.OnCompleted();
        }
    }
}
