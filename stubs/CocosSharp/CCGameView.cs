// Stand-in of package CocosSharp.Forms (not served here) for the headless host.
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CocosSharp
{
    // Headless: the game view is created once the view has a parent; it stops ticking when the view is taken out.
    public class CocosSharpView : View
    {
        CCGameView _gameView;
        bool _creating;

        public EventHandler ViewCreated { get; set; }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null) return;
            if (_gameView != null) { _gameView.Resume(); return; }
            if (_creating) return;
            _creating = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                _creating = false;
                if (Parent == null || _gameView != null) return;
                _gameView = new CCGameView(this);
                ViewCreated?.Invoke(_gameView, EventArgs.Empty);
            });
        }
    }

    public class CCGameView
    {
        public const int FramesPerSecond = 60;

        readonly CocosSharpView _view;
        readonly object _frame = new object();
        bool _looping;

        internal CCGameView(CocosSharpView view) { _view = view; }

        /// <summary>
        /// Stored only: this stub does no scaling or viewport mapping with it, whereas CocosSharp
        /// maps the design resolution onto the view's real size.
        /// </summary>
        public CCSizeI DesignResolution { get; set; }
        public CCScene RunningScene { get; private set; }

        public void RunWithScene(CCScene scene)
        {
            RunningScene = scene;
            Resume();
        }

        internal void Resume()
        {
            lock (_frame)
            {
                if (_looping || RunningScene == null) return;
                _looping = true;
            }
            Task.Run(Loop);
        }

        async Task Loop()
        {
            var clock = Stopwatch.StartNew();
            var last = clock.Elapsed;
            try
            {
                while (_view.Parent != null)
                {
                    await Task.Delay(1000 / FramesPerSecond);
                    var now = clock.Elapsed;
                    var dt = (float)(now - last).TotalSeconds;
                    last = now;
                    lock (_frame) RunningScene.Tick(dt);
                }
            }
            finally
            {
                lock (_frame) _looping = false;
            }
        }
    }
}
