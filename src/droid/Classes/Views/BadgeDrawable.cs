/*
 * Draws a filled accent-colored circle with a white bold count in the top-right corner of its
 * bounds. SetCount stores the text, decides visibility and invalidates, after which Draw renders
 * the badge.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Velrevel.shared;

namespace Velrevel.droid.Classes.Views
{
	public class BadgeDrawable : Drawable
	{
		private Paint _badgePaint;
		private Paint _textPaint;
		private Rect _txtRect = new Rect();
		private string _count = "";
		private bool _willDraw;

		public BadgeDrawable(Android.Content.Context context)
		{
			_badgePaint = new Paint();
			_badgePaint.Color = new Color(ContextCompat.GetColor(context, Resource.Color.colorAccent));
			_badgePaint.AntiAlias = true;
			_badgePaint.SetStyle(Paint.Style.Fill);

			_textPaint = new Paint();
			_textPaint.Color = Color.White;
			_textPaint.SetTypeface(Typeface.DefaultBold);
			_textPaint.TextSize = TExtensions.SpToPx(9f, context);
			_textPaint.AntiAlias = true;
			_textPaint.TextAlign = Paint.Align.Center;
		}

		public void SetCount(int count)
		{
			_count = count.ToString();
			// A zero or negative count hides the badge, though the stored text is still updated.
			_willDraw = count > 0;
			InvalidateSelf();
		}

		public override void Draw(Canvas canvas)
		{
			if (!_willDraw)
				return;

			Rect bounds = Bounds;
			float width = bounds.Right - bounds.Left;
			float height = bounds.Bottom - bounds.Top;

			// Position the badge in the top-right corner
			float radius = ((Math.Min(width, height) / 2) - 1) / 2;
			// With 48x48 bounds, the radius is ((48 / 2) - 1) / 2 = 11.5. The circle then centers
			// at (35.5, 12.5), one pixel in from the top and right edges.
			float centerX = width - radius - 1;
			float centerY = radius + 1;

			// Draw badge circle.
			canvas.DrawCircle(centerX, centerY, radius, _badgePaint);

			// Draw badge count text inside the circle.
			_textPaint.GetTextBounds(_count, 0, _count.Length, _txtRect);
			float textHeight = _txtRect.Bottom - _txtRect.Top;
			// Align.Center centers the text horizontally. Moving the baseline down by half the
			// measured text height centers it vertically.
			float textY = centerY + (textHeight / 2f);
			canvas.DrawText(_count, centerX, textY, _textPaint);
		}

		#region implemented abstract members of Drawable

		public override int Opacity
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Alpha and color filters are ignored, so the badge always draws with its own paints.
		/// </summary>
		public override void SetAlpha(int alpha)
		{
		}

		public override void SetColorFilter(ColorFilter colorFilter)
		{
		}

		#endregion
	}
}
