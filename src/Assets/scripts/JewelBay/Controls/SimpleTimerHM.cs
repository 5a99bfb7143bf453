/*
 * Counts an integer number of seconds down once per real-time second, shows the remainder as hours
 * and minutes in a label, and raises events on start, tick, pause, resume, stop and timeout.
 * _isActive guards each public entry point, so starting a running timer or pausing an idle one
 * does nothing. A start can be deferred until the next OnEnable. Disabling a running timer pauses
 * it, and the _wasDisabled flag makes the next OnEnable resume it. An appear tween plays forward
 * on start and in reverse on stop or timeout.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.scripts.JewelBay.Controls
{
  public class SimpleTimerHM : MonoBehaviour 
  {
    public UILabel _timerLabel = null;
    public UITweener _appearTween = null;

    /// <summary>
    /// Seconds to count from. It is copied into _actualTimerValue on every start, but not on
    /// resume.
    /// </summary>
    public int _startingTime;
    public string _localizationKey;

    protected bool _isActive = false;
    protected bool _startOnEnable = false;
    protected bool _wasDisabled = false;
    protected int _actualTimerValue = 0;
    /// <summary>
    /// Two format slots, filled with zero-padded hours and minutes. Awake replaces it with the
    /// localized text when the key exists.
    /// </summary>
    protected string _labelTemplate = "{0}:{1}";

    private Coroutine _timerCoroutine;

    public event Action<SimpleTimerHM, int> TimerStarted = null;
    public event Action<SimpleTimerHM, int> TimerTicked = null;
    public event Action<SimpleTimerHM, int> TimerPaused = null;
    public event Action<SimpleTimerHM, int> TimerResumed = null;
    public event Action<SimpleTimerHM> TimerStopped = null;
    public event Action<SimpleTimerHM> TimerTimedOut = null;

    public bool IsActive
    {
      get{ return _isActive; }
    }

    public int TimerValue
    {
      get{ return _actualTimerValue; }
    }

    /// <summary>
    /// Only sets a flag. The countdown begins in the next OnEnable, so calling this on an object
    /// that is already enabled waits until it is disabled and enabled again.
    /// </summary>
    public virtual void StartTimerOnEnable()
    {
      if (_isActive)
        return;

      _startOnEnable = true;
    }

    public virtual void StartTimerOnEnable(int startingTime)
    {
      if (_isActive)
        return;

      _startingTime = startingTime;
      StartTimerOnEnable();
    }

    public virtual void StartTimer()
    {
      if (_isActive)
        return;

      _isActive = true;
      _actualTimerValue = _startingTime;
      ShowTimer();

      if (TimerStarted != null)
        TimerStarted(this, _actualTimerValue);

      // The handle is kept so that PauseTimer and StopTimer can end this coroutine.
      _timerCoroutine = StartCoroutine(TimerCoroutine());
    }

    public virtual void StartTimer(int startingTime)
    {
      if (_isActive)
        return;

      _startingTime = startingTime;
      StartTimer();
    }

    public virtual void PauseTimer()
    {
      if (!_isActive)
        return;

      _isActive = false;
      if (_timerCoroutine != null)
        StopCoroutine(_timerCoroutine);

      if (TimerPaused != null)
        TimerPaused(this, _actualTimerValue);
    }

    /// <summary>
    /// Keeps the current value instead of reloading _startingTime. If the value is already 0, the
    /// coroutine times out at once.
    /// </summary>
    public virtual void ResumeTimer()
    {
      if (_isActive)
        return;

      _isActive = true;

      if (TimerResumed != null)
        TimerResumed(this, _actualTimerValue);

      _timerCoroutine = StartCoroutine(TimerCoroutine());
    }

    public virtual void StopTimer()
    {
      if (!_isActive)
      {
        // Clearing this even when idle means a timer paused by OnDisable and then stopped will not
        // resume on the next OnEnable.
        _wasDisabled = false;
        return;
      }

      _isActive = false;
      if (_timerCoroutine != null)
        StopCoroutine(_timerCoroutine);

      if (TimerStopped != null)
        TimerStopped(this);

      HideTimer();
    }

    protected virtual void ActualStartOnEnable()
    {
      if (_isActive || !_startOnEnable)
        return;

      _startOnEnable = false;
      _isActive = true;
      _actualTimerValue = _startingTime;
      ShowTimer();

      if (TimerStarted != null)
        TimerStarted(this, _actualTimerValue);

      _timerCoroutine = StartCoroutine(TimerCoroutine());
    }

    protected virtual void Awake()
    {
      if (_localizationKey != null && Localization.Exists(_localizationKey))
      {
        _labelTemplate = Localization.Get(_localizationKey);
      }
    }

    protected virtual void OnEnable()
    {
      // A resume after a disable-pause takes priority over a pending start-on-enable.
      if (_wasDisabled)
      {
        ResumeTimer();
        _wasDisabled = false;
      }
      else if (_startOnEnable)
      {
        ActualStartOnEnable();
      }
    }

    protected virtual void OnDisable()
    {
      if (_isActive)
      {
        PauseTimer();
        _wasDisabled = true;
      }
    }

    protected virtual IEnumerator TimerCoroutine()
    {
      // The value drops before the first wait, so the first tick fires immediately. Starting from
      // 3 ticks 2 at once, 1 after 1 s and 0 after 2 s, then times out after 3 s.
      while (_actualTimerValue > 0 && _isActive)
      {
        _actualTimerValue--;

        if (TimerTicked != null)
          TimerTicked(this, _actualTimerValue);

        UpdateLabel();
        // Real-time waiting ignores Time.timeScale, so the timer keeps counting while the game is
        // slowed or frozen that way.
        yield return new WaitForSecondsRealtime(1f);
      }

      // The _isActive check keeps a timer that was paused or stopped from timing out.
      if (_actualTimerValue <= 0 && _isActive)
      {
        TimeOut();
      }
    }

    protected virtual void TimeOut()
    {
      _isActive = false;

      if (TimerTimedOut != null)
        TimerTimedOut(this);

      HideTimer();
    }

    #region UI

    protected virtual void ShowTimer()
    {
      if (_appearTween == null)
        return;

      // A tween on an inactive object would not run, so the object is activated first.
      if (!_appearTween.gameObject.activeSelf)
        _appearTween.gameObject.SetActive(true);

      _appearTween.enabled = true;
      _appearTween.PlayForward();
    }

    protected virtual void HideTimer()
    {
      if (_appearTween == null)
        return;

      _appearTween.enabled = true;
      _appearTween.PlayReverse();
    }

    protected virtual void UpdateLabel()
    {
      _timerLabel.text = GetTimerString();
    }

    /// <summary>
    /// Minutes are rounded up by adding 1. For 3725 s: hours is 1, the remainder is 125, and
    /// minutes is 2 + 1 = 3, giving "01:03". For 3599 s the minutes reach 60, so they roll into the
    /// hour as "01:00".
    /// </summary>
    protected virtual string GetTimerString()
    {
      var hours = _actualTimerValue / 3600;
      var seconds = _actualTimerValue - hours * 3600;
      var minutes = seconds / 60 + 1;
      if (minutes > 59)
      {
        hours++;
        minutes = 0;
      }
      var result = string.Format(_labelTemplate, hours.ToString("D2"), minutes.ToString("D2"));
      return result;
    }

    #endregion
  }
}
