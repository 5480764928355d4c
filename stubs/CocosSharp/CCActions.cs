// Stand-in of package CocosSharp (not served here) for the headless host.
using System;

namespace CocosSharp
{
    public abstract class CCAction
    {
        internal abstract CCActionState StartAction(CCNode target);
    }

    public abstract class CCFiniteTimeAction : CCAction
    {
        protected CCFiniteTimeAction(float duration) { Duration = duration; }
        public float Duration { get; }
    }

    // Step advances by dt seconds; it returns the time left over once the action is done, or -1 while it runs.
    internal abstract class CCActionState
    {
        /// <summary>
        /// Unlike CocosSharp, where Step returns nothing and an action state reports that it is
        /// finished through its IsDone property, a finished action here is seen only through the
        /// return value.
        /// </summary>
        public abstract float Step(float dt);
    }

    public class CCMoveTo : CCFiniteTimeAction
    {
        public CCMoveTo(float duration, CCPoint position) : base(duration) { PositionEnd = position; }
        public CCPoint PositionEnd { get; }

        internal override CCActionState StartAction(CCNode target) => new State(this, target);

        class State : CCActionState
        {
            readonly CCMoveTo _action;
            readonly CCNode _target;
            readonly CCPoint _start;
            float _elapsed;

            public State(CCMoveTo action, CCNode target) { _action = action; _target = target; _start = target.Position; }

            public override float Step(float dt)
            {
                _elapsed += dt;
                float t = _action.Duration <= 0 ? 1 : Math.Min(1, _elapsed / _action.Duration);
                _target.PositionX = _start.X + (_action.PositionEnd.X - _start.X) * t;
                _target.PositionY = _start.Y + (_action.PositionEnd.Y - _start.Y) * t;
                return t < 1 ? -1 : Math.Max(0, _elapsed - _action.Duration);
            }
        }
    }

    public class CCCallFunc : CCFiniteTimeAction
    {
        readonly Action _selector;
        public CCCallFunc(Action selector) : base(0) { _selector = selector; }

        internal override CCActionState StartAction(CCNode target) => new State(this);

        class State : CCActionState
        {
            readonly CCCallFunc _action;
            public State(CCCallFunc action) { _action = action; }
            public override float Step(float dt) { _action._selector?.Invoke(); return dt; }
        }
    }

    public class CCSequence : CCFiniteTimeAction
    {
        readonly CCFiniteTimeAction[] _actions;

        public CCSequence(params CCFiniteTimeAction[] actions) : base(Sum(actions)) { _actions = actions; }

        static float Sum(CCFiniteTimeAction[] actions)
        {
            float d = 0;
            foreach (var a in actions) d += a.Duration;
            return d;
        }

        internal override CCActionState StartAction(CCNode target) => new State(this, target);

        class State : CCActionState
        {
            readonly CCSequence _sequence;
            readonly CCNode _target;
            CCActionState _current;
            int _index;

            public State(CCSequence sequence, CCNode target) { _sequence = sequence; _target = target; }

            public override float Step(float dt)
            {
                while (_index < _sequence._actions.Length)
                {
                    if (_current == null) _current = _sequence._actions[_index].StartAction(_target);
                    float left = _current.Step(dt);
                    if (left < 0) return -1;
                    _current = null;
                    _index++;
                    dt = left;
                }
                return dt;
            }
        }
    }
}
