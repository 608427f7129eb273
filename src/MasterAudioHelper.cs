/*
 * Plays one-shot MasterAudio sounds unless MasterAudioConstants' switch is off; the 2D variant
 * attaches the sound to the main camera's transform instead of one the caller supplies.
 */
using UnityEngine;

public static class MasterAudioHelper 
{
    public static void Play3DSound( string in_soundName, Transform in_transform )
    {
        if( !MasterAudioConstants.SoundsEnabled() ) return;

        MasterAudio.PlaySound3DAtTransformAndForget( in_soundName, in_transform );
    }

    public static void Play2DSound( string in_soundName )
    {
        if( !MasterAudioConstants.SoundsEnabled() ) return;

        MasterAudio.PlaySound3DAtTransformAndForget( in_soundName, MonoSingleton<GameCamera>.@get.viewControl.mainCamera.transform );
    }   

}
