// Stand-in for the Xamarin.Forms package's Xamarin.Forms.Shapes namespace (not served by the package feeds here).
// The code only imports the namespace (AppraisalsContent.StarRatingAveragePercentage.cs) and draws no shape; this base class is what makes the namespace exist.
namespace Xamarin.Forms.Shapes
{
    public abstract class Shape : View
    {
    }
}
