/*
 * Marshals DownloadResult objects across the WinRT boundary using the IDownloadResultMethods IID.
 * Outgoing objects become either an owned reference (CreateMarshaler or CreateMarshaler2) or a
 * detached raw pointer (FromManaged), and the array variants repeat the same choice per element.
 * Each creation path has a dispose counterpart that must run once the native call is done. Native
 * pointers come back through the projected class's FromAbi, and the factory attribute supplies the
 * managed wrapper for instances created on the native side.
 */
using System;
using System.Runtime.CompilerServices;

namespace ABI.Microsoft.Management.Deployment
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct DownloadResult
    {
        public static global::WinRT.IObjectReference CreateMarshaler(global::Microsoft.Management.Deployment.DownloadResult obj) { return obj is not null ? global::WinRT.MarshalInspectable<global::Microsoft.Management.Deployment.DownloadResult>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::ABI.Microsoft.Management.Deployment.IDownloadResultMethods.IID, preferComInterface: true) : null; }
        /// <summary>
        /// The argument is passed on as object with no null check of its own. The
        /// ObjectReferenceValue it returns backs both FromManaged and CreateMarshalerArray.
        /// </summary>
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::Microsoft.Management.Deployment.DownloadResult obj) { return global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj as object, global::ABI.Microsoft.Management.Deployment.IDownloadResultMethods.IID, preferComInterface: true); }
        public static nint GetAbi(global::WinRT.IObjectReference value) { return value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : default; }
        public static global::Microsoft.Management.Deployment.DownloadResult FromAbi(nint thisPtr) { return global::Microsoft.Management.Deployment.DownloadResult.FromAbi(thisPtr); }
        /// <summary>
        /// Null maps to zero. For other objects, Detach releases the pointer from the temporary
        /// value, so it must later be passed to DisposeAbi.
        /// </summary>
        public static nint FromManaged(global::Microsoft.Management.Deployment.DownloadResult obj) => obj is not null ? CreateMarshaler2(obj).Detach() : default;
        public static global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadResult>.MarshalerArray CreateMarshalerArray(global::Microsoft.Management.Deployment.DownloadResult[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadResult>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, nint data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadResult>.GetAbiArray(box);
        public static global::Microsoft.Management.Deployment.DownloadResult[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadResult>.FromAbiArray(box, FromAbi);
        public static void CopyAbiArray(global::Microsoft.Management.Deployment.DownloadResult[] array, object box) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadResult>.CopyAbiArray(array, box, FromAbi);
        /// <summary>
        /// Runs FromManaged on every element and returns the count together with the data pointer.
        /// Because each element pointer is detached, the pair is released with DisposeAbiArray.
        /// </summary>
        public static (int length, nint data) FromManagedArray(global::Microsoft.Management.Deployment.DownloadResult[] array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadResult>.FromManagedArray(array, (o) => FromManaged(o));
        public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadResult>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Microsoft.Management.Deployment.DownloadResult>.DisposeMarshalerArray(array);
        /// <summary>
        /// Counterpart to FromManaged: frees one pointer that was detached there.
        /// </summary>
        public static void DisposeAbi(nint abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
        public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
    }

    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class DownloadResultRcwFactoryAttribute : global::WinRT.WinRTImplementationTypeRcwFactoryAttribute
    {
        /// <summary>
        /// Called with a native inspectable; its ObjRef becomes the backing reference of a new
        /// managed DownloadResult.
        /// </summary>
        public override object CreateInstance(global::WinRT.IInspectable inspectable) => new global::Microsoft.Management.Deployment.DownloadResult(inspectable.ObjRef);

        public DownloadResultRcwFactoryAttribute() { }
    }
}
