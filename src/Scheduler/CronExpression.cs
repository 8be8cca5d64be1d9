/*
 * Gives each member a fixed cron schedule through a CronStringValue attribute, so code holding a
 * member can read the attribute to get the cron text. Strings with five fields read minute, hour,
 * day of month, month, day of week. Strings with six fields put a seconds field in front, as in
 * common six-field cron formats, so whatever parses these values has to accept both lengths.
 * Members have no explicit numbers and take 0, 1, 2 and so on in declaration order, so inserting
 * or reordering a member changes the numeric value of every member after it.
 */
namespace Valmedex.Corelib.Scheduler;

public enum CronExpression
{
    /// <summary>
    /// Six fields with a star in every slot, including seconds, so this fires once every second.
    /// </summary>
    [CronStringValue("* * * * * *")]
    EVERY_SECOND,
    [CronStringValue("*/5 * * * * *")]
    EVERY_5_SECONDS,
    [CronStringValue("*/10 * * * * *")]
    EVERY_10_SECONDS,
    [CronStringValue("*/30 * * * * *")]
    EVERY_30_SECONDS, 
    [CronStringValue("*/1 * * * *")]
    EVERY_MINUTE,
    [CronStringValue("*/5 * * * *")]
    EVERY_5_MINUTES,
    [CronStringValue("*/10 * * * *")]
    EVERY_10_MINUTES,
    [CronStringValue("*/15 * * * *")]
    EVERY_15_MINUTES,
    [CronStringValue("*/30 * * * *")]
    EVERY_30_MINUTES,
    /// <summary>
    /// Hourly entries fix the minute and leave the hour open: 0 fires at 01:00, 02:00 and so on,
    /// and 15 fires at 01:15, 02:15 and so on.
    /// </summary>
    [CronStringValue("0 * * * *")]
    EVERY_HOUR,
    [CronStringValue("15 * * * *")]
    EVERY_HOUR_AT_15_MINUTES,
    [CronStringValue("30 * * * *")]
    EVERY_HOUR_AT_30_MINUTES,
    [CronStringValue("45 * * * *")]
    EVERY_HOUR_AT_45_MINUTES,
    /// <summary>
    /// EVERY_2ND_HOUR below carries this same string, so two members resolve to one schedule and
    /// mapping the string back to a member is ambiguous.
    /// </summary>
    [CronStringValue("0 */2 * * *")]
    EVERY_2_HOURS,
    [CronStringValue("0 */3 * * *")]
    EVERY_3_HOURS,
    [CronStringValue("0 */4 * * *")]
    EVERY_4_HOURS,
    [CronStringValue("0 */5 * * *")]
    EVERY_5_HOURS,
    [CronStringValue("0 */6 * * *")]
    EVERY_6_HOURS,
    [CronStringValue("0 */7 * * *")]
    EVERY_7_HOURS,
    [CronStringValue("0 */8 * * *")]
    EVERY_8_HOURS,
    [CronStringValue("0 */9 * * *")]
    EVERY_9_HOURS,
    [CronStringValue("0 */10 * * *")]
    EVERY_10_HOURS,
    [CronStringValue("0 */11 * * *")]
    EVERY_11_HOURS,
    [CronStringValue("0 */12 * * *")]
    EVERY_12_HOURS,
    /// <summary>
    /// Daily entries fix the minute and then the hour in 24-hour time; for example 15 13 means
    /// 13:15, so the PM names use hours 12 through 23.
    /// </summary>
    [CronStringValue("0 1 * * *")]
    EVERY_DAY_AT_1AM, 
    [CronStringValue("15 1 * * *")]
    EVERY_DAY_AT_1_15AM,
    [CronStringValue("30 1 * * *")]
    EVERY_DAY_AT_1_30AM,
    [CronStringValue("45 1 * * *")]
    EVERY_DAY_AT_1_45AM,
    [CronStringValue("0 2 * * *")]
    EVERY_DAY_AT_2AM,
    [CronStringValue("15 2 * * *")]
    EVERY_DAY_AT_2_15AM,
    [CronStringValue("30 2 * * *")]
    EVERY_DAY_AT_2_30AM,
    [CronStringValue("45 2 * * *")]
    EVERY_DAY_AT_2_45AM,
    [CronStringValue("0 3 * * *")]
    EVERY_DAY_AT_3AM,
    [CronStringValue("15 3 * * *")]
    EVERY_DAY_AT_3_15AM,
    [CronStringValue("30 3 * * *")]
    EVERY_DAY_AT_3_30AM,
    [CronStringValue("45 3 * * *")]
    EVERY_DAY_AT_3_45AM,
    [CronStringValue("0 4 * * *")]
    EVERY_DAY_AT_4AM,
    [CronStringValue("15 4 * * *")]
    EVERY_DAY_AT_4_15AM,
    [CronStringValue("30 4 * * *")]
    EVERY_DAY_AT_4_30AM,
    [CronStringValue("45 4 * * *")]
    EVERY_DAY_AT_4_45AM,
    [CronStringValue("0 5 * * *")]
    EVERY_DAY_AT_5AM,
    [CronStringValue("15 5 * * *")]
    EVERY_DAY_AT_5_15AM,
    [CronStringValue("30 5 * * *")]
    EVERY_DAY_AT_5_30AM,
    [CronStringValue("45 5 * * *")]
    EVERY_DAY_AT_5_45AM,
    [CronStringValue("0 6 * * *")]
    EVERY_DAY_AT_6AM,
    [CronStringValue("15 6 * * *")]
    EVERY_DAY_AT_6_15AM,
    [CronStringValue("30 6 * * *")]
    EVERY_DAY_AT_6_30AM,
    [CronStringValue("45 6 * * *")]
    EVERY_DAY_AT_6_45AM,
    [CronStringValue("0 7 * * *")]
    EVERY_DAY_AT_7AM,
    [CronStringValue("15 7 * * *")]
    EVERY_DAY_AT_7_15AM,
    [CronStringValue("30 7 * * *")]
    EVERY_DAY_AT_7_30AM,
    [CronStringValue("45 7 * * *")]
    EVERY_DAY_AT_7_45AM,
    [CronStringValue("0 8 * * *")]
    EVERY_DAY_AT_8AM,
    [CronStringValue("15 8 * * *")]
    EVERY_DAY_AT_8_15AM,
    [CronStringValue("30 8 * * *")]
    EVERY_DAY_AT_8_30AM,
    [CronStringValue("45 8 * * *")]
    EVERY_DAY_AT_8_45AM,
    [CronStringValue("0 9 * * *")]
    EVERY_DAY_AT_9AM,
    [CronStringValue("15 9 * * *")]
    EVERY_DAY_AT_9_15AM,
    [CronStringValue("30 9 * * *")]
    EVERY_DAY_AT_9_30AM,
    [CronStringValue("45 9 * * *")]
    EVERY_DAY_AT_9_45AM,
    [CronStringValue("0 10 * * *")]
    EVERY_DAY_AT_10AM,
    [CronStringValue("15 10 * * *")]
    EVERY_DAY_AT_10_15AM,
    [CronStringValue("30 10 * * *")]
    EVERY_DAY_AT_10_30AM,
    [CronStringValue("45 10 * * *")]
    EVERY_DAY_AT_10_45AM,
    [CronStringValue("0 11 * * *")]
    EVERY_DAY_AT_11AM,
    [CronStringValue("15 11 * * *")]
    EVERY_DAY_AT_11_15AM,
    [CronStringValue("30 11 * * *")]
    EVERY_DAY_AT_11_30AM,
    [CronStringValue("45 11 * * *")]
    EVERY_DAY_AT_11_45AM,
    [CronStringValue("0 12 * * *")]
    EVERY_DAY_AT_NOON,
    [CronStringValue("15 12 * * *")]
    EVERY_DAY_AT_12_15PM,
    [CronStringValue("30 12 * * *")]
    EVERY_DAY_AT_12_30PM,
    [CronStringValue("45 12 * * *")]
    EVERY_DAY_AT_12_45PM,
    [CronStringValue("0 13 * * *")]
    EVERY_DAY_AT_1PM,
    [CronStringValue("15 13 * * *")]
    EVERY_DAY_AT_1_15PM,
    [CronStringValue("30 13 * * *")]
    EVERY_DAY_AT_1_30PM,
    [CronStringValue("45 13 * * *")]
    EVERY_DAY_AT_1_45PM,
    [CronStringValue("0 14 * * *")]
    EVERY_DAY_AT_2PM,
    [CronStringValue("15 14 * * *")]
    EVERY_DAY_AT_2_15PM,
    [CronStringValue("30 14 * * *")]
    EVERY_DAY_AT_2_30PM,
    [CronStringValue("45 14 * * *")]
    EVERY_DAY_AT_2_45PM,
    [CronStringValue("0 15 * * *")]
    EVERY_DAY_AT_3PM,
    [CronStringValue("15 15 * * *")]
    EVERY_DAY_AT_3_15PM,
    [CronStringValue("30 15 * * *")]
    EVERY_DAY_AT_3_30PM,
    [CronStringValue("45 15 * * *")]
    EVERY_DAY_AT_3_45PM,
    [CronStringValue("0 16 * * *")]
    EVERY_DAY_AT_4PM,
    [CronStringValue("15 16 * * *")]
    EVERY_DAY_AT_4_15PM,
    [CronStringValue("30 16 * * *")]
    EVERY_DAY_AT_4_30PM,
    [CronStringValue("45 16 * * *")]
    EVERY_DAY_AT_4_45PM,
    [CronStringValue("0 17 * * *")]
    EVERY_DAY_AT_5PM,
    [CronStringValue("15 17 * * *")]
    EVERY_DAY_AT_5_15PM,
    [CronStringValue("30 17 * * *")]
    EVERY_DAY_AT_5_30PM,
    [CronStringValue("45 17 * * *")]
    EVERY_DAY_AT_5_45PM,
    [CronStringValue("0 18 * * *")]
    EVERY_DAY_AT_6PM,
    [CronStringValue("15 18 * * *")]
    EVERY_DAY_AT_6_15PM,
    [CronStringValue("30 18 * * *")]
    EVERY_DAY_AT_6_30PM,
    [CronStringValue("45 18 * * *")]
    EVERY_DAY_AT_6_45PM,
    [CronStringValue("0 19 * * *")]
    EVERY_DAY_AT_7PM,
    [CronStringValue("15 19 * * *")]
    EVERY_DAY_AT_7_15PM,
    [CronStringValue("30 19 * * *")]
    EVERY_DAY_AT_7_30PM,
    [CronStringValue("45 19 * * *")]
    EVERY_DAY_AT_7_45PM,
    [CronStringValue("0 20 * * *")]
    EVERY_DAY_AT_8PM,
    [CronStringValue("15 20 * * *")]
    EVERY_DAY_AT_8_15PM,
    [CronStringValue("30 20 * * *")]
    EVERY_DAY_AT_8_30PM,
    [CronStringValue("45 20 * * *")]
    EVERY_DAY_AT_8_45PM,
    [CronStringValue("0 21 * * *")]
    EVERY_DAY_AT_9PM,
    [CronStringValue("15 21 * * *")]
    EVERY_DAY_AT_9_15PM,
    [CronStringValue("30 21 * * *")]
    EVERY_DAY_AT_9_30PM,
    [CronStringValue("45 21 * * *")]
    EVERY_DAY_AT_9_45PM,
    [CronStringValue("0 22 * * *")]
    EVERY_DAY_AT_10PM,
    [CronStringValue("15 22 * * *")]
    EVERY_DAY_AT_10_15PM,
    [CronStringValue("30 22 * * *")]
    EVERY_DAY_AT_10_30PM,
    [CronStringValue("45 22 * * *")]
    EVERY_DAY_AT_10_45PM,
    [CronStringValue("0 23 * * *")]
    EVERY_DAY_AT_11PM,
    [CronStringValue("15 23 * * *")]
    EVERY_DAY_AT_11_15PM,
    [CronStringValue("30 23 * * *")]
    EVERY_DAY_AT_11_30PM,
    [CronStringValue("45 23 * * *")]
    EVERY_DAY_AT_11_45PM,
    /// <summary>
    /// Hour 0 is midnight. These four entries close the daily block rather than opening it, so
    /// their numeric values come after the one for 11:45 PM.
    /// </summary>
    [CronStringValue("0 0 * * *")]
    EVERY_DAY_AT_MIDNIGHT,
    [CronStringValue("15 0 * * *")]
    EVERY_DAY_AT_12_15AM,
    [CronStringValue("30 0 * * *")]
    EVERY_DAY_AT_12_30AM,
    [CronStringValue("45 0 * * *")]
    EVERY_DAY_AT_12_45AM,
    /// <summary>
    /// In the usual cron numbering day-of-week 0 is Sunday, so this fires at 00:00 each Sunday.
    /// </summary>
    [CronStringValue("0 0 * * 0")]
    EVERY_WEEK,
    /// <summary>
    /// 6,0-3 lists Saturday and then Sunday through Wednesday, five days in all; every WEEKDAY_AT
    /// entry below uses the same day field.
    /// </summary>
    [CronStringValue("0 0 * * 6,0-3")]
    EVERY_WEEKDAY,
    /// <summary>
    /// 4,5 is Thursday and Friday, the two days left out of the 6,0-3 list above.
    /// </summary>
    [CronStringValue("0 0 * * 4,5")]
    EVERY_WEEKEND,
    /// <summary>
    /// Day-of-month 1 with any month gives 00:00 on the first of every month; the next entry runs
    /// on the same day at 12:00.
    /// </summary>
    [CronStringValue("0 0 1 * *")]
    EVERY_1ST_DAY_OF_MONTH_AT_MIDNIGHT,
    [CronStringValue("0 12 1 * *")]
    EVERY_1ST_DAY_OF_MONTH_AT_NOON,
    /// <summary>
    /// This is the same string as EVERY_2_HOURS, so both members run at hours 0, 2, and so on
    /// through 22.
    /// </summary>
    [CronStringValue("0 */2 * * *")]
    EVERY_2ND_HOUR,
    /// <summary>
    /// 1-23/2 steps by two from hour 1, giving 1, 3, 5 and so on through 23: twelve runs a day,
    /// each at minute 0.
    /// </summary>
    [CronStringValue("0 1-23/2 * * *")]
    EVERY_2ND_HOUR_FROM_1AM_THROUGH_11PM,
    [CronStringValue("0 0 1 */2 *")]
    EVERY_2ND_MONTH,
    [CronStringValue("0 0 1 */3 *")]
    EVERY_QUARTER,
    [CronStringValue("0 0 1 */6 *")]
    EVERY_6_MONTHS,
    [CronStringValue("0 0 1 1 *")]
    EVERY_YEAR,
    [CronStringValue("0 */30 9-17 * * *")]
    EVERY_30_MINUTES_BETWEEN_9AM_AND_5PM,
    /// <summary>
    /// With hours 9-18 and minutes 0 and 30, the last run of the day is 18:30; the next entry, with
    /// hours 10-19, ends at 19:30.
    /// </summary>
    [CronStringValue("0 */30 9-18 * * *")]
    EVERY_30_MINUTES_BETWEEN_9AM_AND_6PM,
    [CronStringValue("0 */30 10-19 * * *")]
    EVERY_30_MINUTES_BETWEEN_10AM_AND_7PM,
    /// <summary>
    /// Every second of hours 0 through 7, from 00:00:00 to 07:59:59, which is 28,800 runs a day.
    /// </summary>
    [CronStringValue("*/1 * 0-7 * * *")]
    EVERY_SECONDS_BETWEEN_0AM_AND_8AM,
    /// <summary>
    /// Five-field weekday entries run at minute 0 of the given hour on the five days in 6,0-3.
    /// </summary>
    [CronStringValue("0 1 * * 6,0-3")]
    WEEKDAY_AT_1AM,
    [CronStringValue("0 2 * * 6,0-3")]
    WEEKDAY_AT_2AM,
    [CronStringValue("0 3 * * 6,0-3")]
    WEEKDAY_AT_3AM,
    [CronStringValue("0 4 * * 6,0-3")]
    WEEKDAY_AT_4AM,
    [CronStringValue("0 5 * * 6,0-3")]
    WEEKDAY_AT_5AM,
    [CronStringValue("0 6 * * 6,0-3")]
    WEEKDAY_AT_6AM,
    [CronStringValue("0 7 * * 6,0-3")]
    WEEKDAY_AT_7AM,
    [CronStringValue("0 8 * * 6,0-3")]
    WEEKDAY_AT_8AM,
    [CronStringValue("0 9 * * 6,0-3")]
    WEEKDAY_AT_9AM,
    /// <summary>
    /// Unlike its neighbours this has six fields: second 0, minute 30, hour 9, so it runs at
    /// 09:30:00 on the same five days.
    /// </summary>
    [CronStringValue("0 30 9 * * 6,0-3")]
    WEEKDAY_AT_09_30AM,
    [CronStringValue("0 10 * * 6,0-3")]
    WEEKDAY_AT_10AM,
    [CronStringValue("0 11 * * 6,0-3")]
    WEEKDAY_AT_11AM,
    /// <summary>
    /// This also has six fields and runs at 11:30:00 on the same five days.
    /// </summary>
    [CronStringValue("0 30 11 * * 6,0-3")]
    WEEKDAY_AT_11_30AM,
    /// <summary>
    /// Hour 12 is noon; the entries after this use hours 13 through 23 for the PM names.
    /// </summary>
    [CronStringValue("0 12 * * 6,0-3")]
    WEEKDAY_AT_12PM,
    [CronStringValue("0 13 * * 6,0-3")]
    WEEKDAY_AT_1PM,
    [CronStringValue("0 14 * * 6,0-3")]
    WEEKDAY_AT_2PM,
    [CronStringValue("0 15 * * 6,0-3")]
    WEEKDAY_AT_3PM,
    [CronStringValue("0 16 * * 6,0-3")]
    WEEKDAY_AT_4PM,
    [CronStringValue("0 17 * * 6,0-3")]
    WEEKDAY_AT_5PM,
    [CronStringValue("0 18 * * 6,0-3")]
    WEEKDAY_AT_6PM,
    [CronStringValue("0 19 * * 6,0-3")]
    WEEKDAY_AT_7PM,
    [CronStringValue("0 20 * * 6,0-3")]
    WEEKDAY_AT_8PM,
    [CronStringValue("0 21 * * 6,0-3")]
    WEEKDAY_AT_9PM,
    [CronStringValue("0 22 * * 6,0-3")]
    WEEKDAY_AT_10PM,
    [CronStringValue("0 23 * * 6,0-3")]
    WEEKDAY_AT_11PM
}
