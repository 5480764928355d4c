/*
 * Declares attached Command and CommandParameter properties that any BindableObject can carry,
 * with static accessors for reading and setting them. A RoutingEffect then resolves to the
 * platform implementation registered under the id passed to the base constructor.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Prometheus.UI.Widgets
{
	public class LongPressedEffect : RoutingEffect
	{
		public static readonly BindableProperty CommandProperty =
						 BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressedEffect), null);

		public static readonly BindableProperty CommandParameterProperty =
						 BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressedEffect),
						 null);

		public static ICommand GetCommand(BindableObject view)
		{
			return (ICommand)view.GetValue(CommandProperty);
		}

		public static void SetCommand(BindableObject view, ICommand value)
		{
			view.SetValue(CommandProperty, value);
		}

		public static object GetCommandParameter(BindableObject view)
		{
			return view.GetValue(CommandParameterProperty);
		}

		public static void SetCommandParameter(BindableObject view, object value)
		{
			view.SetValue(CommandParameterProperty, value);
		}

		/// <summary>
		/// RoutingEffect looks up the platform effect by this "group.name" id string, so renaming
		/// the class or namespace does not change the lookup.
		/// </summary>
		public LongPressedEffect() : base("Prometheus.UI.Widgets.LongPressedEffect")
		{

		}
	}
}
