using System;
using System.Collections.Generic;
using Evtero;
using Evtero.MVC;
using Evtero.Scene.V3;
using Slots.Common.Models;
using Animator = ZALVETIA.Common.Model.Utils.Animator;
using Index = Evtero.MVC.Index;

namespace ZALVETIA.Common.UserInterface.Widgets.SwipeTable
{
    /// <summary>
    /// Pages side by side in one row, one of them shown at a time: each page is the view that the
    /// binding makes for its column, and a move to another page slides the row over the swipe
    /// duration. The controls behaviour moves it and follows its current page; a looped table
    /// goes on from the last page to the first.
    /// </summary>
    public class SwipeTable : IDisposable
    {
        private const int DefaultSwipeDuration = 300;

        private readonly Game _game;
        private readonly DataViewByIndexBinding _binding;
        private readonly IScrollControlsBehavior _controlsBehavior;
        private readonly Size _itemSize;
        private readonly bool _looped;
        private readonly ContainerNode _pagesHolder;
        private readonly Animator _animator = new Animator();
        private int _currentIndex;
        private int _swipeDuration = DefaultSwipeDuration;

        public SwipeTable(Game game, DataViewByIndexBinding binding, IScrollControlsBehavior controlsBehavior, Size itemSize,
            int pagesCount, bool looped = true)
        {
            _game = game;
            _binding = binding;
            _controlsBehavior = controlsBehavior;
            _itemSize = itemSize;
            PagesCount = pagesCount;
            _looped = looped;
            SceneView = new ContainerNode(game);
            _pagesHolder = new ContainerNode(game);
            SceneView.AddChild(_pagesHolder);
        }

        /// <summary>
        /// The node that shows the table; its owner places it.
        /// </summary>
        public ContainerNode SceneView { get; }

        public int PagesCount { get; }

        public event Action<PageChangedDirection> PageChanged;

        public event Action<int> CurrentIndexChanged;

        public int CurrentIndex
        {
            get => _currentIndex;
            set => MoveTo(value);
        }

        /// <summary>
        /// Makes the pages and hands the table to its controls behaviour.
        /// </summary>
        public void Initialize()
        {
            for (int column = 0; column < PagesCount; column++)
            {
                IScrollItem page = _binding.CreateItemContext(new Index(0, column), new object()).ScrollItem;
                if (page == null)
                {
                    continue;
                }
                foreach (var view in page.Views)
                {
                    if (view is AbstractNode node)
                    {
                        node.TransformModel.Position = new Vector2D(column * _itemSize.Width, 0);
                        _pagesHolder.AddChild(node);
                    }
                }
            }
            _controlsBehavior?.Attach(this);
        }

        /// <summary>
        /// Hands the current page to the controls behaviours again (after they were paused).
        /// </summary>
        public void UpdateScrollControls()
        {
            CurrentIndexChanged?.Invoke(_currentIndex);
        }

        public void SetSwipeDuration(int durationInMilliseconds)
        {
            _swipeDuration = durationInMilliseconds;
        }

        private void MoveTo(int index)
        {
            if (PagesCount == 0)
            {
                return;
            }
            if (_looped)
            {
                index = ((index % PagesCount) + PagesCount) % PagesCount;
            }
            else
            {
                index = Math.Max(0, Math.Min(PagesCount - 1, index));
            }
            if (index == _currentIndex)
            {
                return;
            }
            bool next = index > _currentIndex || (_looped && _currentIndex == PagesCount - 1 && index == 0);
            if (_looped && _currentIndex == 0 && index == PagesCount - 1 && PagesCount > 2)
            {
                next = false;
            }
            _currentIndex = index;
            Slide(-index * _itemSize.Width);
            CurrentIndexChanged?.Invoke(index);
            PageChanged?.Invoke(next ? PageChangedDirection.Next : PageChangedDirection.Previous);
        }

        private void Slide(float to)
        {
            float from = _pagesHolder.TransformModel.Position.X;
            if (_swipeDuration <= 0)
            {
                _pagesHolder.TransformModel.Position = new Vector2D(to, 0);
                return;
            }
            _animator.LinearInterpolation(_swipeDuration, from, to, x =>
                _game.Platform.GameThreadEnvironment.MarshalAsync(() => _pagesHolder.TransformModel.Position = new Vector2D(x, 0)));
        }

        public void Dispose()
        {
            _animator.Dispose();
            SceneView.Dispose();
        }
    }
}
