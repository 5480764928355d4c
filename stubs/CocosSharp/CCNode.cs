// Stand-in of package CocosSharp (not served here) for the headless host.
using System;
using System.Collections.Generic;

namespace CocosSharp
{
    // Headless: nodes keep their geometry, actions and scheduled callbacks; the running CCGameView ticks them, nothing is drawn.
    public class CCNode : IDisposable
    {
        readonly List<CCActionState> _actions = new List<CCActionState>();
        readonly List<Action<float>> _schedules = new List<Action<float>>();

        public CCNode Parent { get; private set; }
        public List<CCNode> Children { get; } = new List<CCNode>();
        public float PositionX { get; set; }
        public float PositionY { get; set; }
        public CCPoint Position { get => new CCPoint(PositionX, PositionY); set { PositionX = value.X; PositionY = value.Y; } }
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public CCPoint AnchorPoint { get; set; }
        public CCSize ContentSize { get; set; }

        public void AddChild(CCNode child)
        {
            if (child.Parent != null) throw new InvalidOperationException("child already added. It can't be added again");
            lock (Children) Children.Add(child);
            child.Parent = this;
        }

        public void RemoveChild(CCNode child, bool cleanup = true)
        {
            bool removed;
            lock (Children) removed = Children.Remove(child);
            if (!removed) return;
            child.Parent = null;
            if (cleanup) child.Cleanup();
        }

        public void RemoveFromParent(bool cleanup = true)
        {
            Parent?.RemoveChild(this, cleanup);
        }

        public void RunAction(CCAction action)
        {
            lock (_actions) _actions.Add(action.StartAction(this));
        }

        public void Schedule(Action<float> selector)
        {
            lock (_schedules) _schedules.Add(selector);
        }

        // One frame of dt seconds: this node's callbacks and actions, then its children's.
        internal void Tick(float dt)
        {
            Action<float>[] schedules;
            lock (_schedules) schedules = _schedules.ToArray();
            foreach (var s in schedules) s(dt);

            CCActionState[] actions;
            lock (_actions) actions = _actions.ToArray();
            foreach (var a in actions)
                if (a.Step(dt) >= 0)
                    lock (_actions) _actions.Remove(a);

            CCNode[] children;
            lock (Children) children = Children.ToArray();
            foreach (var c in children)
                if (c.Parent == this) c.Tick(dt);
        }

        void Cleanup()
        {
            lock (_actions) _actions.Clear();
            lock (_schedules) _schedules.Clear();
            CCNode[] children;
            lock (Children) children = Children.ToArray();
            foreach (var c in children) c.Cleanup();
        }

        public void Dispose()
        {
            Cleanup();
        }
    }

    public class CCLayer : CCNode
    {
    }

    /// <summary>
    /// Color is only stored in this stub; nothing is filled, whereas CocosSharp paints the whole
    /// layer in this colour.
    /// </summary>
    public class CCLayerColor : CCLayer
    {
        public CCLayerColor(CCColor4B color) { Color = color; }
        public CCColor4B Color { get; set; }
    }

    public class CCScene : CCNode
    {
        public CCScene(CCGameView gameView) { GameView = gameView; }
        public CCGameView GameView { get; }
        public void AddLayer(CCLayer layer) => AddChild(layer);
    }

    public class CCDrawNode : CCNode
    {
        /// <summary>
        /// Both bodies are empty in this stub, so nothing is recorded or drawn, whereas
        /// CocosSharp's CCDrawNode adds the shape to the geometry it renders each frame.
        /// </summary>
        public void DrawRect(CCRect rect, CCColor4B fillColor) { }
        public void DrawLine(CCPoint from, CCPoint to, float lineWidth, CCColor4B color, CCLineCap lineCap = CCLineCap.Butt) { }
    }

    public class CCSpriteFrame
    {
        public CCSpriteFrame(CCSize originalSizeInPixels, CCTexture2D texture, CCRect textureRectInPxs)
        {
            ContentSize = originalSizeInPixels;
            Texture = texture;
            TextureRectInPixels = textureRectInPxs;
        }
        public CCSize ContentSize { get; }
        public CCTexture2D Texture { get; }
        public CCRect TextureRectInPixels { get; }
    }

    public class CCSprite : CCNode
    {
        public CCSprite(CCSize contentSize, CCSpriteFrame spriteFrame)
        {
            ContentSize = contentSize;
            SpriteFrame = spriteFrame;
        }
        public CCSpriteFrame SpriteFrame { get; }
    }
}
