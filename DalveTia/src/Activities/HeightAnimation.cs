/*
 * Animates a view's layout height linearly from one value to another, rewriting the height on each
 * animation frame and requesting a new layout so the change shows.
 */
using Android.Views.Animations;
using Android.Views;

namespace DalveTia.Activities
{
    public class HeightAnimation: Animation
    {
        protected int originalHeight;
        protected View view;
        protected float perValue;

        public HeightAnimation(View view, int fromHeight, int toHeight)
        {
            this.view = view;
            this.originalHeight = fromHeight;
            this.perValue = toHeight - fromHeight;
        }

        protected override void ApplyTransformation(float interpolatedTime, Transformation t)
        {
            // Example: from 120 to 0 gives perValue -120, so at interpolatedTime 0.5 the height is
            // 60.
            view.LayoutParameters.Height = (int) (originalHeight + perValue * interpolatedTime);
            view.RequestLayout();
        }

        public override bool WillChangeBounds()
        {
            return true;
        }
    }
}
