/*
 * Static weekday name tables in Russian, Ukrainian and English, in full and short forms. Every
 * array runs from Monday at index 0 to Sunday at index 6, so one index picks the same day in any
 * table.
 */
using Android.Content;
using Android.Content.Res;
using Velrevel.shared;

namespace Velrevel.shared.Classes
{
    public static class Days
    {
        public static readonly string[] TitleRu = { "Понедельник", "Вторник", "Среда", "Четверг", "Пятница", "Суббота", "Воскресенье" };
        public static readonly string[] TitleUa = { "Понеділок", "Вівторок", "Середа", "Четвер", "П'ятниця", "Субота", "Неділя" };
        public static readonly string[] TitleEn = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };
        public static readonly string[] TitleShortRu = { "Пн", "Вт", "Ср", "Чт", "Пт", "Сб", "Вс" };
        public static readonly string[] TitleShortUa = { "Пн", "Вт", "Ср", "Чт", "Пт", "Сб", "Нд" };
        public static readonly string[] TitleShortEn = { "Mo", "Tu", "We", "Th", "Fr", "Sa", "Su" };
    }
}
