/*
 * Animates one slot-machine column as a draw node that keeps sliding down by one cube height while
 * its owning SlotLayer draws a new cube above it, so the column looks like a rolling reel. Spin
 * makes a short bounce up and then down before it starts the SetAnimation loop. Each step reads
 * the column's per-cube duration from the layer through GetTime and asks the layer for the next
 * cube through ReuseCube. The layer ends the spin by setting that duration to -1. The loop then
 * finishes with Stop's reverse bounce once more than two cubes have passed after the winning image
 * was drawn.
 */
using System;
using CocosSharp;

namespace Prometheus.SlotMachine.Core
{
	public class CubeNode : CCDrawNode
	{
		/// <summary>
		/// Set while a move action runs; SetAnimation returns early when it is true, so only one
		/// chain of steps runs.
		/// </summary>
		public bool IsAnimating = false;
		public int CubesCount = 0;

		private SlotLayer _fromSlot { get; set; }
		private int _wheelIndex { get; set; }
        /// <summary>
        /// Counts cubes scrolled after the layer set WinningImageSetted; a value above 2 lets
        /// SetAnimation stop once the spin time is over.
        /// </summary>
        internal int countAfterWinning = 0;
        internal bool WinningImageSetted = false;
        public bool IsLast = true;
		public bool IsSpinning = false;

		public CubeNode(SlotLayer fromSlot, int wheelIndex)
		{
			_fromSlot = fromSlot;
			_wheelIndex = wheelIndex;
		}

		public void Spin()
		{
			Action up = () =>
			{
				Action down = () =>
				{
					SetAnimation();
				};
				MooveDown(down);
			};
			MooveUp(up);
		}

		void Stop()
        {
			SoundsHelper.PlaySound("wheelStopSound.mp3");
			

			Action up = () =>
			{
				Action stop = () =>
				{
					IsAnimating = false;
					IsSpinning = false;
				};
				MooveUp(stop);
			};
			MooveDown(up);
			
		}

		private void MooveUp(Action continueWith)
		{
			var x = PositionX;
			var y = PositionY + _fromSlot.Bouncingness;

			var callFuncN = new CCCallFunc(() =>
			{
				IsAnimating = false;
				continueWith?.Invoke();
			});
			var moveUpAction = new CCMoveTo(.3f, new CCPoint(x, y));

			var moveWithCallbackAction = new CCSequence(moveUpAction, callFuncN);

			IsAnimating = true;
			RunAction(moveWithCallbackAction);
		}

		private void MooveDown(Action continueWith)
		{
			var x = PositionX;
			var y = PositionY - _fromSlot.Bouncingness;

			var callFuncN = new CCCallFunc(() =>
			{
                IsAnimating = false;
				continueWith?.Invoke();
			});
			var moveUpAction = new CCMoveTo(.1f, new CCPoint(x, y));

			var moveWithCallbackAction = new CCSequence(moveUpAction, callFuncN);

			IsAnimating = true;
			RunAction(moveWithCallbackAction);
		}

		#region  Animation
		float oldTime { get; set; }
		void SetAnimation()
		{
			if (IsAnimating)
			{
				return;
			}

			var time = GetTime();
			
            // A duration outside 0..1 means the layer ended this column's spin, or the index is
            // unknown. The column keeps scrolling at oldTime until more than two cubes have passed
            // the winning image, so the result banner lands in view.
            if (time < 0 || time > 1)
            {
				if(countAfterWinning > 2)
                {
					Stop();
					return;
				}
				
			}

			if (time < 0 || time > 1)
			{
				time = oldTime;
			}
			else
			{
				oldTime = time;
			}

			var x = PositionX;
			var y = (PositionY - _fromSlot.WheelCubeDimensionH);

			var callFuncN = new CCCallFunc(() =>
			{
                if (WinningImageSetted)
                {
					countAfterWinning++;
                }
                IsAnimating = false;
				ReuseCube();
				SetAnimation();
			});
			var moveAction = new CCMoveTo(time, new CCPoint(x, y));

			var moveWithCallbackAction = new CCSequence(moveAction, callFuncN);

			IsAnimating = true;
			RunAction(moveWithCallbackAction);
        }

        #endregion


        float GetTime()
		{
			switch (_wheelIndex)
			{
				case 0:
					return _fromSlot.timeOne;
				case 1:
					return _fromSlot.timeTwo;
				case 2:
					return _fromSlot.timeThree;
				default:
					return -1;

			}
		}

		void ReuseCube()
		{
			switch (_wheelIndex)
			{
				case 0:
					_fromSlot.ReuseCubeOne();
					break;
				case 1:
					_fromSlot.ReuseCubeTwo();
					break;
				case 2:
					_fromSlot.ReuseCubeThree();
					break;
			}
		}


			
	}



}
