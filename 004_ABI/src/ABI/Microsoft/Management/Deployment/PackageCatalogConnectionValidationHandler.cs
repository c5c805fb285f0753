/*
 * Marshals the catalog connection validation delegate in both directions across WinRT. Managed
 * delegates become native references through MarshalDelegate with the delegate IID. Native
 * pointers become managed delegates, either through MarshalDelegate.FromAbi or through CreateRcw,
 * which wraps the pointer so that calling the delegate goes to NativeDelegateWrapper.Invoke. When
 * native code calls a managed handler, control enters Do_Abi_Invoke, which finds the delegate
 * behind the pointer, converts the args with the event-args marshaler and writes the validation
 * result back.
 */
namespace ABI.Microsoft.Management.Deployment;

[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
[global::System.Runtime.InteropServices.Guid("1C492BDA-41EB-50E1-B00E-E536DF58AE9E")]
public static unsafe partial class PackageCatalogConnectionValidationHandler
{
    public static readonly nint AbiToProjectionVftablePtr;

    /// <summary>
    /// Unlike the class marshalers, this returns an explicit null for a null delegate; a non-null
    /// one gets a new reference that DisposeMarshaler releases.
    /// </summary>
    public static global::WinRT.IObjectReference CreateMarshaler(global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler managedDelegate) => managedDelegate is not null ? global::WinRT.MarshalDelegate.CreateMarshaler(managedDelegate, IID, true) : null;
    public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler managedDelegate) => global::WinRT.MarshalDelegate.CreateMarshaler2(managedDelegate, IID, true);
    public static nint GetAbi(global::WinRT.IObjectReference value) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler>.GetAbi(value);
    public static global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler FromAbi(nint nativeDelegate) => global::WinRT.MarshalDelegate.FromAbi<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler>(nativeDelegate);
    /// <summary>
    /// Looks up an object reference for ptr under the delegate IID and wraps it; the new delegate's
    /// target is the wrapper's Invoke, so calling the delegate runs through that wrapper.
    /// </summary>
    public static global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler CreateRcw(nint ptr) => new global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler(new NativeDelegateWrapper(global::WinRT.ComWrappersSupport.GetObjectReferenceForInterface<global::WinRT.Interop.IUnknownVftbl>(ptr, IID)).Invoke);
    /// <summary>
    /// No null check is made here, so null goes to CreateMarshaler2 as is; Detach hands the pointer
    /// out of the temporary value for the caller to release with DisposeAbi.
    /// </summary>
    public static nint FromManaged(global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler managedDelegate) => CreateMarshaler2(managedDelegate).Detach();
    public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler>.DisposeMarshaler(value);
    public static void DisposeAbi(nint abi) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler>.DisposeAbi(abi);
    public static global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler>.MarshalerArray CreateMarshalerArray(global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
    public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler>.GetAbiArray(box);
    /// <summary>
    /// Each element goes through FromAbi, so every native pointer becomes its own managed delegate.
    /// </summary>
    public static global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler>.FromAbiArray(box, (nativeDelegate) => FromAbi(nativeDelegate));
    public static void CopyAbiArray(global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler>.CopyAbiArray(array, box, (nativeDelegate) => FromAbi(nativeDelegate));
    public static (int length, nint data) FromManagedArray(global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler>.FromManagedArray(array, (o) => FromManaged(o));
    public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler>.DisposeMarshalerArray(array);
    /// <summary>
    /// Releases the boxed array through MarshalInspectable, whereas the other disposal members here
    /// use MarshalInterfaceHelper.
    /// </summary>
    public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);

    /// <summary>
    /// Can only be entered from native code through a function pointer, so no exception may escape;
    /// every failure has to become an HRESULT.
    /// </summary>
    [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
    private static unsafe int Do_Abi_Invoke(nint thisPtr, nint args, global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationResult* result)
    {
        // Ok is only a starting value; __result is overwritten by Invoke before anything is
        // written out.
        global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationResult __result = global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationResult.Ok;
        *result = default;
        try
        {
            // Recovers the managed delegate that thisPtr stands for and calls it with the args
            // converted by the event-args marshaler's FromAbi.
            __result = global::WinRT.ComWrappersSupport.FindObject<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationHandler>(thisPtr).Invoke(global::ABI.Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs.FromAbi(args));
            *result = __result;
            // Zero is the success HRESULT, S_OK.
            return 0;
        }
        catch (global::System.Exception __exception)
        {
            // Stores error details for the native caller before the exception is turned into its
            // HRESULT; *result stays at the default set above.
            global::WinRT.ExceptionHelpers.SetErrorInfo(__exception);
            return global::WinRT.ExceptionHelpers.GetHRForException(__exception);
        }
    }
}
