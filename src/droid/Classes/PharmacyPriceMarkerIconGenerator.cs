/*
 * Draws a text label into a bitmap for use as a map marker icon. The constructor fixes two things:
 * a background colour chosen by style (the app's accent colour for 0, a fixed grey for any other
 * value) and a white, centred, anti-aliased 14sp text paint. Each MakeIcon overload turns its
 * argument into a plain string and hands it to Draw. Draw sizes a bitmap to the measured text plus
 * padding, fills it with the background and writes the text on top.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;
using Java.Lang;
using Velrevel.shared;

namespace Velrevel.droid.Classes
{
    /// <summary>
    /// Map marker icons showing a price: style 0 for a known price, 1 for an unknown one.
    /// </summary>
    public class PharmacyPriceMarkerIconGenerator
    {
        private readonly Context _context;
        private readonly Color _background;
        private readonly Paint _textPaint = new Paint();

        public PharmacyPriceMarkerIconGenerator(Context context, int style)
        {
            _context = context;
            _background = style == 0 ? new Color(ContextCompat.GetColor(context, Resource.Color.colorAccent)) : new Color(unchecked((int)0xFF9E9E9E));
            _textPaint.Color = Color.White;
            _textPaint.AntiAlias = true;
            _textPaint.TextSize = TExtensions.SpToPx(14f, context);
            _textPaint.TextAlign = Paint.Align.Center;
        }

        public Bitmap MakeIcon(int stringResId)
        {
            return Draw(_context.GetString(stringResId));
        }

        public Bitmap MakeIcon(ICharSequence text)
        {
            return Draw(text.ToString());
        }

        private Bitmap Draw(string text)
        {
            var bounds = new Rect();
            _textPaint.GetTextBounds(text, 0, text.Length, bounds);
            // The padding is half the measured text height. With bounds top -20 and bottom 4, the
            // height is 24 and the padding 12, so the bitmap is 24 + 24 = 48 px tall and 24 px
            // wider than the text.
            var padding = (bounds.Bottom - bounds.Top) / 2;
            var bitmap = Bitmap.CreateBitmap(bounds.Right - bounds.Left + 2 * padding, bounds.Bottom - bounds.Top + 2 * padding, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            canvas.DrawColor(_background);
            // Top is negative for glyphs above the baseline, so padding - Top puts the text's top
            // edge exactly at the padding. With top -20 and padding 12, the baseline lands at 32.
            canvas.DrawText(text, bitmap.Width / 2f, padding - bounds.Top, _textPaint);
            return bitmap;
        }
    }
}
