/*
 * STAND-IN for the native UI manager engine that UIMPW wraps (the device-facing program behind
 * the pages, which is not rebuilt here). These are the three native names UIMPW uses: the engine
 * object IUIManager, the notice enum eUIM_NOTICE and the factory Module1.CreateNew_UI_Manager().
 * IUIManager is an unmanaged struct, held by UIMPW through a pointer as the native object was; it
 * takes C function pointers for the callbacks and hands every call to the managed Engine.
 */
using System;
using System.Runtime.InteropServices;

public enum eUIM_NOTICE : uint
{
    eUIM_NOTICE_UNKNOWN,
    eUIM_NOTICE_SYSTEM_NOTICE
}

/// <summary>
/// The engine-to-UI callbacks that UIMPW registers, one function pointer each.
/// </summary>
public enum eUIM_CALLBACK : uint
{
    eUIM_CALLBACK_NOTICE,
    eUIM_CALLBACK_BLOCK_START,
    eUIM_CALLBACK_BLOCK_COMPLETE,
    eUIM_CALLBACK_BALLOON,
    eUIM_CALLBACK_PREPARE_EXIT,
    eUIM_CALLBACK_MAGICIAN_UPDATE,
    eUIM_CALLBACK_FEATURE_UPDATE,
    eUIM_CALLBACK_FIRMWARE_UPDATE,
    eUIM_CALLBACK_NETWORK_STATE,
    eUIM_CALLBACK_FEATURE_USAGE,
    eUIM_CALLBACK_INIT_FAIL
}

public unsafe struct IUIManager
{
    internal IntPtr m_engine;

    private UIManager.Engine Engine
    {
        get { return (UIManager.Engine)GCHandle.FromIntPtr(m_engine).Target; }
    }

    public void RegisterCallback(eUIM_CALLBACK type, IntPtr callback)
    {
        Engine.RegisterCallback(type, callback);
    }

    public void RegisterMessageCallback(string guid, IntPtr callback)
    {
        Engine.RegisterMessageCallback(guid, callback);
    }

    public void PushMessageP2F(string guid, string message)
    {
        Engine.Push(guid, message);
    }

    public void NotifyBlockingOperationStarted(uint featId, bool blockUi, string message)
    {
        Engine.BlockingOperation(eUIM_CALLBACK.eUIM_CALLBACK_BLOCK_START, featId);
    }

    public void NotifyBlockingOperationCompleted(uint featId, bool silent, string message, uint completionType)
    {
        Engine.BlockingOperation(eUIM_CALLBACK.eUIM_CALLBACK_BLOCK_COMPLETE, featId);
    }

    public void SMARTComplete()
    {
        Engine.Record("SMART_COMPLETE", "");
    }

    public void WriteRAPIDT3Data(string serial, string version, byte state)
    {
        Engine.Record("RAPID_T3", serial + "," + version + "," + state);
    }

    public bool UpdateRapid(string serial, string featureName, bool enable, bool reboot)
    {
        return Engine.UpdateFeature(serial, featureName);
    }

    /// <summary>
    /// The drive and feature list as JSON in the shape of UIMPW_DeviceAndFeatInfo; the system
    /// notices found by the scan are sent before it returns.
    /// </summary>
    public string GetDeviceAndFeatInfo()
    {
        return Engine.DeviceAndFeatInfo();
    }
}

public static unsafe class Module1
{
    public static IUIManager* CreateNew_UI_Manager()
    {
        IUIManager* uim = (IUIManager*)NativeMemory.AllocZeroed((nuint)sizeof(IUIManager));
        uim->m_engine = GCHandle.ToIntPtr(GCHandle.Alloc(new UIManager.Engine()));
        return uim;
    }
}
