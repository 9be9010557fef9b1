// Stand-in for UniRx's PresenterBase: a tree of presenters initialized together, BeforeInitialize parent first,
// Initialize after all children.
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

        // A presenter no parent claimed initializes its whole tree: BeforeInitialize on all, parent before child,
        // then Initialize on all, a parent after its whole subtree. (A parent is created, so it starts, before its children.)
        private void Start()
        {
            if (Parent != null) return;
            var tree = new List<IPresenter>();
            ((IPresenter)this).ClaimTree(null, tree);
            tree.ForEach(p => p.RunBeforeInitialize());
            ((IPresenter)this).RunInitialize();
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
            foreach (var child in Children) child.RunInitialize();
            Initialize();
            initialized.OnNext(Unit.Default);
            initialized.OnCompleted();
        }
    }
}
