using UnityEngine;

/// <summary>
/// Interface used by objects to receive any custom event of custom events controller,
/// sent by other objects
/// </summary>
public interface ICustomEventReceiver
{
    /// <summary>
    /// Used to check if subscribed event has been defined in custom event controller
    /// </summary>
    void CheckForIllegalCustomEvents();

    /// <summary>
    /// Called by the CustomEventController if received a notification of an event subscribed by the object
    /// </summary>
    /// <param name="customEventName">CustomEvent name</param>
    /// <param name="originPoint">Origin point of the sender, usually its position</param>
    void ReceiveEvent(string customEventName, Vector3 originPoint);

    /// <summary>
    /// Checks if the receiver has subscribed to the custom event given
    /// </summary>
    /// <param name="customEventName">CustomEvent name</param>
    /// <returns>True if the custom event has been subscribed</returns>
    bool SubscribesToEvent(string customEventName);

    /// <summary>
    /// Called on object enable to register itself to the subscribed custom event notifications from sender objects
    /// </summary> 
    void RegisterReceiver();

    /// <summary>
    /// Called on object disable to remove itself to the subscribed custom event notifications from sender objects
    /// </summary>
    void UnregisterReceiver();
}
