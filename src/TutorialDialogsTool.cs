/*
 * Shows a tutorial form, hooking its close, OK and force-close callbacks when the form is added
 * and unhooking them on removal. After a successful base show request, a positive form Delay
 * starts a coroutine job that waits and then shows the form. With no delay, the message is only
 * refreshed. When the intro feature is on, the delayed job ends at once, and the form is shown
 * when the app reports the intro as completed. Closing hands the form's CutScene to any parent
 * tool and then destroys this tool.
 */
using System.Collections;
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

public class TutorialDialogsTool : ToolBase
{
    /// <summary>
    /// Held so that a newer show request or Destroy can kill a pending wait.
    /// </summary>
    private Job _delayToShowFormJob;

    public TutorialDialogsTool( MapView view ) : base( view, true )
    {
        CameraCallbacksHere = true;
    }

    protected override void Initialize()
    {
        if ( Feature.Intro() )
        {
            App.get.IntroCompletedCallback += ShowTutorialMessage;
        }
    }

    protected override void UnsubscribeToEvents()
    {
        if ( App.isInstantinated )
        {
            // Skipped when no App instance exists.
            App.get.IntroCompletedCallback -= ShowTutorialMessage;
        }
    }

    public override void AddForm( string type )
    {
        if ( type == typeof ( FormTutorial ).Name )
        {
            var tutorialForm = GUIBehaviour.get.FindForm<FormTutorial>();

            // Close and force-close share one handler.
            tutorialForm.OnCloseClickedCallback += CloseFormWithParamsHandler;
            tutorialForm.OnOkCallback += OkFormWithParamsHandler;
            tutorialForm.OnForceCloseClickedCallback += CloseFormWithParamsHandler;

            Forms.Add( tutorialForm );
        }
    }

    public override void AddAllForms()
    {
        AddForm( typeof ( FormTutorial ).Name );
    }

    public override void RemoveAllForms()
    {
        var tutorialForm = FindForm<FormTutorial>();

        if ( tutorialForm != null )
        {
            tutorialForm.OnCloseClickedCallback -= CloseFormWithParamsHandler;
            tutorialForm.OnOkCallback -= OkFormWithParamsHandler;
            tutorialForm.OnForceCloseClickedCallback -= CloseFormWithParamsHandler;
        }
    }

    public override bool ShowGUIHandler( string className, Dictionary<string, object> params_ )
    {
        var res = base.ShowGUIHandler( className, params_ );

        if ( res )
        {
            var tutorialForm = FindForm<FormTutorial>();

            if ( tutorialForm != null )
            {
                if ( tutorialForm.Delay > 0 )
                {
                    // Only one wait runs at a time. With a Delay of 2 and two requests 1s apart,
                    // the form appears 2s after the second request.
                    KillDelayJob();

                    _delayToShowFormJob = new Job( DelayJobRoutine() );
                }
                else
                {
                    // Without a delay, the message is refreshed here without calling ShowForm.
                    tutorialForm.UpdateDynamicMessage();
                }
            }
        }

        return res;
    }
    
    private IEnumerator DelayJobRoutine()
    {
        if ( Feature.Intro() )
        {
            // With the intro on, ShowTutorialMessage shows the form instead.
            yield break;
        }
        var form = FindForm<FormTutorial>();

        if ( form != null )
        {
            float started = Time.time;
            
            // Polls once per frame and rereads Delay on each check.
            while (Time.time - started < form.Delay )
            {
                yield return null;
            }
            
            ShowForm( form );
            form.UpdateDynamicMessage();
        }
    }

    private void ShowTutorialMessage()
    {
        var form = FindForm<FormTutorial>();

        if ( form != null )
        {
            ShowForm( form );
            form.UpdateDynamicMessage();
        }
    }

    private void KillDelayJob()
    {
        if ( _delayToShowFormJob != null && _delayToShowFormJob.running )
        {
            _delayToShowFormJob.kill();
        }
    }

    public override void Destroy( bool stopAllJobs = false )
    {
        // Killed before base teardown so the pending job cannot later show this tool's form.
        KillDelayJob();

        base.Destroy( stopAllJobs );
    }

    protected override void OnCloseMessage()
    {
        if ( ParentTool != null )
        {
	        FormTutorial form = FindForm<FormTutorial>();

	        if ( form != null )
	        {
		        // Passes the form's CutScene to the parent before this tool destroys itself.
		        ParentTool.UpdateCutScene( form.CutScene );
	        }
        }
        
        Destroy();
    }
}
