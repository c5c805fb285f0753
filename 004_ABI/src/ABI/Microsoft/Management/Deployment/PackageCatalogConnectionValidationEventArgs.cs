/*
 * Marshals the event-args object of the catalog connection validation callback between managed
 * code and WinRT interface pointers, one at a time or in arrays. The validation handler's native
 * entry point uses this FromAbi to turn the incoming args pointer into a managed object before it
 * invokes the delegate. Every member forwards to the WinRT marshaling helpers with either the
 * event-args interface IID or the projected class's FromAbi. Creation members have matching
 * disposal members.
 */
namespace ABI.Microsoft.Management.Deployment;

[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
public unsafe struct PackageCatalogConnectionValidationEventArgs
{
    /// <summary>
    /// Null short-circuits to a null reference; otherwise the created reference targets the
    /// event-args interface and is released with DisposeMarshaler.
    /// </summary>
    public static global::WinRT.IObjectReference CreateMarshaler(global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs obj) => obj is not null ? global::WinRT.MarshalInspectable<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::ABI.Microsoft.Management.Deployment.IPackageCatalogConnectionValidationEventArgsMethods.IID, true) : default;
    /// <summary>
    /// Unlike CreateMarshaler, this passes null through to the helper unchecked; FromManaged
    /// detaches the returned value, and marshaler arrays hold it.
    /// </summary>
    public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs obj) => global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, global::ABI.Microsoft.Management.Deployment.IPackageCatalogConnectionValidationEventArgsMethods.IID, true);
    public static nint GetAbi(global::WinRT.IObjectReference value) => value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : default;
    /// <summary>
    /// Do_Abi_Invoke in the handler calls this with the native args pointer, so the handler
    /// receives a managed object rather than a raw pointer.
    /// </summary>
    public static global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs FromAbi(nint thisPtr) => global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs.FromAbi(thisPtr);
    /// <summary>
    /// Null maps to a zero pointer. For anything else, Detach moves the pointer out of the
    /// temporary value, leaving the caller to release it with DisposeAbi.
    /// </summary>
    public static nint FromManaged(global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs obj) => obj is not null ? global::ABI.Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs.CreateMarshaler2(obj).Detach() : default;
    public static global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs>.MarshalerArray CreateMarshalerArray(global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
    public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs>.GetAbiArray(box);
    /// <summary>
    /// Each boxed native pointer becomes a managed object through FromAbi, in a newly returned
    /// array.
    /// </summary>
    public static global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs>.FromAbiArray(box, global::ABI.Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs.FromAbi);
    public static void CopyAbiArray(global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs>.CopyAbiArray(array, box, global::ABI.Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs.FromAbi);
    /// <summary>
    /// Each element's pointer is made by FromManaged; release the resulting array with
    /// DisposeAbiArray.
    /// </summary>
    public static (int length, nint data) FromManagedArray(global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs>.FromManagedArray(array, (o) => FromManaged(o));
    public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
    public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.PackageCatalogConnectionValidationEventArgs>.DisposeMarshalerArray(array);
    public static void DisposeAbi(nint abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
    public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
}
