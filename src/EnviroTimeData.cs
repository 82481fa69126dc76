/*
 * Holds one moment of game time as plain serializable integer fields for year, day, hour, minute
 * and second. It can be filled from explicit values, left at zero by the empty constructor, or
 * copied from an EnviroTime, and ToString prints each field as "name: value".
 */
using System;
using UnityEngine;

[Serializable]
public sealed class EnviroTimeData
{
    public int year;
    public int dayOfYear;
    public int days;
    public int hour;
    public int minute;
    public int seconds;
    
    #region Constructor
    
    public EnviroTimeData(int year, int dayOfYear, int days, int hour, int minute, int seconds)
    {
        this.year = year;
        this.dayOfYear = dayOfYear;
        this.days = days;
        this.hour = hour;
        this.minute = minute;
        this.seconds = seconds;
    }
    
    public EnviroTimeData()
    {
    }
    
    /// <summary>
    /// Takes a snapshot of the EnviroTime's current values; both dayOfYear and days receive its
    /// Days value.
    /// </summary>
    public EnviroTimeData(EnviroTime enviroTime)
    {
        year = enviroTime.Years;
        dayOfYear = enviroTime.Days;
        days = enviroTime.Days;
        hour = enviroTime.Hours;
        minute = enviroTime.Minutes;
        seconds = enviroTime.Seconds;
    }
    #endregion
    
    #region Public Functions
    public override string ToString()
    {
        return $"{nameof(year)}: {year}, {nameof(dayOfYear)}: {dayOfYear}, {nameof(days)}: {days}, {nameof(hour)}: {hour}, {nameof(minute)}: {minute}, {nameof(seconds)}: {seconds}";
    }
    
    #endregion
}
