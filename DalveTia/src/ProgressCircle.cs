/*
 * Custom Android View that draws a progress gauge as a full circle, or as an arc plus a
 * right-angle corner when the start and end angles differ. The constructor reads styled
 * attributes, and OnSizeChanged computes the bounding rectangles and paints before any drawing
 * depends on them. SetProgress stores the raw degrees, and OnDraw scales them to the arc. At 360
 * degrees or more, OnDraw switches from a stroked bar to a filled shape. Touches are passed to a
 * gesture detector whose fling handler moves between the main screen and the nutrition activity.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Animation;
using Android.Support.V4.View;
using Android.Views;

namespace DalveTia
{
    public class ProgressCircle : View, View.IOnTouchListener
    {
        #region PROPERTIES
        int layout_height = 0;
        int layout_width = 0;
        int fullRadius = 100;
        int circleRadius = 80;
        int barLength = 60;
        int barWidth = 20;
        int rimWidth = 20;
        int textSize = 20;
        int barColor;
        int contourColor;
        int circleColor;
        bool fillAble = true;
        int rimColor;
        int textColor;
        /// <summary>
        /// Both angles default to -90. Equal angles make the angle difference 0, and OnDraw then
        /// draws a full circle.
        /// </summary>
        int startAngle = -90;
        int endAngle = -90;
        float contourSize = 0f;
        int paddingTop = 5;
        int paddingBottom = 5;
        int paddingLeft = 5;
        int paddingRight = 5;
        /// <summary>
        /// progress holds the value modulo 360 and is driven by the animation. originProgress holds
        /// the raw value given to SetProgress, and OnDraw reads it.
        /// </summary>
        int progress = 0;
        int originProgress = 0;
        Paint barPaintDarker = new Paint();
        Paint barPaintOrigin = new Paint();
        Paint barPaint = new Paint();
        Paint circlePaint = new Paint();
        Paint rimPaint = new Paint();
        Paint textPaint = new Paint();
        Paint contourPaint = new Paint();
        RectF rectBounds = new RectF();
        RectF circleBounds = new RectF();
        RectF circleOuterContour = new RectF();
        RectF circleInnerContour = new RectF();
        private Path wallpath;
        int cornery;
        bool isTop;
        double leftX;
        GestureDetectorCompat gestureDetectorCompat;
        #endregion

        #region CONSTRUCTORS
        public ProgressCircle(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            ParseAttributes(context.ObtainStyledAttributes(attrs, Resource.Styleable.ProgressCircle));
            // The context must be an Activity, otherwise this cast throws InvalidCastException.
            Android.App.Activity activity = (Android.App.Activity)context;
            this.gestureDetectorCompat = new GestureDetectorCompat(context, new MyGestureListener(activity));
        }
        #endregion

        #region INHERITED
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            this.layout_width = w;
            this.layout_height = h;
            SetupBounds();
            SetupPaints();
            // Replays the 0-to-progress animation whenever the size changes, after bounds and
            // paints are rebuilt for the new size.
            SetCircleAnimation(progress, true);
        }

        public double ConvertToRadians(double angle)
        {
            return (System.Math.PI / 180) * angle;
        }

        /// <summary>
        /// Finds the y of the horizontal edge of the corner. y is |cos(180° − angle difference)|
        /// times the radius, added to or subtracted from the circle's center y. For start -90 and
        /// end 0, the difference is 90, cos(90°) is about 0, and the edge sits on the center line.
        /// For start -180 and end 0, cos(0) is 1, so the edge is moved down by a full radius.
        /// </summary>
        private void InitCornerY()
        {
            int mendangle = System.Math.Abs(endAngle - startAngle);      //아크 각도 차이
            float radius = circleBounds.Width() / 2;   //반지름
            double rad = ConvertToRadians(180 - mendangle);   //180-아크 각도 한 값을 라디안으로 변환
            double res = System.Math.Cos(rad);   
            double y = res * radius;     //직각이등변삼각형의 빗변 
            if (y < 0)
            {
                y *= -1;
            }

            cornery = (int)circleBounds.CenterY();
            isTop = true;

            // In Android angles, 0 points right and values grow clockwise, so starts from 0 to 179
            // lie in the lower half.
            if (startAngle >= 0 && startAngle < 180)
                isTop = false;

            if (isTop)
            {
                if (mendangle <= 90)
                    cornery -= (int)(y + 0.5);//직각삼각형의 빗변을 수직으로 내려 그림
                else
                    cornery += (int)y;
            }
            else
            {
                if (mendangle < 90)
                    cornery += (int)y;
                else
                    cornery -= (int)(y + 0.5);
            }

        }

        /// <summary>
        /// Builds the closed shape used for the filled look on arcs. It runs from leftX along the
        /// horizontal edge at cornery to the center, then vertically to the top or bottom of the
        /// circle, and then along the arc. InitCornerY must run first because leftX and the path
        /// depend on cornery and isTop.
        /// </summary>
        private void InitWallPath()
        {
            InitCornerY();

            int dendangle = System.Math.Abs(endAngle - startAngle);    //현재 바 각도
            wallpath = new Path();
            wallpath.Reset();
            if (dendangle == 0)
                return;
            int mendangle = System.Math.Abs(endAngle - startAngle);    //현재 아크 각도
            // Differences above 180 are folded, so 270 becomes 90.
            if (mendangle > 180)
                mendangle = 360 - mendangle;

            float radius = circleBounds.Width() / 2;
            bool isBack = false;
            if (isTop && startAngle < -90)
                isBack = true;
            else if (!isTop && startAngle >= 90)
                isBack = true;

            // The square root is the half-width of the circle at height cornery. It is combined
            // with the center x, subtracted from it when isBack is false and offset from it when
            // isBack is true, to give the x where the horizontal edge meets the circle.
            leftX = System.Math.Abs(System.Math.Sqrt(radius * radius - System.Math.Pow(cornery - circleBounds.CenterY(), 2)) - (isBack ? 1 : -1) * circleBounds.CenterX() + 0.5);

            wallpath.MoveTo((int)leftX, cornery); //직각이등변삼각형의 왼쪽점
            wallpath.LineTo(circleBounds.CenterX(), cornery);//직각이등변삼각형의 오른쪽 점
            wallpath.LineTo(circleBounds.CenterX(), isTop ? circleBounds.Top /*위*/: circleBounds.Bottom /*아래*/);  //염 제일 높이 높은 꼭지점 

            // Picks the arc direction so the arc continues from the vertical edge's endpoint:
            // forward from startAngle, or backward from endAngle.
            if ((isTop && !isBack) || (!isTop && isBack))   //예외처리 
                wallpath.ArcTo(circleBounds, startAngle, mendangle, false);
            else
                wallpath.ArcTo(circleBounds, endAngle, -mendangle, false);//아크그림

        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            int mendangle = System.Math.Abs(endAngle - startAngle);     //0이면 전체아크
            if (mendangle > 180)
                mendangle = 360 - mendangle;
            int newprogress = progress;

            // The sweep comes from originProgress, the last SetProgress value, reduced modulo 360
            // when it reaches 360.
            newprogress = originProgress;
            if (originProgress >= 360)
                newprogress %= 360; //mendangle일반 아크 360이면 원
            int _startAngle = 360;
            int sweepAngle = 360;

            if (mendangle != 0)
            {
                InitWallPath();
                _startAngle = startAngle;
                sweepAngle = mendangle;
            }

            if (mendangle != 0)
            {
                // Scales the progress to the arc span. For example, an arc span of 90 with 180
                // degrees of progress gives a 45-degree sweep.
                newprogress = (int)((float)newprogress * (float)mendangle / 360f);
                // 직각이등변삼각형 그림
                canvas.DrawLine((int)leftX, cornery, circleBounds.CenterX(), cornery, rimPaint);
                canvas.DrawLine(circleBounds.CenterX(), cornery, circleBounds.CenterX(), isTop ? circleBounds.Top : circleBounds.Bottom, rimPaint);
            }
            //원 ,아크를 그림
            canvas.DrawArc(circleBounds, _startAngle, sweepAngle, false, circlePaint);
            canvas.DrawArc(circleBounds, _startAngle, sweepAngle, false, rimPaint);
            //캔버스에 원 테두이 그림 ,external internal 2개의 테두리
            canvas.DrawArc(circleOuterContour, _startAngle, sweepAngle, false, contourPaint);
            canvas.DrawArc(circleInnerContour, _startAngle, sweepAngle, false, contourPaint);

            //360도가 넘어간 경우의 노말 x360도 이하도 x
            if (originProgress >= 360)
            {
                Paint localBarPaintOrigin = new Paint();
                localBarPaintOrigin.Color = barPaint.Color;
                localBarPaintOrigin.AntiAlias = true;
                localBarPaintOrigin.SetStyle(Paint.Style.Fill);
                if (mendangle != 0)
                {
                    if (fillAble)
                        canvas.DrawPath(wallpath, localBarPaintOrigin);
                }
                else
                {
                    canvas.DrawArc(circleBounds, _startAngle, sweepAngle, false, localBarPaintOrigin);
                    canvas.DrawArc(circleBounds, _startAngle, sweepAngle, false, localBarPaintOrigin);  //에러안나게 2번 그림
                }
            }
            else
                canvas.DrawArc(circleBounds, this.startAngle, newprogress, false, barPaint);


        }



        /// <summary>
        /// Padding is forced to 0, and circleBounds is inset by barWidth on every side. The contour
        /// rectangles are offset by half the rim width plus half the contour width, so the contour
        /// strokes sit along the rim's outer and inner edges. For example, rimWidth 20 and
        /// contourSize 4 give an offset of 12.
        /// </summary>
        private void SetupBounds()
        {
            int min = System.Math.Min(layout_width, layout_height);  //작은 값
            paddingTop = 0;
            paddingBottom = 0;
            paddingLeft = 0;
            paddingRight = 0;

            int width = this.Width;
            int height = this.Height;

            rectBounds = new RectF(paddingLeft, paddingTop, width - paddingRight, height - paddingBottom);
            circleBounds = new RectF(paddingLeft + barWidth,
                    paddingTop + barWidth,
                    width - paddingRight - barWidth,
                    height - paddingBottom - barWidth);
            circleInnerContour = new RectF(circleBounds.Left + rimWidth / 2.0f + contourSize / 2.0f, circleBounds.Top + rimWidth / 2.0f + contourSize / 2.0f, circleBounds.Right - rimWidth / 2.0f - contourSize / 2.0f, circleBounds.Bottom - rimWidth / 2.0f - contourSize / 2.0f);
            circleOuterContour = new RectF(circleBounds.Left - rimWidth / 2.0f - contourSize / 2.0f, circleBounds.Top - rimWidth / 2.0f - contourSize / 2.0f, circleBounds.Right + rimWidth / 2.0f + contourSize / 2.0f, circleBounds.Bottom + rimWidth / 2.0f + contourSize / 2.0f);
            // With a width of 200 and barWidth 20, fullRadius is 90 and circleRadius is 71.
            fullRadius = (width - paddingRight - barWidth) / 2;
            circleRadius = fullRadius - barWidth + 1;
        }

        private void SetupPaints()
        {
            barPaint.AntiAlias = true;
            barPaint.SetStyle(Paint.Style.Stroke);
            barPaint.StrokeWidth = barWidth;

            barPaintDarker.AntiAlias = true;
            barPaintDarker.SetStyle(Paint.Style.Stroke);
            barPaintDarker.StrokeWidth = barWidth + 2;

            barPaintOrigin.AntiAlias = true;
            barPaintOrigin.SetStyle(Paint.Style.Stroke);
            barPaintOrigin.StrokeWidth = barWidth;

            // The rim always uses the color resource here, so any color from SetRimPaintColor is
            // overwritten on each size change.
            rimPaint.Color = Resources.GetColor(Resource.Color.rim_paint_2d86c2);
            rimPaint.AntiAlias = true;
            rimPaint.SetStyle(Paint.Style.Stroke);
            rimPaint.StrokeWidth = rimWidth;

            circlePaint.Color = Color.Transparent;
            circlePaint.AntiAlias = true;
            circlePaint.SetStyle(Paint.Style.Fill);

            contourPaint.AntiAlias = true;
            contourPaint.SetStyle(Paint.Style.Stroke);
            contourPaint.StrokeWidth = contourSize;
        }

        private void ParseAttributes(Android.Content.Res.TypedArray a)
        {
            // Reads styleable attributes by index. Each attribute not set in the layout keeps the
            // field's initial value.
            barWidth = (int)a.GetDimension(5, barWidth);
            rimWidth = (int)a.GetDimension(2, rimWidth);
            barColor = (int)a.GetColor(0, barColor);
            barLength = (int)a.GetDimension(6, barLength);
            rimColor = (int)a.GetColor(1, rimColor);
            circleColor = (int)a.GetColor(3, circleColor);
            contourColor = (int)a.GetColor(7, contourColor);
            contourSize = a.GetDimension(8, contourSize);

            var stringAngle = a.GetString(9);
            if (!string.IsNullOrEmpty(stringAngle))
                this.startAngle = int.Parse(stringAngle);

            var endStringAngle = a.GetString(10);
            if (!string.IsNullOrEmpty(endStringAngle))
                this.endAngle = int.Parse(endStringAngle);

            // Recycle returns the TypedArray, so no attribute may be read after this call.
            a.Recycle();
        }

        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Sets the progress attribute of the CircleProgressView
        /// </summary>
        /// <param name="i">
        /// progress: value in degrees
        /// </param>
        public void SetProgress(int i)
        {
            // SetProgress does not call Invalidate, so the view redraws only after another call
            // such as AnimationValue, SetCircleAnimation or a layout change. From 360 up, the
            // contour takes barPaintOrigin's color, so SetMainColor must be called before
            // SetProgress. A later SetMainColor resets the contour color.
            originProgress = i;
            if (i >= 360)
            {
                progress = i % 360;
                contourPaint.Color = barPaintOrigin.Color;
            }
            else
            {
                this.progress = i;
                contourPaint.Color = Resources.GetColor(Resource.Color.rim_paint_2d86c2);
            }
        }

        public void SetMainColor(Color mainColor)
        {
            barPaint.Color = mainColor;
            barPaintOrigin.Color = mainColor;
            contourPaint.Color = Resources.GetColor(Resource.Color.rim_paint_2d86c2);
        }
        public void SetRimPaintColor(Color mainColor)
        {
            rimPaint.Color = mainColor;
        }
        public void SetContourPaintColor(Color mainColor)
        {
            contourPaint.Color = mainColor;
        }

        /// <summary>
        /// Sets the circle animation.It is used to animate automatically the circle
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="animate">If set to <c>true</c> animate.</param>
        public void SetCircleAnimation(int value, bool animate)
        {
            // The value argument is used only when animate is false. The animation always runs
            // from 0 to the current progress field over 250 ms.
            if (!animate)
            {
                AnimationValue = value;
            }
            else
            {
                ValueAnimator animator;
                animator = ValueAnimator.OfInt(new int[] { 0, progress });
                animator.SetDuration(250);
                animator.Update += (sender, e) =>
                {
                    AnimationValue = (int)e.Animation.AnimatedValue;
                };
                animator.Start();
            }
        }

        /// <summary>
        /// sets value of animation
        /// </summary>
        public int AnimationValue
        {
            get
            {
                return progress;
            }
            set
            {
                // Each assignment requests a redraw through Invalidate.
                progress = value;
                Invalidate();
            }
        }
        #endregion

        #region Fillable
        public void SetFillAble(bool fill)
        {
            fillAble = fill;
        }
        #endregion

        #region TOUCH FOR LEFT ,RIGHT GESTURE
        public bool OnTouch(View v, MotionEvent e)
        {
            // Returns false so the touch is not consumed here, after the gesture detector has seen
            // it.
            this.gestureDetectorCompat.OnTouchEvent(e);
            return false;
        }

        protected class MyGestureListener : GestureDetector.SimpleOnGestureListener
        {
            const int SWIPE_THRESHOLD_VELOCITY = 2;
            Android.App.Activity mActivity;
            public MyGestureListener(Android.App.Activity context)
            {
                this.mActivity = context;
            }
            public override bool OnFling(MotionEvent event1, MotionEvent event2,
                    float velocityX, float velocityY)
            {
                Log.Debug("Event", "velocityX:" + velocityX + " Action:" + event1.Action + " x:" + event1.GetX() + " - Action2:" + event2.Action + " x2:" + event2.GetX());
                // Matches the exact activity type, so a subclass of either activity triggers
                // nothing. A leftward fling on the main screen opens NutritionActivity, and a
                // rightward fling in NutritionActivity closes it. SWIPE_THRESHOLD_VELOCITY is
                // compared against the fling velocity reported by the gesture detector.
                if (mActivity.GetType() == typeof(MainScreenActivity))
                {
                    if (event2.GetX() < event1.GetX() && System.Math.Abs(velocityX) > SWIPE_THRESHOLD_VELOCITY)
                    {
                        Intent intent = new Intent(mActivity, typeof(Activities.NutritionActivity));
                        mActivity.StartActivity(intent);
                    }
                }
                else if (mActivity.GetType() == typeof(Activities.NutritionActivity))
                {
                    if (event2.GetX() > event1.GetX() && System.Math.Abs(velocityX) > SWIPE_THRESHOLD_VELOCITY)
                    {
                        mActivity.Finish();
                    }
                }

                return true;
            }

            public override bool OnDown(MotionEvent e)
            {
                return true;
            }
        }
        #endregion
    }
}
