// Stand-in for the Xamarin.FFImageLoading.Transformations package, which can't be had here: the blur
// that a CachedImage is given keeps its radius (nothing is drawn here).
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class BlurredTransformation : ITransformation
    {
        public BlurredTransformation(double radius)
        {
            Radius = radius;
        }

        public double Radius { get; }
    }
}
