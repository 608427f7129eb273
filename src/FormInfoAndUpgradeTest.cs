/*
 * When enabled, loads a prefab from Resources, instantiates it as the object rendered by Model,
 * and plays the Cutscene found among its children. Disabling the form skips that cutscene. The
 * close message also skips it and then deactivates the form widget.
 */
using PureGUI;
using System.Linq;
using CinemaDirector;
using UnityEngine;

public class FormInfoAndUpgradeTest : PureForm
{
    public PureRenderer3DSetup Model;

    private Cutscene scene;

    private void Setup()
    {
        var unitPrefab = Resources.Load("Icons/AirStrike");
        if (unitPrefab!= null)
        {
            var unitModel = Instantiate(unitPrefab) as GameObject;
            if (unitModel !=null)
            {
                Model.ObjectToRender = unitModel;
                // Scene can stay null if the prefab has no Cutscene child; Play and Stop check for
                // null before using it.
                this.scene =  unitModel.GetComponentInChildren<Cutscene>();
                this.Play();
            }
        }
    }

    private void OnEnable()
    {
        Setup();
    }

    private void Play()
    {
        if (this.scene != null)
        {
            this.scene.Play();
        }
    }
    
    private void Stop()
    {
        if (this.scene!=null)
        {
            this.scene.Skip();
        }
    }

    private void OnDisable()
    {
        fxLog.Warn(this, "OnDisable");
        Stop();
    }


    private void Close_PureMessage(object sender)
    {
        fxLog.Warn(this, "Click_PureMessage");
        Stop();
        Widget.Active = false;
    }

    
}
