/*
 * Hosts the slot game in a Xamarin.Forms view. Once the CocosSharp view exists, HandleViewCreated
 * builds a SlotLayer from Banners at a 200 x 124 design resolution. SpinNumber lives here and the
 * layer uses it through its parent reference, while Spin and WheelReady forward to the layer.
 */
using System;
using CocosSharp;
using Xamarin.Forms;

namespace Prometheus.SlotMachine.Core
{
	public class SlotWheelContentView : ContentView
	{
		
		public bool WheelReady { get { 
				
				return gameLayer?.WheelReady ?? false; 

			} set { if (gameLayer != null) 
					gameLayer.WheelReady = value; } 
		}

		public int SpinNumber { get; set; } = -1;

		public EventHandler GameEnded { get; set; }

		private SlotLayer gameLayer { get; set; }

		public global::Prometheus.Core.Entities.WheelData Banners { get; set; }

		public SlotWheelContentView()
		{
			base.BackgroundColor = Color.Black;
			Refresh();
		}

		public void Refresh()
		{
			var window = new CocosSharpView()
			{
				ViewCreated = HandleViewCreated
			};
			
			Content = window;
		}

		void HandleViewCreated (object sender, EventArgs e)
		{
			var gameView = sender as CCGameView;

			if (gameView != null)
			{
				int width = 200;
				int height = 124;
				
				gameView.DesignResolution = new CCSizeI(width, height);


				gameLayer = new SlotLayer(Banners, this);
				gameLayer.GameEnded += (s, ev) =>
                {
					// Handlers of this view's GameEnded run on the main thread, whatever thread
					// the layer raised it from.
					Device.BeginInvokeOnMainThread(() =>
					{
						GameEnded?.Invoke(s, ev);
					});
				};
				var gameScene = new CCScene(gameView);
				gameScene.AddLayer(gameLayer);

				gameView.RunWithScene(gameScene);
			}
		}

		public void Spin()
		{
			if (gameLayer != null)
			{
				gameLayer.Spin();
			}
		}
		
		


	}
}
