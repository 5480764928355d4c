/*
 * Runs a three-column slot machine on a CocosSharp layer. The constructor checks the WheelData,
 * turns its banner bytes into textures, builds three CubeNode columns of five cubes each and
 * schedules RunGameLogic every frame. After Spin, RunGameLogic starts the columns one after
 * another and publishes a per-cube duration for each (timeOne, timeTwo, timeThree) that the
 * CubeNodes read, setting it to -1 once WheelSpinDuration has passed. Near each column's end a
 * flag makes GetImageTexture supply that spin's winning or losing banner as the next cube. When
 * column three times out, Stop resets the timers and AwaitAndNotifyWinner clears per-spin state
 * and raises GameEnded.
 */
using System;
using System.Threading.Tasks;
using CocosSharp;

namespace Prometheus.SlotMachine.Core
{

	public class SlotLayer : CCLayerColor
	{
		/// <summary>
		/// Set by Spin and cleared by Stop; while it is false RunGameLogic does nothing, and while
		/// it is true further Spin calls are ignored.
		/// </summary>
		private bool spinRequested = false;

		public bool WheelReady { get; set; }

		public float WheelCubeDimensionW { get; set; } = 62.2f;
		public float WheelCubeDimensionH { get; set; } = 42.14f;
		public float WheelColumnSpacing { get; set; } = 7.22f;
		public float WheelSeparatorDimension { get; set; } = .5f;
		
		// Determina quanto e rapidamente vengono smossi i banner quando si spengono i wheel
		public int BouncingnessCoefficient { get; set; } = 5;

		/// <summary>
		/// Seconds since the spin was requested; column two joins after 0.5 s of it and column
		/// three after 1 s.
		/// </summary>
		private float totalTime = 0;

		private float totalTimeOne = 0;
		/// <summary>
		/// Seconds per cube move, read by the column-one CubeNode through GetTime; -1 after the
		/// spin duration tells that column to wind down.
		/// </summary>
		internal float timeOne = 0;
		/// <summary>
		/// IsAboutToStop marks that the next cube drawn for this column is the result banner;
		/// AllRight marks that it has been handed out, so this happens once per spin.
		/// </summary>
		private bool WheelOneIsAboutToStop = false;
		private bool WheelOneAllRight = false;

		private float totalTimeTwo = 0;
		internal float timeTwo = 0;
		private bool WheelTwoIsAboutToStop = false;
		private bool WheelTwoAllRight = false;

		private float totalTimeThree = 0;
		internal float timeThree = 0;
		private bool WheelThreeIsAboutToStop = false;
		private bool WheelThreeAllRight = false;

		private SlotWheelContentView _parentView { get; set; }

		/// <summary>
		/// Stored on the parent view, which starts it at -1, so the first Spin makes it 0 and
		/// selects WinningBannerView[0].
		/// </summary>
		public int SpinNumber { get { return _parentView.SpinNumber; } set { _parentView.SpinNumber = value; } }

		public EventHandler GameEnded { get; set; }


		/// <summary>
		/// Bounce distance for the CubeNode start and stop moves: with the defaults, 42.14 / 5 =
		/// 8.428 units.
		/// </summary>
		internal float Bouncingness => WheelCubeDimensionH / BouncingnessCoefficient;


		private CubeNode WheelOne { get; set; }
		private CubeNode WheelTwo { get; set; }
		private CubeNode WheelThree { get; set; }

		private CCColor4B SeparatorColor { get; set; } = new CCColor4B(0, 0, 0);

		private global::Prometheus.Core.Entities.WheelData WheelData { get; set; }

		public SlotLayer(global::Prometheus.Core.Entities.WheelData wheelData, SlotWheelContentView parentView) : base(CCColor4B.White)
		{

			WheelData = wheelData;
			_parentView = parentView;

			// Without banners for every column, or with a speed that is not positive, the
			// constructor reports an error and returns before any column is built or RunGameLogic
			// is scheduled, so IsSpinning stays false.
			if (WheelData == null || WheelData.BannersWheelOne == null || WheelData.BannersWheelOne.Count == 0 ||
				WheelData.BannersWheelTwo == null || WheelData.BannersWheelTwo.Count == 0 ||
				WheelData.BannersWheelThree == null || WheelData.BannersWheelThree.Count == 0)
			{
				Prometheus.DisplayUnknownError(new Exception("SLOT LAYER INITIALIZED WITH NO BANNER!!!!"));


				return;
			}

			if (WheelData.WheelOneSpeed <= 0f || WheelData.WheelTwoSpeed <= 0f || WheelData.WheelThreeSpeed <= 0f)
			{ 
				Prometheus.DisplayUnknownError(new Exception("SLOT LAYER INITIALIZED WITH NO BANNER SPEED!!!!"));
				return;
			}

			PrepareForGame();

			FillAllWheel();
			Schedule(RunGameLogic);
		}

		/// <summary>
		/// adds the banners, obtained from the server, to the Wheel
		/// </summary>
		private void PrepareForGame()
		{
			WheelReady = false;
			WheelData.BannersViewOne = new System.Collections.Generic.List<CCTexture2D>();
			WheelData.BannersViewTwo = new System.Collections.Generic.List<CCTexture2D>();
			WheelData.BannersViewThree = new System.Collections.Generic.List<CCTexture2D>();
			// Holds up to three losing banners taken from column one, one to pop for each column
			// that ends with no winning banner; because it is a stack, the third texture comes out
			// first.
			WheelData.LoosingBanners = new System.Collections.Generic.Stack<CCTexture2D>();

			foreach (var banner in WheelData.BannersWheelOne)
			{
				var texture = new CCTexture2D(banner);                
				texture.PixelFormat = CCSurfaceFormat.Vector2;
				WheelData.BannersViewOne.Add(texture);
				if(WheelData.LoosingBanners.Count < 3)
				{
					WheelData.LoosingBanners.Push(texture);
				}
			}

			foreach (var banner in WheelData.BannersWheelTwo)
			{
				var texture = new CCTexture2D(banner);
				texture.PixelFormat = CCSurfaceFormat.Vector2;
				WheelData.BannersViewTwo.Add(texture);
			}

			foreach (var banner in WheelData.BannersWheelThree)
			{
				var texture = new CCTexture2D(banner);
				texture.PixelFormat = CCSurfaceFormat.Vector2;
				WheelData.BannersViewThree.Add(texture);
			}

			WheelData.WinningBannerView = new System.Collections.Generic.List<CCTexture2D>();

			if(WheelData.WinningBanner != null)
            {
				foreach( var banner in WheelData.WinningBanner)
                {
					var texture = new CCTexture2D(banner);
					texture.PixelFormat = CCSurfaceFormat.Vector2;
					WheelData.WinningBannerView.Add(texture);
				}
            }
			WheelReady = true;
		}

		/// <summary>
		/// Called every frame by the scheduler; column one runs from the first frame, and the
		/// others join once totalTime passes their delay.
		/// </summary>
		private void RunGameLogic(float frameTimeInSeconds)
		{
			if (!spinRequested)
			{
				return;
			}

			totalTime += frameTimeInSeconds;

			RunGameLogicOne(frameTimeInSeconds);
			if (totalTime > .5)
				RunGameLogicTwo(frameTimeInSeconds);
			if (totalTime > 1f)
				RunGameLogicThree(frameTimeInSeconds);
		}

		private void RunGameLogicOne(float frameTimeInSeconds)
		{
			totalTimeOne += frameTimeInSeconds;
			if (totalTimeOne < WheelData.WheelSpinDuration)
			{
				timeOne = WheelData.WheelOneSpeed;
			}
			else
			{
				timeOne = -1;
				return;
			}

			// The column is marked about to stop once it is within three cube periods of the end
			// and the elapsed time is less than 0.02 s past a cube boundary. For example, duration
			// 5 and speed 0.2 give a trigger of 0.6, so the flag is set on the first frame from
			// 4.4 s whose remainder is under 0.02.
			var aboutToStopTrigger = (WheelData.WheelOneSpeed * 3);
			var remainder = totalTimeOne % (WheelData.WheelOneSpeed);

			// Is about to stop
			if (!WheelOneIsAboutToStop && (totalTimeOne + aboutToStopTrigger >= WheelData.WheelSpinDuration) && remainder < .02)
			{
				WheelOneIsAboutToStop = true;
			}

			// Start
			if (!WheelOne.IsSpinning)
			{
				WheelOne.IsSpinning = true;
				SoundsHelper.PlaySound("wheelStartingSound.mp3");
				StartWheelOne();
			}
		}
		private void RunGameLogicTwo(float frameTimeInSeconds)
		{
			totalTimeTwo += frameTimeInSeconds;

			if (totalTimeTwo < WheelData.WheelSpinDuration)
			{
				timeTwo = WheelData.WheelTwoSpeed;
			}
			else
			{
				timeTwo = -1;
				return;
			}

			var aboutToStopTrigger = (WheelData.WheelTwoSpeed * 3);
			var remainder = totalTimeTwo % (WheelData.WheelTwoSpeed);

			// Is about to stop
			if (!WheelTwoIsAboutToStop && (totalTimeTwo + aboutToStopTrigger >= WheelData.WheelSpinDuration) && remainder < .02)
			{
				WheelTwoIsAboutToStop = true;
			}


			// Start
			if (!WheelTwo.IsSpinning)
			{
				WheelTwo.IsSpinning = true;
				SoundsHelper.PlaySound("wheelStartingSound.mp3");
				StartWheelTwo();
			}
		}

		private void RunGameLogicThree(float frameTimeInSeconds)
		{
			totalTimeThree += frameTimeInSeconds;
			if (totalTimeThree < WheelData.WheelSpinDuration)
			{
				timeThree = WheelData.WheelThreeSpeed;
			}
			else
			{
				// Column three starts last, so its timeout ends the whole game; Stop clears
				// spinRequested, so this branch runs only once per spin.
				timeThree = -1;
				Stop();
				return;
			}

			var aboutToStopTrigger = (WheelData.WheelThreeSpeed * 3);
			var remainder = totalTimeThree % (WheelData.WheelThreeSpeed);

			// Is about to stop
			if (!WheelThreeIsAboutToStop && (totalTimeThree + aboutToStopTrigger >= WheelData.WheelSpinDuration) && remainder < .02)
			{
				WheelThreeIsAboutToStop = true;
			}

			// Start
			if (!WheelThree.IsSpinning)
            {
				WheelThree.IsSpinning = true;
				// The looping spin sound begins after the start sound has played, waiting the
				// value PlaySound returns, taken as seconds.
				var wheelSoundsDuration = SoundsHelper.PlaySound("wheelStartingSound.mp3");
				int waitMilliseconds = (int) (wheelSoundsDuration * 1000);
				StartWheelThree();
				AwaitAndPlaySound(waitMilliseconds, "slotSpinSound.mp3", true);
			}
		}

		private async void AwaitAndPlaySound(int milliseconds, string sound, bool repeat = false)
        {
			await Task.Delay(milliseconds);
			SoundsHelper.PlaySound(sound, repeat);
		}

		public void Spin()
		{
			// Refused while any column still moves, before the textures are ready, or while a spin
			// is already requested.
			if (IsSpinning || !WheelReady || spinRequested)
				return;
				
			spinRequested = true;
			SpinNumber += 1;
		}

		private void Stop()
		{
			SoundsHelper.Stop();
			spinRequested = false;
			totalTime = 0;

			totalTimeOne = 0;
			totalTimeTwo = 0;
			totalTimeThree = 0;

			// Not awaited; the columns may still be winding down while it waits.
			AwaitAndNotifyWinner();
		}

		async void AwaitAndNotifyWinner()
		{
			// WAITING TIME AFTER WIN_STOP
			await Task.Delay(2500);

			// After the 2.5 s pause, per-spin state is reset so the next spin can hand out result
			// banners again, and the losing-banner stack is refilled with up to three column-one
			// textures.
			WheelOneIsAboutToStop = false;
			WheelOneAllRight = false;
            WheelOne.WinningImageSetted = false;
            WheelOne.countAfterWinning = 0;

            WheelTwoIsAboutToStop = false;
			WheelTwoAllRight = false;
            WheelTwo.WinningImageSetted = false;
            WheelTwo.countAfterWinning = 0;

            WheelThreeIsAboutToStop = false;
			WheelThreeAllRight = false;
            WheelThree.WinningImageSetted = false;
            WheelThree.countAfterWinning = 0;

			WheelData.LoosingBanners.Clear();
			for (var i = 0; i < WheelData.BannersViewOne.Count && WheelData.LoosingBanners.Count < 3; i++)
			{
				WheelData.LoosingBanners.Push(WheelData.BannersViewOne[i]);
			}

            GameEnded?.Invoke(this, new EventArgs());
		}

		#region Wheel + Utils
		public bool IsSpinning
		{
			get
			{
				// False when the constructor returned early and no columns were built.
				if (WheelOne == null || WheelTwo == null || WheelThree == null)
					return false;
				
				return (WheelOne.IsSpinning || WheelTwo.IsSpinning || WheelThree.IsSpinning);
			}
		}

		/// <summary>
		/// Left edge of a column: each sits one cube width plus spacing right of the last, so 0,
		/// 69.42 and 138.84 with the defaults; -1 for any other index.
		/// </summary>
		float GetWheelPositionX(int wheelindex)
		{
			switch (wheelindex)
			{
				case 0:
					return 0;
				case 1:
					return (WheelCubeDimensionW + WheelColumnSpacing);
				case 2:
					return ((WheelCubeDimensionW + WheelColumnSpacing)) * 2;
				default:
					return -1;

			}
		}

		CubeNode GetSlotWheels(int wheelIndex)
		{
			var wheel = new CubeNode(this, wheelIndex);
			wheel.PositionX = GetWheelPositionX(wheelIndex);
			wheel.PositionY = 0;
			this.AddChild(wheel);

			return wheel;
		}

		void AddCube(CubeNode wheel, System.Collections.Generic.List<CCTexture2D> BannersView)
		{
			// Cubes stack upward in the node's local space, each one WheelCubeDimensionH above the
			// last; the node moves down as it spins and brings new cubes into view.
			var PositionY = WheelCubeDimensionH * wheel.CubesCount;


			// Black Bkg + Separator
			var frame = new CCRect(0, PositionY, WheelCubeDimensionW, WheelCubeDimensionH);
			wheel.DrawRect(frame, GetColor(wheel.CubesCount));
			wheel.DrawLine(new CCPoint(0, PositionY),
						   new CCPoint(WheelCubeDimensionW, PositionY),
						   WheelSeparatorDimension,
						   SeparatorColor,
						   CCLineCap.Butt);

			var texture = GetImageTexture(wheel.CubesCount, BannersView); ;

			if (texture != null)
			{
				var contSizeMeta = texture.ContentSizeInPixels;


				var xSpriteFrameRect = new CCRect(0, 0, contSizeMeta.Width,
										 contSizeMeta.Height);
				var contentSizeOfSprite = contSizeMeta;
				var spriteFrame = new CCSpriteFrame(contentSizeOfSprite, texture, xSpriteFrameRect);
				var sprite = new CCSprite(contentSizeOfSprite, spriteFrame);
				sprite.PositionX = 0;
				sprite.PositionY = PositionY;
				sprite.AnchorPoint = CCPoint.AnchorLowerLeft;
				sprite.ContentSize = contentSizeOfSprite;
				// Scales the sprite to fill the cube width and the cube height minus the
				// separator; for example, a 311 x 211 px texture gets ScaleX 62.2/311 = 0.2 and
				// ScaleY 41.64/211 ≈ 0.197.
				sprite.ScaleX = WheelCubeDimensionW / contentSizeOfSprite.Width;

				var finalSpriteHeight = (WheelCubeDimensionH - WheelSeparatorDimension);
				sprite.ScaleY = finalSpriteHeight / contentSizeOfSprite.Height;

				wheel.AddChild(sprite);

				// Keeps only the five newest children; the oldest, at index 0, is removed and
				// disposed.
				while (wheel.Children.Count > 5)
				{
					var actualSprite = wheel.Children[0];
					wheel.RemoveChild(actualSprite, true);
					actualSprite.RemoveFromParent();
					actualSprite.Dispose();
				}
			}

			wheel.CubesCount++;
		}

		void FillAllWheel()
		{
			FillWheelOne();
			FillWheelTwo();
			FillWheelThree();
		}

		void FillWheelOne()
		{
			if (WheelOne == null)
				WheelOne = GetSlotWheels(0);

			FillWheel(WheelOne, WheelData.BannersViewOne);
		}

		void FillWheelTwo()
		{
			if (WheelTwo == null)
				WheelTwo = GetSlotWheels(1);

			FillWheel(WheelTwo, WheelData.BannersViewTwo);
		}

		void FillWheelThree()
		{
			if (WheelThree == null)
				WheelThree = GetSlotWheels(2);

			FillWheel(WheelThree, WheelData.BannersViewThree);
		}

		void FillWheel(CubeNode slotSprite, System.Collections.Generic.List<CCTexture2D> BannersView)
		{
			// Five cubes per column at build time; the loop index itself is not used.
			for (var i = 4; i >= 0; i--)
			{
				AddCube(slotSprite, BannersView);
			}
		}

		#endregion


		void StartWheelOne()
		{
			StartWheel(WheelOne);
		}
		void StartWheelTwo()
		{
			StartWheel(WheelTwo);
		}
		void StartWheelThree()
		{
			StartWheel(WheelThree);
		}

		void StartWheel(CubeNode slotSprite)
		{
			slotSprite.Spin();
		}
		internal void ReuseCubeOne()
		{
			ReuseCube(WheelOne, WheelData.BannersViewOne);
		}
		internal void ReuseCubeTwo()
		{
			ReuseCube(WheelTwo, WheelData.BannersViewTwo);
		}
		internal void ReuseCubeThree()
		{
			ReuseCube(WheelThree, WheelData.BannersViewThree);
		}

		void ReuseCube(CubeNode slotSprite, System.Collections.Generic.List<CCTexture2D> BannersView)
		{
			AddCube(slotSprite, BannersView);
		}

		#region ColorManagement
		CCColor4B GetColor(int ind)
		{
			return CCColor4B.White;
		}

		CCTexture2D GetImageTexture(int ind, System.Collections.Generic.List<CCTexture2D> BannersView)
		{
			if (BannersView == null || BannersView.Count == 0)
				return null;

			// The list reference tells which column this is. When that column is about to stop,
			// its next cube gets the result banner once: WinningBannerView[SpinNumber] if that
			// list has enough entries, otherwise a popped losing banner. WinningImageSetted lets
			// the CubeNode count the cubes that follow.
			if (BannersView == WheelData.BannersViewOne && WheelOneIsAboutToStop && !WheelOneAllRight)
            {
				WheelOneAllRight = true;
                WheelOne.WinningImageSetted = true;
                // Send winning banner if there is one
                if (WheelData.WinningBannerView != null && WheelData.WinningBannerView.Count > SpinNumber)
                {
                    return WheelData.WinningBannerView[SpinNumber];
                }
                return WheelData.LoosingBanners.Pop();
            }

            if (BannersView == WheelData.BannersViewTwo && WheelTwoIsAboutToStop && !WheelTwoAllRight)
            {
                WheelTwoAllRight = true;
                WheelTwo.WinningImageSetted = true;
                // Send winning banner if there is one
                if (WheelData.WinningBannerView != null && WheelData.WinningBannerView.Count > SpinNumber)
                {
                    return WheelData.WinningBannerView[SpinNumber];
                }
                return WheelData.LoosingBanners.Pop();
            }

            if (BannersView == WheelData.BannersViewThree && WheelThreeIsAboutToStop && !WheelThreeAllRight)
            {
                WheelThreeAllRight = true;
                WheelThree.WinningImageSetted = true;
                // Send winning banner if there is one
                if (WheelData.WinningBannerView != null && WheelData.WinningBannerView.Count > SpinNumber)
                {
                    return WheelData.WinningBannerView[SpinNumber];
                }
                return WheelData.LoosingBanners.Pop();
            }

            // Ordinary cubes cycle through the column's banners; for example, with 4 banners, cube
            // 6 shows BannersView[2].
            return BannersView[ind % BannersView.Count];
		}
		#endregion

	}
}
