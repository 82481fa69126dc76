// Stand-in for Enviro (sky and weather asset): a working time-of-day clock that advances with game time, and the current weather. Not the real asset.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EnviroTime
{
    public int Seconds, Minutes, Hours = 8, Days = 1, Years = 1;
    public int DaysInYear = 365;
    // Real minutes for one full game day; the default makes one real second one game minute.
    public float cycleLengthInMinutes = 24f;
}

public class EnviroWeatherPreset : ScriptableObject { }

public class EnviroProfile : ScriptableObject { }

[Serializable]
public class EnviroWeather
{
    public EnviroWeatherPreset currentActiveWeatherPreset;
    public List<EnviroWeatherPreset> weatherPresets = new();
}

[Serializable]
public class EnviroDirectLight
{
    public Light Light;
}

// The sky: owns the clock and advances it each frame.
public class EnviroSky : MonoBehaviour
{
    static EnviroSky _instance;
    public static EnviroSky instance
    {
        get
        {
            if (_instance == null) _instance = new GameObject("Enviro Sky").AddComponent<EnviroSky>();
            return _instance;
        }
    }

    public EnviroTime GameTime = new();
    public EnviroWeather Weather = new();
    public EnviroProfile profile;
    public EnviroDirectLight directVolumeLight = new();
    public event Action OnHourPassed, OnDayPassed;

    double secondOfDay = 8 * 3600;   // exact running time, seconds since midnight

    void Awake()
    {
        if (_instance == null || _instance == this) _instance = this;
        if (directVolumeLight.Light == null) directVolumeLight.Light = gameObject.AddComponent<Light>();
        if (Weather.currentActiveWeatherPreset == null)
        {
            Weather.currentActiveWeatherPreset = ScriptableObject.CreateInstance<EnviroWeatherPreset>();
            Weather.currentActiveWeatherPreset.name = "Default";
        }
        FromClock();
    }

    void Update() => Advance(Time.deltaTime);

    // Moves the clock on by dt real seconds at the configured day length.
    public void Advance(float dt)
    {
        if (dt <= 0 || GameTime.cycleLengthInMinutes <= 0) return;
        var hour = GameTime.Hours;
        var day = GameTime.Days;
        FromClock();
        secondOfDay += dt * (86400.0 / (GameTime.cycleLengthInMinutes * 60.0));
        while (secondOfDay >= 86400) { secondOfDay -= 86400; GameTime.Days++; }
        ToClock();
        if (GameTime.Hours != hour || GameTime.Days != day) OnHourPassed?.Invoke();
        if (GameTime.Days != day) OnDayPassed?.Invoke();
    }

    // Picks up values written straight into GameTime.
    void FromClock()
    {
        var whole = GameTime.Hours * 3600 + GameTime.Minutes * 60 + GameTime.Seconds;
        if ((int)secondOfDay != whole) secondOfDay = whole;
    }

    void ToClock()
    {
        var s = (int)secondOfDay;
        GameTime.Hours = s / 3600; GameTime.Minutes = s / 60 % 60; GameTime.Seconds = s % 60;
    }

    public void SetTime(int year, int day, int hour, int minute, int second)
    {
        GameTime.Years = year; GameTime.Days = day;
        GameTime.Hours = Mathf.Clamp(hour, 0, 23); GameTime.Minutes = Mathf.Clamp(minute, 0, 59); GameTime.Seconds = Mathf.Clamp(second, 0, 59);
        secondOfDay = GameTime.Hours * 3600 + GameTime.Minutes * 60 + GameTime.Seconds;
    }

    // Hours past 24 carry into the following days (as when sleeping past midnight).
    public void SetTimeOfDay(float hours)
    {
        var days = Mathf.FloorToInt(hours / 24f);
        GameTime.Days += days;
        secondOfDay = (hours - days * 24f) * 3600.0;
        ToClock();
    }

    public void ApplyProfile(EnviroProfile p) => profile = p;

    public void ChangeWeather(EnviroWeatherPreset preset)
    {
        if (preset != null) Weather.currentActiveWeatherPreset = preset;
    }
}

// The manager the game talks to; it forwards to the sky.
public class EnviroSkyMgr : MonoBehaviour
{
    static EnviroSkyMgr _instance;
    public static EnviroSkyMgr instance
    {
        get
        {
            if (_instance == null) _instance = new GameObject("Enviro Sky Manager").AddComponent<EnviroSkyMgr>();
            return _instance;
        }
    }

    void Awake()
    {
        if (_instance == null || _instance == this) _instance = this;
    }

    static EnviroSky Sky => EnviroSky.instance;

    public event Action OnHourPassed
    {
        add => Sky.OnHourPassed += value;
        remove => Sky.OnHourPassed -= value;
    }

    public event Action OnDayPassed
    {
        add => Sky.OnDayPassed += value;
        remove => Sky.OnDayPassed -= value;
    }

    public EnviroTime Time => Sky.GameTime;
    public EnviroWeather Weather => Sky.Weather;

    public int GetCurrentDay() => Sky.GameTime.Days;
    public int GetCurrentHour() => Sky.GameTime.Hours;
    public int GetCurrentMinute() => Sky.GameTime.Minutes;
    public int GetCurrentSecond() => Sky.GameTime.Seconds;

    public void SetTime(int year, int dayOfYear, int hour, int minute, int second) => Sky.SetTime(year, dayOfYear, hour, minute, second);
    public void SetTimeOfDay(float hours) => Sky.SetTimeOfDay(hours);
    public void SetDays(int days) => Sky.GameTime.Days = days;
    public void ChangeWeather(EnviroWeatherPreset preset) => Sky.ChangeWeather(preset);
}
