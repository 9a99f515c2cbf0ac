/*
 * Declares a routing effect looked up by the id "MelveLia.LongPressEffect", and two attached
 * bindable properties that a view sets through the static Get/Set pairs. The effect instance holds
 * no state of its own; the command and its parameter live on the view it is attached to.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace MelveLia.Effects
{
    /// <summary>
    /// The platform's press-and-hold invokes the attached Command with the attached
    /// CommandParameter.
    /// </summary>
    public class LongPressEffect : RoutingEffect
    {
        /// <summary>
        /// The default is null, so GetCommand returns null for a view that never set a command.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressEffect), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressEffect), null);

        /// <summary>
        /// Xamarin.Forms resolves this id against the registered platform effects. With no
        /// registered match, the effect does nothing.
        /// </summary>
        public LongPressEffect() : base("MelveLia.LongPressEffect")
        {
        }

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
    }
}
