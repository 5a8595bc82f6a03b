/*
 * Parses a weekly hours string of semicolon-separated entries into a map from a Monday-based day
 * index 0–6 to DayHours. It answers whether the place is open now and when it next opens, with
 * every query mapping DateTime.Now to the same index. Three formatters share one loop that merges
 * runs of consecutive days with identical hours. They emit plain text, colored HTML or schema.org
 * openingHours meta tags. 0:00-0:00 means a day off and 0:00-23:59 means round the clock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Velrevel.shared.Classes
{
    public class Schedule 
    {
        private bool _roundTheClock;


        public bool RoundTheClock
        {
            get
            {
                return _roundTheClock;
            }
            set
            {
                _roundTheClock = value;
            }
        }


        public bool DayOff
        {
            get
            {
                return _dayOff;
            }
            set
            {
                _dayOff = value;
            }
        }
		

        private string _value = string.Empty;
	    public Dictionary<int, DayHours> Data = new Dictionary<int, DayHours>();
        private bool _dayOff = true;	


		public Schedule(string value)
        {
            _value = value;
            string[] values = value.Split(';');
            // Exactly eight pieces are needed: seven day entries and one more that is ignored. Any
            // other count, including seven entries alone, gives seven 0:00-0:00 days.
            if (values.Length == 8)
            {
                for (int i = 0; i < 7; i++)
                {
                    Data[i] = new DayHours(values[i]);
                    // _roundTheClock collects whether any day is not round the clock and is
                    // inverted after the loop, so it ends true only when all seven days are
                    // 0:00-23:59. _dayOff starts true and stays true only if all seven days are
                    // days off.
                    _roundTheClock |= !Data[i].RoundTheClock();
                    _dayOff &= Data[i].DayOff();
                }
            }
            else
            {
                for (int i = 0; i < 7; i++)
                {
                    Data[i] = new DayHours("00:00-00:00");
                }
                _roundTheClock = true;
                _dayOff = true;
            }
            _roundTheClock = !_roundTheClock;
        }



        /* -------------------------------------------------------------- */


        /// <summary>
        ///     Часы работы для текущего дня недели.
        /// </summary>
        public DayHours CurrentDayHours()
	    {
            // Shifts DayOfWeek so that Monday is 0: Sunday (0) gives (0+6)%7 = 6 and Monday (1)
            // gives 0.
            int dayOfWeek = ((int)DateTime.Now.DayOfWeek + 7 - 1) % 7;

            if (Data.ContainsKey(dayOfWeek))
                return Data[dayOfWeek];

	        return null;
	    }


        /// <summary>
        ///     Аптека ли работает?
        /// </summary>
        public bool IsOpened()
	    {
            DateTime dateTime = DateTime.Now;
            int dayOfWeek = ((int)dateTime.DayOfWeek + 7 - 1) % 7;

            // The To bound is exclusive. A day off (0:00-0:00) therefore never reads as open, and a
            // round-the-clock day (0:00-23:59) is open in its last minute too.
            return Data.ContainsKey(dayOfWeek) && dateTime.TimeOfDay >= Data[dayOfWeek].From && (dateTime.TimeOfDay < Data[dayOfWeek].To || Data[dayOfWeek].RoundTheClock());
	    }


	    /// <summary>
	    ///     Время открытия.
	    /// </summary>
	    /// <param name="openingDayIndex">Номер дня, в который откроется аптека</param>
	    public string WillOpenAt(out int openingDayIndex)
        {
            DateTime dateTime = DateTime.Now;
            int dayOfWeek = ((int)dateTime.DayOfWeek + 7 - 1) % 7;
            openingDayIndex = dayOfWeek;
            string timeOfDay = string.Empty;

            if (Data.ContainsKey(dayOfWeek))
            {
                DayHours dayHours = Data[dayOfWeek];
                // Before today's opening time, the answer is today's opening. At or after it, even
                // while still open, the next day that is not a day off is searched.
                if (dateTime.TimeOfDay < dayHours.From)
                {
                    timeOfDay = dayHours.From.ToString(@"h\:mm");
                }
                else
                {
                    int nextOpenDay = -1;
                    DayHours nextOpenDayHours = null;

                    // Scans the next six days with wrap-around, reading Data directly because the
                    // constructor fills keys 0–6. If all six are days off, the result stays empty
                    // and openingDayIndex stays today.
                    for (int i = 1; i <= 6; i++) 
                    {
                        int day = (dayOfWeek + i) % 7;

                        DayHours hours = Data[day];
                        if (!hours.DayOff())
                        {
                            nextOpenDay = day;
                            nextOpenDayHours = hours;
                            break;
                        }
                    }

                    if (nextOpenDay != -1 && nextOpenDayHours != null)
                    {
                        openingDayIndex = nextOpenDay;
                        timeOfDay = nextOpenDayHours.From.ToString(@"h\:mm");
                    }
                }
            }
            return timeOfDay;
        }


	    /// <summary>
        ///     График работы для указанного дня.
        /// </summary>
        public string ScheduleFor(int dayNumber, string roundTheClock, string dayOff)
        {
            // DayOff is checked last, so a day off overrides the round-the-clock label. A
            // dayNumber outside the keys throws KeyNotFoundException.
            string scheduleStr = Data[dayNumber].RoundTheClock() ? roundTheClock : Data[dayNumber].ToString();
            scheduleStr = Data[dayNumber].DayOff() ? dayOff : scheduleStr;
            return scheduleStr;
        }
		

        public override string ToString()
        {
            return _value;
        }


        /// <summary>
        ///   Схема работы для сайта (без плюсов и крестиков).
        /// </summary>
        public string ToShortTextFormat()
        {
            string formatedSchedules = string.Empty;

            // j marks the first day of the current run and i scans ahead. A run closes when day i
            // differs in From or To, or at i == 7, which is tested first so Data[7] is never read.
            // Example: Mon–Fri 9:00-18:00 and Sat–Sun 0:00-0:00 close at i = 5 with days 0–4 and
            // at i = 7 with days 5–6.
            int j = 0;
            for (int i = 1; i <= 7; i++)
            {
                if (i == 7 || Data[j].From != Data[i].From || Data[j].To != Data[i].To)
                {
                    string schedule = ScheduleFor(j, "круглосуточно", "выходной");

                    // A run covering the whole week prints its hours without day titles.
                    if (j == 0 && i == 7)
                        formatedSchedules += string.Format("{0} ", schedule);
                    else if (j != i - 1)
                        formatedSchedules += string.Format("{0},{1}: {2} ", Days.TitleShortRu[j], Days.TitleShortRu[i - 1], schedule); 
                    else
                        formatedSchedules += string.Format("{0}: {1} ", Days.TitleShortRu[j], schedule);

                    j = i;
                }
            }
            // Drops the trailing space; the string cannot be empty because i == 7 always closes a
            // run.
            formatedSchedules = formatedSchedules.Remove(formatedSchedules.Length - 1);
            formatedSchedules = formatedSchedules ?? "";
            return formatedSchedules;
        }
        

		/// <summary>
		///   Схема работы для сайта (just html).
		/// </summary>
		public string ToShortHtmlFormat()
		{
			// Uses the same grouping as ToShortTextFormat, with round-the-clock in a green span
			// and a day off in a red one.
			string formatedSchedules = string.Empty;

			int j = 0;
			for (int i = 1; i <= 7; i++)
			{
				if (i == 7 || Data[j].From != Data[i].From || Data[j].To != Data[i].To)
				{
					string schedule = ScheduleFor(j, "<span style=\"color:green\">круглосуточно</span>", "<span style=\"color:red\">выходной</span>");

					if (j == 0 && i == 7)
						formatedSchedules += string.Format("{0} ", schedule);
					else if (j != i - 1)
						formatedSchedules += string.Format("{0},{1}: {2} ", Days.TitleShortRu[j], Days.TitleShortRu[i - 1], schedule); 
					else
						formatedSchedules += string.Format("{0}: {1} ", Days.TitleShortRu[j], schedule);

					j = i;
				}
			}
			formatedSchedules = formatedSchedules.Remove(formatedSchedules.Length - 1);
            formatedSchedules = formatedSchedules ?? "";
            return formatedSchedules;
		}

		
		/// <summary>
		///   Схема работы для сайта (Schema.org).
		/// </summary>
		public string ToOpeningHoursSchema()
		{
		    try
		    {
                string formatedSchedules = string.Empty;

                int j = 0;
                for (int i = 1; i <= 7; i++)
                {
                    if (i == 7 || Data[j].From != Data[i].From || Data[j].To != Data[i].To)
                    {
                        // A day-off run emits no tag but still advances j, so those days get no
                        // openingHours entry.
                        if (Data[j].DayOff() == false)
                        {
                            // A round-the-clock run gets only its day part, such as "Mo-Su" for
                            // the whole week. Other runs get a space and the hours, such as " 9:00
                            // - 18:00".
                            string hoursSuffix = Data[j].RoundTheClock() ? "" : " " + Data[j].ToString();

                            if (j == 0 && i == 7)
                                formatedSchedules += string.Format(
                                    "<meta itemprop=\"openingHours\" content=\"Mo-Su{0}\">", hoursSuffix);
                            else if (j != i - 1)
                                formatedSchedules += string.Format(
                                    "<meta itemprop=\"openingHours\" content=\"{0}-{1}{2}\">",
                                    Days.TitleShortEn[j], Days.TitleShortEn[i - 1], hoursSuffix);
                            else
                                formatedSchedules += string.Format(
                                    "<meta itemprop=\"openingHours\" content=\"{0}{1}\">", Days.TitleShortEn[j],
                                    hoursSuffix);
                        }

                        j = i;
                    }
                }
                return formatedSchedules;
            }
            catch
		    {
		        // Any exception yields an empty string instead of partial markup.
		        return "";
		    }
		}
        
		
		
		/* -------------------------------------------------------------- */


		// [hh:mm - hh:mm]
        public class DayHours
        {
            private TimeSpan _from;
            private TimeSpan _to;


            public TimeSpan From
            {
                get
                {
                    return _from;
                }
                set
                {
                    _from = value;
                }
            }


            public TimeSpan To
            {
                get
                {
                    return _to;
                }
                set
                {
                    _to = value;
                }
            }


            public DayHours(string str)
            {
                string[] hours = str.Split('-');
                if (hours.Length == 2)
                {
                    CultureInfo culture = CultureInfo.InvariantCulture;
                    // A failed parse leaves that bound at TimeSpan.Zero. An entry without exactly
                    // one hyphen leaves both bounds at zero, so malformed text reads as a day off.
                    TimeSpan.TryParseExact(hours[0], "g", culture, out _from);
                    TimeSpan.TryParseExact(hours[1], "g", culture, out _to);
                }
            }


            /* -------------------------------------------------------------- */


            public bool RoundTheClock()
            {
                // True only for exactly 0 to 1439 minutes, that is 0:00 to 23:59.
                return _from.TotalMinutes == 0 && _to.TotalMinutes == 24 * 60 - 1;
            }


            public bool DayOff()
            {
                return _from.TotalMinutes == 0 && _to.TotalMinutes == 0;
            }


            public override string ToString()
            {
                return string.Format("{0} - {1}", _from.ToString(@"h\:mm"), _to.ToString(@"h\:mm"));
            }
        }
    }
}
