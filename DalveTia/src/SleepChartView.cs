/*
 * Draws one night's sleep movements as an Android custom view. The constructor and
 * UpdateSleepChart build a SleepChart from the measurement list and add up the movement total.
 * SleepChart supplies the curve knots, the Bezier control points and the marker points. OnDraw
 * first rebuilds every paint and the y-axis map through InitializePaints, then draws the shaded
 * bands, the dashed level lines, the curve and, through DrawInforChart, the markers and labels.
 * Each point from SleepChart is shifted down by heightHeader at draw time, which leaves a header
 * strip for labels and the alarm icon.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using GalriVel;
using System.Linq;
using DalveTia.Helpers;

namespace DalveTia
{
	public class SleepChartView : View
	{
		/// <summary>
		/// Holds all the chart geometry. It is replaced, not edited, by the three-argument
		/// constructor and UpdateSleepChart.
		/// </summary>
		private SleepChart sleepChart;
		private  Paint mainPaint;
		private  Paint borderPaint;
		private  Paint peakPaint;
		private  Paint levelPaint;
		private  Paint textPaint;
		private  Paint cirlePaint;
		private  Paint linePaint;
		private Paint whiteAreaPaint;
		/// <summary>
		/// Sum of the measurement values above -1, so entries of -1 or lower are left out; it is
		/// drawn as the movement count in the header.
		/// </summary>
		private float totalValue;
		/// <summary>
		/// Labels for the level lines, from the top line down; only the first numberLevel + 1 of
		/// them are used, and never more than these seven.
		/// </summary>
		private int[] arrayAxis = new int[] {0,10,20,40,80,160,255};
		private float _width;
		private float _height;
		private float heightHeader;
		private float paddingLeft;
		/// <summary>
		/// Maps each axis label, as a string, to its y position; it is rebuilt on every
		/// InitializePaints call.
		/// </summary>
		private Dictionary<string,float> yaxisValues;
		/// <summary>
		/// The three-argument constructor replaces this starting value with 11 dp converted to
		/// pixels.
		/// </summary>
		private float headerTextStart = 30;
		private List<DbDailyMeasurement> sleepMoves;
		private DateTime selectDate;
		/// <summary>
		/// OnDraw reads sleepChart, which is assigned only by the three-argument constructor and by
		/// UpdateSleepChart.
		/// </summary>
		public SleepChartView (Context context)  : base(context)
		{
		}

		public SleepChartView (Context context, IAttributeSet attrs) :base(context, attrs)
		{
		}

		public SleepChartView (Context context, List<DbDailyMeasurement> sleepMoves, DateTime selectedDate) : base(context)
		{
			DisplayMetrics displayMetrics = Resources.DisplayMetrics;
			// screen width
			_width = displayMetrics.WidthPixels;
			// The chart height comes from a dimension resource, not from the measured view. Three
			// quarters of it minus 40 px is the plot area and one quarter is the header; for
			// example, 400 px gives a _height of 260 and a heightHeader of 100.
			float screenHeight = this.Resources.GetDimension (Resource.Dimension.activity_vertical_margin);
			_height = screenHeight * 0.75f - 40;
			heightHeader = screenHeight * 0.25f;
			// Six percent of the screen width, e.g. 64.8 px on a 1080 px screen, leaves room for
			// the axis labels drawn at x = 10.
			paddingLeft = _width * 0.06f;
			headerTextStart = (int)HelperMethods.ConvertDpToPixels (11, base.Context);
			sleepChart = new SleepChart (sleepMoves, _width,_height,selectedDate, paddingLeft);
			this.totalValue = sleepMoves.Where (c => c.Value > -1).Sum (c => c.Value);
			selectDate = selectedDate;
			this.sleepMoves = sleepMoves;

			// The server is asked only when an alarm time is stored for the chosen date, and the
			// request runs inside this constructor.
			string alarmTime = DatabaseHelper.GetAlarmTimeForDate (selectedDate);
			if (!string.IsNullOrEmpty (alarmTime)) {
				
				GetAlarmFromServer ();
			}
		}

		protected override void OnDraw (Android.Graphics.Canvas canvas)
		{
			// Paints and yaxisValues are rebuilt on each draw, so the axis follows the current
			// sleepChart.numberLevel.
			InitializePaints ();
			Path path = new Path ();
			path.Reset ();
			// Null knots means there is nothing to plot, so the else branch strokes an empty path.
			if (sleepChart.knots != null) {
				// White bands cover the span from sleep start to deep-sleep start and from alarm
				// start to sleep end, from the header down to 40 px above the canvas bottom.
				if (sleepChart.StartSleep != null && sleepChart.StartDeepSleep != null) {
					canvas.DrawRect (sleepChart.StartSleep.X, heightHeader, sleepChart.StartDeepSleep.X, canvas.Height - 40, whiteAreaPaint);
				}
				if (sleepChart.EndSleep != null && sleepChart.StartAlarm != null) {
					canvas.DrawRect (sleepChart.StartAlarm.X, heightHeader, sleepChart.EndSleep.X, canvas.Height - 40, whiteAreaPaint);
				}

				textPaint.TextAlign = Paint.Align.Left;
				// For example, a numberLevel of 3 draws the lines labelled 0, 10, 20 and 40.
				int totalLevel = Math.Min (arrayAxis.Length, sleepChart.numberLevel + 1);
				for (int i = 0; i < totalLevel; i++) {
					float numberLevel = 0;
					yaxisValues.TryGetValue (arrayAxis [i].ToString (), out numberLevel);
					// Rescales the stored y. With a _height of 260 and a stored y of 100, y = 100
					// / 260 * 254 + 5, about 102.7.
					float y = ((float)numberLevel / _height) * (_height - 6) + 5;
					float x = 10;
					// Lines start after paddingLeft and stop 10 px short of the right edge, while
					// each label sits at x = 10 inside the padding.
					canvas.DrawLine (x + paddingLeft, y, _width - x, y, levelPaint);
					canvas.DrawText (arrayAxis [i].ToString (), x, y, textPaint);
				}
				// DRAW CURVE 
				if (sleepChart.knots.Length < 4) {
					PointF pointStart = sleepChart.knots [0];
					path.MoveTo (pointStart.X, pointStart.Y);
					for (int i = 1; i < sleepChart.knots.Length; i++) {
						path.CubicTo (sleepChart.knots [i].X, sleepChart.knots [i].Y + heightHeader, sleepChart.knots [i].X, sleepChart.knots [i].Y + heightHeader, sleepChart.knots [i].X, sleepChart.knots [i].Y + heightHeader);
					}
				}
				// Segment i runs from knot i to knot i + 1 using control point i from both arrays.
				// Knots must therefore hold one more entry than firstControlPoints, and
				// secondControlPoints must be at least as long as firstControlPoints.
				PointF pointFirst = new PointF (sleepChart.knots [0].X, sleepChart.knots [0].Y);
				path.MoveTo (pointFirst.X, pointFirst.Y + heightHeader);
				PointF lastPoint = new PointF ();
				if (sleepChart.firstControlPoints != null) {
					for (int i = 0; i < sleepChart.firstControlPoints.Length; i++) {
						path.CubicTo (sleepChart.firstControlPoints [i].X, sleepChart.firstControlPoints [i].Y + heightHeader,
							sleepChart.secondControlPoints [i].X, sleepChart.secondControlPoints [i].Y + heightHeader,
							sleepChart.knots [i + 1].X, sleepChart.knots [i + 1].Y + heightHeader);
						lastPoint.X = sleepChart.knots [i + 1].X;
						lastPoint.Y = sleepChart.knots [i + 1].Y;
					}
				
				}
				// borderPaint carries a vertical gradient shader, so the stroke colour changes
				// with height.
				canvas.DrawPath (path, borderPaint);

				DrawInforChart (canvas);
			} else {
				path.MoveTo (0, 0);
				path.LineTo (0, 0);
				canvas.DrawPath (path, borderPaint);
			}

		}

		/// <summary>
		/// Draws a circle and a vertical line at each marker that is present, with its time in the
		/// header, puts the phase durations 10 px above the bottom edge, and centres the movement
		/// total in the header. Each duration is centred between the two markers that bound its
		/// phase. The light-sleep position also reads StartSleep, so it relies on StartSleep being
		/// set whenever StartDeepSleep is. TextAlign is set before each text call because the paint
		/// is shared.
		/// </summary>
		private void DrawInforChart (Canvas canvas)
		{
			if (sleepChart.StartSleep != null) {
				DrawCircleNode (sleepChart.StartSleep.X, sleepChart.StartSleep.Y + heightHeader, canvas);
				// The start time is left-aligned so it extends to the right of its line, and the
				// end time is right-aligned so it extends to the left.
				textPaint.TextAlign = Paint.Align.Left;
				DrawLineNode (sleepChart.StartSleep.X, sleepChart.StartSleep.Y + heightHeader, sleepChart.StartTimeString, canvas);
			}
			if (sleepChart.EndSleep != null) {
				DrawCircleNode (sleepChart.EndSleep.X, sleepChart.EndSleep.Y + heightHeader, canvas);
				textPaint.TextAlign = Paint.Align.Right;
				DrawLineNode (sleepChart.EndSleep.X, sleepChart.EndSleep.Y + heightHeader, sleepChart.EndTimeString, canvas);
			}
			if (sleepChart.StartDeepSleep != null) {
				DrawCircleNode (sleepChart.StartDeepSleep.X, sleepChart.StartDeepSleep.Y + heightHeader, canvas);
				textPaint.TextAlign = Paint.Align.Center;
				if (!string.IsNullOrEmpty (sleepChart.LightSleepTimeString))
					canvas.DrawText (sleepChart.LightSleepTimeString, (sleepChart.StartDeepSleep.X + sleepChart.StartSleep.X) / 2, canvas.Height - 10, textPaint);
			}
			// With an alarm marker, the line stops just below an alarm icon drawn in the header
			// rather than running up to a text label.
			if (sleepChart.StartAlarm != null) {
				DrawCircleNode (sleepChart.StartAlarm.X, sleepChart.StartAlarm.Y + heightHeader, canvas);
				textPaint.TextAlign = Paint.Align.Center;
				int iconHeight = (int)HelperMethods.ConvertDpToPixels (14, base.Context);
				// For example, a heightHeader of 100 and a 14 dp icon of 42 px give the icon a y
				// range of 33 to 75, and a deltaY of 25, so the line starts at y 75.
				int endLineY = (int)(heightHeader / 3 + iconHeight);
				DrawLineNode (sleepChart.StartAlarm.X, sleepChart.StartAlarm.Y + heightHeader, string.Empty, canvas, (int)heightHeader - endLineY);

				Paint paint = new Paint ();
				paint.AntiAlias = true;
				paint.FilterBitmap = true;
				paint.Dither = true;
				// The icon is decoded from resources on every draw and scaled into the destination
				// rectangle.
				Bitmap bitMap = BitmapFactory.DecodeResource (Resources, Resource.Drawable.alarm_icon);
				Rect source = new Rect (0, 0, bitMap.Width, bitMap.Height);
				var destination = new Rect ((int)(sleepChart.StartAlarm.X - iconHeight / 2), (int)heightHeader / 3, (int)(sleepChart.StartAlarm.X + iconHeight / 2), endLineY);
				canvas.DrawBitmap (bitMap, source, destination, paint);
				// When a deep-sleep duration exists, deep sleep is labelled between deep-sleep
				// start and the alarm, and wake-up between the alarm and sleep end.
				if (!string.IsNullOrEmpty (sleepChart.DeepSleepTimeString)) {
					textPaint.TextAlign = Paint.Align.Center;
					canvas.DrawText (sleepChart.DeepSleepTimeString, (sleepChart.StartAlarm.X + sleepChart.StartDeepSleep.X) / 2, canvas.Height - 10, textPaint);
					canvas.DrawText (sleepChart.WakeupSleepTimeString, (sleepChart.EndSleep.X + sleepChart.StartAlarm.X) / 2, canvas.Height - 10, textPaint);
				}
				textPaint.TextAlign = Paint.Align.Center;
				canvas.DrawText (string.Format ("{0} Movements", (int)totalValue), canvas.Width / 2, headerTextStart, textPaint);
			} else {
				// Without an alarm, deep sleep is labelled across the span from deep-sleep start
				// to sleep end.
				if (!string.IsNullOrEmpty (sleepChart.DeepSleepTimeString)) {
					textPaint.TextAlign = Paint.Align.Center;
					canvas.DrawText (sleepChart.DeepSleepTimeString, (sleepChart.EndSleep.X + sleepChart.StartDeepSleep.X) / 2, canvas.Height - 10, textPaint);
				}
				textPaint.TextAlign = Paint.Align.Center;
				canvas.DrawText (string.Format ("{0} Movements", (int)totalValue), canvas.Width / 2, headerTextStart, textPaint);
			}
		}

		private void InitializePaints ()
		{
			mainPaint = new Paint ();
			mainPaint.SetStyle (Android.Graphics.Paint.Style.Stroke);
			mainPaint.AntiAlias = true;
			mainPaint.StrokeWidth = 1.5f;
			mainPaint.Color = Resources.GetColor (Resource.Color.main_color);

			whiteAreaPaint = new Paint ();
			whiteAreaPaint.SetStyle (Android.Graphics.Paint.Style.Fill);
			whiteAreaPaint.AntiAlias = true;
			whiteAreaPaint.Color = Android.Graphics.Color.White;
			borderPaint = new Paint ();
			borderPaint.SetStyle (Android.Graphics.Paint.Style.Stroke);
			borderPaint.AntiAlias = true;
			borderPaint.StrokeWidth = Resources.GetDimension (Resource.Dimension.lineChartBorderStroke);
			borderPaint.Color = Resources.GetColor (Resource.Color.border_chart_color);
			// The gradient runs from the border colour at the header to red at 2.5 times _height,
			// mirrored beyond that range.
			var gradient = new Android.Graphics.LinearGradient (0, heightHeader, 0, _height * 2.5f, Resources.GetColor (Resource.Color.border_chart_color), Android.Graphics.Color.Red, Shader.TileMode.Mirror);
			borderPaint.SetShader (gradient);
			textPaint = new Paint (PaintFlags.AntiAlias);
			textPaint.SetStyle (Android.Graphics.Paint.Style.FillAndStroke);
			textPaint.TextSize = Resources.GetDimension (Resource.Dimension.small_text_size_in_chart);
			textPaint.TextAlign = Paint.Align.Center;
			textPaint.Color = new Android.Graphics.Color (65, 67, 71);

			cirlePaint = new Paint (PaintFlags.AntiAlias);
			cirlePaint.AntiAlias = true;
			cirlePaint.StrokeWidth = 1.5f;
			cirlePaint.Color = Resources.GetColor (Resource.Color.main_color);
			yaxisValues = new Dictionary<string,float> ();
			// setup yaxis
			int totalLevel = Math.Min (arrayAxis.Length, sleepChart.numberLevel + 1);
			// Levels are spread evenly over _height below the header. For example, a _height of
			// 260 with four levels gives a step of 86.67 and y values of 100, 186.67, 273.33 and
			// 360 when heightHeader is 100.
			float step = _height / (totalLevel - 1);
			for (int i = 0; i < totalLevel; i++) {
				yaxisValues.Add (arrayAxis [i].ToString (), heightHeader + i * step);
			}

			levelPaint = new Paint (PaintFlags.AntiAlias);
			levelPaint.Color = new Android.Graphics.Color (65, 67, 71);

			levelPaint.SetStyle (Android.Graphics.Paint.Style.Stroke);
			// Dashes and gaps are each 2% of the screen width.
			levelPaint.SetPathEffect (new DashPathEffect (new float[]{ _width * 0.02f, _width * 0.02f}, 0));
			SetLayerType (LayerType.Software, null);
			linePaint = new Paint (PaintFlags.AntiAlias);
			linePaint.Color = new Android.Graphics.Color (65, 67, 71);
			linePaint.SetStyle (Android.Graphics.Paint.Style.Stroke);
		}

		/// <summary>
		/// Keeps the sizes set at construction, so only the data and the date change. Invalidate
		/// leads OnDraw to rebuild the paints and the axis for the new chart.
		/// </summary>
		public void UpdateSleepChart (List<DbDailyMeasurement> sleepMoves, DateTime day)
		{
			sleepChart = new SleepChart (sleepMoves, _width, _height, day, paddingLeft);
			this.totalValue = sleepMoves.Where (c => c.Value > -1).Sum (c => c.Value);
			this.sleepMoves = sleepMoves;
			selectDate = day;
			Invalidate ();
		}

		private void DrawCircleNode (float x, float y, Canvas canvas)
		{
			// The radius is half the curve stroke width. The circle is filled in the main colour
			// and then outlined in grey. Exceptions are logged and swallowed, so one marker that
			// fails does not stop the rest of the draw.
			float radius = this.Resources.GetDimension (Resource.Dimension.lineChartBorderStroke) / 2;
			try {
				RectF rect = new RectF (x - radius, y - radius, x + radius, y + radius);
				canvas.DrawArc (rect, 0, 360, false, cirlePaint);
				canvas.DrawArc (rect, 0, 360, false, linePaint);
			} catch (Exception ex) {
				Log.Error ("API not found", ex.Message);
			}
		}

		/// <summary>
		/// Without deltaY, the line starts one text size below the header baseline and runs down to
		/// the point; for example, a baseline of 33 and a size of 30 start it at y 63. A positive
		/// deltaY starts it at heightHeader - deltaY instead. The text is always drawn at
		/// headerTextStart with the caller's alignment, and an empty string shows nothing.
		/// </summary>
		private void DrawLineNode (float x, float y, string text, Canvas canvas, int deltaY = 0)
		{
			int textLineY = (int)headerTextStart;
			if (deltaY > 0) {
				textLineY = deltaY;
				canvas.DrawLine (x, heightHeader - textLineY, x, y, linePaint);
			} else {
				canvas.DrawLine (x, textPaint.TextSize + textLineY, x, y, linePaint);
			}
			canvas.DrawText (text, x, headerTextStart, textPaint);

		}

		/// <summary>
		/// Fetches alarm settings only when no life tracker is stored locally, a band device with a
		/// code exists, and the network is reachable. When there are several bands, the last one in
		/// the list is used. Any exception is swallowed, which leaves the chart as it was built.
		/// </summary>
		public void GetAlarmFromServer ()
		{
			try {
				List<Device> listDevice = GlobalBundle.loginReturn.User.Devices;
				if (listDevice == null || listDevice.Count < 0) {
					return;
				}
				Device device = listDevice.LastOrDefault (c => c.DeviceTypeId == (int)DBEnums.DeviceType.Band);
				DbLifeTracker currentLifeTracker = DatabaseHelper.GetCurrentLifeTracker ();
				if (currentLifeTracker == null && device != null && !string.IsNullOrEmpty (device.DeviceCode) && HelperMethods.IsNetworkReachable ()) {
					Alarm alarmSettingResponse = ServiceHandler.Instance.GetAlarmSetting (GlobalBundle.session.SessionId, device.DeviceCode);
					var wrapperObject = new ObjectWrapper<Alarm> (alarmSettingResponse);
					UpdateLayoutOnAlarm (wrapperObject.Value);
				}
			} catch {
			}

		}

		/// <summary>
		/// Copies the alarm settings into new tracker and settings records and saves both. Each
		/// record keeps the stored SettingsId, or 0 when none is stored. It then rebuilds and
		/// redraws the chart with the current data and date. Every field is read before either save
		/// runs.
		/// </summary>
		private void UpdateLayoutOnAlarm (Alarm alarmSettings)
		{
			if (alarmSettings != null) {
				DbLifeTracker currentLifeTracker = DatabaseHelper.GetCurrentLifeTracker ();
				DbLifeTracker currentLifeTrackerItem = new DbLifeTracker ();
				currentLifeTrackerItem.SettingsId = currentLifeTracker != null ? currentLifeTracker.SettingsId : 0;
				currentLifeTrackerItem.Height = alarmSettings.Height.Value;
				currentLifeTrackerItem.Weight = alarmSettings.Weight.Value;
				currentLifeTrackerItem.AlarmHour = alarmSettings.AlarmHour.Value;
				currentLifeTrackerItem.AlarmMinute = alarmSettings.AlarmMinute.Value;
				currentLifeTrackerItem.AlarmDays = alarmSettings.AlarmDays.Value;
				currentLifeTrackerItem.ActiveAlarmStartHour = alarmSettings.ActiveAlarmStartHour.Value;
				currentLifeTrackerItem.ActiveAlarmEndHour = alarmSettings.ActiveAlarmEndHour.Value;
				currentLifeTrackerItem.ActiveAlarmDays = alarmSettings.ActiveAlarmDays.Value;
				currentLifeTrackerItem.ActiveAlarmInterval = alarmSettings.ActiveAlarmInterval.Value;
				currentLifeTrackerItem.IntelligentAwake = alarmSettings.IntelligentAwake.Value;

				DbLifeTrackerSettings currentLifeTrackerSettings = new DbLifeTrackerSettings ();
				currentLifeTrackerSettings.SettingsId = currentLifeTracker != null ? currentLifeTracker.SettingsId : 0;
				currentLifeTrackerSettings.WakeUpSwitchOn = alarmSettings.WakeUpSwitchOn.Value;
				currentLifeTrackerSettings.WakeUpEveryDaySwitchOn = alarmSettings.WakeUpEveryDaySwitchOn.Value;
				currentLifeTrackerSettings.WakeUpMondaySwitchOn = alarmSettings.WakeUpMondaySwitchOn.Value;
				currentLifeTrackerSettings.WakeUpTuesdaySwitchOn = alarmSettings.WakeUpTuesdaySwitchOn.Value;
				currentLifeTrackerSettings.WakeUpWednesdaySwitchOn = alarmSettings.WakeUpWednesdaySwitchOn.Value;
				currentLifeTrackerSettings.WakeUpThursdaySwitchOn = alarmSettings.WakeUpThursdaySwitchOn.Value;
				currentLifeTrackerSettings.WakeUpFridaySwitchOn = alarmSettings.WakeUpFridaySwitchOn.Value;
				currentLifeTrackerSettings.WakeUpSaturdaySwitchOn = alarmSettings.WakeUpSaturdaySwitchOn.Value;
				currentLifeTrackerSettings.WakeUpSundaySwitchOn = alarmSettings.WakeUpSundaySwitchOn.Value;

				currentLifeTrackerSettings.ActiveSwitchOn = alarmSettings.ActiveSwitchOn.Value;
				currentLifeTrackerSettings.ActiveEveryDaySwitchOn = alarmSettings.ActiveEveryDaySwitchOn.Value;
				currentLifeTrackerSettings.ActiveMondaySwitchOn = alarmSettings.ActiveMondaySwitchOn.Value;
				currentLifeTrackerSettings.ActiveTuesdaySwitchOn = alarmSettings.ActiveTuesdaySwitchOn.Value;
				currentLifeTrackerSettings.ActiveWednesdaySwitchOn = alarmSettings.ActiveWednesdaySwitchOn.Value;
				currentLifeTrackerSettings.ActiveThursdaySwitchOn = alarmSettings.ActiveThursdaySwitchOn.Value;
				currentLifeTrackerSettings.ActiveFridaySwitchOn = alarmSettings.ActiveFridaySwitchOn.Value;
				currentLifeTrackerSettings.ActiveSaturdaySwitchOn = alarmSettings.ActiveSaturdaySwitchOn.Value;
				currentLifeTrackerSettings.ActiveSundaySwitchOn = alarmSettings.ActiveSundaySwitchOn.Value;

				currentLifeTrackerSettings.IntelligentAwakeSwitchOn = alarmSettings.IntelligentAwakeSwitchOn.Value;

				DatabaseHelper.InsertOrUpdateLifeTracker (currentLifeTrackerItem);
				DatabaseHelper.InsertOrUpdateLifeTrackerSettings (currentLifeTrackerSettings);
				try {
					UpdateSleepChart (sleepMoves, selectDate);
				} catch {
				}
			}
		}
	}
}
