/*
 * Draws a horizontal BMI scale as five coloured sections, with names, tick marks and boundary
 * values, and places a pencil bitmap along it at the current BMI. A caller sets the value with
 * SetBmiValue, which only stores it and requests a redraw. Each OnDraw first runs Initialize to
 * size the bar, pen and text from the canvas and resources. It then paints the sections left to
 * right and calls CalculateXPencil to map the BMI to an x position, which it clamps before drawing
 * the pen.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace DalveTia
{
	public class BMIRuler : View
	{
		private Bitmap iconPencil;
		private Paint paint = new Paint();
		private Paint linePaint = new Paint();
		private Paint headerTextPaint = new Paint(PaintFlags.AntiAlias);
		private Paint footerTextPaint = new Paint(PaintFlags.AntiAlias);

		/// <summary>
		/// Starting sizes only; Initialize replaces both on every draw from the canvas size.
		/// </summary>
		private int barWidth = 550;
		private int barHeight = 120;
		/// <summary>
		/// Each section's share of barWidth; the five shares add up to 1.0 (0.146 + 0.197 + 0.177 +
		/// 0.277 + 0.203), so the sections fill the bar exactly.
		/// </summary>
		private float underBarWidth = 0.146f;
		private float healthyBarWidth = 0.197f;
		private float overBarWidth = 0.177f;
		private float obeseBarWidth = 0.277f;
		private float extremeBarWidth = 0.203f;
		/// <summary>
		/// Drawn pen height as a fraction of barHeight; the pen width follows from the bitmap's
		/// aspect ratio.
		/// </summary>
		private float penHeightPercent = 0.74f;
		private float bmiValue = 0;
		/// <summary>
		/// Pen centre x, recomputed by CalculateXPencil on each draw and then clamped in OnDraw.
		/// </summary>
		private float xPenAxis = 0;
		private float footerTextSize = 16;
		private float headerTextSize = 12;
		/// <summary>
		/// Left and top inset of the bar; Initialize sets it to half the pen width plus 1, so a pen
		/// centred on either end of the bar stays inside the view.
		/// </summary>
		private float padding = 5;
		private float sectionLineHeight = 10;

		/// <summary>
		/// Used by the runtime when wrapping an existing Java object; none of the constructors do
		/// any setup, since all sizing happens in Initialize during drawing.
		/// </summary>
		protected BMIRuler(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public BMIRuler(Context context) : base(context)
		{
		}

		public BMIRuler(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public BMIRuler(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		public BMIRuler(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
		}


		/// <summary>
		/// Only stores the value; Invalidate schedules OnDraw, which turns it into a pen position.
		/// </summary>
		public void SetBmiValue (float bmiValue)
		{
			this.bmiValue = bmiValue;
			Invalidate ();
		}

		/// <summary>
		/// Maps BMI piecewise linearly, scaling each range into its own section: 0–18.5, 18.5–25,
		/// 25–30, 30–40 and 40–50. For example, with barWidth 500 and BMI 22: 0.146·500 = 73, plus
		/// (3.5 / 6.5)·98.5 ≈ 53.0, gives about 126.0 before padding. Values above 50 are capped at
		/// the bar's right end, and a negative BMI gives a negative x that OnDraw clamps.
		/// </summary>
		private void CalculateXPencil()
		{
			xPenAxis = 0;
			if (bmiValue <= 18.5)
			{
				xPenAxis = (bmiValue / 18.5f) * (underBarWidth * barWidth);

			}
			else if (bmiValue <= 25)
			{
				xPenAxis = underBarWidth * barWidth + ((bmiValue - 18.5f) / 6.5f) * (healthyBarWidth * barWidth);

			}
			else if (bmiValue <= 30)
			{
				xPenAxis = (underBarWidth + healthyBarWidth) * barWidth + ((bmiValue - 25) / 5) * (overBarWidth * barWidth);
			}
			else if (bmiValue <= 40)
			{
				xPenAxis = (underBarWidth + healthyBarWidth + overBarWidth) * barWidth + ((bmiValue - 30f) / 10f) * (obeseBarWidth * barWidth);
			}
			else
			{
				//extreme
				xPenAxis = (underBarWidth + healthyBarWidth + overBarWidth + obeseBarWidth) * barWidth + (Math.Min(bmiValue - 40, 10) / 10) * (extremeBarWidth * barWidth);
			}
			// Shifts from bar coordinates to view coordinates, because the bar starts at x =
			// padding.
			xPenAxis += padding;
		}
			
		/// <summary>
		/// Recomputes every size and paint from the canvas size and resources; OnDraw calls it
		/// first on every draw, so the pen bitmap is decoded each time.
		/// </summary>
		private void Initialize(float width, float height)
		{
			iconPencil = BitmapFactory.DecodeResource(Resources, DalveTia.Resource.Drawable.iconPencilShadow);
			// Scales the bitmap's aspect ratio to a height of penHeightPercent·barHeight;
			// barHeight here still holds the value from before this call, which is 120 on the
			// first draw.
			float penWidth = (float)(iconPencil.Width * penHeightPercent * barHeight / (float)iconPencil.Height);
			padding = penWidth / 2 + 1;
			barWidth = (int)(width - 2 * padding);
			footerTextSize = Resources.GetDimension(DalveTia.Resource.Dimension.textSizeSmall);
			headerTextSize = Resources.GetDimension(DalveTia.Resource.Dimension.textSizeSmallest);

			// The bar takes 75% of the height, minus room for the footer labels, the tick marks
			// and padding above and below.
			barHeight = (int)(height * 0.75 - (footerTextSize + sectionLineHeight) - 2 * padding);


			linePaint.StrokeWidth = 3;
			linePaint.Color = Color.Black;
			linePaint.SetStyle(Paint.Style.Stroke);

			headerTextPaint.SetStyle(Paint.Style.FillAndStroke);
			headerTextPaint.TextSize = headerTextSize;
			headerTextPaint.Color = Color.White;
			headerTextPaint.TextAlign = Paint.Align.Center;

			footerTextPaint.SetStyle(Paint.Style.FillAndStroke);
			footerTextPaint.TextSize = footerTextSize;
			footerTextPaint.Color = Resources.GetColor(DalveTia.Resource.Color.colorPrimaryDark);
			footerTextPaint.TextAlign = Paint.Align.Center;
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);

			Initialize(canvas.Width, canvas.Height);

			float left = padding;
			float top = padding;

			// Baseline of the boundary labels, one footer text size below the tick marks.
			float bottom = top + barHeight + sectionLineHeight + footerTextSize;


			// Every section follows the same steps: filled rectangle, tick at its left edge, name
			// centred near the top, and its upper boundary value under its right edge; then left
			// advances by the section width.
			RectF drawableRect = new RectF(left, top, left + underBarWidth * barWidth, top + barHeight);
			paint.SetStyle(Paint.Style.Fill);
			paint.Color = Resources.GetColor(DalveTia.Resource.Color.uickLightBlue);
			canvas.DrawRect(drawableRect, paint);

			canvas.DrawText("Under", left + underBarWidth * barWidth / 2f, top + headerTextSize + 5, headerTextPaint);
			canvas.DrawText("18.5", left + underBarWidth * barWidth, bottom, footerTextPaint);
			left += underBarWidth * barWidth;

			drawableRect = new RectF(left, top, left + healthyBarWidth * barWidth, top + barHeight);
			paint.Color = Resources.GetColor(DalveTia.Resource.Color.uickGreen);
			canvas.DrawRect(drawableRect, paint);
			// The first section gets no tick, so ticks appear only at the four inner boundaries.
			canvas.DrawLine(left, top + barHeight, left, top + barHeight + sectionLineHeight, linePaint);
			canvas.DrawText("Healthy", left + healthyBarWidth * barWidth / 2f, top + headerTextSize + 5, headerTextPaint);
			canvas.DrawText("25", left + healthyBarWidth * barWidth, bottom, footerTextPaint);
			left += healthyBarWidth * barWidth;

			drawableRect = new RectF(left, top, left + overBarWidth * barWidth, top + barHeight);
			paint.Color = Resources.GetColor(DalveTia.Resource.Color.uickYellow);
			canvas.DrawRect(drawableRect, paint);
			canvas.DrawLine(left, top + barHeight, left, top + barHeight + sectionLineHeight, linePaint);
			canvas.DrawText("Over", left + overBarWidth * barWidth / 2f, top + headerTextSize + 5, headerTextPaint);
			canvas.DrawText("30", left + overBarWidth * barWidth, bottom, footerTextPaint);
			left += overBarWidth * barWidth;

			drawableRect = new RectF(left, top, left + obeseBarWidth * barWidth, top + barHeight);
			paint.Color = Color.Orange;        
			canvas.DrawRect(drawableRect, paint);
			canvas.DrawLine(left, top + barHeight, left, top + barHeight + sectionLineHeight, linePaint);
			canvas.DrawText("Obese", left + obeseBarWidth * barWidth / 2f, top + headerTextSize + 5, headerTextPaint);
			canvas.DrawText("40", left + obeseBarWidth * barWidth, bottom, footerTextPaint);
			left += obeseBarWidth * barWidth;

			// The last section has no upper bound, so no boundary value is drawn for it.
			drawableRect = new RectF(left, top, left + extremeBarWidth * barWidth, top + barHeight);
			paint.Color = Resources.GetColor(DalveTia.Resource.Color.uickRed);
			canvas.DrawRect(drawableRect, paint);
			canvas.DrawLine(left, top + barHeight, left, top + barHeight + sectionLineHeight, linePaint);
			canvas.DrawText("Extreme", left + extremeBarWidth * barWidth / 2f, top + headerTextSize + 5, headerTextPaint);
			left += extremeBarWidth * barWidth;

			// Baseline under the whole bar, from padding to the end of the last section.
			canvas.DrawLine(padding, top + barHeight, left, top + barHeight, linePaint);

			CalculateXPencil();

			Rect penImageSize = new Rect(0, 0, iconPencil.Width, iconPencil.Height);
			// The pen's bottom sits at the bottom of the tick marks, and it rises penHeightPercent
			// of the bar height above that.
			float penTop = top + barHeight + sectionLineHeight - penHeightPercent * barHeight;
			// Uses the barHeight that Initialize just set, so this width can differ from the one
			// used to compute padding.
			float penWidth = (float)(iconPencil.Width * penHeightPercent * barHeight / (float)iconPencil.Height);

			// Keeps the pen inside the view horizontally; the right-edge case moves the centre to
			// barWidth minus half the pen width minus 1.
			if (xPenAxis + penWidth / 2 > canvas.Width)
			{
				xPenAxis = barWidth - penWidth / 2 - 1;
			}
			if (xPenAxis - penWidth / 2 < 0)
			{
				xPenAxis = penWidth / 2 + 1;
			}
			RectF penDestination = new RectF(xPenAxis - penWidth / 2, penTop, xPenAxis + penWidth / 2, top + barHeight + sectionLineHeight);

			canvas.DrawBitmap(iconPencil, penImageSize, penDestination, paint);
		}
	}
}
