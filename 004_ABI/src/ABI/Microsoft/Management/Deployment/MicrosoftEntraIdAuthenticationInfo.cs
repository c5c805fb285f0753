/*
 * Converts the projected class between its managed object and raw WinRT interface pointers, one
 * object at a time or as arrays, so it can cross the native boundary. Every method hands straight
 * off to the WinRT marshaling helpers. It passes the interface IID when a native reference is
 * created, and the projected class's own FromAbi when a pointer is turned back into an object.
 * Each way out has a matching release: CreateMarshaler goes with DisposeMarshaler, FromManaged
 * with DisposeAbi, CreateMarshalerArray with DisposeMarshalerArray, and FromManagedArray with
 * DisposeAbiArray.
 */
namespace ABI.Microsoft.Management.Deployment;

[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
public unsafe struct MicrosoftEntraIdAuthenticationInfo
{
    /// <summary>
    /// A null object returns a null reference without calling the helper, and GetAbi then turns
    /// that null into a zero pointer.
    /// </summary>
    public static global::WinRT.IObjectReference CreateMarshaler(global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo obj) => obj is not null ? global::WinRT.MarshalInspectable<global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::ABI.Microsoft.Management.Deployment.IMicrosoftEntraIdAuthenticationInfoMethods.IID, true) : default;
    /// <summary>
    /// No null check is made here, so null input gets whatever MarshalInspectable.CreateMarshaler2
    /// does with it; the caller owns the returned value and must dispose or detach it.
    /// </summary>
    public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo obj) => global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, global::ABI.Microsoft.Management.Deployment.IMicrosoftEntraIdAuthenticationInfoMethods.IID, true);
    public static nint GetAbi(global::WinRT.IObjectReference value) => value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : default;
    public static global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo FromAbi(nint thisPtr) => global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo.FromAbi(thisPtr);
    /// <summary>
    /// Null gives a zero pointer. Otherwise Detach pulls the raw pointer out of the temporary value
    /// so it stays alive, and the caller later releases it with DisposeAbi.
    /// </summary>
    public static nint FromManaged(global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo obj) => obj is not null ? global::ABI.Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo.CreateMarshaler2(obj).Detach() : default;
    /// <summary>
    /// Wraps every element through CreateMarshaler2; hand the result to DisposeMarshalerArray when
    /// the call is done.
    /// </summary>
    public static global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo>.MarshalerArray CreateMarshalerArray(global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
    public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo>.GetAbiArray(box);
    /// <summary>
    /// Unboxes the native array and turns each pointer back into a managed object through FromAbi.
    /// </summary>
    public static global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo>.FromAbiArray(box, global::ABI.Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo.FromAbi);
    public static void CopyAbiArray(global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo>.CopyAbiArray(array, box, global::ABI.Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo.FromAbi);
    public static (int length, nint data) FromManagedArray(global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo>.FromManagedArray(array, (o) => FromManaged(o));
    public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
    public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.MicrosoftEntraIdAuthenticationInfo>.DisposeMarshalerArray(array);
    public static void DisposeAbi(nint abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
    public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
}
