/*
 * Base MonoBehaviour for controls. Awake calls Init, which finds MainControl on the scene object
 * at /Main and creates an action queue. Most other members forward to MainControl for input,
 * sound, progress tags, progress state and stat tracking, so they need Init to have run first.
 * OnOpen, OnResume, OnPause and OnClose are empty here for screens to override.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.InputSystem;

namespace CALRIVAN.Generics
{
  public class Control : MonoBehaviour
  {
    public ActionQueue ActionQueue;

    protected Agents.Main.MainControl MainControl;

    public virtual void OnOpen()
    {
    }

    public virtual void OnResume(ScreenControl.ScreenResult result = null)
    {
    }

    public virtual void OnPause()
    {
    }

    public virtual void OnClose()
    {
    }

    protected virtual void Init()
    {
      // GameObject.Find with a leading slash matches only a root object named Main; if none
      // exists, Find returns null and GetComponent throws a NullReferenceException.
      MainControl = GameObject.Find("/Main").GetComponent<Agents.Main.MainControl>();
      ActionQueue = new ActionQueue("generic action queue of " + gameObject.name, this);
    }

    public virtual InputActionAsset InputActions()
    {
      return MainControl.InputActions();
    }

    public virtual void Awake()
    {
      Init();
    }

    public virtual void PlaySound(string identifier)
    {
      MainControl.PlaySound(identifier);
    }

    public bool TagHasGlobal(string tag)
    {
      return MainControl.GlobalProgress().ContainsTag(tag);
    }

    public void TagAddGlobal(string tag)
    {
      MainControl.GlobalProgress().AddTag(tag);
    }

    public bool TagHasHeist(string tag)
    {
      return MainControl.GlobalProgress().heistProgress.ContainsTag(tag);
    }

    /// <summary>
    /// Writing a heist tag needs an active heist, and run tags need one to read or to write;
    /// otherwise an Exception is thrown.
    /// </summary>
    public void TagAddHeist(string tag)
    {
      if (!MainControl.GlobalProgress().activeHeist)
        throw new Exception("No active heist");

      MainControl.GlobalProgress().heistProgress.AddTag(tag);
    }

    public bool TagHasCurrentRun(string tag)
    {
      if (!MainControl.GlobalProgress().activeHeist)
        throw new Exception("No active heist");

      return MainControl.GlobalProgress().heistProgress.runProgress.ContainsTag(tag);
    }

    public void TagAddRun(string tag)
    {
      if (!MainControl.GlobalProgress().activeHeist)
        throw new Exception("No active heist");

      MainControl.GlobalProgress().heistProgress.runProgress.AddTag(tag);
    }

    public void SaveProgress()
    {
      MainControl.SaveProgress();
    }

    public EventInstance CreateAudioInstance(string eventName)
    {
      return RuntimeManager.CreateInstance(eventName);
    }

    public string GetProgressState(string varName, string defaultValue)
    {
      return MainControl.ProgressState(varName, defaultValue);
    }

    /// <summary>
    /// Adds the key or overwrites it in the current scope's progressStates; reads go through
    /// MainControl.ProgressState with a fallback value.
    /// </summary>
    public void SetProgressState(string varName, string value)
    {
      MainControl.CurrentProgressScope().progressStates[varName] = value;
    }

    public virtual void TrackAchievement(string achievementId, bool commit = true)
    {
      MainControl.TrackAchievement(achievementId, commit);
    }

    public virtual void TrackStat(string statId, bool relative, int value, bool commit = true)
    {
      MainControl.TrackStat(statId, relative, value, commit);
    }
  }
}
