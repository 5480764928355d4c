/*
 * Plays sounds through the one shared CrossSimpleAudioPlayer instance, so each PlaySound call
 * loads into the same player that Stop halts.
 */
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
namespace Prometheus.SlotMachine.Core
{
    public static class SoundsHelper
    {
        static ISimpleAudioPlayer player = CrossSimpleAudioPlayer.Current;

        /// <summary>
        /// Returns the player's reported duration, or 0 when loading fails. On Android the file
        /// name is prefixed with Sounds/.
        /// </summary>
        public static double PlaySound(string filename, bool repeat = false)
        {
            double result = 0;
            if (Device.RuntimePlatform == Device.Android)
            {
                filename = "Sounds/" + filename;
            }
            var loaded = player.Load(filename);
            if (loaded)
            {
                result = player.Duration;
                player.Loop = repeat;
                player.Play();
            }
            return result;
        }
        public static void Stop()
        {
            player.Stop();
        }
    }
}
