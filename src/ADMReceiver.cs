using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

/// <summary>
/// Interface for ADM.Android
/// </summary>
public static class ADM
{
    const string CLASS_NAME = "com.welsanix.beattheintro.AdmManager";

    static readonly AndroidJavaClass JavaClass = null;
    static ADMReceiver _receiver = null;

    // ------------------------------------------
    // internal methods
    // ------------------------------------------

    // static constructor
    static ADM()
    {
        // If the Java class can't be loaded, JavaClass stays null and every native call below
        // returns early with a default.
        try
        {
            JavaClass = new AndroidJavaClass(CLASS_NAME);
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }
    }

    // ------------------------------------------
    // public methods
    // ------------------------------------------

    /// <summary>
    /// Registers the device for ADM push messages.
    /// </summary>
    public static void Initialize()
    {
        if(null == JavaClass) { return; }

        EnableNativeLog(true);

        // Runs once per process. The receiver GameObject takes the name the native side reports
        // for its callbacks, so it must exist before init is called.
        if(null == _receiver)
        {
            var gObj = new GameObject();
            _receiver = gObj.AddComponent<ADMReceiver>();
            _receiver.name = JavaClass.CallStatic<string>("getMessageReceiver");
            JavaClass.CallStatic("init");
        }
    }

    /// <summary>
    /// Un-registers the device for ADM push messages.
    /// </summary>
    public static void Unregister()
    {
        if(null == JavaClass) { return; }

        JavaClass.CallStatic("unregister");
    }

    /// <summary>
    /// Checks whether the device is registered for ADM push messages.
    /// </summary>
    /// <returns><c>true</c>, if registered, <c>false</c> otherwise.</returns>
    public static bool IsRegistered()
    {
        if(null == JavaClass) { return false; }

        return JavaClass.CallStatic<bool>("isRegistered");
    }

    /// <summary>
    /// Gets the registration identifier.
    /// </summary>
    /// <returns>The registration identifier.</returns>
    public static string GetRegistrationId()
    {
        if(null == JavaClass) { return null; }

        return JavaClass.CallStatic<string>("getRegistrationId");
    }

    /// <summary>
    /// Sets the error callback.
    /// </summary>
    /// <param name="onError">On error.</param>
    public static void SetErrorCallback(Action<string> onError)
    {
        // Each setter replaces the static handler, and null silences that callback.
        ADMReceiver._onError = onError;
    }

    /// <summary>
    /// Sets the message callback.
    /// </summary>
    /// <param name="onMessage">On message.</param>
    public static void SetMessageCallback(Action<Dictionary<string,object>> onMessage)
    {
        ADMReceiver._onMessage = onMessage;
    }

    /// <summary>
    /// Sets the registered callback.
    /// </summary>
    /// <param name="onRegistered">On registered.</param>
    public static void SetRegisteredCallback(Action<string> onRegistered)
    {
        ADMReceiver._onRegistered = onRegistered;
    }

    /// <summary>
    /// Sets the unregistered callback.
    /// </summary>
    /// <param name="onUnregistered">On unregistered.</param>
    public static void SetUnregisteredCallback(Action<string> onUnregistered)
    {
        ADMReceiver._onUnregistered = onUnregistered;
    }

    /// <summary>
    /// Enable or disable ADM native plugin's log.
    /// </summary>
    /// <param name="isEnabled">If set to <c>true</c> is enabled.</param>
    public static void EnableNativeLog(bool isEnabled)
    {
        if(null == JavaClass) { return; }

        JavaClass.CallStatic("setLogEnabled", isEnabled);
    }

    /// <summary>
    /// Enable or disable ADM service's notification.
    /// </summary>
    /// <param name="isEnabled">If set to <c>true</c> is enabled.</param>
    public static void EnableAndroidNotifications(bool isEnabled)
    {
        if(null == JavaClass) { return; }

        JavaClass.CallStatic("setAndroidNotificationEnabled", isEnabled);
    }
}

/// <summary>
/// Native callbacks arrive by method name with one string argument. Handlers are static, so they
/// can be set before or after Initialize.
/// </summary>
public class ADMReceiver : MonoBehaviour
{
    public static Action<Dictionary<string,object>> _onMessage = null;
    public static Action<string> _onRegistered = null;
    public static Action<string> _onUnregistered = null;
    public static Action<string> _onError = null;
    public static Action<int> _onDeleteMessages = null;

    void Awake()
    {
        // Keeps the receiver alive across scene loads so native callbacks still find it.
        DontDestroyOnLoad(gameObject);
    }

    void OnError(string errorId)
    {
        Debug.Log("OnError: " + errorId);

        if(null != _onError)
        {
            _onError(errorId);
        }
    }

    void OnMessage(string message)
    {
        Debug.Log("OnMessage: " + message);

        if(null != _onMessage)
        {
            // Parsed only when a handler is set. A payload that isn't a JSON object reaches the
            // handler as null.
            var dict = Json.Deserialize(message) as Dictionary<string,object>;
            _onMessage(dict);
        }
    }

    void OnRegistered(string registrationId)
    {
        Debug.Log("OnRegistered: " + registrationId);

        if(null != _onRegistered)
        {
            _onRegistered(registrationId);
        }
    }

    void OnUnregistered(string registrationId)
    {
        Debug.Log("OnUnregistered: " + registrationId);

        if(null != _onUnregistered)
        {
            _onUnregistered(registrationId);
        }
    }
}
