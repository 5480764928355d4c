/*
 * Carries a latitude and longitude pair as location event arguments.
 */
using System;
using Valsaria.Utils;

namespace Prometheus.Droid
{
	public class LocationEventArgs : EventArgs, ILocationEventArgs
	{
		public double lat { get; set; }
		public double lng { get; set; }
	}
}
