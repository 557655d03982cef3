/*
 * Draws a small circular progress indicator as an Android custom view, with progress given as an
 * angle in degrees starting at twelve o'clock. Styled attributes set widths, colors and a
 * value-only mode at construction, and OnSizeChanged then builds the bounding rectangles and
 * paints that OnDraw uses. Callers set a value with SetProgress and colors with SetMainColor, and
 * redraws come through SetCircleAnimation and the AnimationValue property. Values above 360 are
 * drawn as completed turns plus the remainder, styled by the manual-weight and scale flags that
 * SetBarPaintWidthForManualWeight sets.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;

using Pivotal.GalteDor;

namespace DalveTia
{
    public class ProgressCircleSmall : View
    {
        private int layout_height = 0;
        private int layout_width = 0;
        private int fullRadius = 100;
        private int circleRadius = 80;
        private int barLength = 60;
        private int barWidth = 20;
        private int orgBarWidth = 20;
        private int rimWidth = 20;
        private int textSize = 20;
        private int barColor;
        private int contourColor;
        private int circleColor;
        private int rimColor;
        private int textColor;
        private float contourSize = 0;
        private int paddingTop = 5;
        private int paddingBottom = 5;
        private int paddingLeft = 5;
        private int paddingRight = 5;
        
        private Paint barPaintDarker = new Paint();
        /// <summary>
        /// Keeps the unmodified bar color so OnDraw can restore barPaint after darkening it for
        /// multi-turn values.
        /// </summary>
        private Paint barPaintOrigin = new Paint();
        private Paint barPaint = new Paint();
        private Paint circlePaint = new Paint();
        private Paint rimPaint = new Paint();
        private Paint textPaint = new Paint();
        private Paint contourPaint = new Paint();
        private RectF rectBounds = new RectF();
        private RectF circleBounds = new RectF();
        private RectF circleOuterContour = new RectF();
        private RectF circleInnerContour = new RectF();
        /// <summary>
        /// Sweep angle drawn for the current turn; animation frames overwrite it.
        /// </summary>
        private int progress = 0;
        /// <summary>
        /// Raw value from SetProgress, which may exceed 360; OnDraw picks its branch from this, not
        /// from progress.
        /// </summary>
        private int originProgress = 0;
        /// <summary>
        /// Set from the DrawValueOnly attribute; when true, the background, rim and contours are
        /// skipped and the circle is inset by only half the bar width.
        /// </summary>
        private bool needDrawValueOnly;

        public bool flagWeightManual;
        public bool flagWeightScale;

        /// <summary>
        /// Reads styled attributes before any size is known; bounds and paints wait for
        /// OnSizeChanged.
        /// </summary>
        public ProgressCircleSmall(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            ParseAttributes(context.ObtainStyledAttributes(attrs, Resource.Styleable.ProgressCircle));
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            layout_width = w;
            layout_height = h;

            // Bounds and paints are built before the animation starts, since every frame draws
            // into circleBounds with these paints.
            SetupBounds();
            SetupPaints();

            // Replays the current sweep from 0 after each resize.
            SetCircleAnimation(progress, true);
        }

        /// <summary>
        /// Switches between the thin outlined band drawn for manual weight and the solid bar for
        /// scale weight. For example, barWidth 21 becomes 7 and the stroke 2; a second manual call
        /// divides again, down to 2, because it starts from the current width. Switching back
        /// restores barWidth from orgBarWidth but leaves barPaint.StrokeWidth as it is until
        /// SetupPaints runs on the next size change.
        /// </summary>
        public void SetBarPaintWidthForManualWeight(bool isManual)
        {            
            this.flagWeightManual = isManual;
            this.flagWeightScale = !this.flagWeightManual;

            if (isManual)
            {
                barWidth = Math.Max(1, barWidth / 3);
                barPaint.StrokeWidth = Math.Max(1, barWidth / 3);
            }
            else
            {
                barWidth = orgBarWidth;
            }
        }
        
        protected override void OnDraw(Canvas canvas)
        {          
		    // Transparent background, rim, and the contour circles just outside and inside the
		    // rim; a start of 360 with a sweep of 360 draws a whole circle.
		    if(!needDrawValueOnly)
		    {
        	    canvas.DrawArc (circleBounds, 360, 360, false, circlePaint); 
                canvas.DrawArc (circleBounds, 360, 360, false, rimPaint);                
                canvas.DrawArc (circleOuterContour, 360, 360, false, contourPaint);
                canvas.DrawArc (circleInnerContour, 360, 360, false, contourPaint);
		    }            
            
            // More than a full turn: completed turns are shown plus the remainder, e.g. 800 gives
            // two full turns and an 80-degree remainder.
            if (originProgress > 360)
            {
                if (!flagWeightManual)
                {
                    // Reached while neither flag has been set, since both stay false until
                    // SetBarPaintWidthForManualWeight is called.
                    if (!flagWeightScale)
                    {
                        // Passes the color through GetDarkerColor once per completed turn, e.g.
                        // 800 / 360 = 2 passes, and the remainder arc gets one pass more.
                        int colorIndex = originProgress / 360;
                        barPaint.Color = barPaintOrigin.Color;
                        
                        for (int i = 0; i < colorIndex; i++)
                        {
                            barPaint.Color = BitmapHelper.GetDarkerColor(barPaint.Color);                            
                        }

                        barPaintDarker.Color = barPaint.Color;
                        barPaintDarker.Color = BitmapHelper.GetDarkerColor(barPaintDarker.Color);                        
					
                    	if(!needDrawValueOnly){
                        	canvas.DrawArc (circleBounds, -90, 360, false, barPaint);
                    	}
                        // Uses progress as it stands; barPaintDarker's stroke is two units wider
                        // so it covers the ring beneath, and the bar color is restored afterwards
                        // so the next draw starts from the origin color.
                        canvas.DrawArc(circleBounds, -90, this.progress, false, barPaintDarker);
                        barPaint.Color = barPaintOrigin.Color;
                    }
                    else
                    {
                        // Scale mode draws the remainder in the same paint over the full ring and
                        // overwrites progress with the remainder while drawing.
                        canvas.DrawArc(circleBounds, -90, 360, false, barPaint);
                        this.progress = originProgress % 360;
                        canvas.DrawArc(circleBounds, -90, this.progress, false, barPaint);
                    }
                }
                else
                {
                    // Manual mode past a full turn: two full circle outlines, 4 units inside and 2
                    // outside the bar's path, then an outlined band for the remainder at offsets 5
                    // and 1.
                    this.progress = 360;
                    int smallOffset = 4;
                    int bigOffset = 2;

                    RectF smallerCircle = new RectF(circleBounds.Left + smallOffset, circleBounds.Top + smallOffset, circleBounds.Right - smallOffset, circleBounds.Bottom - smallOffset);
                    RectF biggerCircle = new RectF(circleBounds.Left - bigOffset, circleBounds.Top - bigOffset, circleBounds.Right + bigOffset, circleBounds.Bottom + bigOffset);

                    canvas.DrawArc(smallerCircle, 360, 360, false, barPaint);
                    canvas.DrawArc(biggerCircle, 360, 360, false, barPaint);

                    this.progress = originProgress % 360;

                    smallOffset = 5;
                    bigOffset = 1;
                    smallerCircle = new RectF(circleBounds.Left + smallOffset, circleBounds.Top + smallOffset, circleBounds.Right - smallOffset, circleBounds.Bottom - smallOffset);
                    biggerCircle = new RectF(circleBounds.Left - bigOffset, circleBounds.Top - bigOffset, circleBounds.Right + bigOffset, circleBounds.Bottom + bigOffset);

                    // Traces the inner arc clockwise from the top, joins the outer circle and runs
                    // back counterclockwise, then closes at the top of the inner arc; with the
                    // stroke-style barPaint this outlines the band rather than filling it.
                    Path path = new Path();
                    path.AddArc(smallerCircle, -90, progress);
                    path.ArcTo(biggerCircle, progress - 90, -progress, false);
                    // With a zero sweep there is no band to close, so the closing line is skipped.
                    if (this.progress > 0)
                    {
                        path.LineTo(smallerCircle.CenterX(), smallerCircle.Top);
                    }
                    canvas.DrawPath(path, barPaint);
                }
            }
            else
            {
                if (!flagWeightManual)
                {
                    // Up to one turn: a plain arc from twelve o'clock, which is -90 in Canvas
                    // angles where 0 is three o'clock and positive runs clockwise.
                    canvas.DrawArc (circleBounds, -90, progress, false, barPaint);
                }
                else
                {
                    // Same outlined band as the multi-turn manual case, here at offsets 4 and 2.
                    Path path = new Path();

                    const int smallOffset = 4;
                    const int bigOffset = 2;
                    RectF smallerCircle = new RectF(circleBounds.Left + smallOffset, circleBounds.Top + smallOffset, circleBounds.Right - smallOffset, circleBounds.Bottom - smallOffset);
                    path.AddArc(smallerCircle, -90, progress);
                    RectF biggerCircle = new RectF(circleBounds.Left - bigOffset, circleBounds.Top - bigOffset, circleBounds.Right + bigOffset, circleBounds.Bottom + bigOffset);
                    path.ArcTo(biggerCircle, progress - 90, -progress, false);
                    if (this.progress > 0)
                    {
                        path.LineTo(smallerCircle.CenterX(), smallerCircle.Top);
                    }
                    canvas.DrawPath(path, barPaint);
                }
            }            
            
            base.OnDraw(canvas);
        }

        private void SetupBounds()
        {
            var min = Math.Min(layout_width, layout_height);
            // Padding is forced to zero, so the circle spans the view's full Width and Height.
            paddingTop = 0;
            paddingBottom = 0;
            paddingLeft = 0;
            paddingRight = 0;
            
            int w = Width;
            int h = Height;

            rectBounds = new RectF(paddingLeft, paddingTop, w - paddingRight, h - paddingBottom);

            // Strokes are centered on their path, so an inset of half the bar width lets a
            // value-only bar reach the edge; otherwise the full width is left as margin, e.g. a
            // 100-unit view with barWidth 20 gives circleBounds from 20 to 80.
            if(needDrawValueOnly)
		{
			circleBounds = new RectF(barWidth / 2, barWidth / 2, w - barWidth / 2,h - barWidth / 2);	
		}else
		{
			circleBounds = new RectF(paddingLeft + barWidth, paddingTop + barWidth, w - paddingRight - barWidth,h - paddingBottom - barWidth);
		}
            // Contours sit half a rim width plus half a contour width from the rim's centerline,
            // e.g. rimWidth 20 and contourSize 2 offset them by 11, so they line the rim's inner
            // and outer edges.
            circleInnerContour = new RectF(circleBounds.Left + rimWidth / 2.0f + contourSize / 2, circleBounds.Top + rimWidth / 2.0f + contourSize / 2, circleBounds.Right - rimWidth / 2.0f - contourSize / 2, circleBounds.Bottom - rimWidth / 2.0f - contourSize / 2);
            circleOuterContour = new RectF(circleBounds.Left - rimWidth / 2.0f - contourSize / 2, circleBounds.Top - rimWidth / 2.0f - contourSize / 2, circleBounds.Right + rimWidth / 2.0f + contourSize / 2, circleBounds.Bottom + rimWidth / 2.0f + contourSize / 2);

            fullRadius = (layout_width - paddingRight - barWidth) / 2;
            circleRadius = fullRadius - barWidth + 1;
        }

        /// <summary>
        /// Applies widths from the current barWidth, rimWidth and contourSize, so it must run after
        /// ParseAttributes and after any width change it should reflect. The colors of barPaint and
        /// contourPaint are not set here; SetMainColor and SetProgress supply them.
        /// </summary>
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

            rimPaint.Color = Resources.GetColor(Resource.Color.progressScaleBk);
            rimPaint.AntiAlias = true;
            rimPaint.SetStyle(Paint.Style.Stroke);
            rimPaint.StrokeWidth = rimWidth;

            // Transparent fill, so the background draw in OnDraw leaves nothing visible.
            circlePaint.Color = Android.Graphics.Color.Transparent;
            circlePaint.AntiAlias = true;
            circlePaint.SetStyle(Paint.Style.Fill);

            contourPaint.AntiAlias = true;
            contourPaint.SetStyle(Paint.Style.Stroke);
            contourPaint.StrokeWidth = contourSize;
        }

	    /// <summary>
	    /// Each lookup passes the field's current value as its default, so missing attributes keep
	    /// the field initializers, and orgBarWidth saves the styled width for
	    /// SetBarPaintWidthForManualWeight to restore.
	    /// </summary>
	    private void ParseAttributes(TypedArray a)
        {
            barWidth = (int)a.GetDimension(Resource.Styleable.ProgressCircle_Bar_Width, barWidth);
            orgBarWidth = barWidth;
            rimWidth = (int)a.GetDimension(Resource.Styleable.ProgressCircle_Rim_Width, rimWidth);
            barColor = a.GetColor(Resource.Styleable.ProgressCircle_Bar_Color, barColor);
            barLength = (int)a.GetDimension(Resource.Styleable.ProgressCircle_Bar_Length, barLength);
            rimColor = a.GetColor(Resource.Styleable.ProgressCircle_Rim_Wheel_Color, rimColor);
            circleColor = a.GetColor(Resource.Styleable.ProgressCircle_Circle_Color, circleColor);
            contourColor = a.GetColor(Resource.Styleable.ProgressCircle_Contour_Color, contourColor);
            contourSize = a.GetDimension(Resource.Styleable.ProgressCircle_Contour_Size, contourSize);
			String circleValue = a.GetString(Resource.Styleable.ProgressCircle_DrawValueOnly_Wheel);
			// Only the exact string "true" enables value-only mode; any other non-empty string
			// disables it, and a null or empty one leaves it false.
			if(!string.IsNullOrEmpty(circleValue)){
				needDrawValueOnly = circleValue == "true"?true:false;				
			}

            // Recycle comes last, after every read from the TypedArray.
            a.Recycle();
        }
        
        /// <summary>
        /// Stores the raw degrees and the remainder for the current turn; e.g. 360 keeps a full
        /// sweep, while 720 leaves 0. It does not invalidate, so the value appears on the next
        /// draw, such as one started by SetCircleAnimation. Above 360 the contours take the bar's
        /// origin color.
        /// </summary>
        public void SetProgress(int i)
        {
            this.originProgress = i;
            if (i > 360)
            {
                this.progress = i % 360;
                this.contourPaint.Color = this.barPaintOrigin.Color;
            }
            else
            {
                this.progress = i;
            }
        }

        /// <summary>
        /// Timed flash with every delay counted from the call: animate 0 to 360, at 700 ms clear
        /// and animate again, at 2000 ms clear, and 2000 ms after that clear once more. An
        /// originProgress of 360 keeps OnDraw in the single-turn branch.
        /// </summary>
        public void SetProgressFlash()
        {
            this.originProgress = 360;
            this.SetCircleAnimation(this.originProgress, true);
            this.PostDelayed(
                () =>
                {
                    this.originProgress = 0;
                    this.progress = 0;
                    this.Invalidate();
                    this.originProgress = 360;
                    this.SetCircleAnimation(this.originProgress, true);
                }, 700);

            this.PostDelayed(
                () =>
                {
                    this.originProgress = 0;
                    this.progress = 0;
                    this.Invalidate();
                    this.PostDelayed(
                        () =>
                        {
                            this.originProgress = 0;
                            this.progress = 0;
                            this.Invalidate();
                        }, 2000);
                }, 2000);
        }

        /// <summary>
        /// Sets both bar paints so OnDraw can restore the color after darkening; the contours take
        /// the rim's resource color until SetProgress receives a value above 360.
        /// </summary>
        public void SetMainColor(Android.Graphics.Color mainColor)
        {
            this.barPaint.Color = mainColor;
            this.barPaintOrigin.Color = mainColor;
            this.contourPaint.Color = Resources.GetColor(Resource.Color.progressScaleBk);
        }

        /// <summary>
        /// With animation, a 500 ms ValueAnimator counts from 0 to value, each frame going through
        /// AnimationValue; it always starts from 0 rather than the shown sweep and leaves
        /// originProgress alone, so it changes only the sweep within one turn.
        /// </summary>
        public void SetCircleAnimation(int value, bool animate)
        {
            if (!animate)
            {
                AnimationValue = value;
            }
            else
            {
                ValueAnimator valueAnimator = ValueAnimator.OfInt(0, value);
                valueAnimator.SetDuration(500);
                valueAnimator.Update += (sender, e) => { AnimationValue = (int)e.Animation.AnimatedValue; };
                valueAnimator.Start();
            }
        }

	    /// <summary>
	    /// Setter used by animation frames: stores the sweep and schedules a redraw with
	    /// PostInvalidate.
	    /// </summary>
	    public int AnimationValue
        {
            get { return progress; }
            set
            {
                this.progress = value;
                this.PostInvalidate();
            }
        }
    }
}
