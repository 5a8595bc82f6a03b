/*
 * Draws a reservation progress track of circles joined by lines across the view's width. Each
 * circle is colored enabled or disabled by comparing the current status with thresholds from the
 * statuses array. SetStatus stores both values and redraws. All sizes are raw pixels.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;

namespace Velrevel.droid.Classes.Views
{
	public class ReserveStatusView : View
	{
		private const int Radius = 13;
		private const int LineToCircleMargin = 20;
		private const int LineWidth = 6;
		private const int ExtraPadding = 10;
		private const int TopPadding = 25;
		private const int BottomPadding = 11;

		private Paint _enabledPaint;
		private Paint _disabledPaint;

		private int[] _statuses;
		private int _status;

		public ReserveStatusView(Context context) : base(context)
		{
			Initialize(context);
		}

		public ReserveStatusView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize(context);
		}

		private void Initialize(Context context)
		{
			_enabledPaint = new Paint();
			_enabledPaint.StrokeWidth = LineWidth;
			_enabledPaint.SetStyle(Paint.Style.Fill);
			_enabledPaint.Color = new Color(ContextCompat.GetColor(context, Resource.Color.ReservePaintEnabled));

			_disabledPaint = new Paint();
			_disabledPaint.StrokeWidth = LineWidth;
			_disabledPaint.SetStyle(Paint.Style.Fill);
			_disabledPaint.Color = new Color(ContextCompat.GetColor(context, Resource.Color.ReservePaintDisabled));
		}

		protected override void OnDraw(Android.Graphics.Canvas canvas)
		{
			base.OnDraw(canvas);

			// Fewer than three statuses draws nothing, and an array of n entries yields n - 1
			// circles.
			if (_statuses == null || _statuses.Length < 3)
				return;

			var statusCount = _statuses.Length - 1;
			var pointCount = statusCount - 1;
			int[] points = new int[statusCount];
			int yPoint = TopPadding + Radius;

			// The end points sit one radius in from the edges, and inner points use integer
			// division. For statuses of length 4 on a 300 px wide view, the points are 13, 150 and
			// 287.
			points[0] = 0 + Radius;
			points[statusCount - 1] = base.Width - Radius;
			for (int i = 1; i < statusCount - 1; i++)
			{
				points[i] = base.Width * i / pointCount;
			}

			// The first circle is always enabled. Circle i and the line leading to it are enabled
			// when _status >= _statuses[i].
			canvas.DrawCircle(points[0], yPoint, Radius, _enabledPaint);

			for (int i = 1; i < points.Length; i++)
			{
				var linePaint = _status >= _statuses[i] ? _enabledPaint : _disabledPaint;
				// Each line stops 20 px short of a center, leaving a gap beyond the 13 px radius.
				canvas.DrawLine(points[i - 1] + LineToCircleMargin, yPoint, points[i] - LineToCircleMargin, yPoint, linePaint);

				canvas.DrawCircle(points[i], yPoint, Radius, linePaint);
			}
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			var width = MeasureSpec.GetSize(widthMeasureSpec);
			// Width is whatever the parent's spec offers, while height is fixed at 25 + 2 * 13 +
			// 11 = 62 px.
			var height = TopPadding + Radius * 2 + BottomPadding;
			this.SetMeasuredDimension(width, height);
		}

		public void SetStatus(int[] statuses, int status)
		{
			_statuses = statuses;
			_status = status;
			Invalidate();
		}
	}
}
