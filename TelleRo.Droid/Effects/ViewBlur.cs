/*
 * Android side of a blur effect. When the effect is attached, and again whenever the element's
 * width or height changes, the bitmap shown in an ImageView goes through a RenderScript Gaussian
 * blur and is put back into the view. The radius comes from the shared effect's BlurAmount
 * attached property. Each pass starts from the bitmap the view shows at that moment, so after the
 * first pass the input is the previous result.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TelleRoEffects = TelleRo.Effects;

using ADroid = Android;
using ADGraphics = Android.Graphics;
using ADWidget = Android.Widget;
using ADOS = Android.OS;
using ADRenderscripts = Android.Renderscripts;
using Plugin.CurrentActivity;

namespace TelleRo.Droid.Effects
{
    public class ViewBlur:PlatformEffect
    {
        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);
            VisualElement visualElement = Element as VisualElement;
            if (visualElement == null)
                return;
            // Only size changes trigger a new blur; every other property change is ignored.
            if (args.PropertyName == "Width" || args.PropertyName == "Height")
                BlurView();
        }

        void BlurView()
        {
            ADWidget.ImageView view = Control as ADWidget.ImageView;
            // Only ImageView controls with a picture loaded are blurred; other controls are left
            // untouched.
            if (view is null || view.Drawable is null)
                return;
            var blurAmount = Element.GetValue(TelleRoEffects.ViewBlur.BlurAmountProperty);
            // The attached value is unboxed as a double and truncated to int, so a BlurAmount of
            // 12.7 gives radius 12. Any other stored type makes the unboxing throw.
            ADGraphics.Bitmap b = this.CreateBlurredImage((int)((double)blurAmount), view);
            view.SetImageBitmap(b);
        }


        private ADGraphics.Bitmap CreateBlurredImage(int radius, ADWidget.ImageView imageView)
        {
            // The cast requires the drawable to be a BitmapDrawable; any other drawable type
            // throws InvalidCastException here.
            ADGraphics.Bitmap originalBitmap = ((ADGraphics.Drawables.BitmapDrawable)imageView.Drawable).Bitmap;
            ADGraphics.Bitmap blurredBitmap = ADGraphics.Bitmap.CreateBitmap(originalBitmap);

            //Create renderscript  
            ADRenderscripts.RenderScript rs = ADRenderscripts.RenderScript.Create(CrossCurrentActivity.Current.AppContext);

            //Create allocation from Bitmap  
            ADRenderscripts.Allocation allocation = ADRenderscripts.Allocation.CreateFromBitmap(rs, originalBitmap, ADRenderscripts.Allocation.MipmapControl.MipmapFull, ADRenderscripts.AllocationUsage.Script);

            //Create allocation with the same type  
            ADRenderscripts.Allocation blurredAllocation = ADRenderscripts.Allocation.CreateTyped(rs, allocation.Type);

            //Create script  
            ADRenderscripts.ScriptIntrinsicBlur script = ADRenderscripts.ScriptIntrinsicBlur.Create(rs, ADRenderscripts.Element.U8_4(rs));

            //Set blur radius (maximum 25.0)  
            script.SetInput(allocation);
            // The intrinsic blur accepts radii greater than 0 and up to 25; a radius outside that
            // range is rejected by the script.
            script.SetRadius(radius);

            //Doing the blur
            script.ForEach(blurredAllocation);

            //Copy script result into bitmap  
            blurredAllocation.CopyTo(blurredBitmap);

            // The script and its allocations are released once the result is copied out.
            script.Destroy();
            blurredAllocation.Destroy();
            allocation.Destroy();
            rs.Destroy();

            return blurredBitmap;
        }

        /// <summary>
        /// Blurs once on attach, for an image that is already loaded when the effect is added.
        /// </summary>
        protected override void OnAttached()
        {
            System.Console.Write("On Attached");
            BlurView();
        }
        protected override void OnDetached()
        {
            System.Console.Write("On Detached");
        }
    }
}
