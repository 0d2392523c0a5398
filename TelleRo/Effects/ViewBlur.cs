/*
 * Attaches a BlurAmount property to any bindable object. On a view, it keeps one ViewBlurEffect in
 * the view's effects while the amount is positive and removes it at zero. The effect routes by the
 * full name of its own type, which the platform side must register under.
 */
namespace TelleRo.Effects
{
	using System.Linq;
	using Xamarin.Forms;

	public static class ViewBlur
	{
		public static readonly BindableProperty BlurAmountProperty =
			BindableProperty.CreateAttached("BlurAmount", typeof(double), typeof(ViewBlur), defaultValue: 0d, propertyChanged: OnBlurAmountChanged);

		private static void OnBlurAmountChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var view = bindable as View;
			if (view == null)
			{
				return;
			}

			var amount = (double)newValue;
			var effect = view.Effects.FirstOrDefault(e => e is ViewBlurEffect);
			// A negative amount matches neither branch, so the effect stays as it was. The null
			// check stops a second effect from being added.
			if (amount > 0.0 && effect == null)
			{
				view.Effects.Add(new ViewBlurEffect());
			}
			else if (amount == 0 && effect != null)
			{
				view.Effects.Remove(effect);
			}
		}

		public static double GetBlurAmount(BindableObject view)
		{
			return (double)view.GetValue(BlurAmountProperty);
		}

		public static void SetBlurAmount(BindableObject view, double amount)
		{
			view.SetValue(BlurAmountProperty, amount);
		}
	}

	public class EffectIds
	{
		public static string ViewBlur
		{
			get { return typeof(ViewBlurEffect).FullName; }
		}
	}

	public class ViewBlurEffect : RoutingEffect
	{
		public ViewBlurEffect()
			: base(EffectIds.ViewBlur)
		{
		}
	}
}
